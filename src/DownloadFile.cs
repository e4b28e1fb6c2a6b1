/*
 * Downloads a zip archive with WebClient, shows progress in the form's progress bar, and when the
 * download ends unpacks the archive, saves the new version in the current user's registry and
 * starts the unpacked program. Each public Start method attaches a completion handler and the
 * shared progress handler before calling DownloadFileAsync, so the handlers run only after the
 * transfer ends. The client path reads its URL, zip name, executable name and registry key from
 * Utils.Config, so that must be loaded first. The updater path takes these values as arguments and
 * always extracts into the base directory.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip;

namespace UpdaterUtils
{
    // This class downloads the updater and the client application
    public static class DownloadFile
    {
        /// <summary>
        /// Needs a ProgressBar named "pgb" placed directly on the form: First throws if no such
        /// control exists, and the cast throws if the control has another type.
        /// </summary>
        public static void StartDownloadClient(Form form, string version, string appArgs)
        {
            // The |= keeps any protocols that are already enabled, and the setting applies to the
            // whole process.
            ServicePointManager.SecurityProtocol |=  SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
          WebClient client = new WebClient();
          ProgressBar progressBar = (ProgressBar)form.Controls.Find("pgb", false).First();
          // The handler reads the zip name from Utils.Config again, so it points at the saved file
          // only while Config.Clienturl stays the same.
          client.DownloadFileCompleted += (x,y) => DownloadComplete(form, Utils.Config.Clientzipname, version, appArgs, y.Error);
          client.DownloadProgressChanged += (x,y) => DownloadProgress(y, progressBar);
          // The file is saved under the last segment of Clienturl, for example
          // ".../files/client.zip" becomes client.zip in the base directory.
          client.DownloadFileAsync(new Uri(Utils.Config.Clienturl), AppDomain.CurrentDomain.BaseDirectory + "/" + Utils.Config.Clientzipname);
        }

        private static void DownloadComplete(Form form, string fileName, string version, string appArgs, Exception error)
        {
          string path = AppDomain.CurrentDomain.BaseDirectory + "/" + fileName;
          FileInfo fileInfo = new FileInfo(path);
          // If no file was written, the method returns without a message and the application keeps
          // running.
          if (!fileInfo.Exists)
            return;
          if (error == null && fileInfo.Length > 0L)
          {
            FastZip fastZip = new FastZip();
            fastZip.ExtractZip(path, AppDomain.CurrentDomain.BaseDirectory + "/application", null);
            // The version is stored only if the registry key named by Registryname already exists,
            // because SetSetting never creates it.
            VersionChecker.SetSetting(version, "CurrentVersion", Utils.Config.Registryname);
            // dl is false, so a missing executable shows a message and does not start another
            // download; OpenApp closes the form in both cases.
            Utils.OpenApp((AppDomain.CurrentDomain.BaseDirectory + "/application/" + Utils.Config.Clientexename).Split('/'), appArgs, form, false);
            // The zip is deleted only after the launch, so it stays on disk if extraction or
            // launch throws.
            fileInfo.Delete();
          }
          else
          {
            MessageBox.Show("Cannot find file fenriVan.");
            Application.Exit();
          }
        }

        private static void DownloadProgress(DownloadProgressChangedEventArgs args, ProgressBar progressBar)
        {
          progressBar.Value = args.ProgressPercentage;
        }

        public static void StartDownloadUpdater(Form form, string linkDownload, string version, string registryName)
        {
          if (!Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + "/Installer"))
            Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + "/Installer");
          ProgressBar progressBar = (ProgressBar)form.Controls.Find("pgb", false).First();
          WebClient webClient = new WebClient();
          webClient.DownloadFileCompleted += (x, y) => DownloadUpdaterComplete(form, version, registryName, y.Error);
          webClient.DownloadProgressChanged += (x, y) => DownloadProgress(y, progressBar);
          webClient.DownloadFileAsync(new Uri(linkDownload), AppDomain.CurrentDomain.BaseDirectory + "/Installer/updater.zip");
        }

        private static void DownloadUpdaterComplete(Form form, string version, string registryName, Exception error)
        {
          string path = AppDomain.CurrentDomain.BaseDirectory + "/Installer/updater.zip";
          FileInfo fileInfo = new FileInfo(path);
          if (!fileInfo.Exists)
            return;
          if (error == null && fileInfo.Length > 0L)
          {
            FastZip fastZip = new FastZip();
            // Unlike the client archive, this one is extracted into the base directory itself and
            // not into a subfolder.
            fastZip.ExtractZip(path, AppDomain.CurrentDomain.BaseDirectory, null);
            VersionChecker.SetSetting(version, "CurrentUpdaterVersion", registryName);
            // The zip is deleted before the new program starts, and this process then exits.
            fileInfo.Delete();
            Utils.OpenApp((AppDomain.CurrentDomain.BaseDirectory + "/obdeTor.exe").Split('/'), null, form, false);
            Application.Exit();
          }
          else
          {
            // The form is hidden first, so only the message box stays visible before the exit.
            form.Hide();
            MessageBox.Show("Cannot find file updater.");
            Application.Exit();
          }
        }
    }
}
