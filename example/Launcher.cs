// The library's example: a launcher's part and no more. It reads app.properties beside it, fetches
// the application config from the server that file names, then installs and starts the updater,
// or installs and starts the client, or starts the installed client, handing it its own args.
using System;
using System.Windows.Forms;
using UpdaterUtils;

static class Launcher
{
    [STAThread]
    static void Main(string[] args)
    {
        Utils.GetAppConfigFile();
        Utils.Test = Utils.AppProperties["test"];
        Utils.Production = Utils.AppProperties["production"];
        Utils.SetConfig(Utils.AppProperties["environment"]);

        var config = Utils.Config;
        var appArgs = string.Join(" ", args);
        var form = new Form { Text = "Launcher" };
        form.Controls.Add(new ProgressBar { Name = "pgb", Dock = DockStyle.Bottom });
        form.Shown += (s, e) =>
        {
            if (Differs("CurrentUpdaterVersion", config.Updaterversion))
                DownloadFile.StartDownloadUpdater(form, config.Updaterurl, config.Updaterversion, config.Registryname);
            else if (Differs("CurrentVersion", config.Version))
                DownloadFile.StartDownloadClient(form, config.Version, appArgs);
            else
                Utils.OpenApp((AppDomain.CurrentDomain.BaseDirectory + "/application/" + config.Clientexename).Split('/'), appArgs, form, true);
        };
        Application.Run(form);
    }

    // A version not yet recorded counts as differing.
    static bool Differs(string key, string latest)
    {
        var recorded = VersionChecker.GetAppVersion(key, Utils.Config.Registryname);
        return recorded == null || VersionChecker.CanUpdate(recorded, latest, out _);
    }
}
