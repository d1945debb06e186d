/*
 * Starts a ClickOnce application online when its deployment server answers, or otherwise a locally
 * installed copy. Invoke first runs checkUrl, a HEAD request against Url, inside a
 * SimpleProgressForm dialog, and takes an OK result as the server being reachable. If it is
 * reachable, invokeOnline hands Url to the ClickOnce runtime through rundll32. If not, the user is
 * asked whether to go on; OK runs invokeOffline, which starts the most recently written copy of
 * FileName in the per-user ClickOnce store, and Cancel exits the application.
 */
using de.ixvivia.Charis.Forms.Tools.Forms;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;



namespace de.ixvivia.Charis.Forms.Tools
{
    public class ClickOnceInvoker
    {
        // properties =========================================================
        public string Url { get; set; }
        /// <summary>
        /// Used as the search pattern in invokeOffline, so wildcard characters in it would match
        /// more than one name.
        /// </summary>
        public string FileName { get; set; }
        /// <summary>
        /// Shown as the caption of every message box this class opens.
        /// </summary>
        public string ProductName { get; set; }

        // constructor ========================================================
        /// <param name="fileName">with extention, w/o path</param>
        public ClickOnceInvoker(string url, string fileName, string productName)
        {
            Url = url;
            FileName = fileName;
            ProductName = productName;
        }

        // methods ============================================================
        public void Invoke()
        {
            // checkUrl is passed to the form as its work method; any dialog result other than OK
            // sends control to the offline branch.
            using (var form = new SimpleProgressForm(null, checkUrl))
                if (form.ShowDialog() != DialogResult.OK)
                {
                    // online installation is not possible

                    var res = MessageBox.Show(
                        caption: ProductName,
                        text: $"Der Anwendungsserver ist nicht erreichbar.{Environment.NewLine}" +
                              $"Es wird versucht die installierte Version zu starten.{Environment.NewLine}" +
                              $"Dadurch könnte eine veraltete Version gestartet werden.",
                        buttons: MessageBoxButtons.OKCancel,
                        icon: MessageBoxIcon.Asterisk);

                    // Application.Exit only asks the message loops to end, so Invoke still returns
                    // normally to its caller afterwards.
                    if (res != DialogResult.OK)
                    {
                        // No, so we stop
                        Application.Exit();
                    }
                    else
                    {
                        // Yes, so we use the installed version

                        invokeOffline();
                    }
                }
                else
                {
                    // online installation is possible

                    invokeOnline();
                }
        }

        private void invokeOnline()
        {
            // dfshim.dll's ShOpenVerbApplication opens a ClickOnce deployment URL as the shell
            // would, so any installing or updating is left to the ClickOnce runtime.
            ProcessStartInfo psi = new ProcessStartInfo()
            {
                FileName = "rundll32.exe",
                Arguments = "dfshim.dll,ShOpenVerbApplication " + Url,

                // using Minimized avoids bringing the existing application to background
                WindowStyle = ProcessWindowStyle.Minimized
            };

            // The process is not waited for, so Invoke returns as soon as rundll32 has been
            // launched.
            Process.Start(psi);
        }

        private void invokeOffline()
        {
            // Searches every folder under the per-user ClickOnce store for FileName; several
            // versions may be installed side by side. A missing store finds nothing.
            var store =
                new DirectoryInfo(
                        Path.Combine(
                            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                            @"Apps\2.0"));
            // SearchOption.AllDirectories walks every subfolder below the store.
            var fis = store.Exists ? store.GetFiles(FileName, SearchOption.AllDirectories) : new FileInfo[0];

            // The copy written last wins; with no matches FirstOrDefault yields null, which the
            // check below handles.
            FileInfo fi = fis.OrderByDescending(o => o.LastWriteTime).FirstOrDefault();

            if (fi == null)
            {
                // Nothing is started in this case; the user only sees this error and Invoke
                // returns.
                MessageBox.Show(
                    text: "Eine installierte Version konnte nicht gefunden werden.",
                    caption: ProductName,
                    buttons: MessageBoxButtons.OK,
                    icon: MessageBoxIcon.Error);

                return;
            }

            Process.Start(fi.FullName);
        }

        /// <summary>
        /// Reports 25, 50, 75 and 100 percent as it goes and reports success only by returning;
        /// every failure leaves as an exception.
        /// </summary>
        private void checkUrl(BackgroundWorker worker)
        {
            worker.ReportProgress(25, "checking for updates...");
            try
            {
                // WebRequest.Create yields an HttpWebRequest only for http and https URLs; other
                // schemes fail this pattern match and reach the throw.
                if (!(WebRequest.Create(Url) is HttpWebRequest myHttpWebRequest))
                    throw new Exception("Can not create web request.");

                myHttpWebRequest.Method = "HEAD"; // Set the Method property of the request to HEAD.

                worker.ReportProgress(50, "checking for updates...");
                // GetResponse throws a WebException for error statuses such as 404 or 500, so
                // those reach the catch directly; the status check below covers other non-200
                // answers.
                if (!(myHttpWebRequest.GetResponse() is HttpWebResponse response))
                    throw new Exception("Can not get web response.");

                // StatusCode is read before Close, which disposes the response; closing frees the
                // connection.
                var statusCode = response.StatusCode;
                response.Close();

                worker.ReportProgress(75, "checking for updates...");
                if (statusCode != HttpStatusCode.OK)
                    throw new Exception("Web response is not OK.");

                worker.ReportProgress(100, "checking for updates...");
            }
            catch (Exception e)
            {
                // This also wraps the exceptions thrown above, so a non-200 answer surfaces as
                // "Error while checking URL: Web response is not OK.", with the original exception
                // kept as the inner exception.
                throw new Exception("Error while checking URL: " + e.Message, e);
            }
        }
    }
}
