/*
 * Adds four toolbar buttons (upload, show, download, delete) to the image file widget and keeps
 * their enabled state in step with the widget. The buttons are created in AddAdditionalButtons,
 * and UpdateState does nothing until they exist. Each click handler forwards to the matching file
 * operation of the base widget. Dispose frees the button images and unhooks the handlers before
 * the base class disposes.
 */
using de.ixvivia.Charis.Objects;
using DevExpress.XtraBars;
using System;
using System.ComponentModel;

namespace de.ixvivia.Charis.Widgets
{
    /// <summary>
    /// Widget With Toolbar To Upload, Preview, Download And Delete An Image File 
    /// </summary>
    public class ImageFileToolbarWidget : ImageFileWidget
    {
        /// <summary>
        /// All four buttons are assigned together in AddAdditionalButtons, so a null uploadButton
        /// means none exist yet.
        /// </summary>
        private BarItem uploadButton;
        private BarItem previewButton;
        private BarItem downloadButton;
        private BarItem deleteButton;

        protected override void Dispose(bool disposing)
        {
            // Each button's image is disposed here, before base.Dispose runs.
            if (uploadButton?.ImageOptions?.Image != null)
            {
                uploadButton.ImageOptions.Image.Dispose();
            }

            if (previewButton?.ImageOptions?.Image != null)
            {
                previewButton.ImageOptions.Image.Dispose();
            }

            if (downloadButton?.ImageOptions?.Image != null)
            {
                downloadButton.ImageOptions.Image.Dispose();
            }

            if (deleteButton?.ImageOptions?.Image != null)
            {
                deleteButton.ImageOptions.Image.Dispose();
            }

            // Handlers are detached so the bar items no longer call into this disposed widget.
            if (uploadButton != null) { uploadButton.ItemClick -= uploadButtonItemClick; }

            if (previewButton != null) { previewButton.ItemClick -= previewButtonItemClick; }

            if (downloadButton != null) { downloadButton.ItemClick -= downloadButtonItemClick; }

            if (deleteButton != null) { deleteButton.ItemClick -= deleteButtonItemClick; }

            base.Dispose(disposing);
        }

        public override void UpdateState()
        {
            base.UpdateState();

            // UpdateState can run before the toolbar is built; the remaining code would fail on
            // null buttons.
            if (uploadButton == null) { return; }

            // Read-only disables every button, upload included.
            if (ReadOnly)
            {
                uploadButton.Enabled = false;
                previewButton.Enabled = false;
                downloadButton.Enabled = false;
                deleteButton.Enabled = false;

                return;
            }

            uploadButton.Enabled = true;

            Objects.Objects.File file = WidgetValue as Objects.Objects.File;

            // Show, download and delete need a File whose Id has a value. With no File, or with a
            // null Id, only upload stays enabled.
            if (file == null || !file.Id.HasValue)
            {
                previewButton.Enabled = false;
                downloadButton.Enabled = false;
                deleteButton.Enabled = false;

                return;
            }

            previewButton.Enabled = true;
            downloadButton.Enabled = true;
            deleteButton.Enabled = true;
        }

        /// <summary>
        /// Returning true marks this widget as having behaviors.
        /// </summary>
        protected override bool HasBehaviors() { return true; }

        protected override void AddAdditionalButtons(BarManager barManager, Bar toolbar)
        {
            base.AddAdditionalButtons(barManager, toolbar);

            // The Upload and Download captions are the same in both languages; only Show and
            // Delete switch.
            uploadButton = AddBarButton(barManager,
                                        toolbar,
                                        null,
                                        null,
                                        "Upload",
                                        8,
                                        null,
                                        BarItemLinkAlignment.Default,
                                        false);

            uploadButton.ItemClick += uploadButtonItemClick;

            previewButton = AddBarButton(barManager,
                                         toolbar,
                                         null,
                                         null,
                                         RuntimeSettings.GuiLanguageIsoCode?.ToLower() == "de" ? "Anzeigen" : "Show",
                                         9,
                                         null,
                                         BarItemLinkAlignment.Default,
                                         false);

            previewButton.ItemClick += previewButtonItemClick;

            downloadButton = AddBarButton(barManager,
                                          toolbar,
                                          null,
                                          null,
                                          "Download",
                                          10,
                                          null,
                                          BarItemLinkAlignment.Default,
                                          false);

            downloadButton.ItemClick += downloadButtonItemClick;

            deleteButton = AddBarButton(barManager,
                                        toolbar,
                                        null,
                                        null,
                                        RuntimeSettings.GuiLanguageIsoCode?.ToLower() == "de" ? "Löschen" : "Delete",
                                        2,
                                        null,
                                        BarItemLinkAlignment.Right,
                                        false);

            deleteButton.ItemClick += deleteButtonItemClick;
        }

        private void deleteButtonItemClick(object sender, ItemClickEventArgs e)
        {
            // Löschen / Delete
            DeleteFile();
        }

        private void previewButtonItemClick(object sender, ItemClickEventArgs e)
        {
            // Anzeigen Click Event
            Activate();
        }

        private void downloadButtonItemClick(object sender, ItemClickEventArgs e)
        {
            // Download Click Event
            DownloadFile();
        }

        private void uploadButtonItemClick(object sender, ItemClickEventArgs e)
        {
            // Upload Click Event
            UploadFile();
        }
    }
}
