/*
 * Builds the settings page sections (weather, windows, motion, buildup, sound and app) and the
 * filters and section layouts for the hero gallery. Each section method appends rows to a
 * StackPanel it is given. Each control's handler writes straight into Preferences (or Desk), then
 * calls Persist. Some handlers also call Render again so that labels and enabled states that
 * depend on the new value are rebuilt. The gallery helpers decide from GalleryTab and pack
 * ownership which hero sets and pack offers appear, and how their section headers and card grids
 * look.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace SyvaVel {
    internal sealed partial class MainWindow : Window {
        /// <summary>
        /// Builds one slider row: label and hint, an integer slider from min to max, a badge
        /// showing the current value with its suffix, and an optional trailing control. The row is
        /// added through AddRow with a height of 64, and the border AddRow returns is passed back.
        /// </summary>
        Border Range(StackPanel rows, string id, string label, string hint, int value, int max, string suffix, Action<int> changed, bool enabled = true, FrameworkElement trailing = null, bool sub = false, int min = 0) {
            // The slider column shrinks from 220 to 160 in slim mode. The last column is 104 wide,
            // which matches the width Look gives its button, so a trailing Look button fills that
            // column.
            var grid = UiBuilder.Columns(UiBuilder.Star(1), UiBuilder.Px(slim ? 160 : 220), UiBuilder.Px(16), UiBuilder.Px(64), UiBuilder.Px(16), UiBuilder.Px(104));
            var left = UiBuilder.Label(label, hint); left.Margin = new Thickness(0, 0, 16, 0); UiBuilder.Put(grid, left, 0);
            // Snapping to ticks of 1 keeps every value whole. LargeChange is 1 for short ranges
            // (max ≤ 30) and 5 otherwise. For example, a 0–100 density slider jumps by 5 on Page
            // Up.
            var slider = UiBuilder.Tag(new Slider { Minimum = min, Maximum = max, Value = value, TickFrequency = 1, IsSnapToTickEnabled = true, SmallChange = 1, LargeChange = max <= 30 ? 1 : 5, Width = double.NaN, VerticalAlignment = VerticalAlignment.Center, Style = (Style)Application.Current.FindResource("Level"), IsEnabled = enabled }, id, label);
            UiBuilder.Put(grid, slider, 1);
            var shown = UiBuilder.Line(value + suffix, TypeScale.Body, "Ink"); shown.HorizontalAlignment = HorizontalAlignment.Center;
            var badge = UiBuilder.Box(shown, 6, true, "Field"); badge.Height = 32; badge.VerticalAlignment = VerticalAlignment.Center;
            UiBuilder.Put(grid, badge, 3);
            if (trailing != null) { trailing.HorizontalAlignment = HorizontalAlignment.Right; trailing.VerticalAlignment = VerticalAlignment.Center; UiBuilder.Put(grid, trailing, 5); }
            // The value is rounded before use, so 42.6 becomes 43 and the badge reads "43 %".
            // changed runs before Persist, so the new value is already in Preferences when Persist
            // is called.
            slider.ValueChanged += delegate { int v = (int)Math.Round(slider.Value); shown.Text = v + suffix; changed(v); Persist(); };
            // A disabled row is still built in full but faded to 45% opacity. This keeps its
            // layout the same as an enabled row.
            if (!enabled) { left.Opacity = .45; slider.Opacity = .45; badge.Opacity = .45; if (trailing != null) trailing.Opacity = .45; }
            return AddRow(rows, grid, 64, sub);
        }
        /// <summary>
        /// Builds a button that looks like a dropdown: the text stretches across the left column
        /// and a chevron sits on the right. The button has a minimum width of 210, the same width
        /// the Choice controls here are given.
        /// </summary>
        Button DropButton(string id, string text, Action action, string label) {
            var grid = UiBuilder.Columns(UiBuilder.Star(1), GridLength.Auto); UiBuilder.Put(grid, UiBuilder.Line(text, TypeScale.Body, "Ink", FontWeights.Medium), 0);
            var chevron = UiBuilder.Glyph(Glyphs.ChevronDown, 14, "Muted", 2.5, false); chevron.Margin = new Thickness(12, 0, 0, 0); UiBuilder.Put(grid, chevron, 1);
            var b = UiBuilder.Button(id, grid, action, label); b.MinWidth = 210; b.HorizontalContentAlignment = HorizontalAlignment.Stretch;
            b.Padding = new Thickness(14, 0, 12, 0); b.FontWeight = FontWeights.Medium; return b;
        }
        Button Look(string id, Action action) { var b = UiBuilder.Small(UiBuilder.Button(id, "Посмотреть", action)); b.Width = 104; return b; }
        /// <summary>
        /// The country list is built from every specific culture's RegionInfo. Duplicates are
        /// dropped by two-letter code, keeping the first, and the list is sorted by DisplayName.
        /// </summary>
        void WeatherSettings(StackPanel rows) {
            var countries = CultureInfo.GetCultures(CultureTypes.SpecificCultures).Select(c => new RegionInfo(c.Name)).GroupBy(c => c.TwoLetterISORegionName).Select(g => g.First()).OrderBy(c => c.DisplayName).ToList();
            string automatic = Localizer.Choose("Выбрать страну", "Choose a country");
            // Item 0 is the "choose a country" placeholder, so country i in the list sits at item
            // i + 1. Names appear in English or localized form depending on Localizer.English.
            var items = new[] { automatic }.Concat(countries.Select(c => Localizer.English ? c.EnglishName : c.DisplayName)).ToArray();
            string calendarLabel = Localizer.Choose("Страна календаря", "Holiday calendar country");
            // If the saved code isn't in the list, FindIndex gives -1, so +1 selects the
            // placeholder at 0. Picking the placeholder stores an empty code, and any other pick
            // maps back through index - 1.
            SettingRow(rows, calendarLabel, null, UiBuilder.Choice("calendar-country", calendarLabel, items, countries.FindIndex(c => c.TwoLetterISORegionName == Preferences.CalendarCountry) + 1, index => { Preferences.CalendarCountry = index > 0 ? countries[index - 1].TwoLetterISORegionName : ""; Persist(); }, 210));
            SettingRow(rows, "Город", "По нему выбирается сезон и считается время праздников", DropButton("city", ShortCity(), PickCity, Localizer.Translate("Город: ") + Localizer.City(Preferences.CityLabel)));
            string holiday = HolidayStatus;
            SettingRow(rows, "Сезон и праздник", ModeStatus + " · " + Localizer.Translate(Preferences.EffectiveName) + " · " + Localizer.Translate(holiday), UiBuilder.Link("edit-season-mode", "Изменить на «Сезонах»", () => OpenSeasonControl("season-mode"), TypeScale.Body, Localizer.Translate("Сезон и праздник: ") + Localizer.Translate("Изменить на «Сезонах»")));
        }
        void WindowSettings(StackPanel rows) {
            string quickLabel = Localizer.Choose("Кнопки в углу экрана", "Buttons in the screen corner");
            SettingRow(rows, quickLabel, Localizer.Choose("Быстрые действия у панели задач", "Quick actions above the taskbar"), UiBuilder.Choice("corner-controls", quickLabel, new[] { Localizer.Choose("Всегда показывать", "Always show"), Localizer.Choose("Скрывать автоматически", "Hide automatically") }, Preferences.QuickAutoHide ? 1 : 0, i => { Preferences.QuickAutoHide = i == 1; Persist(); }, 210));
            // Changing the scope calls Render again because the hint of the "which windows" row
            // below depends on WindowMode.
            SettingRow(rows, "Где показывать эффекты", "Снег и листья ложатся на рамы обычных окон", UiBuilder.Choice("window-scope", "Где показывать эффекты", Profile.Modes, Preferences.WindowMode, i => { Preferences.WindowMode = i; Persist(); Render(false, null); }, 210));
            var search = new StackPanel { Orientation = Orientation.Horizontal };
            var field = new Grid { Width = slim ? 170 : 220 };
            // The left padding of 34 leaves room for the search glyph. The glyph is laid over the
            // same Grid cell at a left margin of 11.
            var programs = UiBuilder.Input("app-search", "Найти приложение", slim ? "Поиск" : "Найти приложение"); programs.Padding = new Thickness(34, 0, 12, 0); field.Children.Add(programs);
            var lens = UiBuilder.Glyph(Glyphs.Search, 16, "Muted", 2, false); lens.HorizontalAlignment = HorizontalAlignment.Left; lens.Margin = new Thickness(11, 0, 0, 0); field.Children.Add(lens);
            search.Children.Add(field);
            var add = UiBuilder.Button("add-program", "Добавить…", AddProgram, "Добавить приложение"); add.Margin = new Thickness(16, 0, 0, 0); search.Children.Add(add);
            SettingRow(rows, "Какие окна украшать", Preferences.WindowMode == 0 ? "Список обновляется сам. Выключенные — вверху" : "Сейчас эффекты только на рабочем столе", search);
            DrawApplicationRules(rows, programs);
            // The rulesRequested flag means the program list is requested only once, on the first
            // build where bridge exists. Later rebuilds reuse what DrawApplicationRules already
            // has.
            if (!rulesRequested && bridge != null) { rulesRequested = true; RefreshPrograms(); }
        }
        void MotionSettings(StackPanel rows) {
            Range(rows, "density", "Плотность", "Сколько снега, лепестков, листьев и пуха в воздухе", Preferences.Density, 100, " %", v => Preferences.Density = v);
            Range(rows, "work", "Пока вы работаете", "Сколько из них пролетает поверх окон", Preferences.Work, 100, " %", v => Preferences.Work = v, true, Look("check-work", () => { SimIdle = false; Practice(LessonFor("tool")); }));
            // lastIdleMinutes remembers the last positive delay. Switching idle off stores 0, and
            // switching it back on restores the remembered value.
            bool idleOn = Preferences.IdleMinutes > 0; if (idleOn) lastIdleMinutes = Preferences.IdleMinutes;
            // Math.Max keeps the restored delay at least 1 minute. The re-render is queued through
            // the dispatcher and skipped if the user has left the settings page. It shows or hides
            // the minutes box and the idle slider.
            SettingRow(rows, "Оживлять, когда компьютер простаивает", "Больше движения на свободном экране", UiBuilder.Switch("idle-enabled", "Оживлять, когда компьютер простаивает", idleOn, on => { Preferences.IdleMinutes = on ? Math.Max(1, lastIdleMinutes) : 0; if (!on) SimIdle = false; Persist(); Dispatcher.BeginInvoke(new Action(delegate { if (Page == "settings") Render(false, "idle-enabled"); })); }));
            // With idle off, the minutes box and the idle-density slider are not built at all.
            if (!idleOn) return;
            var minutes = new StackPanel { Orientation = Orientation.Horizontal };
            var box = UiBuilder.Tag(new TextBox { Style = (Style)Application.Current.FindResource("StudioInput"), Width = 64, Height = 32, Padding = new Thickness(0), Text = Preferences.IdleMinutes.ToString(), TextAlignment = TextAlignment.Center, MaxLength = 2 }, "idle-after", "Через сколько минут");
            // commit parses the text. Unparsable text falls back to the current value, and the
            // result is clamped to 1–30 and written back. For example, "45" becomes 30, "0"
            // becomes 1 and "abc" restores the saved value. Persist is called only when the value
            // actually changes.
            Action commit = delegate { int v; if (!int.TryParse(box.Text.Trim(), out v)) v = Preferences.IdleMinutes; v = Math.Max(1, Math.Min(30, v)); box.Text = v.ToString(); if (v != Preferences.IdleMinutes) { Preferences.IdleMinutes = v; lastIdleMinutes = v; Persist(); } };
            // Up and Down step the value by 1 within 1–30 and commit at once. If the text doesn't
            // parse, the step starts from 0, so Up gives 1 and Down is clamped to 1. Return
            // commits, and each handled key is marked Handled.
            box.LostKeyboardFocus += delegate { commit(); }; box.PreviewKeyDown += (s, e) => { if (e.Key == Key.Return) { commit(); e.Handled = true; } else if (e.Key == Key.Up || e.Key == Key.Down) { int v; int.TryParse(box.Text, out v); box.Text = Math.Max(1, Math.Min(30, v + (e.Key == Key.Up ? 1 : -1))).ToString(); commit(); e.Handled = true; } };
            minutes.Children.Add(box); var unit = UiBuilder.Line("мин", TypeScale.Body, "Muted", FontWeights.Normal); unit.Margin = new Thickness(8, 0, 0, 0); minutes.Children.Add(unit);
            SettingRow(rows, "Через", "Без мыши и клавиатуры", minutes, true);
            // The final true marks this as a sub-row under the idle switch. Its Look button
            // previews with SimIdle set to true, while the "work" preview sets it to false.
            Range(rows, "idle-level", "Плотность при простое", null, Preferences.Idle, 100, " %", v => Preferences.Idle = v, true, Look("check-idle", () => { SimIdle = true; Practice(LessonFor("tool")); Notice("Показан режим простоя."); }), true);
        }
        void BuildupSettings(StackPanel rows) {
            string hintLabel = Localizer.Choose("Подсказки при работе со снегом", "Desktop snow tool hints");
            // The switch shows as on only when Desk.snowHints is exactly true. A null value counts
            // as off here.
            SettingRow(rows, hintLabel, Localizer.Choose("При первом взятии лопаты подсказки у курсора включаются автоматически.", "Cursor hints appear automatically the first time you pick up the shovel."), UiBuilder.Switch("snow-tool-hints", hintLabel, Desk.snowHints == true, SetSnowHints, Desk.snowHints != null));
            string[] materials = { "Снег", "Листья", "Лепестки", "Трава", "Дождь" };
            string[] hints = { "Как быстро копится на окнах · зима, весна и осень", "Как быстро копятся · осень", "Как быстро копятся · весна", "Как быстро отрастает · весна и лето", "Сколько воды остаётся после дождя · все сезоны" };
            // key copies i so that each slider's closure writes its own BuildupRates slot. Without
            // the copy, every closure would share the loop variable. Material 4 goes up to 200 %,
            // and the others go up to 300 %.
            for (int i = 0; i < Profile.Materials.Length; i++) { int key = i; Range(rows, "rate-" + Profile.Materials[key], materials[key], hints[key], Preferences.BuildupRates[key], key == 4 ? 200 : 300, " %", v => Preferences.BuildupRates[key] = v); }
        }
        void SoundSettings(StackPanel rows) {
            // Turning sound off also stops any sample that is playing. The deferred re-render
            // rebuilds the row title and enables or disables the channel sliders and listen
            // buttons.
            SettingRow(rows, Preferences.Sound ? "Звук включён" : "Звук выключен", Preferences.Sound ? "Громкость каждого канала — ниже" : "Включите, чтобы слышать музыку, погоду и уборку", UiBuilder.Switch("sound-master", "Звук", Preferences.Sound, on => { Preferences.Sound = on; if (!on) samples.Stop(); Persist(); Dispatcher.BeginInvoke(new Action(delegate { if (Page == "settings") Render(false, "sound-master"); })); }));
            // Each channel slider stops the current sample when moved. Its enabled state follows
            // the master Sound switch.
            Range(rows, "music-level", "Музыка", "Новогодние и рождественские мелодии", Preferences.Music, 100, " %", v => { Preferences.Music = v; samples.Stop(); }, Preferences.Sound, Listen("music", "Музыка"));
            Range(rows, "weather-level", "Погода", "Дождь, ветер и шелест листьев", Preferences.Weather, 100, " %", v => { Preferences.Weather = v; samples.Stop(); }, Preferences.Sound, Listen("weather", "Погода"));
            Range(rows, "tools-level", "Уборка", "Лопата, снежки и уборочная машина", Preferences.Tools, 100, " %", v => { Preferences.Tools = v; samples.Stop(); }, Preferences.Sound, Listen("tools", "Уборка"));
        }
        /// <summary>
        /// Builds a 36×36 play button that auditions one channel. When sound is off the button is
        /// disabled, but ShowOnDisabled still lets its tooltip explain why.
        /// </summary>
        Button Listen(string channel, string title) {
            var b = UiBuilder.Button("listen-" + channel, UiBuilder.Glyph(Glyphs.Play, 14, "Ink", 0, true), () => Audition(channel, true), Localizer.Translate("Прослушать: ") + Localizer.Translate(title));
            b.ToolTip = Localizer.Translate(Preferences.Sound ? "Прослушать" : "Включите звук, чтобы послушать");
            ToolTipService.SetShowOnDisabled(b, true);
            b.IsEnabled = Preferences.Sound; b.Width = 36; b.Height = 36; b.Padding = new Thickness(0); return b;
        }
        void AppSettings(StackPanel rows) {
            string automatic = Localizer.Choose("Скачивать новые коллекции сами", "Download new collections automatically");
            SettingRow(rows, automatic, Localizer.Choose("Купленные и подаренные наборы", "Purchased collections and gifts"), UiBuilder.Switch("auto-collections", automatic, Desk.automaticDownloads, on => ShelfAction("automatic_downloads", "", "", on)));
            // The three items must stay in the same order as Localizer.Preferences. The selected
            // index is found by matching the saved language in that array, and the chosen index
            // maps back to it.
            SettingRow(rows, "Язык", null, UiBuilder.Choice("language", "Язык", new[] { "Русский", "English", "Как в Windows" }, Array.IndexOf(Localizer.Preferences, Preferences.Language), i => ChangeLanguage(Localizer.Preferences[i]), 210));
            // ApplyTheme returns whether the theme is dark. The title bar is then updated and the
            // page is rendered again so that every control picks up the new colours.
            SettingRow(rows, "Тема", null, UiBuilder.Choice("theme", "Тема", Profile.Themes, Preferences.Theme, i => { Preferences.Theme = i; dark = UiBuilder.ApplyTheme(i); SetTitleTheme(); Persist(); Render(false, "theme"); }, 210));
            SettingRow(rows, "Плавность", "Частота движения в окне и на рабочем столе", UiBuilder.Choice("frame-rate", "Плавность", Profile.FrameRates, Preferences.FrameRate, i => { Preferences.FrameRate = i; Persist(); }, 210));
            SettingRow(rows, "Запускать вместе с Windows", null, StartupSwitch());
            SettingRow(rows, "При закрытии окна оставаться у часов", "Эффекты продолжат работать. «Выход» — в меню значка", UiBuilder.Switch("close-to-tray", "При закрытии окна оставаться у часов", Preferences.ToTray, v => { Preferences.ToTray = v; Persist(); }));
            // The update button is disabled only while services exist and report updateBusy.
            var update = UiBuilder.Button("check-updates", UpdateButtonText(Desk.services), CheckUpdates); update.IsEnabled = Desk.services == null || !Desk.services.updateBusy;
            SettingRow(rows, "Обновления", UpdateChannelLabel(), update, false, "icon-updates");
            var details = UiBuilder.Tag(UiBuilder.Text(UpdateDetails(Desk.services), TypeScale.Body, "Ink", false), "update-details", Localizer.Choose("Сведения об обновлении", "Update details"));
            // The details text is collapsed when it is empty, so no blank gap appears under the
            // updates row.
            details.Margin = new Thickness(18, 4, 18, 10); details.Visibility = details.Text.Length == 0 ? Visibility.Collapsed : Visibility.Visible; rows.Children.Add(details);
            SettingRow(rows, "Поддержка", "Вопрос, ошибка или идея", UiBuilder.Button("support-write", "Написать ↗", ShowSupport), false, "icon-support");
            SettingRow(rows, "О программе", "Dralavex " + Entry.Version + Localizer.Translate(" · авторы и лицензии"), UiBuilder.Button("about", "Открыть", ShowAbout), false, "logo");
        }
        /// <summary>
        /// Finds the hero row whose first element equals key, or returns null if none matches.
        /// </summary>
        static string[] HeroRow(string key) { return Array.Find(Heroes, x => x[0] == key); }
        /// <summary>
        /// Returns the first set whose Heroes contains hero, or null if no set has it.
        /// </summary>
        static HeroSet SetOf(string hero) { return Array.Find(HeroSets, s => Array.IndexOf(s.Heroes, hero) >= 0); }
        bool Owns(string pack) { return Desk.Has(pack); }
        /// <summary>
        /// Sets that aren't packs are always available. A pack set must be both owned and
        /// installed, since &amp;&amp; binds tighter than ||.
        /// </summary>
        bool SetAvailable(HeroSet set) { return set.Kind != "pack" || Desk.Has(set.Pack) && Desk.Installed(set.Pack); }
        /// <summary>
        /// Unowned pack sets are hidden on every tab. "holidays", "mine" and "all" filter by kind,
        /// and any other tab value is treated as a season name matched against set.Seasons.
        /// </summary>
        bool SetVisible(HeroSet set) { if (set.Kind == "pack" && !Owns(set.Pack)) return false; switch (GalleryTab) { case "holidays": return set.Kind == "holiday"; case "mine": return set.Kind == "pack"; case "all": return true; default: return Array.IndexOf(set.Seasons, GalleryTab) >= 0; } }
        /// <summary>
        /// Offers appear only for packs the user doesn't own. They are hidden on the holidays and
        /// mine tabs, and on a season tab they appear when that season is in pack.Seasons.
        /// </summary>
        bool OfferVisible(PackInfo pack) { if (Owns(pack.Key)) return false; if (GalleryTab == "all") return true; if (GalleryTab == "holidays" || GalleryTab == "mine") return false; return Array.IndexOf(pack.Seasons, GalleryTab) >= 0; }

        /// <summary>
        /// Makes panel act as sticky inside container by moving it down with a TranslateTransform
        /// as the page scrolls.
        /// </summary>
        void KeepInView(FrameworkElement panel, FrameworkElement container) {
            var view = scroll; if (view == null) return;
            var shift = new TranslateTransform(); panel.RenderTransform = shift;
            ScrollChangedEventHandler handler = null;
            handler = delegate {
                // The handler returns early if the page's ScrollViewer has been replaced or the
                // panel is no longer loaded.
                if (scroll != view || !panel.IsLoaded) return;
                double containerTop = container.TranslatePoint(new Point(), body).Y;
                double max = container.ActualHeight - panel.ActualHeight;
                // The shift is the scroll offset past the container's top plus 20, clamped between
                // 0 and the container's spare height. For example, with containerTop 300, a top
                // margin of 0 and an offset of 500, the shift is 220 (capped by the spare height).
                // If the panel is taller than its container, the shift stays 0.
                shift.Y = Math.Max(0, Math.Min(max, view.VerticalOffset - containerTop - body.Margin.Top + 20));
            };
            view.ScrollChanged += handler;
        }
        FrameworkElement EmptyShelf() {
            var inner = new StackPanel { Margin = new Thickness(0, 8, 0, 0) };
            // The empty message depends on the tab: purchased collections on "mine", holidays on
            // "holidays", and otherwise the current season.
            string text = GalleryTab == "mine" ? "Пока нет купленных коллекций." : GalleryTab == "holidays" ? "Праздников пока нет." : "Для этого сезона героев пока нет. Сезонные эффекты работают и без них.";
            inner.Children.Add(UiBuilder.Text(text, TypeScale.Body, "Muted", false));
            // The reset button switches the gallery to "all" and renders the page again.
            var reset = UiBuilder.Button("filter-reset", "Показать всё", () => { GalleryTab = "all"; Render(true); });
            reset.HorizontalAlignment = HorizontalAlignment.Left; reset.Margin = new Thickness(0, 12, 0, 0); inner.Children.Add(reset);
            return UiBuilder.Box(new Border { Child = inner, Padding = new Thickness(20) }, 14, true, "Surface");
        }
        HolidayInfo HolidayOf(HeroSet set) { return Array.Find(HolidayCatalog, h => h.Key == set.Holiday); }
        /// <summary>
        /// A holiday counts as on only in the effective season. In mode 0 (calendar), only
        /// "new-year" can be on, and only while CalendarHoliday is set. In any other mode, the mode
        /// must equal the holiday's ProfileIndex.
        /// </summary>
        bool HolidayOn(HolidayInfo h) { if (h == null || h.Season != Preferences.EffectiveSeason) return false; return Preferences.Holiday == 0 ? Preferences.CalendarHoliday && h.Key == "new-year" : Preferences.Holiday == h.ProfileIndex; }
        /// <summary>
        /// The texts are checked in order: on first, then mode 2 as explicitly off, then mode 0 as
        /// the calendar saying it isn't time yet. Every other mode reads as turning on in winter.
        /// </summary>
        string HolidayState(HolidayInfo h) { if (HolidayOn(h)) return "Праздник включён"; if (Preferences.Holiday == 2) return "Праздник выключен"; return Preferences.Holiday == 0 ? "По календарю · сейчас не время" : "Включится зимой"; }
        FrameworkElement HeroSection(HeroSet set) {
            var panel = new StackPanel();
            // A holiday set's header has a pill showing its live state, lit when the holiday is
            // on, and a link to the season controls. Other sets get a plain pill and a hero count,
            // with Plural choosing the Russian word form.
            if (set.Kind == "holiday") { var h = HolidayOf(set); panel.Children.Add(SectionHead(set.Title, UiBuilder.Pill(HolidayState(h), HolidayOn(h)), UiBuilder.Link("holiday-apply", "Изменить на «Сезонах»", () => OpenSeasonControl("home-holiday"), TypeScale.Hint, Localizer.Translate("Праздник: ") + Localizer.Translate("Изменить на «Сезонах»")))); }
            else panel.Children.Add(SectionHead(set.Title, UiBuilder.Pill("В базовой Dralavex", false), UiBuilder.Line(set.Heroes.Length + " " + Plural(set.Heroes.Length, "герой", "героя", "героев"), TypeScale.Hint, "Muted", FontWeights.Normal)));
            var grid = HeroGrid(set); grid.Margin = new Thickness(0, 10, 0, 0); panel.Children.Add(grid);
            return panel;
        }
        FrameworkElement PackSection(HeroSet set) {
            var panel = new StackPanel();
            // The pack is looked up by the set's Pack key. Its card is drawn above the hero grid
            // in full-card mode.
            var pack = Array.Find(Packs, p => p.Key == set.Pack);
            panel.Children.Add(PackCard(pack, true));
            var grid = HeroGrid(set); grid.Margin = new Thickness(0, 12, 0, 0); panel.Children.Add(grid);
            return panel;
        }
        Grid HeroGrid(HeroSet set) {
            var cards = new List<UIElement>();
            foreach (string key in set.Heroes) cards.Add(HeroCard(HeroRow(key), set));
            // Hero cards go into a grid of 3 columns in slim mode and 4 otherwise.
            return UiBuilder.Cells(slim ? 3 : 4, 12, 12, cards, 136);
        }
    }
}
