// STAND-IN for DesktopEngine.exe, the separate effects engine that draws on the Windows desktop.
// It is not that engine and draws nothing: it only answers Dralavex's bridge (one UTF-8 JSON object a
// line on standard input and output) with plain state, so that the program's own code can run.
// The licence stays in force: activation always refuses, nothing is owned, "startIfLicensed" starts
// nothing, and the five-minute desktop trial is granted at most once a calendar day.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;

namespace DesktopEngine
{
    internal static class Program
    {
        private const int TrialSeconds = 300;
        private static readonly JavaScriptSerializer Json = new JavaScriptSerializer();
        private static readonly object Output = new object();
        private static readonly string TrialDay = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SyvaVel", "DesktopEngine", "trial-day.txt");
        private static readonly string[] Cities =
            { "Москва", "Санкт-Петербург", "Сочи", "Мурманск", "Казань", "Новосибирск", "Екатеринбург", "Калининград" };
        /// <summary>The sets the program names, none of them owned.</summary>
        private static readonly object[] Shelf =
        {
            new { id = "base", listed = true, compatible = true, available = true, members = new[] { "red", "green", "blue" } },
            new { id = "new-year", holiday = true, listed = true, compatible = true, available = true, members = new[] { "bullfinch" } }
        };
        private static readonly Dictionary<string, object> Services = new Dictionary<string, object>
        {
            { "updateStatus", "idle" }, { "supportAllowed", false }
        };
        private static StreamWriter writer;
        private static Timer demoClock;
        private static DateTime demoStart;
        private static string mode = "off", message, storeStatus, city = "Москва", cityQuery, welcomeStep, layoutSession;
        private static bool tool, sculpt, heroesOn = true, itemsOn = true, automaticDownloads, snowHints;
        private static object[] cities;
        private static Dictionary<string, string> programs;

        private static int Main(string[] args)
        {
            if (Array.IndexOf(args, "--install-health") >= 0) return 0;
            writer = new StreamWriter(Console.OpenStandardOutput(), new UTF8Encoding(false)) { AutoFlush = true };
            var reader = new StreamReader(Console.OpenStandardInput(), new UTF8Encoding(false));
            lock (Output)
            {
                Write(new Dictionary<string, object> { { "event", "initial" } });
                WriteState();
            }
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                Dictionary<string, object> command;
                try { command = Json.Deserialize<Dictionary<string, object>>(line); }
                catch (ArgumentException) { continue; }
                lock (Output)
                {
                    Handle(command ?? new Dictionary<string, object>());
                    WriteState();
                }
            }
            return 0;
        }

        private static string Text(Dictionary<string, object> command, string key)
        {
            object value;
            return command.TryGetValue(key, out value) ? value as string : null;
        }

        private static void Handle(Dictionary<string, object> c)
        {
            string name = Text(c, "command") ?? Text(c, "cmd") ?? Text(c, "kind");
            switch (name)
            {
                case "start": Start(); break;
                case "stop": if (mode == "demo") EndDemo("Показ на рабочем столе завершён."); break;
                case "tool": if (mode != "off") { tool = !tool; sculpt = false; } break;
                case "snowball": if (mode != "off") { tool = true; sculpt = true; } break;
                case "plow": message = mode == "off" ? "Сейчас нечего убирать или уборщик уже занят." : "Готово."; break;
                case "programs": programs = RunningPrograms(); break;
                case "setSnowHints": snowHints = true.Equals(c["enabled"]); break;
                case "setStartup":
                    Services["startupAck"] = c["attempt"];
                    Services["startupStatus"] = "unavailable";
                    break;
                case "checkUpdates": case "downloadUpdate": case "installUpdate":
                    Services["updateAck"] = c["attempt"];
                    Services["updateStatus"] = "unavailable";
                    break;
                case "supportSend":
                    Services["supportRequest"] = c["request"];
                    Services["supportAck"] = c["attempt"];
                    Services["supportStatus"] = "support_license_required";
                    break;
                case "catalog": Catalog(Text(c, "op"), c.ContainsKey("value") ? c["value"] : null); break;
                case "activate":
                    storeStatus = "invalid_license";
                    message = "Проверьте ключ или подарочный код.";
                    break;
                case "download": message = "Не удалось выполнить действие. Попробуйте ещё раз."; break;
                case "search": Search(Text(c, "query") ?? ""); break;
                case "city":
                    int id = c["id"] is int ? (int)c["id"] : 0;
                    if (id >= 1 && id <= Cities.Length) city = Cities[id - 1];
                    break;
                case "welcome": welcomeStep = Text(c, "op") == "replay" ? "shovel" : null; break;
                // "configure", "startIfLicensed" (nothing is licensed) and the positions of
                // objects, none of which is owned, change nothing here.
            }
        }

        private static void Catalog(string op, object value)
        {
            if (op == "heroes_on") heroesOn = true.Equals(value);
            else if (op == "items_on") itemsOn = true.Equals(value);
            else if (op == "automatic_downloads") automaticDownloads = true.Equals(value);
            else if (op == "arrange") layoutSession = value as string;
            else if (op == "claim") message = "Не удалось выполнить действие. Попробуйте ещё раз.";
        }

        private static bool TrialUsedToday()
        {
            return File.Exists(TrialDay) && File.ReadAllText(TrialDay).Trim() == DateTime.Now.ToString("yyyy-MM-dd");
        }

        private static void Start()
        {
            if (mode != "off") return;
            if (TrialUsedToday()) { message = "Сегодняшняя проба закончилась. В окне Dralavex можно играть дальше."; return; }
            Directory.CreateDirectory(Path.GetDirectoryName(TrialDay));
            File.WriteAllText(TrialDay, DateTime.Now.ToString("yyyy-MM-dd"));
            mode = "demo";
            demoStart = DateTime.UtcNow;
            // While the demo runs, its remaining time is reported every second.
            demoClock = new Timer(delegate
            {
                lock (Output)
                {
                    if (mode != "demo") return;
                    if (Remaining() <= 0) EndDemo("Сегодняшняя проба закончилась. В окне Dralavex можно играть дальше.");
                    WriteState();
                }
            }, null, 1000, 1000);
        }

        private static int Remaining()
        {
            return Math.Max(0, TrialSeconds - (int)(DateTime.UtcNow - demoStart).TotalSeconds);
        }

        private static void EndDemo(string text)
        {
            mode = "off";
            tool = sculpt = false;
            message = text;
            demoClock.Dispose();
        }

        private static void Search(string query)
        {
            cityQuery = query;
            cities = Cities.Select((label, i) => new { id = i + 1, label })
                .Where(c => c.label.IndexOf(query.Trim(), StringComparison.OrdinalIgnoreCase) >= 0).ToArray();
            if (cities.Length == 0) message = "По этому запросу городов не найдено.";
        }

        /// <summary>Running processes by rule key ("exe:" and the file name), with their names.</summary>
        private static Dictionary<string, string> RunningPrograms()
        {
            var found = new Dictionary<string, string>();
            foreach (Process process in Process.GetProcesses())
                using (process)
                {
                    try { found["exe:" + process.ProcessName.ToLowerInvariant() + ".exe"] = process.ProcessName; }
                    catch (InvalidOperationException) { }
                }
            return found;
        }

        /// <summary>The season of the date, standing in for the weather of the chosen city.</summary>
        private static string Season()
        {
            int month = DateTime.Now.Month;
            return month == 12 || month <= 2 ? "winter" : month <= 5 ? "spring" : month <= 8 ? "summer" : "autumn";
        }

        private static void WriteState()
        {
            Write(new Dictionary<string, object>
            {
                { "mode", mode }, { "message", message }, { "available", mode == "off" && !TrialUsedToday() },
                { "remaining", mode == "demo" ? Remaining() : 0 }, { "season", Season() }, { "city", city },
                { "storeStatus", storeStatus }, { "tool", tool }, { "sculpt", sculpt }, { "snowHints", snowHints },
                { "heroesOn", heroesOn }, { "itemsOn", itemsOn }, { "automaticDownloads", automaticDownloads },
                { "profileReady", true }, { "welcomeStep", welcomeStep }, { "owned", new string[0] }, { "installed", new string[0] },
                { "shelf", Shelf }, { "maxItems", 5 }, { "services", Services }, { "programs", programs },
                { "cities", cities }, { "cityQuery", cityQuery }, { "layoutSession", layoutSession }
            });
            // A message is told once; the next state carries none unless something new happened.
            message = null;
        }

        private static void Write(object value)
        {
            writer.WriteLine(Json.Serialize(value));
        }
    }
}
