/*
 * Starts the desktop app as a single instance per profile, or runs a headless install health check
 * when given that flag with a marker path. Main first works out where it runs from. In a versioned
 * install slot it checks installation.json and active.ini against its own folder and version;
 * otherwise it falls back to per-user folders under local app data. A named mutex makes the first
 * process the owner. Later processes only set named events, which the owner relays onto the UI
 * dispatcher. A startup marker accepted in Main is written by ConfirmInstalledStartup when that is
 * called, and only once.
 */
using System;
using System.Reflection;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Markup;
using System.Diagnostics;
using System.Web.Script.Serialization;
using System.Collections.Generic;
using Microsoft.Win32;

namespace SyvaVel
{
    internal static class Entry
    {
        internal const string Version = "1.1.2", NumericVersion = "1.1.2";
        private static string startupMarker;
        /// <summary>
        /// Matches slot folder names such as "1.1.2-0123456789ab", with an optional "-" plus 8 more
        /// hex digits; uppercase hex does not match.
        /// </summary>
        private static readonly Regex Slot = new Regex(@"^\d+\.\d+\.\d+-[0-9a-f]{12}(?:-[0-9a-f]{8})?$");

        /// <summary>
        /// Returns the value after the first occurrence of the flag, or null if the flag is absent
        /// or is the last argument; for example ["--profile"] gives null.
        /// </summary>
        static string Option(string[] args, string name)
        {
            int index = Array.IndexOf(args, name);
            return index < 0 || index + 1 >= args.Length ? null : args[index + 1];
        }

        /// <summary>
        /// Accepts a path only if its full form sits directly in folder (case-insensitive) and its
        /// name is prefix plus 32 lowercase hex digits plus ".json"; anything else, including null
        /// or empty, yields null.
        /// </summary>
        static string Marker(string path, string folder, string prefix)
        {
            if (string.IsNullOrEmpty(path)) return null;
            string full = Path.GetFullPath(path);
            return string.Equals(Path.GetDirectoryName(full), folder, StringComparison.OrdinalIgnoreCase)
                && Regex.IsMatch(Path.GetFileName(full), "^" + prefix + "[0-9a-f]{32}\\.json$")
                ? full
                : null;
        }

        static void WriteMarker(string path, string json)
        {
            // Writes to a unique temp sibling and then moves it into place; File.Move throws if
            // the target already exists, so a marker is never overwritten, and the finally removes
            // the temp file when the write or move failed.
            string next = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
            try
            {
                File.WriteAllText(next, json, new UTF8Encoding(false));
                File.Move(next, path);
            }
            finally { if (File.Exists(next)) File.Delete(next); }
        }

        /// <summary>
        /// Returns 2 when the marker path is rejected, 1 when the engine check fails or times out,
        /// and 0 once the marker is written.
        /// </summary>
        static int CheckInstall(string path)
        {
            string app = Path.GetDirectoryName(typeof(Entry).Assembly.Location);
            string marker = Marker(path, app, "install-health-");
            if (marker == null) return 2;
            // Runs the bundled engine with its own health flag, with no window, and gives it up to
            // 20 seconds before killing it.
            Process process = Process.Start(new ProcessStartInfo(Path.Combine(app, "DesktopEngine", "DesktopEngine.exe"), "--install-health") { UseShellExecute = false, CreateNoWindow = true });
            try
            {
                if (!process.WaitForExit(20000)) { process.Kill(); return 1; }
                if (process.ExitCode != 0) return 1;
            }
            finally { if (process != null) process.Dispose(); }
            // Loading the styles and the logo art exercises the app's resources before the marker
            // reports ok.
            Application application = new Application();
            LoadStyles(application);
            ArtCatalog.Get("logo");
            WriteMarker(marker, "{\"ok\":true,\"version\":\"" + Version + "\"}");
            return 0;
        }

        internal static void ConfirmInstalledStartup()
        {
            // Checking for null and clearing afterwards means the ready marker is written at most
            // once per process.
            if (startupMarker == null) return;
            WriteMarker(startupMarker, "{\"ready\":true,\"version\":\"" + Version + "\"}");
            startupMarker = null;
        }

        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length == 2 && args[0] == "--install-health")
            {
                // Any exception during the health check becomes exit code 1.
                try { return CheckInstall(args[1]); } catch (Exception) { return 1; }
            }
            bool selfStarted = Array.Exists(args, arg => string.Equals(arg, "--autostart", StringComparison.OrdinalIgnoreCase));
            string instance = "Local\\Dralavex.DesktopStudio.1.1.2.2", earlierFolder = null, profileFolder = null;
            var info = new DirectoryInfo(Path.GetDirectoryName(typeof(Entry).Assembly.Location));
            // Install mode applies only when the executable's folder is named like a slot and sits
            // inside a folder named "versions".
            bool exactInstall = info.Parent != null && info.Parent.Name == "versions" && Slot.IsMatch(info.Name);
            if (exactInstall)
            {
                DirectoryInfo install = info.Parent.Parent;
                var meta = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(File.ReadAllText(Path.Combine(install.FullName, "installation.json")));
                // Exits with 2 unless installation.json names this slot as active and records this
                // exact version.
                if ((string)meta["active"] != info.Name || (string)meta["version"] != Version) return 2;
                profileFolder = Path.GetFullPath((string)meta["profile"]);
                string requestedProfile = Option(args, "--profile");
                // An explicit --profile is allowed only if it resolves to the recorded profile
                // folder.
                if (requestedProfile != null && !string.Equals(Path.GetFullPath(requestedProfile), profileFolder, StringComparison.OrdinalIgnoreCase)) return 2;
                string profileLine = Array.Find(File.ReadAllLines(Path.Combine(install.FullName, "active.ini")), line => line.StartsWith("profileWindow=Dralavex.Profile.", StringComparison.Ordinal));
                if (profileLine == null || !Regex.IsMatch(profileLine, @"^profileWindow=Dralavex\.Profile\.[0-9a-f]{20}$")) return 2;
                // The mutex and event names come from the last 20 hex digits of the profileWindow
                // line, so each profile gets its own instance.
                instance = "Local\\PogodaDesktopPrototype" + profileLine.Substring(profileLine.Length - 20);
                startupMarker = Marker(Option(args, "--install-ack"), Path.Combine(install.FullName, "transactions"), "startup-");
                // If --install-ack is given but its value is missing or fails the Marker checks,
                // startup aborts with 2.
                if (Array.IndexOf(args, "--install-ack") >= 0 && startupMarker == null) return 2;
            }
            else
            {
                string root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SyvaVel");
                earlierFolder = Path.Combine(root, "DesktopStudio");
                // Uses the older DesktopStudio folder only if its preferences.xml exists,
                // otherwise Interface-1.1.2; the profile folder is always DesktopStudio-r2.
                if (!File.Exists(Path.Combine(earlierFolder, "preferences.xml"))) earlierFolder = Path.Combine(root, "Interface-1.1.2");
                profileFolder = Path.Combine(root, "DesktopStudio-r2");
            }
            string desktopAction = Option(args, "--desktop-action");
            bool updatesOpen = Array.IndexOf(args, "--updates") >= 0;
            bool created;
            // created tells whether this process owns the mutex; the three auto-reset events share
            // the instance prefix so that later processes can signal the owner.
            using (var once = new Mutex(true, instance, out created))
            using (var show = new EventWaitHandle(false, EventResetMode.AutoReset, instance + ".Show"))
            using (var shovel = new EventWaitHandle(false, EventResetMode.AutoReset, instance + ".Shovel"))
            using (var plow = new EventWaitHandle(false, EventResetMode.AutoReset, instance + ".Plow"))
            {
                if (!created)
                {
                    // A second process forwards "shovel" or "snowplow"; any other launch asks the
                    // owner to show itself, unless it is an autostart, which sets nothing.
                    if (desktopAction == "shovel") shovel.Set(); else if (desktopAction == "snowplow") plow.Set(); else if (!selfStarted) show.Set();
                    return 0;
                }
                // Explicit shutdown keeps the process alive while the window is hidden, for
                // example in the tray.
                Application app = new Application { ShutdownMode = ShutdownMode.OnExplicitShutdown };
                try
                {
                    LoadStyles(app);
                    var profile = new Profile(profileFolder, earlierFolder);
                    var window = new MainWindow(profile, true);
                    app.MainWindow = window;
                    // Each event is waited on repeatedly by the thread pool with no timeout, and
                    // its action is posted to the dispatcher unless shutdown has begun.
                    Func<EventWaitHandle, Action, RegisteredWaitHandle> wire = (signal, run) =>
                        ThreadPool.RegisterWaitForSingleObject(signal, (_, timeout) => { if (!app.Dispatcher.HasShutdownStarted) app.Dispatcher.BeginInvoke(run); }, null, -1, false);
                    var commands = new[] { wire(show, window.ShowFromTray), wire(shovel, () => window.FromDesktopMenu("shovel")), wire(plow, () => window.FromDesktopMenu("snowplow")) };
                    // The finally unregisters the waits before releasing the window, so a late
                    // signal cannot reach a released window.
                    try
                    {
                        if (updatesOpen) window.OpenSettings("app");
                        if (exactInstall && Array.IndexOf(args, "--paused") < 0) window.StartOnReady();
                        if (desktopAction != null) window.FromDesktopMenu(desktopAction);
                        // Autostart and desktop-action launches run without showing the window; a
                        // plain launch shows it through Run(window).
                        if (selfStarted || desktopAction != null) { window.StartFromWindows(); app.Run(); }
                        else app.Run(window);
                    }
                    finally { foreach (RegisteredWaitHandle command in commands) command.Unregister(null); window.Release(); }
                }
                catch (Exception problem)
                {
                    // No dialog is shown while a startup marker is pending; in that case exit code
                    // 1 is the only report.
                    if (startupMarker == null) MessageBox.Show(problem.GetBaseException().Message, "Dralavex", MessageBoxButton.OK, MessageBoxImage.Error);
                    return 1;
                }
                finally { once.ReleaseMutex(); }
            }
            return 0;
        }

        internal static void LoadStyles(Application app)
        {
            // Sets the StudioFace resource and enables WinForms visual styles before merging
            // Styles.xaml from the embedded resource.
            app.Resources["StudioFace"] = TypeScale.Face;
            System.Windows.Forms.Application.EnableVisualStyles();
            using (Stream stream = typeof(Entry).Assembly.GetManifestResourceStream("SyvaVel.Styles.xaml"))
                app.Resources.MergedDictionaries.Add((ResourceDictionary)XamlReader.Load(stream));
        }
    }
}
