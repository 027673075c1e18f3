/*
 * Keeps the user's preferences in memory and round-trips them through preferences.xml. The
 * constructor starts from the field defaults, then overwrites each one whose element parses,
 * clamping numbers into their valid range. It keeps the defaults when the file is missing,
 * unreadable or has another root element. Save writes every field to a temporary file, swaps it
 * into place and records the outcome in SaveFailed. The season getters pick the displayed season
 * from a holiday override first, then the weather-driven season, then the manual choice.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace SyvaVel
{
    internal sealed class Profile
    {
        public bool SaveFailed { get; private set; }
        public static readonly string[] Seasons =
            { "winter", "spring", "summer", "autumn" };
        public static readonly string[] SeasonNames = { "Зима", "Весна", "Лето", "Осень" };
        public static readonly string[] Holidays =
            { "По календарю", "Новый год и Рождество", "Без праздника" };
        public static readonly string[] Modes =
            { "Рабочий стол и окна", "Только рабочий стол" };
        public static readonly string[] Themes =
            { "Тёмная", "Светлая", "Как в Windows" };
        public static readonly string[] FrameRates =
            { "30 кадров/с", "60 кадров/с", "По частоте монитора" };

        /// <summary>
        /// Target file for Save. When a directory is given, it points into that directory even if
        /// the settings were read from the previous location.
        /// </summary>
        private readonly string path;
        internal bool QuickAutoHide = true;
        internal bool HolidayWeather;
        internal bool HasLanguagePreference;
        public string Season = "winter";
        internal bool IntroSeason = true;
        /// <summary>
        /// Stays true when nothing is loaded, but a loaded file that lacks this element reads as
        /// false, unlike this field default.
        /// </summary>
        internal bool FirstRunProfile = true;
        internal bool WelcomeWinter = true;
        internal string ManualHoliday = "";
        internal string HolidayMode = "";
        internal string HolidaySeason = "";
        internal string CalendarCountry = "";
        public string Language = "auto";
        public int WindowMode = 0;
        public int Theme = 0;
        public bool Automatic = false;
        public int Holiday = 1;
        public int FrameRate = 1;
        public bool Startup = true;
        public bool ToTray = true;
        public bool Sound = false;
        public int Music = 25, Weather = 50, Tools = 25, Density = 65;
        public int Work = 25, Idle = 65, IdleMinutes = 1;
        internal static readonly string[] Materials =
            { "snow", "leaves", "petals", "grass", "rain" };
        /// <summary>
        /// Lists, for each season, the indices into Materials that can appear: winter {0, 4} is
        /// snow and rain, and spring adds petals and grass to those.
        /// </summary>
        internal static readonly int[][] SeasonMaterials =
        {
            new[] { 0, 4 }, new[] { 0, 2, 3, 4 },
            new[] { 3, 4 }, new[] { 0, 1, 4 }
        };
        /// <summary>
        /// Indexed like Seasons: winter is snow, spring is petals, summer is grass and autumn is
        /// leaves.
        /// </summary>
        internal static readonly int[] MainMaterial = { 0, 2, 3, 1 };
        /// <summary>
        /// Parallel to Materials; the loader caps rain at 200 and the other materials at 300.
        /// </summary>
        public readonly int[] BuildupRates = { 25, 100, 40, 35, 100 };
        internal readonly Dictionary<string, bool> Rules =
            new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
        internal readonly HashSet<string> HiddenHeroes =
            new HashSet<string>(StringComparer.Ordinal);
        /// <summary>
        /// A null key counts as enabled, and a "hero-" prefix is stripped first, so "hero-x" and
        /// "x" share one hidden entry.
        /// </summary>
        internal bool HeroEnabled(string key)
        {
            return key == null || !HiddenHeroes.Contains(key.StartsWith("hero-", StringComparison.Ordinal)
                ? key.Substring(5) : key);
        }
        internal bool Imported;
        internal string WeatherSeason = "winter";
        internal string CityLabel = "Москва";
        internal string ForecastLabel = "";
        internal bool CalendarHoliday;
        public int SeasonIndex
        {
            get { return Array.IndexOf(Seasons, EffectiveSeason); }
        }
        /// <summary>
        /// A HolidaySeason that is one of Seasons overrides everything; otherwise Automatic picks
        /// WeatherSeason over the manually chosen Season.
        /// </summary>
        public string EffectiveSeason
        {
            get
            {
                if (Seasons.Contains(HolidaySeason)) return HolidaySeason;
                return Automatic ? WeatherSeason : Season;
            }
        }
        public string EffectiveName
        {
            get { return SeasonNames[Array.IndexOf(Seasons, EffectiveSeason)]; }
        }
        public bool Festive { get { return CalendarHoliday; } }

        /// <summary>
        /// With a null directory nothing is read and path stays unset. previousPreview is consulted
        /// only when the current directory has no file, so those settings are written to the new
        /// location on the next Save.
        /// </summary>
        public Profile(string directory, string previousPreview = null)
        {
            if (directory == null) return;
            path = Path.Combine(directory, "preferences.xml");
            string actualPath = path;
            if (!File.Exists(actualPath) && previousPreview != null)
                actualPath = Path.Combine(previousPreview, "preferences.xml");
            if (!File.Exists(actualPath)) return;
            try
            {
                XElement root = XElement.Load(actualPath);
                // A file with any other root element is ignored and all defaults stay.
                if (root.Name != "DralavexInterfacePreview") return;
                FirstRunProfile = Bool(root, "firstRunProfile", false);
                WelcomeWinter = Bool(root, "welcomeWinter", false);
                QuickAutoHide = Bool(root, "quickAutoHide", true);
                IntroSeason = Bool(root, "introSeason", false);
                ManualHoliday = (string)root.Element("manualHoliday") ?? "";
                // When this element is absent, holiday weather defaults to on exactly when a
                // manual holiday was saved.
                HolidayWeather = Bool(root, "holidayWeather", ManualHoliday != "");
                CalendarCountry = (string)root.Element("calendarCountry") ?? "";
                string saved = (string)root.Element("language");
                // Only a language listed in Localizer.Preferences is taken. HasLanguagePreference
                // then makes Save write it back; otherwise Save leaves the element out and the
                // default remains.
                if (Array.IndexOf(Localizer.Preferences, saved) >= 0)
                {
                    Language = saved;
                    HasLanguagePreference = true;
                }
                string s = (string)root.Element("season");
                if (Seasons.Contains(s)) Season = s;
                Automatic = Bool(root, "automatic", Automatic);
                Holiday = Number(root, "holiday", Holiday, Holidays.Length - 1);
                WindowMode = Number(root, "scope", WindowMode, Modes.Length - 1);
                Sound = Bool(root, "sound", Sound);
                Music = Number(root, "music", Music, 100);
                Weather = Number(root, "weather", Weather, 100);
                Tools = Number(root, "tools", Tools, 100);
                Density = Number(root, "density", Density, 100);
                Work = Number(root, "work", Work, 100);
                Idle = Number(root, "idle", Idle, 100);
                // Elements are named rate-snow, rate-leaves and so on, in Materials order.
                for (int i = 0; i < Materials.Length; i++)
                    BuildupRates[i] = Number(root, "rate-" + Materials[i],
                        BuildupRates[i], i == 4 ? 200 : 300);
                Imported = Bool(root, "imported", false);
                foreach (XElement hidden in root.Elements("hiddenHero"))
                    if (!string.IsNullOrWhiteSpace(hidden.Value))
                        HiddenHeroes.Add(hidden.Value);
                // A rule with a blank key, or a value that bool.TryParse rejects, is skipped. A
                // repeated key keeps its last value, and later lookups ignore case.
                foreach (XElement rule in root.Elements("rule"))
                {
                    string key = (string)rule.Attribute("key");
                    bool enabled;
                    if (!string.IsNullOrWhiteSpace(key) &&
                        bool.TryParse(rule.Value, out enabled)) Rules[key] = enabled;
                }
                IdleMinutes = Number(root, "idleMinutes", IdleMinutes, 30);
                Theme = Number(root, "theme", Theme, Themes.Length - 1);
                FrameRate = Number(root, "fps", FrameRate, FrameRates.Length - 1);
                Startup = Bool(root, "startup", Startup);
                ToTray = Bool(root, "toTray", ToTray);
            }
            catch (XmlException) { }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
        }

        /// <summary>
        /// Missing or non-integer text returns the fallback unchanged. A parsed value is clamped
        /// into 0..max, so a music value of "150" becomes 100 and "-5" becomes 0.
        /// </summary>
        private static int Number(XElement x, string key, int fallback, int max)
        {
            int value;
            if (!int.TryParse((string)x.Element(key), NumberStyles.Integer,
                CultureInfo.InvariantCulture, out value)) return fallback;
            return Math.Max(0, Math.Min(max, value));
        }

        private static bool Bool(XElement x, string key, bool fallback)
        {
            bool v;
            return bool.TryParse((string)x.Element(key), out v) ? v : fallback;
        }

        /// <summary>
        /// Writes every field exactly as it is held in memory. The version attribute is not read
        /// back by the constructor.
        /// </summary>
        public void Save()
        {
            XElement root = new XElement("DralavexInterfacePreview",
                new XAttribute("version", 1),
                new XElement("firstRunProfile", FirstRunProfile),
                new XElement("welcomeWinter", WelcomeWinter),
                new XElement("quickAutoHide", QuickAutoHide),
                new XElement("season", Season), new XElement("automatic", Automatic),
                new XElement("holiday", Holiday),
                new XElement("introSeason", IntroSeason),
                new XElement("manualHoliday", ManualHoliday),
                new XElement("holidayWeather", HolidayWeather),
                new XElement("calendarCountry", CalendarCountry),
                new XElement("scope", WindowMode),
                new XElement("sound", Sound), new XElement("music", Music),
                new XElement("weather", Weather), new XElement("tools", Tools),
                new XElement("density", Density), new XElement("work", Work),
                new XElement("idle", Idle), new XElement("idleMinutes", IdleMinutes),
                new XElement("theme", Theme), new XElement("fps", FrameRate),
                new XElement("startup", Startup), new XElement("toTray", ToTray));
            if (HasLanguagePreference)
                root.Add(new XElement("language", Language));
            for (int i = 0; i < Materials.Length; i++)
                root.Add(new XElement("rate-" + Materials[i], BuildupRates[i]));
            root.Add(new XElement("imported", Imported));
            // Sorted, so the written file lists the hidden entries in a stable order.
            foreach (string key in HiddenHeroes.OrderBy(key => key))
                root.Add(new XElement("hiddenHero", key));
            foreach (KeyValuePair<string, bool> rule in Rules)
                root.Add(new XElement("rule", new XAttribute("key", rule.Key), rule.Value));
            // A fresh GUID on each call keeps the temporary name from colliding with a file left
            // over from an earlier attempt.
            string temporary = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                root.Save(temporary);
                // File.Replace needs an existing target and File.Move fails if one exists, which
                // is why there are two branches. Either way, the old file is swapped out only
                // after the new one is fully written.
                if (File.Exists(path)) File.Replace(temporary, path, null);
                else File.Move(temporary, path);
                SaveFailed = false;
            }
            catch (IOException) { SaveFailed = true; }
            catch (UnauthorizedAccessException) { SaveFailed = true; }
            finally
            {
                // Removes the temporary file if a step failed before it was moved. Errors here are
                // swallowed so they cannot change the SaveFailed value already recorded.
                try { if (File.Exists(temporary)) File.Delete(temporary); }
                catch (IOException) { }
                catch (UnauthorizedAccessException) { }
            }
        }
    }
}
