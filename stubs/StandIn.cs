// Stand-in, not the real program: plays the client application and the updater obdeTor.exe
// that the stand-in config server's zips carry. It only records, in started.log beside
// itself, that it was started and with which args.
using System;
using System.IO;
using System.Reflection;

static class StandIn
{
    static void Main(string[] args)
    {
        string exe = Assembly.GetExecutingAssembly().Location;
        File.AppendAllText(Path.Combine(Path.GetDirectoryName(exe), "started.log"),
            Path.GetFileName(exe) + " started with args: " + string.Join(" ", args) + Environment.NewLine);
    }
}
