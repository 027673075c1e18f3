/*
 * Runs the link between the main window and a separate effects engine, and builds the guide page
 * of seasonal activity cards. ConnectDesktop creates the bridge with ReceiveDesktop as its state
 * callback. Outgoing commands go through Send, SetSnowHints and SendOptions, and each does nothing
 * while there is no bridge. ReceiveDesktop treats the "initial" event as a one-time handshake for
 * language and legacy settings. Every later state replaces Desk, and fingerprints of the old and
 * new state decide between a full Render and lighter control updates. OpenGuide and Practice set
 * lesson, practicing and Page before Render, and Guide then draws either the practice view or the
 * activity cards.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Forms = System.Windows.Forms;
using System.Windows.Threading;
using System.Windows.Automation;
using Microsoft.Win32;
using System.Web.Script.Serialization;

namespace SyvaVel
{
    internal sealed partial class MainWindow : Window
    {
        /// <summary>
        /// Turns a store status code into user text; any unknown code yields null, so a caller can
        /// tell there is nothing to show. Two invalid-code statuses share one message, and only
        /// gift_device_limit picks its wording through Localizer.Choose here.
        /// </summary>
        private static string LicenseMessage(string status) {
            switch (status) {
                case "activated": return "Лицензия активирована на этом компьютере.";
                case "release_not_allowed": return "Для первой активации используйте опубликованную Dralavex. Подключённую на этом ПК лицензию программа подхватит сама.";
                case "invalid_license":
                case "invalid_owner_gift": return "Проверьте ключ или подарочный код.";
                case "gift_use_account": return "Этот подарок принимают в «Моих покупках» на сайте.";
                case "device_limit": return "Все места уже заняты. Освободите компьютер в «Моих покупках».";
                case "gift_device_limit": return Localizer.Choose("Все места уже заняты. Попросите того, кто выдал код, освободить старый ПК.", "All seats are in use. Ask the person who gave you the code to release the old PC.");
                case "connection_error": return "Магазин сейчас недоступен. Попробуйте позже.";
                default: return null;
            }
        }
        /// <summary>
        /// Returns at once when a bridge already exists, so repeated calls keep one connection. The
        /// third constructor argument runs when the engine exits: it clears engineReady and
        /// starting, sets Desk to mode "off", hides the desktop shovel and redraws. The Activated
        /// handler is attached only after construction succeeds, so a missing engine leaves no
        /// handler behind.
        /// </summary>
        internal void ConnectDesktop() {
            if (bridge != null) return;
            try { bridge = new DesktopConnection(Dispatcher, ReceiveDesktop, () => { engineReady = false; starting = false; Desk = new DesktopState { mode = "off" }; SetDesktopShovel(false, false, null); RefreshProgramServices(); Render(false); Notice("Движок завершил работу. Откройте Dralavex заново."); }); Activated += (_, __) => { if (Page == "settings" && engineReady) RefreshPrograms(); if (checkOnReturn && engineReady) { checkOnReturn = false; ShelfAction("returned"); } }; }
            catch (Exception fault) when (fault is Win32Exception || fault is IOException) {
                // engineMissing is set before Render and BuildTrayMenu, so both run with the flag
                // already set.
                engineMissing = true; Render(false); BuildTrayMenu();
                Notice(Localizer.Choose("Движок эффектов не найден. Окно работает, рабочий стол — нет.", "The effects engine was not found. The window works, desktop mode does not."));
            }
        }
        /// <summary>
        /// Sends every preference as one "configure" command, and holidayPack and enabled stay null
        /// unless a caller passes them. Until the engine has sent a regular state (engineReady) the
        /// whole message is dropped, which is why ReceiveDesktop sends it again after the first
        /// one. overApps is true only for WindowMode 0, and the hidden heroes go out as an array.
        /// </summary>
        internal void SendOptions(string holidayPack = null, bool? enabled = null) {
            if (bridge == null || !engineReady) return;
            bridge.Send(new {
                command = "configure",
                holidayPack,
                enabled,
                options = new {
                    Preferences.Season, Preferences.Automatic, Preferences.Holiday, overApps = Preferences.WindowMode == 0, Preferences.ManualHoliday, Preferences.HolidayWeather,
                    Preferences.IntroSeason, Preferences.CalendarCountry, Preferences.FirstRunProfile, Preferences.WelcomeWinter, Preferences.QuickAutoHide,
                    builds = Preferences.BuildupRates, Preferences.Rules, hiddenHeroes = Preferences.HiddenHeroes.ToArray(), density = Preferences.Density,
                    overlay = Preferences.Work, idle = Preferences.Idle, idleMinutes = Preferences.IdleMinutes, fps = Preferences.FrameRate,
                    uiTheme = Localizer.Code, sound = Preferences.Sound, music = Preferences.Music, weather = Preferences.Weather, tools = Preferences.Tools
                }
            });
        }
        /// <summary>
        /// LastDesktopCommand is recorded even when no bridge exists, and unlike SendOptions this
        /// does not wait for engineReady.
        /// </summary>
        internal void Send(string action) {
            LastDesktopCommand = action;
            if (bridge != null) bridge.Send(new { command = action });
        }
        /// <summary>
        /// A null Desk.snowHints means the engine offers no hint setting, so nothing is sent, and
        /// an unchanged value is not sent again. Desk is updated before the engine replies, so a
        /// second call with the same value is skipped.
        /// </summary>
        private void SetSnowHints(bool enabled) {
            if (Desk.snowHints == null || Desk.snowHints == enabled) return;
            Desk.snowHints = enabled;
            LastDesktopCommand = "setSnowHints";
            if (bridge != null) bridge.Send(new { command = "setSnowHints", enabled });
        }
        /// <summary>
        /// After release every incoming state is ignored. The "initial" event returns early without
        /// replacing Desk or setting engineReady.
        /// </summary>
        internal void ReceiveDesktop(DesktopState state) {
            if (released) return;
            if (state.@event == "initial") {
                if (state.desktopShovels != null) SetDesktopShovel(false, false, state.desktopShovels);
                // The engine's language is adopted only if the user never chose one and it appears
                // in Localizer.Preferences.
                bool languageConfirmed = !Preferences.HasLanguagePreference && Array.IndexOf(Localizer.Preferences, state.initialLanguage) >= 0;
                if (languageConfirmed) { Preferences.Language = state.initialLanguage; Preferences.HasLanguagePreference = true; Localizer.Set(Preferences.Language); }
                // Migration runs once, guarded by Imported, and only when rates has exactly 5
                // entries to match the 5-element copy below.
                bool migrateSettings = !Preferences.Imported && state.rates != null && state.rates.Length == 5;
                if (migrateSettings) {
                    Array.Copy(state.rates, Preferences.BuildupRates, 5);
                    if (state.rules != null) foreach (var rule in state.rules) Preferences.Rules[rule.Key] = rule.Value;
                    if (state.legacyOptions != null) {
                        // Imported legacy users skip the first-run profile, the winter welcome and
                        // the intro season, and get quick auto-hide turned on.
                        Preferences.FirstRunProfile = false; Preferences.WelcomeWinter = false; Preferences.QuickAutoHide = true; Preferences.IntroSeason = false;
                        Preferences.Automatic = state.legacyOptions.scene == "auto";
                        // The season is chosen by scene prefix: "summer…" gives summer, "leaves…"
                        // gives autumn, and anything unmatched, "auto" included, falls back to
                        // winter.
                        Preferences.Season = state.legacyOptions.scene.StartsWith("spring") ? "spring" : state.legacyOptions.scene.StartsWith("summer") ? "summer" : state.legacyOptions.scene.StartsWith("leaves") ? "autumn" : "winter";
                        // "off" maps to 2, "festive" to 1 and any other value to 0. The frame rate
                        // and theme below follow the same pattern, for example fps 30→0, 60→1,
                        // anything else→2.
                        Preferences.Holiday = state.legacyOptions.holiday == "off" ? 2 : state.legacyOptions.holiday == "festive" ? 1 : 0;
                        Preferences.WindowMode = state.legacyOptions.over_apps ? 0 : 1;
                        Preferences.Work = state.legacyOptions.overlay_percent; Preferences.Idle = state.legacyOptions.idle_percent; Preferences.IdleMinutes = state.legacyOptions.idle_minutes;
                        Preferences.FrameRate = state.legacyOptions.fps_limit == 30 ? 0 : state.legacyOptions.fps_limit == 60 ? 1 : 2;
                        Preferences.Sound = state.legacyOptions.sound_enabled; Preferences.Music = state.legacyOptions.music_volume; Preferences.Weather = state.legacyOptions.weather_volume; Preferences.Tools = state.legacyOptions.cleanup_volume;
                        Preferences.Theme = state.legacyOptions.ui_theme == "dark" ? 0 : state.legacyOptions.ui_theme == "light" ? 1 : 2;
                        dark = UiBuilder.ApplyTheme(Preferences.Theme); SetTitleTheme();
                    }
                    Preferences.Imported = true;
                }
                // Both changes share one Save, and the window redraws only when the language or
                // the imported legacy options could change what is on screen.
                if (migrateSettings || languageConfirmed) Preferences.Save();
                if (languageConfirmed || (migrateSettings && state.legacyOptions != null)) { Render(false); BuildTrayMenu(); }
                // While engineReady is still false this call does nothing; the first regular state
                // below sends the options again.
                SendOptions();
                return;
            }
            // These snapshots are taken from the previous Desk before it is replaced, and they
            // drive the redraw decision further down.
            bool first = !engineReady;
            string oldKey = StateKey(Desk);
            string oldSeason = Preferences.EffectiveSeason;
            string oldMessage = Desk.message;
            bool welcomeChanged = Desk.welcomeStep != state.welcomeStep || Desk.snowLesson != state.snowLesson;
            bool holidayChanged = Desk.activeHoliday != state.activeHoliday || Desk.holidayMode != state.holidayMode || Desk.holidaySeason != state.holidaySeason;
            bool catalogChanged = CatalogKey(Desk) != CatalogKey(state);
            // The engine counts sound toggles, and only an odd increase flips the local setting.
            // For example, going from 4 to 7 flips it, while going from 4 to 6 leaves it unchanged
            // because the two presses cancel.
            bool pressedSoundShortcut = state.soundToggleCount > Desk.soundToggleCount && (state.soundToggleCount - Desk.soundToggleCount) % 2 == 1;
            // These flags are only worth computing on the page that shows the data, so elsewhere
            // they stay false and cause no redraw.
            bool scanningApplications = Page == "settings" && !SameApplications(Desk, state);
            bool snowHintsChanged = Page == "settings" && Desk.snowHints != state.snowHints;
            bool licenseChanged = Page == "license" && (Desk.device_limit != state.device_limit || Desk.devices_used != state.devices_used || Desk.license_details_as_of != state.license_details_as_of
                || Desk.account_email_masked != state.account_email_masked || Desk.direct_gift != state.direct_gift || Desk.accountUrl != state.accountUrl);
            // The activation field is cleared only on the transition into activated status or into
            // owning the base product, not on every state.
            if (activationInput != null && ((state.storeStatus == "activated" && Desk.storeStatus != "activated") || (state.Has("dralavex-base") && !Desk.Has("dralavex-base")))) activationInput.Clear();
            // Replacing Desk here also ends any "starting" phase that DesktopAction began.
            Desk = state; engineReady = true; starting = false;
            if (snowHintsChanged) {
                var hintsButton = Find(Shell, "snow-tool-hints") as ToggleButton;
                if (hintsButton != null) { hintsButton.IsEnabled = state.snowHints != null; hintsButton.IsChecked = state.snowHints == true; }
            }
            // Owning the base product ends the first-run profile once and saves it.
            if (state.Has("dralavex-base") && Preferences.FirstRunProfile) { Preferences.FirstRunProfile = false; Preferences.Save(); }
            Preferences.HolidaySeason = state.holidaySeason ?? ""; Preferences.HolidayMode = state.holidayMode ?? "";
            // Intro weather switches to automatic seasons and clears the holiday choice once,
            // because IntroSeason is turned off in the same step.
            if (state.introWeather && Preferences.IntroSeason) { Preferences.Automatic = true; Preferences.IntroSeason = false; Preferences.Holiday = 0; Persist(); }
            // An update exit leaves the preview and skips all other handling of this state.
            if (state.services != null && state.services.exitForUpdate) { ExitPreview(); return; }
            // When sound is turned off, the sample player stops right away.
            if (pressedSoundShortcut) { Preferences.Sound = !Preferences.Sound; if (!Preferences.Sound) samples.Stop(); Persist(); }
            RefreshProgramServices();
            if (Profile.Seasons.Contains(state.season)) Preferences.WeatherSeason = state.season;
            // The desktop shovel shows only for the winter tool when sculpting is off and effects
            // are not quick-paused.
            SetDesktopShovel(state.tool && !state.sculpt && state.season == "winter" && !state.quickPaused, state.shovelCursorActive, state.desktopShovels);
            if (!string.IsNullOrWhiteSpace(state.city)) Preferences.CityLabel = state.city;
            Preferences.ForecastLabel = state.forecast ?? ""; Preferences.CalendarHoliday = state.festive;
            // The first regular state is the earliest point where SendOptions is not dropped, so
            // the full configuration goes out here.
            if (first) SendOptions();
            if (state.profileReady) {
                // At login with the base owned but effects off, confirming the installed startup
                // is held back until a state reports mode "licensed". For example, a state with
                // mode "off" sets the flag, and a later "licensed" state clears it and confirms.
                if (startAtLogin && state.mode == "off" && state.Has("dralavex-base")) awaitStartupEffects = true;
                HandleStartupLaunch();
                if (!awaitStartupEffects || state.mode == "licensed") { awaitStartupEffects = false; Entry.ConfirmInstalledStartup(); }
            }
            else if (Desk.mode != "off" || !string.IsNullOrEmpty(state.message)) HandleDesktopMenu();
            // A change of effective season, whether from automatic weather or holiday data,
            // restarts the scene.
            if (oldSeason != Preferences.EffectiveSeason) ResetScene();
            if (cityDialog != null) ShowCityResults(state);
            // A key change normally rebuilds the page and tray menu. On the library page, however,
            // only first-state, welcome, catalog, holiday or season changes redraw it, and
            // otherwise just the tray menu is rebuilt. When nothing relevant changed, only the
            // application rows and the desktop button are refreshed.
            if (first || oldKey != StateKey(state) || welcomeChanged || catalogChanged || oldSeason != Preferences.EffectiveSeason || licenseChanged || (pressedSoundShortcut && Page == "settings")) { if (Page != "library" || first || welcomeChanged || catalogChanged || holidayChanged || oldSeason != Preferences.EffectiveSeason) Render(false); BuildTrayMenu(); }
            else { if (scanningApplications) RefreshApplicationRows(); UpdateDesktopControl(); }
            // The arrangement bar is updated on every state while it exists, and it is told
            // whether the catalog changed.
            if (arrangeBar != null) UpdateArrangement(catalogChanged);
            // A message is shown only when it differs from the previous one, so the same text
            // repeated in later states appears once.
            if (!string.IsNullOrEmpty(state.message) && state.message != oldMessage) Notice(state.message);
        }
        /// <summary>
        /// Builds a string fingerprint of catalog data. A positive shelfRevision stands in for the
        /// shelf, and otherwise the shelf is serialized as JSON. Null lists become empty, and
        /// prices are sorted by key so dictionary order cannot cause a false change.
        /// </summary>
        private static string CatalogKey(DesktopState d) { var own = d.shelfRevision > 0 ? d.shelfRevision.ToString() : new JavaScriptSerializer().Serialize(d.shelf); return string.Join("|", own, ShelfName("", d.catalogMessage), d.catalogNew.ToString(), d.heroesOn.ToString(), d.itemsOn.ToString(), d.automaticDownloads.ToString(), d.full.ToString(), string.Join(",", d.owned ?? new string[0]), string.Join(",", d.installed ?? new string[0]), d.prices == null ? "" : string.Join(",", d.prices.OrderBy(k => k.Key).Select(k => k.Key + "=" + k.Value))); }
        /// <summary>
        /// Fingerprint of the fields whose change warrants a full redraw. Two states with equal
        /// keys count as the same for rendering, even if other fields differ.
        /// </summary>
        private static string StateKey(DesktopState d) { return string.Join("|", d.services == null ? "" : d.services.updateStatus, d.quickPaused.ToString(), d.mode, d.tool.ToString(), d.sculpt.ToString(), d.city, d.forecast, d.activeHoliday, d.holidayMode, d.askCity.ToString(), d.festive.ToString(), d.full.ToString(), d.available.ToString(), string.Join(",", d.owned ?? new string[0]), string.Join(",", d.installed ?? new string[0]), d.storeStatus, d.prices == null ? "" : string.Join(",", d.prices.OrderBy(k => k.Key).Select(k => k.Key + "=" + k.Value))); }
        /// <summary>
        /// When neither state has program details, the name maps are compared: the same reference,
        /// or the same count with every key mapping to an equal name. When only one side has
        /// details, they differ. Otherwise each entry is matched on name, executable, icon path and
        /// service overlay only.
        /// </summary>
        private static bool SameApplications(DesktopState old, DesktopState current) {
            var before = old.programDetails;
            var now = current.programDetails;
            if (before == null && now == null) {
                var oldNames = old.programs; var newNames = current.programs;
                return oldNames == newNames || (oldNames != null && newNames != null && oldNames.Count == newNames.Count && oldNames.All(pair => { string name; return newNames.TryGetValue(pair.Key, out name) && name == pair.Value; }));
            }
            if (before == null || now == null || before.Count != now.Count) return false;
            foreach (var pair in before) {
                DesktopProgramInfo right;
                if (!now.TryGetValue(pair.Key, out right)) return false;
                var left = pair.Value;
                if (!ReferenceEquals(left, right) && (left == null || right == null || left.name != right.name || left.executable != right.executable || left.iconPath != right.iconPath || left.serviceOverlay != right.serviceOverlay)) return false;
            }
            return true;
        }
        /// <summary>
        /// The desktop button is enabled only when no start or stop is pending and any desktop
        /// session already has its engine. In addition, effects must be running, the base product
        /// owned, or a trial available.
        /// </summary>
        internal bool DesktopEnabled { get { return (engineReady || !desktopSession) && !starting && (Desk.mode != "off" || Desk.Has("dralavex-base") || Desk.available); } }
        /// <summary>
        /// The demo caption shows the remaining seconds as minutes and zero-padded seconds, for
        /// example 125 → "2:05", using integer division for the minutes.
        /// </summary>
        private string DesktopCaption() { if (starting) return Desk.mode == "off" ? "Запускаем…" : "Завершаем…"; if (desktopSession && !engineReady) return "Подключаем эффекты…"; if (Desk.mode == "demo") return Localizer.Translate("Завершить демо") + " · " + Desk.remaining / 60 + ":" + (Desk.remaining % 60).ToString("00"); return !Desk.available ? Localizer.Translate("Следующая проба завтра") : Localizer.Translate("Попробовать на рабочем столе") + Localizer.Translate(" · 5 мин"); }
        /// <summary>
        /// Content is reassigned only when the text differs, which avoids needless layout updates;
        /// the automation name always follows the caption.
        /// </summary>
        private void SetDesktopButton(Button b) { string text = Localizer.Translate(DesktopCaption()); if (!Equals(b.Content, text)) b.Content = text; b.IsEnabled = DesktopEnabled; AutomationProperties.SetName(b, text); }
        /// <summary>
        /// The "desktop-start" element may be a Button or a ToggleButton depending on the page, so
        /// both casts are tried.
        /// </summary>
        private void UpdateDesktopControl() { var button = Find(Shell, "desktop-start") as Button; if (button != null) SetDesktopButton(button); var toggle = Find(Shell, "desktop-start") as ToggleButton; if (toggle != null) { toggle.IsChecked = Desk.mode == "licensed" && !Desk.quickPaused; toggle.IsEnabled = DesktopEnabled; } }
        /// <summary>
        /// A paused or stopped desktop starts, and a running one stops. starting is set only during
        /// a desktop session and stays on until the next state arrives.
        /// </summary>
        internal void DesktopAction() {
            if (!DesktopEnabled) return;
            bool start = Desk.mode == "off" || Desk.quickPaused;
            starting = desktopSession; Send(start ? "start" : "stop"); UpdateDesktopControl();
        }
        /// <summary>
        /// English users get an extra language segment placed before the suffix.
        /// </summary>
        private void OpenWeb(string suffix) { OpenBrowser("https://dralavex.com/" + (Localizer.English ? "en/" : "") + suffix); }
        /// <summary>
        /// Only https dralavex.com or an http loopback address is opened. English users are sent
        /// from the bare account path to the English one.
        /// </summary>
        private void OpenAccount() { Uri uri; if (!Uri.TryCreate(Desk.accountUrl, UriKind.Absolute, out uri)) return; bool storeUri = uri.Scheme == Uri.UriSchemeHttps && string.Equals(uri.Host, "dralavex.com", StringComparison.OrdinalIgnoreCase); if (!storeUri && !(uri.IsLoopback && uri.Scheme == Uri.UriSchemeHttp)) return; if (storeUri && Localizer.English && uri.AbsolutePath == "/account/") uri = new UriBuilder(uri) { Path = "/en/account/" }.Uri; OpenBrowser(uri.AbsoluteUri); }
        /// <summary>
        /// The shell opens the URL in the default browser, and when that fails the user is told
        /// where to find the site.
        /// </summary>
        private void OpenBrowser(string url) { try { Process.Start(new ProcessStartInfo(url) { UseShellExecute = true }); } catch (Win32Exception) { Notice("Не удалось открыть браузер. Сайт Dralavex доступен по адресу dralavex.com."); } }
        /// <summary>
        /// Requests are coalesced: however many calls come before the dispatcher runs the queued
        /// action, one "programs" command is sent.
        /// </summary>
        internal void RefreshPrograms() {
            if (requestingPrograms) return; requestingPrograms = true;
            Dispatcher.BeginInvoke(new Action(() => { requestingPrograms = false; Send("programs"); }));
        }
        private void AddProgram() {
            var dialog = new Microsoft.Win32.OpenFileDialog { Filter = Localizer.Choose("Приложения Windows (*.exe)|*.exe", "Windows applications (*.exe)|*.exe"), CheckFileExists = true, Title = Localizer.Choose("Добавить правило для приложения", "Add an application rule") };
            // Rule keys are full, lower-cased paths, so the same program chosen under different
            // casing or a relative form gives one key.
            if (dialog.ShowDialog(this) != true) return; string key = System.IO.Path.GetFullPath(dialog.FileName).ToLowerInvariant();
            if (OwnExecutable(key)) return;
            // A new program starts with a false rule and is listed after the engine returns the
            // refreshed programs.
            Preferences.Rules[key] = false; Persist(); RefreshPrograms();
        }
        /// <summary>
        /// Render must come before Highlight so that the "guide-" button named in ActivityCard
        /// exists.
        /// </summary>
        internal void OpenGuide(string key) { lesson = key; practicing = false; Page = "guide"; statusMessage = ""; Render(true); Highlight("guide-" + key); }
        /// <summary>
        /// The lesson game is cleared each time, so practice always starts fresh.
        /// </summary>
        internal void Practice(string key) { lesson = key; practicing = true; lessonGame.Clear(); Page = "guide"; statusMessage = ""; Render(true); }
        /// <summary>
        /// Safe to call repeatedly: each timer or scene is stopped once and then nulled.
        /// </summary>
        private void StopPractice() { if (practiceTimer != null) { practiceTimer.Stop(); practiceTimer = null; } if (lessonScene != null) { lessonScene.Stop(); lessonScene = null; } }
        /// <summary>
        /// During practice only the practice view is drawn. Otherwise activities whose season
        /// matches the effective season get large cards at width 248, and all others get small
        /// cards at width 183.
        /// </summary>
        private void Guide() {
            if (practicing) { PracticeView(); return; }
            Heading("Чем заняться", null, "Каждое занятие можно попробовать здесь, в окне Dralavex, — на рабочем столе ничего не изменится.");
            // The replay button appears only for base owners with no welcome step in progress.
            if (Desk.Has("dralavex-base") && string.IsNullOrEmpty(Desk.welcomeStep)) { var replay = UiBuilder.Button("welcome-replay", Localizer.Choose("Повторить знакомство на рабочем столе", "Replay the desktop introduction"), () => WelcomeAction("replay"), null); replay.HorizontalAlignment = System.Windows.HorizontalAlignment.Left; body.Children.Add(replay); }
            string current = Preferences.EffectiveSeason;
            var head = SectionHead(Preferences.EffectiveName, UiBuilder.Pill("Сейчас", true)); head.Margin = new Thickness(0, 20, 0, 0); body.Children.Add(head);
            var now = Activities.Where(a => a[1] == current).Select(a => ActivityCard(a, true)).ToList<UIElement>(); var nowCells = UiBuilder.Cells(3, slim ? 12 : 16, 16, now, 248); nowCells.Margin = new Thickness(0, 12, 0, 0); body.Children.Add(nowCells);
            var rest = SectionHead("В другие сезоны"); rest.Margin = new Thickness(0, 28, 0, 0); body.Children.Add(rest);
            var others = Activities.Where(a => a[1] != current).Select(a => ActivityCard(a, false)).ToList<UIElement>(); var otherCells = UiBuilder.Cells(3, slim ? 12 : 16, 16, others, 183); otherCells.Margin = new Thickness(0, 12, 0, 0); body.Children.Add(otherCells);
        }
        /// <summary>
        /// Each activity array holds the id, season, image, title, source line, action text and,
        /// for large cards only, a detail line. Small cards replace the source line with the
        /// season's label, looked up by the season's index in Profile.Seasons.
        /// </summary>
        private FrameworkElement ActivityCard(string[] a, bool large) {
            string id = a[0]; int season = Array.IndexOf(Profile.Seasons, a[1]);
            DockPanel panel = new DockPanel { LastChildFill = false };
            var top = UiBuilder.Columns(new[] { GridLength.Auto, UiBuilder.Star(1) }); double box = large ? 72 : 56;
            double glyph = large ? 62 : 46;
            UiBuilder.Put(top, new Border { Width = box, Height = box, CornerRadius = new CornerRadius(12), Background = UiBuilder.Brush("Field"), Child = UiBuilder.Image(a[2], glyph, glyph) }, 0, 0);
            StackPanel text = new StackPanel { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(large ? 14 : 12, 0, 0, 0) };
            if (large) { text.Children.Add(UiBuilder.Line(a[3], TypeScale.Section, "Ink", FontWeights.SemiBold)); var source = UiBuilder.Line(a[4], TypeScale.Hint, "Muted", FontWeights.Normal); source.Margin = new Thickness(0, 2, 0, 0); text.Children.Add(source); }
            else { text.Children.Add(UiBuilder.Line(SeasonWhen[season], TypeScale.Hint, "Muted", FontWeights.Normal)); var title = UiBuilder.Line(a[3], TypeScale.Body, "Ink", FontWeights.SemiBold); title.LineHeight = 20; title.Margin = new Thickness(0, 2, 0, 0); text.Children.Add(title); }
            UiBuilder.Put(top, text, 1, 0); DockPanel.SetDock(top, Dock.Top); panel.Children.Add(top);
            TextBlock action = large ? UiBuilder.Text(a[5], TypeScale.Body, "Ink", false) : UiBuilder.Text(a[5], TypeScale.Hint, "Muted", false); action.Margin = new Thickness(0, large ? 14 : 10, 0, 0); DockPanel.SetDock(action, Dock.Top); panel.Children.Add(action);
            if (large) { var detail = UiBuilder.Text(a[6], TypeScale.Hint, "Muted", false); detail.Margin = new Thickness(0, 6, 0, 0); DockPanel.SetDock(detail, Dock.Top); panel.Children.Add(detail); }
            // The practice button is inserted first while docked at the bottom. Because the
            // DockPanel docks children in order and does not fill with the last one, it claims the
            // bottom edge before the top-docked rows.
            var practice = UiBuilder.Button("guide-" + id, UiBuilder.IconCaption(Glyphs.Play, "Попробовать здесь", large ? TypeScale.Body : TypeScale.Hint, true, large ? 14 : 12, "Ink"), () => Practice(id), Localizer.Translate("Попробовать здесь") + ": " + Localizer.Translate(a[3])); if (!large) UiBuilder.Small(practice); practice.HorizontalAlignment = System.Windows.HorizontalAlignment.Left; DockPanel.SetDock(practice, Dock.Bottom); panel.Children.Insert(0, practice);
            Border card = UiBuilder.Box(panel, 14, true, "Surface"); card.Padding = new Thickness(16);
            return card;
        }
    }
}
