using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using AiBallCamera;
using Xunit;

namespace AiBall.Tests
{
    /// <summary>
    /// Five stand-in cameras on 127.0.0.1..5 port 80 and the search responder, shared by every
    /// test; the search and ad-hoc settings point at this machine before any library code runs.
    /// </summary>
    public sealed class Cameras : IDisposable
    {
        public readonly List<Camera> All = new List<Camera>();
        readonly CameraSearch _search;

        public Cameras()
        {
            Environment.SetEnvironmentVariable("AIBALL_QUERY_ADDRESS", "127.0.0.1");
            Environment.SetEnvironmentVariable("AIBALL_ADHOC_ADDRESS", "127.0.0.1");
            for (int n = 1; n <= 5; n++)
            {
                Camera camera = new Camera(n, 80);
                camera.Start();
                All.Add(camera);
            }
            _search = new CameraSearch(All);
        }

        public Camera this[int number]
        {
            get { return All[number - 1]; }
        }

        /// <summary>
        /// A fresh folder for one test's settings and recordings.
        /// </summary>
        public static string TempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "aiball-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// A fresh settings folder for one test: the program's folder under a new XDG_CONFIG_HOME,
        /// made as the installer would. Returns its preference.ini path.
        /// </summary>
        public static string SettingsFile(string program)
        {
            string home = TempDir();
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
            Directory.CreateDirectory(Path.Combine(home, program));
            return Path.Combine(home, program, "preference.ini");
        }

        public static void WaitFor(Func<bool> condition, int timeoutMs, string what)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
            while (!condition() && DateTime.Now < end) Thread.Sleep(20);
            Assert.True(condition(), what);
        }

        public void Dispose()
        {
            _search.Stop();
            foreach (Camera camera in All) camera.Stop();
        }
    }

    [CollectionDefinition("cameras")]
    public class CamerasCollection : ICollectionFixture<Cameras>
    {
    }
}
