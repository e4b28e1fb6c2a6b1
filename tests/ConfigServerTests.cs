using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using UpdaterUtils;
using Xunit;

namespace UpdaterUtils.Tests
{
    // Runs against the stand-in config server (stubs/i2info_server.py) that tests/run starts.
    public class ConfigServerTests
    {
        /// <summary>
        /// Downloads, the application folder, the updater exe and started.log are all looked for
        /// under this folder.
        /// </summary>
        private static readonly string Home = AppDomain.CurrentDomain.BaseDirectory;

        public ConfigServerTests()
        {
            // Set before SetConfig, so the config request for the test environment goes to the
            // local server.
            Utils.Test = "http://127.0.0.1:8765/i2infoApi/I2Info.ashx";
            Utils.SetConfig(Utils.TestEnv);
            // Passing false lets the first run start without the key. Versions are recorded only
            // when the key exists, so it is recreated empty, with no versions recorded.
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Classes\" + Utils.Config.Registryname, false);
            Registry.CurrentUser.CreateSubKey(@"Software\Classes\" + Utils.Config.Registryname).Dispose();
        }

        [Fact]
        public void SetConfigReadsTheApplicationConfigFromTheServer()
        {
            // These are the values the local server serves.
            Assert.Equal("1.0.2", Utils.Config.Version);
            Assert.Equal("http://127.0.0.1:8765/files/updater.zip", Utils.Config.Updaterurl);
            Assert.Equal("i2info.zip", Utils.Config.Clientzipname);
            Assert.Equal("i2info.exe", Utils.Config.Clientexename);
            Assert.Equal("i2infoMOU", Utils.Config.Registryname);
            Assert.Equal("MOU", Utils.Config.Broker);
        }

        [Fact]
        public void StartDownloadClientInstallsRecordsAndStartsTheClient()
        {
            var application = Path.Combine(Home, "application");
            // Removing the folder forces a fresh install and leaves started.log with only this
            // run's line.
            if (Directory.Exists(application)) Directory.Delete(application, true);

            // Zero means the call closed the form itself before the timer fired.
            Assert.Equal(0, RunForm(form => DownloadFile.StartDownloadClient(form, Utils.Config.Version, "user=demo")));
            Assert.Equal("1.0.2", VersionChecker.GetAppVersion("CurrentVersion", Utils.Config.Registryname));
            // The downloaded zip must be deleted once it is extracted.
            Assert.False(File.Exists(Path.Combine(Home, "i2info.zip")));
            Assert.Equal("i2info.exe started with args: user=demo", StartedLog(application).Trim());
        }

        [Fact]
        public void StartDownloadUpdaterInstallsRecordsAndStartsTheUpdater()
        {
            // File.Delete does not throw on a missing file, so a first run needs no checks.
            File.Delete(Path.Combine(Home, "obdeTor.exe"));
            File.Delete(Path.Combine(Home, "started.log"));

            Assert.Equal(0, RunForm(form => DownloadFile.StartDownloadUpdater(form, Utils.Config.Updaterurl, Utils.Config.Updaterversion, Utils.Config.Registryname)));
            Assert.Equal("1.0.1", VersionChecker.GetAppVersion("CurrentUpdaterVersion", Utils.Config.Registryname));
            Assert.False(File.Exists(Path.Combine(Home, "Installer", "updater.zip")));
            // Nothing follows the colon because the updater gets no args; Trim drops the newline.
            Assert.Equal("obdeTor.exe started with args:", StartedLog(Home).Trim());
        }

        [Fact]
        public void OpenAppDownloadsAMissingClientAndStartsAnInstalledOneAtOnce()
        {
            var application = Path.Combine(Home, "application");
            if (Directory.Exists(application)) Directory.Delete(application, true);
            var pieces = (Home + "/application/" + Utils.Config.Clientexename).Split('/');

            // With no application folder, OpenApp downloads the client first and then starts it.
            Assert.Equal(0, RunForm(form => Utils.OpenApp(pieces, "user=demo", form, true)));
            Assert.Equal("i2info.exe started with args: user=demo", StartedLog(application).Trim());

            // Recording "0" shows whether the second call downloads: a download would record the
            // server's version, so "0" surviving at the end means the installed client was started
            // at once.
            VersionChecker.SetSetting("0", "CurrentVersion", Utils.Config.Registryname);
            Assert.Equal(0, RunForm(form => Utils.OpenApp(pieces, "user=again", form, true)));
            // Waits for a second line, since the log keeps the first run's line too.
            Assert.EndsWith("i2info.exe started with args: user=again", StartedLog(application, 2).Trim());
            Assert.Equal("0", VersionChecker.GetAppVersion("CurrentVersion", Utils.Config.Registryname));
        }

        [Fact]
        public void ADownloadCutOffMidwayIsNotInstalledAndTheLauncherSaysSo()
        {
            // Left open after 10 s: the launcher's form and the message over it (under Mono, one of OpenForms).
            Utils.Config.Clienturl = "http://127.0.0.1:8765/cut/i2info.zip";
            // The cut download leaves the form open, so the timer finds two open forms and closes
            // them, and no version is recorded.
            Assert.Equal(2, RunForm(form => DownloadFile.StartDownloadClient(form, Utils.Config.Version, "user=demo")));
            Assert.Null(VersionChecker.GetAppVersion("CurrentVersion", Utils.Config.Registryname));

            Assert.Equal(2, RunForm(form => DownloadFile.StartDownloadUpdater(form, "http://127.0.0.1:8765/cut/updater.zip", Utils.Config.Updaterversion, Utils.Config.Registryname)));
            Assert.Null(VersionChecker.GetAppVersion("CurrentUpdaterVersion", Utils.Config.Registryname));
        }

        // Shows a launcher's form holding "pgb" and calls the job once it shows; returns how many forms
        // were left open after 10 s and closed then, 0 when the job closed the form in time.
        private static int RunForm(Action<Form> job)
        {
            var form = new Form();
            form.Controls.Add(new ProgressBar { Name = "pgb" });
            form.Shown += (s, e) => job(form);
            var left = 0;
            using (var timer = new System.Windows.Forms.Timer { Interval = 10000, Enabled = true })
            {
                // ToList copies OpenForms first, because closing a form removes it from the
                // collection being walked. Closing the main form ends Application.Run.
                timer.Tick += (s, e) => { left = Application.OpenForms.Count; Application.OpenForms.Cast<Form>().ToList().ForEach(open => open.Close()); };
                Application.Run(form);
            }
            // Stays 0 when the tick never fired.
            return left;
        }

        // The stand-in program appends a line to started.log beside itself once it has started.
        private static string StartedLog(string folder, int lines = 1)
        {
            var log = Path.Combine(folder, "started.log");
            // Polls up to 100 × 100 ms, about 10 s, because the started program writes its line on
            // its own schedule; if the file still does not exist, ReadAllText throws.
            for (var i = 0; i < 100 && (!File.Exists(log) || File.ReadAllLines(log).Length < lines); i++)
                Thread.Sleep(100);
            return File.ReadAllText(log);
        }
    }
}
