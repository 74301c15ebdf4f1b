/*
 * Runs the media server once, blocking until it listens, and sets GALVIREN_SERVER to its address
 * on every EnsureStarted call. DataFolder is only set after the first of those calls.
 */
using System;
using System.IO;
using System.Linq;
using GalviRen.MediaService;

namespace GalviRen.Tests
{
    /// <summary>
    /// Starts the stand-in web service once per test run, on a free loopback port, over a temp copy of its sample data.
    /// </summary>
    public static class TestService
    {
        static readonly Lazy<string> root = new Lazy<string>(Start);

        public static string DataFolder { get; private set; }

        public static string EnsureStarted()
        {
            Environment.SetEnvironmentVariable("GALVIREN_SERVER", root.Value);
            return root.Value;
        }

        static string Start()
        {
            var sample = Path.Combine(AppContext.BaseDirectory, "sample-data");
            DataFolder = Path.Combine(Path.GetTempPath(), "galviren-service-" + Guid.NewGuid());
            foreach (var file in Directory.GetFiles(sample, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(DataFolder, Path.GetRelativePath(sample, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            // Port 0 lets the OS pick a free port. Urls shows the bound address only once
            // StartAsync has finished.
            var app = MediaServer.Create(new[] { "--urls", "http://127.0.0.1:0", DataFolder });
            app.StartAsync().GetAwaiter().GetResult();
            return app.Urls.First() + "/appmanager";
        }
    }
}
