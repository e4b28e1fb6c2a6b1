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
        private static readonly string Home = AppDomain.CurrentDomain.BaseDirectory;

        public ConfigServerTests()
        {
            Utils.Test = "http://127.0.0.1:8765/i2infoApi/I2Info.ashx";
            Utils.SetConfig(Utils.TestEnv);
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Classes\" + Utils.Config.Registryname, false);
            Registry.CurrentUser.CreateSubKey(@"Software\Classes\" + Utils.Config.Registryname).Dispose();
        }

        [Fact]
        public void SetConfigReadsTheApplicationConfigFromTheServer()
        {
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
            if (Directory.Exists(application)) Directory.Delete(application, true);

            Assert.True(RunForm(form => DownloadFile.StartDownloadClient(form, Utils.Config.Version, "user=demo")));
            Assert.Equal("1.0.2", VersionChecker.GetAppVersion("CurrentVersion", Utils.Config.Registryname));
            Assert.False(File.Exists(Path.Combine(Home, "i2info.zip")));
            Assert.Equal("i2info.exe started with args: user=demo", StartedLog(application).Trim());
        }

        [Fact]
        public void StartDownloadUpdaterInstallsRecordsAndStartsTheUpdater()
        {
            File.Delete(Path.Combine(Home, "obdeTor.exe"));
            File.Delete(Path.Combine(Home, "started.log"));

            Assert.True(RunForm(form => DownloadFile.StartDownloadUpdater(form, Utils.Config.Updaterurl, Utils.Config.Updaterversion, Utils.Config.Registryname)));
            Assert.Equal("1.0.1", VersionChecker.GetAppVersion("CurrentUpdaterVersion", Utils.Config.Registryname));
            Assert.False(File.Exists(Path.Combine(Home, "Installer", "updater.zip")));
            Assert.Equal("obdeTor.exe started with args:", StartedLog(Home).Trim());
        }

        [Fact]
        public void OpenAppDownloadsAMissingClientAndStartsAnInstalledOneAtOnce()
        {
            var application = Path.Combine(Home, "application");
            if (Directory.Exists(application)) Directory.Delete(application, true);
            var pieces = (Home + "/application/" + Utils.Config.Clientexename).Split('/');

            Assert.True(RunForm(form => Utils.OpenApp(pieces, "user=demo", form, true)));
            Assert.Equal("i2info.exe started with args: user=demo", StartedLog(application).Trim());

            VersionChecker.SetSetting("0", "CurrentVersion", Utils.Config.Registryname);
            Assert.True(RunForm(form => Utils.OpenApp(pieces, "user=again", form, true)));
            Assert.EndsWith("i2info.exe started with args: user=again", StartedLog(application, 2).Trim());
            Assert.Equal("0", VersionChecker.GetAppVersion("CurrentVersion", Utils.Config.Registryname));
        }

        // Shows a launcher's form holding "pgb" and calls the job once it shows; false when the form was not closed in time.
        private static bool RunForm(Action<Form> job)
        {
            var form = new Form();
            form.Controls.Add(new ProgressBar { Name = "pgb" });
            form.Shown += (s, e) => job(form);
            var timedOut = false;
            using (var timer = new System.Windows.Forms.Timer { Interval = 10000, Enabled = true })
            {
                timer.Tick += (s, e) => { timedOut = true; Application.OpenForms.Cast<Form>().ToList().ForEach(open => open.Close()); };
                Application.Run(form);
            }
            return !timedOut;
        }

        // The stand-in program appends a line to started.log beside itself once it has started.
        private static string StartedLog(string folder, int lines = 1)
        {
            var log = Path.Combine(folder, "started.log");
            for (var i = 0; i < 100 && (!File.Exists(log) || File.ReadAllLines(log).Length < lines); i++)
                Thread.Sleep(100);
            return File.ReadAllText(log);
        }
    }
}
