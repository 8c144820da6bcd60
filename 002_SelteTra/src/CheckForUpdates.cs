/*
 * Downloads update information from a web location and drives a progress dialog through an add-in
 * version check or an assessment revision update. CheckVersion and CheckRevisions each start a
 * worker thread that downloads a file, and then block in the modal progress dialog; results and
 * errors come back through callbacks posted on the AsyncDispatcher. For revisions, the caller's
 * GetNewRevisions filter chooses which parsed revisions to apply. Pressing OK then runs
 * applyRevisionAsync, which downloads one revision workbook at a time, hands it to the
 * ApplyRevision handler, and repeats until the queue is empty before raising
 * ApplyRevisionsCompleted. A shared cancel flag, set when the dialog ends without OK or on
 * Dispose, stops the later steps.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;

namespace SelteTra
{
    #region Check For Updates
    class CheckForUpdates
    {
        /// <summary>
        /// Shared by the worker threads and the calling thread. It is set when the dialog ends
        /// without OK, by Dispose or by the finalizer, and is checked before each posted step.
        /// </summary>
        private bool cancel = false;
        private AsyncDispatcher asyncDispatcher = null;
        private IProgressInfo progressInfo = null;
        /// <summary>
        /// Every line of PlaybookRevisions.csv that Revision.Parse accepted. It is replaced on each
        /// CheckRevisions run.
        /// </summary>
        private List<Revision> revisions = null;
        /// <summary>
        /// Built from the result of GetNewRevisions. applyRevisionAsync dequeues one entry per
        /// download.
        /// </summary>
        private Queue<Revision> revisionsToApply = null;
        /// <summary>
        /// Row number kept from the first ApplyRevision result above zero. It is reset to 0 when a
        /// new queue is offered.
        /// </summary>
        private int newRows = 0;
        /// <summary>
        /// File names are appended to this by plain string concatenation in downloadData and
        /// downloadFile.
        /// </summary>
        private string baseAddress = "https://updates.example/wp-content/downloadable-assets/playbooks/";
        /// <summary>
        /// Maps all parsed revisions to the ones still to apply. If it is unset or returns null,
        /// the queue is empty and the user is told they have the latest version.
        /// </summary>
        public Func<List<Revision>, List<Revision>> GetNewRevisions = null;
        public event Action<object, Version> AddinVersionReceived;
        /// <summary>
        /// The handler receives the downloaded revision with SourceFile set. It returns a row
        /// number that feeds newRows.
        /// </summary>
        public event Func<object, Revision, int> ApplyRevision;
        public event Action<object, int> ApplyRevisionsCompleted;

        public CheckForUpdates(IProgressInfo progressInfo)
        {
            this.progressInfo = progressInfo;
            asyncDispatcher = new AsyncDispatcher();
            // The add-in's configuration file (SelteTra.dll.config) may point the update site
            // elsewhere: appSettings "UpdateBaseAddress", ending with '/'.
            var setting = ConfigurationManager.OpenExeConfiguration(GetType().Assembly.Location)
                .AppSettings.Settings["UpdateBaseAddress"];
            // A missing or empty setting keeps the built-in address.
            if (!string.IsNullOrEmpty(setting?.Value))
                baseAddress = setting.Value;
            // Process-wide setting: allows TLS 1.0, 1.1 and 1.2 for every
            // ServicePointManager-based request, and replaces any protocols set earlier.
            ServicePointManager.SecurityProtocol
                    = SecurityProtocolType.Tls
                    | SecurityProtocolType.Tls11
                    | SecurityProtocolType.Tls12;
        }

        ~CheckForUpdates()
        {
            cancel = true;
        }

        public void Dispose()
        {
            cancel = true;
            asyncDispatcher.Dispose();
        }

        /// <summary>
        /// Downloads the whole file into memory and passes it to action as a stream. Any exception,
        /// whether from the download or from action, goes to doError and is not rethrown. The
        /// action is never called on failure.
        /// </summary>
        private void downloadData(string url, string fileName, Action<Stream> action)
        {
            Log.AddMessage("Download data: " + url + fileName, false);
            using (var webClient = new WebClient())
            {
                try
                {
                    var data = webClient.DownloadData(url + fileName);
                    if (data != null)
                    {
                        using (var ms = new MemoryStream(data))
                        {
                            action(ms);
                        }
                    }
                }
                catch (Exception e)
                {
                    doError(e);
                }
            }
        }

        /// <summary>
        /// Deletes any existing file at the target, then downloads over it. Returns true only when
        /// the file was saved; any failure is reported through doError and returns false.
        /// </summary>
        private bool downloadFile(string url, string fileName, string copyTo)
        {
            using (var webClient = new WebClient())
            {
                try
                {
                    if (!Directory.Exists(copyTo))
                        Directory.CreateDirectory(copyTo);
                    string savePath = getSavePath(copyTo, fileName);
                    if (File.Exists(savePath))
                        File.Delete(savePath);
                    webClient.DownloadFile(url + fileName.Trim('\xFEFF'), savePath);
                    return true;
                }
                catch (Exception e)
                {
                    doError(e);
                }
            }
            return false;
        }

        /// <summary>
        /// Resolves fileName inside folder, with an empty folder meaning the current directory. It
        /// throws if the result falls outside the folder. Example: folder C:\t with name ..\x.xlsx
        /// resolves to C:\x.xlsx, which does not start with C:\t\ and is rejected.
        /// </summary>
        private static string getSavePath(string folder, string fileName)
        {
            var basePath = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            var fullPath = Path.GetFullPath(Path.Combine(basePath, fileName));
            // The trailing separator stops a sibling such as C:\temp2 from passing as inside
            // C:\temp.
            var prefix = basePath.EndsWith(Path.DirectorySeparatorChar.ToString())
                ? basePath : basePath + Path.DirectorySeparatorChar;
            if (!fullPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                throw new InvalidDataException("Invalid revision file name: " + fileName);
            return fullPath;
        }

        /// <summary>
        /// On a new thread, downloads BookType_ID.xlsx from revisions/ into a temp folder and sets
        /// the revision's SourceFile. It then posts handler with the revision unless the run was
        /// cancelled. If the download fails, handler is never called and the error dialog is shown
        /// instead.
        /// </summary>
        public void GetRevisionFile(Revision revision, AsyncHandler handler)
        {
            var tempFolder = Utils.GetTempFolder("Sample Vendor Co", "Assessment Runtime Engine");

            var thread = new Thread(new ParameterizedThreadStart((data) =>
            {
                var par = data as Tuple<AsyncHandler, Revision, string>;

                string fileName =
                    string.Format("{0}_{1}.xlsx", par.Item2.BookType, par.Item2.ID);
                try
                {
                    // Checks the name before any directory is created or any download starts.
                    getSavePath(par.Item3, fileName);
                }
                catch (Exception e)
                {
                    doError(e);
                    return;
                }
                if (!downloadFile(baseAddress + "revisions/", fileName, par.Item3))
                    return;
                par.Item2.SourceFile = Path.Combine(par.Item3, fileName);

                // Checked after the download, so a cancel during a long transfer still stops the
                // chain.
                if (!cancel)
                    asyncDispatcher.PostCallback(par.Item1, par.Item2);
            }));
            thread.Start(new Tuple<AsyncHandler, Revision, string>(
                handler, revision, tempFolder));
        }

        /// <summary>
        /// Logs the error, then posts a callback that switches the dialog to an error state with an
        /// OK button and appends the exception message.
        /// </summary>
        private void doError(Exception error)
        {
            Log.AddMessage("Error: " + error.Message, false);

            asyncDispatcher.PostCallback(new AsyncHandler((p) =>
            {
                var e = p as Exception;
                progressInfo?.SetTitle("Error.");
                progressInfo?.SetProgess(false);
                progressInfo?.SetButtonsMode("ok");
                progressInfo?.SetMessage(e != null
                    ? "An error occured while getting new updates.\r\n" +
                        "Please try again later or contact your administrator to correct this issue.\r\n" +
                            e.Message
                    : "An error occured while getting new updates.\r\n" +
                        "Please try again later or contact your administrator to correct this issue.");
            }), error);
        }

        /// <summary>
        /// Starts the download of AddinVersion.txt on a worker thread, then blocks in ShowDialog,
        /// which the worker updates.
        /// </summary>
        public void CheckVersion()
        {
            var thread = new Thread(new ThreadStart(() =>
            {
                Thread.Sleep(10);
                progressInfo?.SetButtonsMode("cancel");
                downloadData(baseAddress,
                    "AddinVersion.txt", (ms) =>
                {
                    checkVersion(ms);
                });
            }));
            thread.Start();

            if (progressInfo != null)
            {
                // Cleared before the dialog opens, so a cancel left from an earlier run does not
                // stop this one. Any result other than OK sets it, and the worker skips its later
                // steps.
                cancel = false;
                if (progressInfo.ShowDialog(
                        "Check for a new Assessment Runtime Engine version.",
                        "Getting Assessment Runtime Engine version info ...") != DialogResult.OK)
                    cancel = true;
            }
        }

        /// <summary>
        /// Reads the whole stream as text and parses it as a Version. On success it switches the
        /// dialog to OK and posts AddinVersionReceived, then returns true. Example: "1.2.3\r\n"
        /// trims to 1.2.3 and succeeds, while "v1.2" fails and is reported as an error.
        /// </summary>
        private bool checkVersion(Stream ms)
        {
            var ret = false;

            if (cancel) return ret;

            var sr = new StreamReader(ms);
            var ver = sr.ReadToEnd();

            try
            {
                if (!string.IsNullOrEmpty(ver))
                {
                    Version version = null;
                    // Checked again because the dialog may have been cancelled while the file was
                    // being read.
                    if (!cancel && Version.TryParse(ver.Trim(), out version))
                    {
                        progressInfo?.SetButtonsMode("ok");
                        progressInfo?.SetProgess(false);
                        ret = true;

                        asyncDispatcher.PostCallback(new AsyncHandler((param) =>
                        {
                            AddinVersionReceived?.Invoke(this, param as Version);
                        }), version);
                    }
                }
            }
            finally
            {
                sr.Dispose();
            }

            // An empty or unreadable version file is reported like a failed download.
            if (!ret && !cancel)
                doError(new InvalidDataException("No version found in AddinVersion.txt."));

            return ret;
        }

        /// <summary>
        /// Works like CheckVersion, but downloads and parses PlaybookRevisions.csv, then offers the
        /// new revisions in the dialog.
        /// </summary>
        public void CheckRevisions()
        {
            var thread = new Thread(new ThreadStart(() =>
            {
                Thread.Sleep(10);
                progressInfo?.SetButtonsMode("cancel");
                downloadData(baseAddress,
                    "PlaybookRevisions.csv", (ms) =>
                    {
                        var sr = new StreamReader(ms);
                        revisions = new List<Revision>();

                        string line = null;
                        try
                        {
                            // Stops reading early when cancelled. Lines for which Revision.Parse
                            // returns null are skipped.
                            while (!cancel && (line = sr.ReadLine()) != null)
                            {
                                var rev = Revision.Parse(line);
                                if (rev != null)
                                    revisions.Add(rev);
                            }

                            // The posted callback picks one of three outcomes. If some parsed
                            // revisions are new, it offers OK and Cancel with the update as the
                            // next action. If all are old, it reports the latest version. If
                            // nothing parsed, it reports that no revisions info was found.
                            if (!cancel)
                                asyncDispatcher.PostCallback(new AsyncHandler((p) =>
                                {
                                    progressInfo?.SetProgess(false);
                                    if (revisions != null && revisions.Count > 0)
                                    {
                                        var newRevisions = GetNewRevisions?.Invoke(revisions);
                                        // A null result from the filter becomes an empty queue.
                                        revisionsToApply = new Queue<Revision>(newRevisions ?? new List<Revision>());
                                        if (revisionsToApply != null && revisionsToApply.Count > 0)
                                        {
                                            // Reset so that the row reported at the end comes from
                                            // this run's revisions.
                                            newRows = 0;
                                            progressInfo?.SetButtonsMode("ok-cancel");
                                            progressInfo?.SetProgess(false);
                                            progressInfo?.SetMessage("A new version of this Assessment is available.\r\n" +
                                                "Click 'OK' to download and append the update to this Assessment.");
                                            // Pressing OK now starts applying the revisions
                                            // instead of closing the dialog.
                                            progressInfo?.SetNextAction(new Action(() =>
                                            {
                                                applyRevisionAsync();
                                            }));
                                        }
                                        else
                                        {
                                            progressInfo?.SetMessage("You are using the latest version of this Assessment.");
                                            progressInfo?.SetButtonsMode("ok");
                                            progressInfo?.SetNextAction(new Action(() =>
                                            {
                                                progressInfo?.Close(DialogResult.OK);
                                            }));
                                        }
                                    }
                                    else
                                    {
                                        progressInfo?.SetMessage("No revisions info detected.");
                                        progressInfo?.SetButtonsMode("ok");
                                        progressInfo?.SetNextAction(new Action(() =>
                                        {
                                            progressInfo?.Close(DialogResult.OK);
                                        }));
                                    }
                                }), null, 100);
                        }
                        finally
                        {
                            sr.Dispose();
                        }
                    });
            }));
            thread.Start();

            if (progressInfo != null)
            {
                cancel = false;
                if (progressInfo.ShowDialog(
                        "Check for a new Assessment revision.",
                        "Getting assessment revisions info ...") != DialogResult.OK)
                    cancel = true;
            }
        }

        /// <summary>
        /// Dequeues one revision, downloads it, and recurses only from the download callback.
        /// Revisions are therefore applied one at a time, in list order. When cancel is set and
        /// items remain, neither branch runs and the chain stops.
        /// </summary>
        private void applyRevisionAsync()
        {
            if (!cancel && revisionsToApply != null && revisionsToApply.Count > 0)
            {
                var rev = revisionsToApply.Dequeue();
                progressInfo?.SetButtonsMode("cancel");
                progressInfo?.SetProgess(true);
                progressInfo?.SetMessage(
                    $"Updating {rev.BookType}\r\nrevision: {rev.ID} from {rev.Date.ToShortDateString()}");

                // If the download fails, this callback never runs, so the chain ends at the error
                // dialog.
                GetRevisionFile(rev, new AsyncHandler((r) =>
                {
                    if (null != ApplyRevision)
                    {
                        progressInfo?.SetAlwaysActive(true);
                        var newRow = ApplyRevision(this, r as Revision);
                        // Only the first result above zero is kept. Example: handlers returning 0,
                        // then 120, then 150 leave newRows at 120.
                        if (newRows <= 0)
                        {
                            newRows = newRow;
                        }
                        progressInfo?.SetAlwaysActive(false);
                    }
                    applyRevisionAsync();
                }));
            }
            else if (revisionsToApply == null || revisionsToApply.Count == 0)
            {
                progressInfo?.SetProgess(false);
                progressInfo?.SetButtonsMode("ok");
                progressInfo?.SetMessage(
                    $"This Assessment successfully updated.\r\n" +
                    $"New rows were added starting {newRows}th row.");
                // With no next action left, OK only closes the dialog.
                progressInfo?.SetNextAction(null);

                // Completion is posted after the final message is set, and passes the first new
                // row.
                asyncDispatcher.PostCallback(new AsyncHandler((p) =>
                {
                    ApplyRevisionsCompleted?.Invoke(this, newRows);
                }));
            }
        }
    }
    #endregion
}
