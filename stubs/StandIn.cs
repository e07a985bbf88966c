// Stand-in for the Android device behind Xamarin.Android's Mono.Android; not part of Android. See README.md.
// Device is the stand-in's screen, speaker and status bar: every line it shows is printed and kept.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;

namespace StandIn
{
    public static class Device
    {
        private static readonly List<string> lines = new List<string>();

        public static string[] Lines { get { lock (lines) { return lines.ToArray(); } } }

        public static void Show(string line)
        {
            lock (lines) { lines.Add(line); }
            Console.WriteLine(line);
        }

        public static void Clear() { lock (lines) { lines.Clear(); } }

        /// <summary>Waits up to timeoutMs for a shown line that matches.</summary>
        public static bool WaitFor(Func<string, bool> match, int timeoutMs)
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (!Lines.Any(match))
            {
                if (DateTime.UtcNow > end) return false;
                Thread.Sleep(20);
            }
            return true;
        }
    }

    /// <summary>The running app's AndroidManifest.xml, which its build copies beside it.</summary>
    internal static class Manifest
    {
        private static readonly XNamespace android = "http://schemas.android.com/apk/res/android";
        internal static readonly string Path = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AndroidManifest.xml");
        private static readonly XElement root = File.Exists(Path) ? XDocument.Load(Path).Root : new XElement("manifest");

        internal static string Package { get { return (string)root.Attribute("package") ?? string.Empty; } }
        internal static int VersionCode { get { return (int?)root.Attribute(android + "versionCode") ?? 0; } }
        internal static string VersionName { get { return (string)root.Attribute(android + "versionName") ?? string.Empty; } }
        internal static string Application(string name)
        {
            XElement app = root.Element("application");
            return app == null ? null : (string)app.Attribute(android + name);
        }
    }
}
