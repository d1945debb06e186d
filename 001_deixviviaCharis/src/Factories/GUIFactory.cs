/*
 * Builds preconfigured DevExpress and WinForms controls and measures text with throwaway editors.
 * Every public method first checks InvokeRequired on Application.MyEntryPointsForm. If the caller
 * is on another thread, the method reruns itself through Invoke on that form and returns the
 * result, so controls are created on the form's thread. Most editors share the static
 * MediumSizeFont and DefaultBorderStyle. The date editor and the column-configurable lookup editor
 * get a non-null Tag and a BeforeShowMenu handler. That handler uses the Tag as a one-time flag to
 * add a clear-value item to the context menu, and the item's click handler resets the value.
 */
using DevExpress.Data.Filtering;
using DevExpress.Utils;
using DevExpress.Utils.Menu;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.DXErrorProvider;
using DevExpress.XtraEditors.Mask;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using de.ixvivia.Charis.Properties;
using de.ixvivia.Charis.Conf;
using de.ixvivia.Charis.Objects.Objects;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace de.ixvivia.Charis.Factories
{
    /// <summary>
    /// Holds no state besides the two read-only fields below; each method marshals itself to the
    /// entry-point form's thread whenever InvokeRequired is true.
    /// </summary>
    public static class GuiFactory
    {
        /// <summary>
        /// A single Font instance is shared by every control that the medium-size methods, the
        /// grid, the date editor and the lookup editors create, so all of them render in the same
        /// 10-point Verdana.
        /// </summary>
        public static readonly Font MediumSizeFont = new Font("Verdana", 10f);

        /// <summary>
        /// Border style used by the date, lookup, picture and text editors; the grid view sets the
        /// same Office2003 value directly instead of reading this field.
        /// </summary>
        public static readonly BorderStyles DefaultBorderStyle = BorderStyles.Office2003;




        /// <summary>
        /// Creates a gray, top-aligned, non-wrapping label; AutoSizeMode None means the label keeps
        /// whatever size the caller assigns instead of growing with its text.
        /// </summary>
        public static LabelControl CreateLabelControl()
        {
            if (Application.MyEntryPointsForm.InvokeRequired)
            {
                // On another thread the method reruns itself on the form's thread through Invoke
                // and casts the returned object back to the control type; the same pattern opens
                // every method below.
                return (LabelControl)Application.MyEntryPointsForm.Invoke(CreateLabelControl);
            }

            LabelControl labelControl = new LabelControl();
            labelControl.Appearance.ForeColor = Color.DimGray;
            labelControl.Appearance.Options.UseForeColor = true;
            labelControl.Appearance.Options.UseTextOptions = true;
            labelControl.Appearance.TextOptions.VAlignment = VertAlignment.Top;
            labelControl.Appearance.TextOptions.WordWrap = WordWrap.NoWrap;
            labelControl.AutoSizeMode = LabelAutoSizeMode.None;

            return labelControl;
        }


        /// <summary>
        /// Creates a checked list box that lays its items out in several columns and allows
        /// extended multi-selection.
        /// </summary>
        public static CheckedListBoxControl CreateCheckedListBoxControl()
        {
            if (Application.MyEntryPointsForm.InvokeRequired)
            {
                return (CheckedListBoxControl)Application.MyEntryPointsForm.Invoke(CreateCheckedListBoxControl);
            }

            CheckedListBoxControl checkedListBoxControl = new CheckedListBoxControl();

            checkedListBoxControl.SelectionMode = SelectionMode.MultiExtended;
            checkedListBoxControl.MultiColumn = true;

            return checkedListBoxControl;
        }


        /// <summary>
        /// Creates a panel with no border, with no other settings changed.
        /// </summary>
        public static PanelControl CreatePanelControl()
        {
            if (Application.MyEntryPointsForm.InvokeRequired)
            {
                return (PanelControl)Application.MyEntryPointsForm.Invoke(CreatePanelControl);
            }

            return new PanelControl()
            {
                BorderStyle = BorderStyles.NoBorder
            };
        }


        /// <summary>
        /// Creates a new <see cref="DateEdit"/>.
        /// </summary>
        /// <returns>The <see cref="DateEdit"/>.</returns>
        public static DateEdit CreateDateEdit()
        {
            if (Application.MyEntryPointsForm.InvokeRequired)
            {
                return (DateEdit)Application.MyEntryPointsForm.Invoke(CreateDateEdit);
            }

            // Tag starts as a fresh non-null object; dateEditBeforeShowMenu treats a non-null Tag
            // as the signal to add its clear-value menu item and then sets Tag to null.
            DateEdit dateEdit = new DateEdit()
            {
                BorderStyle = DefaultBorderStyle,
                Properties =
                {
                    Appearance =
                    {
                        Font = MediumSizeFont,
                        Options =
                        {
                            UseFont = true
                        }
                    }

                },
                Tag = new object(),
            };

            // Adds a Delete button to the buttons of the calendar's time part, next to the clear
            // item that the context menu receives later.
            dateEdit.Properties.CalendarTimeProperties.Buttons.AddRange(
                new EditorButton[] { new EditorButton(ButtonPredefines.Delete), });

            dateEdit.Properties.Mask.MaskType = MaskType.DateTimeAdvancingCaret;
            // Without this subscription the context menu gets no clear-value item; the handler
            // depends on the Tag set above.
            dateEdit.Properties.BeforeShowMenu += dateEditBeforeShowMenu;
            return dateEdit;
        }


        /// <summary>
        /// Creates a <see cref="GridControl"/>.
        /// </summary>
        /// <returns>The <see cref="GridControl"/>.</returns>
        public static GridControl CreateGridControl(string caption)
        {
            if (Application.MyEntryPointsForm.InvokeRequired)
            {
                // The lambda captures caption so that the rerun on the form's thread receives the
                // same argument.
                return (GridControl)Application.MyEntryPointsForm.Invoke(() => CreateGridControl(caption));
            }

            GridControl gridControl = new GridControl()
            {
                Font = MediumSizeFont,
            };

            // The line color is derived from this value: with 230 the color is (230, 230, 255),
            // because 230 + 25 = 255 and Math.Min keeps the blue part within 0–255. Horizontal and
            // vertical grid lines both use it.
            const int darkeningValue = 230;

            Color horzLineColor = Color.FromArgb(darkeningValue, darkeningValue, Math.Min(255, darkeningValue + 25));
            GridView gridView = new GridView()
            {
                Appearance =
                {
                    HideSelectionRow =
                    {
                        BackColor = Color.FromArgb(131, 219, 255),
                        Options =
                        {
                           UseBackColor =  true,
                        }
                    },
                    HorzLine =
                    {
                        BackColor = horzLineColor,
                        Options =
                        {
                            UseBackColor = true,
                        },
                    },

                    VertLine =
                    {
                        BackColor = horzLineColor,
                           Options =
                        {
                            UseBackColor = true,
                        },
                    },
                    Empty =
                    {
                        BackColor = Color.FromArgb(238, 243, 250),
                        Options =
                        {
                           UseBackColor =  true,
                        },
                    },

                }
            };
            // Hot-tracked rows get the same pale color as the empty area and keep the skin's
            // window text color; EnableAppearanceHotTrackedRow below switches this appearance on.
            gridView.Appearance.HotTrackedRow.BackColor = Color.FromArgb(238, 243, 250);
            gridView.Appearance.HotTrackedRow.ForeColor = DevExpress.LookAndFeel.DXSkinColors.ForeColors.WindowText;
            gridView.Appearance.HotTrackedRow.Options.UseBackColor = true;
            gridView.Appearance.HotTrackedRow.Options.UseForeColor = true;
            gridView.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Office2003;
            gridView.GridControl = gridControl;
            // Editable false makes the grid display-only while filtering and grouping stay
            // allowed; the group panel itself is hidden, and UseTabKey false leaves the Tab key
            // out of in-grid navigation.
            gridView.OptionsBehavior.Editable = false;
            gridView.OptionsCustomization.AllowFilter = true;
            gridView.OptionsCustomization.AllowGroup = true;
            gridView.OptionsMenu.EnableGroupPanelMenu = false;
            gridView.OptionsNavigation.UseTabKey = false;
            // No row indicator and no focused-cell highlight are shown, so the selected row is
            // marked only by its row appearance.
            gridView.OptionsSelection.EnableAppearanceFocusedCell = false;
            gridView.OptionsSelection.EnableAppearanceHotTrackedRow = DevExpress.Utils.DefaultBoolean.True;
            gridView.OptionsView.ShowIndicator = false;
            gridView.OptionsView.ShowGroupPanel = false;
            // A hidden ID column bound to Id is added only when
            // DatabaseSettings.UserDatabase.LoidAsPrimaryKey is false; Visible false with
            // VisibleIndex -1 keeps it out of view while it stays among the view's columns.
            if (!DatabaseSettings.UserDatabase.LoidAsPrimaryKey)
            {
                gridView.Columns.Add(new GridColumn()
                {
                    Caption = "ID",
                    FieldName = "Id",
                    Visible = false,
                    VisibleIndex = -1,
                    Width = 50
                });
            }


            // The one visible column shows each row's BaseItem.AsString under the caller's
            // caption, so bound rows need an AsString member for this column to show data.
            gridView.Columns.Add(new GridColumn()
            {
                Caption = caption,
                FieldName = nameof(BaseItem.AsString),
                Visible = true,
                VisibleIndex = 0,
                Width = 120,
            });
            // The view is registered and made MainView only after all its columns are in place.
            gridControl.ViewCollection.Add(gridView);
            gridControl.MainView = gridView;

            return gridControl;
        }


        /// <summary>
        /// Parameterless overload: sets no columns, DisplayMember, ValueMember or Tag and attaches
        /// no context-menu handler, so the caller configures the bindings and the editor gets no
        /// clear-value item.
        /// </summary>
        public static LookUpEdit CreateLookUpEdit()
        {
            if (Application.MyEntryPointsForm.InvokeRequired)
            {
                // The explicit Func<LookUpEdit> selects the parameterless overload out of the two
                // CreateLookUpEdit methods.
                return (LookUpEdit)Application.MyEntryPointsForm.Invoke(new Func<LookUpEdit>(CreateLookUpEdit));
            }

            // NullText is a single space, so an empty editor shows blank space; AllowNullInput
            // lets the value be cleared, and mouse-wheel changes are turned off.
            LookUpEdit lookUpEdit = new LookUpEdit()
            {
                Properties =
                {
                    AllowNullInput = DefaultBoolean.True,
                    AllowMouseWheel =  false,
                    Appearance =
                    {
                        Font = MediumSizeFont,
                        Options =
                        {
                            UseFont = true,
                        },
                    },
                    BorderStyle = DefaultBorderStyle,
                    NullText = " ",
                    PopupFilterMode = PopupFilterMode.StartsWith,
                    ShowHeader = false,
                    TextEditStyle = TextEditStyles.Standard,

                },
            };

            return lookUpEdit;
        }


        /// <summary>
        /// Configurable overload: columnNames sets the popup columns and the display member (its
        /// first entry), valueMember sets the stored field, and contains switches popup filtering
        /// from prefix to substring matching. Example: ["Name", "Code"] with no valueMember gives
        /// DisplayMember Name, ValueMember Id, a visible header and popup columns Name, Code and
        /// ID.
        /// </summary>
        public static LookUpEdit CreateLookUpEdit(IList<string>? columnNames = null, string? valueMember = null, bool contains = false)
        {
            if (Application.MyEntryPointsForm.InvokeRequired)
            {
                return (LookUpEdit)Application.MyEntryPointsForm.Invoke(() => CreateLookUpEdit(columnNames, valueMember, contains));
            }

            // ShowHeader is true only for a non-empty list: for null, columnNames?.Count is null
            // and null > 0 is false. The non-null Tag marks the editor for
            // lookupEditBeforeShowMenu.
            LookUpEdit lookUpEdit = new LookUpEdit()
            {
                Properties =
                {
                    AllowNullInput = DefaultBoolean.True,
                    AllowMouseWheel =  false,
                    Appearance =
                    {
                        Font = MediumSizeFont,
                        Options =
                        {
                            UseFont = true,
                        },
                    },
                    BorderStyle = DefaultBorderStyle,
                    DisplayMember = columnNames?.FirstOrDefault() ?? nameof(BaseItem.AsString),
                    NullText = " ",
                    PopupFilterMode = contains ? PopupFilterMode.Contains : PopupFilterMode.StartsWith,
                    ShowHeader = columnNames?.Count > 0,
                    TextEditStyle = TextEditStyles.Standard,
                    ValueMember = valueMember ?? nameof(BaseItem.Id)
                },
                Tag = new object(),
            };

            // Subscribed here but in no other lookup factory, so only editors from this overload
            // get the clear-value menu item.
            lookUpEdit.Properties.BeforeShowMenu += lookupEditBeforeShowMenu;
            // we need at least one column in the properties.columns collection. In Designer (e.g. ManageItemGroupCtl) and in Nullable LookUp Edit not all columns are filled with data. This leads to an exception: "Index was outside the bounds of the array", because the "Columns Designer" creates the columns as the default columns of the object bound to a LookUp Edit. Therefore at least one Column has to be added here to the LookUpEdit.Properties.Columns-Collection.
            columnNames ??= new List<string>();
            // An empty list is replaced, not added to, so the caller's list stays unchanged.
            if (!columnNames.Any())
            {
                columnNames = new List<string> { nameof(BaseItem.AsString) };
            }

            // Each name becomes a popup column of width 32 whose caption is the field name itself.
            foreach (string fieldName in columnNames)
            {
                lookUpEdit.Properties.Columns.Add(new LookUpColumnInfo { Caption = fieldName, FieldName = fieldName, Width = 32 });
            }

            // A trailing numeric ID column of width 8, bound to the same field as ValueMember, is
            // always appended after the caller's columns; with the defaults the popup shows
            // AsString, then ID.
            lookUpEdit.Properties.Columns.Add(new LookUpColumnInfo { Caption = "ID", FieldName = valueMember ?? nameof(BaseItem.Id), Width = 8, FormatType = FormatType.Numeric });

            return lookUpEdit;
        }


        /// <summary>
        /// Creates a lookup editor that sets no columns, DisplayMember or ValueMember, and gets no
        /// Tag or clear-value handler; contains chooses substring instead of prefix filtering.
        /// </summary>
        public static LookUpEdit CreateLookUpEditForStrings(bool contains = false)
        {
            if (Application.MyEntryPointsForm.InvokeRequired)
            {
                return (LookUpEdit)Application.MyEntryPointsForm.Invoke(() => CreateLookUpEditForStrings(contains));
            }

            LookUpEdit lookUpEdit = new LookUpEdit
            {
                Properties =
                {
                    AllowNullInput = DefaultBoolean.True,
                    AllowMouseWheel =  false,
                    Appearance =
                    {
                        Font = MediumSizeFont,
                        Options =
                        {
                            UseFont = true,
                        },
                    },
                    BorderStyle = DefaultBorderStyle,
                    NullText = " ",
                    PopupFilterMode = contains ? PopupFilterMode.Contains : PopupFilterMode.StartsWith,
                    ShowHeader = false,
                    TextEditStyle = TextEditStyles.Standard,
                },
            };

            return lookUpEdit;
        }


        /// <summary>
        /// Erstellt ein <see cref="CheckEdit"/>.
        /// </summary>
        /// <param name="caption">Die Beschreibung.</param>
        /// <returns>Das <see cref="CheckEdit"/>.</returns>
        public static CheckEdit CreateCheckEdit(string caption)
        {
            if (Application.MyEntryPointsForm.InvokeRequired)
            {
                return (CheckEdit)Application.MyEntryPointsForm.Invoke(() => CreateCheckEdit(caption));
            }

            CheckEdit checkEdit = new CheckEdit
            {
                Properties =
                {
                    Caption = caption
                }
            };
            // The size is computed after the caption is set, so the check edit is just large
            // enough for its caption.
            checkEdit.Size = checkEdit.CalcBestSize();

            return checkEdit;
        }


        /// <summary>
        /// Erstellt ein <see cref="ToolStripMenuItem"/>.
        /// </summary>
        /// <param name="menuStrip">Die <see cref="MenuStrip"/>.</param>
        /// <param name="text">Der Text.</param>
        /// <param name="keys">Die Tastenkombination.</param>
        /// <returns>Das <see cref="ToolStripMenuItem"/>.</returns>
        public static ToolStripMenuItem CreateMenuItem(ToolStrip menuStrip, string text, Keys keys)
        {
            if (Application.MyEntryPointsForm.InvokeRequired)
            {
                return (ToolStripMenuItem)Application.MyEntryPointsForm.Invoke(() => CreateMenuItem(menuStrip, text, keys));
            }

            ToolStripMenuItem toolStripMenuItem = new ToolStripMenuItem
            {
                ShortcutKeys = keys,
                Text = text
            };
            // With a null menuStrip the item is only created and returned, not added anywhere, and
            // the caller has to place it.
            menuStrip?.Items.Add(toolStripMenuItem);

            return toolStripMenuItem;
        }


        /// <summary>
        /// Erstellt ein <see cref="PictureEdit"/>.
        /// </summary>
        /// <param name="contextMenuStrip">Das <see cref="ContextMenuStrip"/>.</param>
        /// <returns>Die <see cref="PictureEdit"/>.</returns>
        public static PictureEdit CreatePictureBox(ContextMenuStrip contextMenuStrip)
        {
            if (Application.MyEntryPointsForm.InvokeRequired)
            {
                return (PictureEdit)Application.MyEntryPointsForm.Invoke(() => CreatePictureBox(contextMenuStrip));
            }

            // AllowDrop and the caller's context menu are set, but no drag or menu handlers are
            // attached here; Zoom scales the image to the editor while keeping its proportions,
            // and TabStop makes it reachable by keyboard.
            PictureEdit pictureEdit = new PictureEdit()
            {
                AllowDrop = true,
                BorderStyle = DefaultBorderStyle,
                ContextMenuStrip = contextMenuStrip,
                Properties =
                {
                    NullText = " ",
                    SizeMode =  PictureSizeMode.Zoom,
                },
                TabStop = true,
            };

            return pictureEdit;
        }



        /// <summary>
        /// Erstellt ein kleines <see cref="TextEdit"/>.
        /// </summary>
        /// <param name="text">Der Text des TextEdit.</param>
        /// <returns>Das <see cref="TextEdit"/>.</returns>
        public static TextEdit CreateSmallTextEdit(string? text = null)
        {
            if (Application.MyEntryPointsForm.InvokeRequired)
            {
                return (TextEdit)Application.MyEntryPointsForm.Invoke(() => CreateSmallTextEdit(text));
            }

            // Unlike the medium editors, the small editor sets no font and keeps the default
            // appearance; AutoSize false keeps its height from following the content.
            TextEdit textEdit = new TextEdit()
            {
                AllowDrop = true,
                AutoSize = false,
                BorderStyle = DefaultBorderStyle,
                Text = text,
            };

            return textEdit;
        }


        /// <summary>
        /// Although the return type is TextEdit, this creates a ButtonEdit with the medium font;
        /// callers need a cast to reach its buttons.
        /// </summary>
        public static TextEdit CreateMediumButtonEdit(string? text = null)
        {
            if (Application.MyEntryPointsForm.InvokeRequired)
            {
                return (TextEdit)Application.MyEntryPointsForm.Invoke(() => CreateMediumButtonEdit(text));
            }

            ButtonEdit button = new ButtonEdit()
            {
                AllowDrop = true,
                AutoSize = false,
                BorderStyle = DefaultBorderStyle,
                Properties =
                {
                    Appearance =
                    {
                        Font = MediumSizeFont,
                        Options =
                        {
                            UseFont = true,
                        },
                    },
                },
                Text = text,
            };

            return button;
        }


        /// <summary>
        /// Erstellt ein <see cref="TextEdit"/>.
        /// </summary>
        /// <param name="text">Der Text des TextEdit.</param>
        /// <returns>Das <see cref="TextEdit"/>.</returns>
        public static TextEdit CreateMediumTextEdit(string? text = null)
        {
            if (Application.MyEntryPointsForm.InvokeRequired)
            {
                return (TextEdit)Application.MyEntryPointsForm.Invoke(() => CreateMediumTextEdit(text));
            }

            // The small editor's settings plus MediumSizeFont. MediumTextEditBestWidth and
            // MediumTextEditBestHeight measure with this editor, so changes here change their
            // results.
            TextEdit textEdit = new TextEdit()
            {
                AllowDrop = true,
                AutoSize = false,
                BorderStyle = DefaultBorderStyle,
                Properties =
                {
                    Appearance =
                    {
                        Font = MediumSizeFont,
                        Options =
                        {
                            UseFont = true,
                        },
                    },
                },
                Text = text,
            };

            return textEdit;
        }



        /// <summary>
        /// Erstellt ein <see cref="MemoEdit"/>.
        /// </summary>
        /// <param name="text">Der Text des MemoEdit.</param>
        /// <returns>Das <see cref="MemoEdit"/>.</returns>
        public static MemoEdit CreateMediumMemoEdit(string? text = null)
        {
            if (Application.MyEntryPointsForm.InvokeRequired)
            {
                return (MemoEdit)Application.MyEntryPointsForm.Invoke(() => CreateMediumMemoEdit(text));
            }

            // Multi-line counterpart of CreateMediumTextEdit with the same font, border and drop
            // settings.
            MemoEdit memoEdit = new MemoEdit()
            {
                AllowDrop = true,
                AutoSize = false,
                BorderStyle = DefaultBorderStyle,
                Properties =
                {
                    Appearance =
                    {
                        Font = MediumSizeFont,
                        Options =
                        {
                            UseFont = true,
                        },
                    },
                },
                Text = text,
            };

            return memoEdit;
        }


        /// <summary>
        /// Measures text by building a temporary small text edit, asking it for its best size and
        /// disposing it; ColumnHeaderFactory uses this for column widths. Six pixels (3 + 3) are
        /// added, so a best width of 80 yields 86, and null text measures an empty editor.
        /// </summary>
        public static int SmallTextEditBestWidth(string? text)
        {
            if (Application.MyEntryPointsForm.InvokeRequired)
            {
                // The result comes back from Invoke as a boxed object and is unboxed to int.
                return (int)Application.MyEntryPointsForm.Invoke(() => SmallTextEditBestWidth(text));
            }

            // using disposes the throwaway editor when the method returns; the editor is never
            // added to a form.
            using var smallTextEdit = CreateSmallTextEdit(text);


            Size size = smallTextEdit.CalcBestSize();
            return size.Width + 3 + 3;
        }


        /// <summary>
        /// Same measurement as SmallTextEditBestWidth but with the medium editor, so the result
        /// reflects MediumSizeFont rather than the default font.
        /// </summary>
        public static int MediumTextEditBestWidth(string? text)
        {
            if (Application.MyEntryPointsForm.InvokeRequired)
            {
                return (int)Application.MyEntryPointsForm.Invoke(() => MediumTextEditBestWidth(text));
            }

            using var mediumTextEdit = CreateMediumTextEdit(text);


            Size size = mediumTextEdit.CalcBestSize();
            return size.Width + 3 + 3;
        }



        /// <summary>
        /// Measures height with the medium editor but adds only 3 pixels, so a best height of 20
        /// yields 23.
        /// </summary>
        public static int MediumTextEditBestHeight(string? text)
        {
            if (Application.MyEntryPointsForm.InvokeRequired)
            {
                return (int)Application.MyEntryPointsForm.Invoke(() => MediumTextEditBestHeight(text));
            }

            using var mediumTextEdit = CreateMediumTextEdit(text);

            Size size = mediumTextEdit.CalcBestSize();
            return size.Height + 3;
        }


        /// <summary>
        /// Fügt im Kontextmenü der DateEdit einen Eintrag zum Leeren des Feldes ein.
        /// </summary>
        /// <param name="sender">Der DateEdit.</param>
        /// <param name="e">Die <see cref="Events"/>.</param>
        private static void dateEditBeforeShowMenu(object? sender, BeforeShowMenuEventArgs e)
        {
            if (sender is not DateEdit dateEdit)
            {
                return;
            }

            // A null Tag means an earlier call already inserted the clear item, so the handler
            // returns without adding another.
            if (dateEdit.Tag == null)
            {
                return;
            }

            // The item's Tag points back to the editor, which is how dateEditDeleteClick finds the
            // DateEdit to clear.
            DXMenuItem dateEditDeleteButton = new DXMenuItem { BeginGroup = true, Caption = "&Wert löschen", ImageOptions = { Image = Resources.Action_Delete }, Tag = dateEdit };
            dateEditDeleteButton.Click += dateEditDeleteClick;

            // Inserted at index 0 so the clear item heads the menu.
            e.Menu.Items.Insert(0, dateEditDeleteButton);

            // Clearing Tag makes every later call return early, so the item is inserted once per
            // editor; after this the editor's Tag no longer holds the marker object.
            dateEdit.Tag = null;
        }


        /// <summary>
        /// Fügt im Kontextmenü der LookUpEdit einen Eintrag zum Leeren des Feldes ein.
        /// </summary>
        /// <param name="sender">Der LookUpEdit.</param>
        /// <param name="e">Die <see cref="Events"/>.</param>
        private static void lookupEditBeforeShowMenu(object? sender, BeforeShowMenuEventArgs e)
        {
            if (sender is not LookUpEdit lookUpEdit)
            {
                return;
            }


            // The same one-time rule as for dates applies: a null Tag means the item was already
            // added.
            if (lookUpEdit.Tag == null)
            {
                return;
            }

            // Tag = lookUpEdit lets lookupEditDeleteClick recover this editor from the clicked
            // item.
            DXMenuItem lookUpEditDeleteButton = new DXMenuItem { BeginGroup = true, Caption = "&Verweis löschen", ImageOptions = { Image = Resources.Action_Delete }, Tag = lookUpEdit };
            lookUpEditDeleteButton.Click += lookupEditDeleteClick;

            e.Menu.Items.Insert(0, lookUpEditDeleteButton);

            // From here on this handler returns early for this editor.
            lookUpEdit.Tag = null;
        }



        /// <summary>
        ///  Entfernt den Wert im DateEdit unter Auslösen der Ereignisse EditValueChanged und EditValueChanging.
        /// </summary>
        /// <param name="sender">Der <see cref="DXMenuItem"/>.</param>
        /// <param name="e">Die <see cref="Events"/>.</param>
        private static void dateEditDeleteClick(object? sender, EventArgs e)
        {
            // Both checks return silently unless the sender is an item built by
            // dateEditBeforeShowMenu that carries its DateEdit.
            if (sender is not DXMenuItem dxMenuItem)
            {
                return;
            }

            if (dxMenuItem.Tag is not DateEdit dateEdit)
            {
                return;
            }

            // Switching to Default makes EditValueChanged fire at once for the null value. The
            // mode is then set back to what it was before.
            var firingMode = dateEdit.Properties.EditValueChangedFiringMode;
            dateEdit.Properties.EditValueChangedFiringMode = EditValueChangedFiringMode.Default;
            dateEdit.EditValue = null;
            dateEdit.Properties.EditValueChangedFiringMode = firingMode;
        }


        /// <summary>
        /// Entfernt den Wert im LookUpEdit unter Auslösen der Ereignisse EditValueChanged und EditValueChanging.
        /// </summary>
        /// <param name="sender">Der <see cref="DXMenuItem"/>.</param>
        /// <param name="e">Die <see cref="Events"/>.</param>
        private static void lookupEditDeleteClick(object? sender, EventArgs e)
        {
            if (sender is not DXMenuItem dxMenuItem)
            {
                return;
            }

            // The editor comes from the item's Tag, set in lookupEditBeforeShowMenu; any other Tag
            // ends the handler.
            if (dxMenuItem.Tag is not LookUpEdit lookUpEdit)
            {
                return;
            }


            // Unlike the date handler, the firing mode is left unchanged here; the value is
            // cleared first and F2 is then passed into the editor's key handling.
            lookUpEdit.EditValue = null;
            lookUpEdit.SendKey(new KeyEventArgs(Keys.F2));
        }



    }
}
