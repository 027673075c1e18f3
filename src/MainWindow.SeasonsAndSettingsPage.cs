/*
 * Builds the home page's season status bar and season cards, and the settings page whose table of
 * contents follows the scroll position. The status bar and cards read engine and licence state
 * from Desk and Preferences, and their links and pickers write Preferences back through Persist
 * and Render. Settings rebuilds sectionAnchors and tocItems on every render; TocItem,
 * SetActiveSection, SectionAt and ScrollToSection all work from those two collections.
 * pendingSection is shared between them: while it is set, scroll events do not move the highlight,
 * so a programmatic jump to a section is not overridden by the scrolling it causes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Documents;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace SyvaVel {
  sealed partial class MainWindow : Window {
    /// <summary>
    /// Lays out a bar with the status row in the first column, a 16px gap, and the season-mode
    /// chooser plus help button in the auto-sized last column.
    /// </summary>
    FrameworkElement SeasonStatus() {
      var bar = UiBuilder.Tag(UiBuilder.Columns(UiBuilder.Star(1), UiBuilder.Px(16), GridLength.Auto),
        "season-status", "Сезоны");
      // Owning the base set or running in licensed mode both count as installed.
      bool installed = Desk.Has("dralavex-base") || Desk.mode == "licensed";
      bool starting = desktopSession && !engineReady && !engineMissing;
      bool on = !Desk.quickPaused && (Desk.mode == "licensed" || Desk.mode == "demo");
      // The checks run in order: a missing engine beats starting, and starting beats running or
      // paused. For example, with the engine ready, not paused and mode "demo", the text is
      // "Эффекты работают".
      string followState = engineMissing ? "Эффекты недоступны"
        : starting ? "Подключаем эффекты…" : on ? "Эффекты работают" : "Эффекты на паузе";
      var row = UiBuilder.Columns(GridLength.Auto, new GridLength(1, GridUnitType.Star), GridLength.Auto);
      row.VerticalAlignment = VerticalAlignment.Center;
      // The switch is shown only for installed, non-demo setups; demo and uninstalled setups get
      // the button built further down instead.
      if (installed && Desk.mode != "demo") {
        var power = UiBuilder.Tag(
          new ToggleButton {
            Style = (Style)Application.Current.FindResource("Switch"),
            IsChecked = on, IsEnabled = DesktopEnabled && !engineMissing,
            Margin = new Thickness(0, 0, 14, 0) }, "desktop-start", followState);
        // DesktopAction runs only when the new toggle state differs from the
        // licensed-and-not-paused state, so a toggle that already matches the engine does nothing.
        // Demo mode is excluded here, so this test agrees with "on".
        RoutedEventHandler changed = (s, e) => {
          if ((power.IsChecked == true) != (!Desk.quickPaused && Desk.mode == "licensed")) DesktopAction();
        };
        power.Checked += changed; power.Unchecked += changed;
        // The tooltip text is taken from "on" as it stands when the bar is built.
        power.ToolTip = Localizer.Translate(on ? "Остановить эффекты" : "Запустить эффекты");
        UiBuilder.Put(row, power, 0);
      }
      var copy = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
      var line = UiBuilder.Line(followState, TypeScale.Section, "Ink", FontWeights.SemiBold);
      line.LineHeight = 24;
      copy.Children.Add(line);
      string sceneLine = engineMissing
        ? Localizer.Translate("Рядом с программой нет движка эффектов. В окне всё работает.")
        : SceneSummary;
      // The line starts empty and the text goes in as a Run, so the city hyperlink can follow it
      // inside the same text block.
      var sub = UiBuilder.Tag(UiBuilder.Line("", TypeScale.Hint, "Muted"), "scene-summary", sceneLine);
      sub.LineHeight = 18; sub.Margin = new Thickness(0, 2, 0, 0);
      sub.ToolTip = sceneLine;
      sub.Inlines.Add(new Run(sceneLine));
      // The city link appears only when the season follows the weather automatically and the
      // engine is present.
      if (Preferences.Automatic && !engineMissing) {
        sub.Inlines.Add(new Run(" · "));
        var city = new Hyperlink(new Run(ShortCity())) {
          Foreground = UiBuilder.Brush("Accent"), FontWeight = FontWeights.SemiBold,
          TextDecorations = null, Cursor = Cursors.Hand };
        AutomationProperties.SetAutomationId(city, "home-city");
        AutomationProperties.SetName(city,
          Localizer.Translate("Город для погоды: ") + Localizer.City(Preferences.CityLabel));
        city.Click += (s, e) => { PickCity(); };
        sub.Inlines.Add(city);
      }
      copy.Children.Add(sub);
      if (Desk.askCity) {
        var cityLink = UiBuilder.Link("intro-city",
          Localizer.Choose("Выбрать город для погоды", "Choose your weather city"),
          () => PickCity(), TypeScale.Body, null);
        cityLink.HorizontalAlignment = HorizontalAlignment.Left;
        copy.Children.Add(cityLink);
      }
      // In manual holiday mode the restore link clears the manual holiday, the holiday-weather
      // flag and the holiday setting, then persists. Its caption depends on whether holiday
      // weather is on.
      if (Desk.holidayMode == "manual") {
        AddWinterOffer(copy);
        var restore = UiBuilder.Link("restore-holiday",
          Preferences.HolidayWeather ? Localizer.Choose("Вернуть прежний сезон", "Restore previous season")
                           : Localizer.Translate("По календарю"),
          delegate {
            Preferences.ManualHoliday = ""; Preferences.HolidayWeather = false; Preferences.Holiday = 0; Persist();
          }, TypeScale.Body, null);
        restore.HorizontalAlignment = HorizontalAlignment.Left;
        copy.Children.Add(restore);
      }
      UiBuilder.Put(row, copy, 1);
      // A button replaces the switch only when the engine is neither starting nor missing. Demo
      // mode gets a plain button, and an uninstalled setup gets the primary one.
      if (!starting && !engineMissing)
        if (!installed || Desk.mode == "demo") {
          var demoButton = Desk.mode == "demo"
            ? UiBuilder.Button("desktop-start", DesktopCaption(), delegate { DesktopAction(); })
            : UiBuilder.Primary("desktop-start", DesktopCaption(), delegate { DesktopAction(); });
          demoButton.Margin = new Thickness(18, 0, 0, 0);
          demoButton.VerticalAlignment = VerticalAlignment.Center;
          demoButton.ToolTip = Localizer.Translate("Одна проба в день. Если завершить её раньше, следующая будет доступна завтра.");
          SetDesktopButton(demoButton);
          UiBuilder.Put(row, demoButton, 2);
        }
      UiBuilder.Put(bar, row, 0);
      var actions = new StackPanel { Orientation = Orientation.Horizontal,
                                     VerticalAlignment = VerticalAlignment.Center };
      var chooser = UiBuilder.Tag(new StackPanel { Orientation = Orientation.Horizontal }, "season-mode", "Выбор сезона");
      var byWeather = ModeChoice("mode-weather", "По погоде города", true);
      byWeather.Margin = new Thickness(0, 0, 2, 0);
      chooser.Children.Add(byWeather);
      chooser.Children.Add(ModeChoice("mode-manual", "Вручную", false));
      var switcher = UiBuilder.Box(chooser, 10, true, "Field");
      switcher.Padding = new Thickness(3);
      actions.Children.Add(switcher);
      var feature = UiBuilder.Button("find-feature", UiBuilder.Glyph(
        Glyphs.Help,
        20, "Ink", 2), ShowHelp, "Где что найти?");
      feature.Style = (Style)Application.Current.FindResource("IconButton");
      feature.ToolTip = Localizer.Translate("Где что найти?");
      feature.Margin = new Thickness(8, 0, 0, 0);
      actions.Children.Add(feature);
      UiBuilder.Put(bar, actions, 2);
      return bar;
    }

    /// <summary>
    /// Offers owned, installed holiday sets. When Desk.shelf is null, only "new-year" is offered.
    /// </summary>
    Button HolidayPicker() {
      var holidays = (Desk.shelf ?? new ShelfSet[0])
        .Where(s => s.owned && s.installed && s.holiday).Select(s => s.id).ToList();
      if (Desk.shelf == null) holidays.Add("new-year");
      // Label indices: 0 is the calendar, 1 to n are the holidays in list order, and the last is
      // no holiday.
      var labels = new List<string> { Localizer.Translate("По календарю") };
      foreach (var id in holidays) labels.Add(Localizer.Choose("Показать сейчас · ", "Show now · ") + HolidayName(id));
      labels.Add(Localizer.Translate("Без праздника"));
      // In manual mode an active holiday that is not in the list gets IndexOf -1, which selects 0.
      // For example, with two holidays and Holiday == 2, outside manual mode, the index is 3, the
      // last label.
      int selected = Desk.holidayMode == "manual" ? holidays.IndexOf(Desk.activeHoliday) + 1
                   : (Preferences.Holiday == 2 ? labels.Count - 1 : 0);
      var pick = UiBuilder.Choice("home-holiday", "Праздник", labels.ToArray(), selected,
        i => {
          Preferences.WelcomeWinter = false; Preferences.HolidayWeather = false;
          if (i > 0 && i <= holidays.Count) {
            Preferences.ManualHoliday = holidays[i - 1];
            Persist(Preferences.ManualHoliday, true);
          } else {
            Preferences.ManualHoliday = ""; Preferences.Holiday = i == 0 ? 0 : 2; Persist();
          }
          Render(false, "home-holiday");
        }, 0);
      // The shown state comes from the desk's holiday mode first and falls back to
      // Preferences.Holiday only when that mode is neither manual nor calendar.
      string state = Desk.holidayMode == "manual" ? "Вкл."
        : Desk.holidayMode == "calendar" ? "По календарю" : (Preferences.Holiday == 2 ? "Выкл." : "Вкл.");
      var shown = new StackPanel { Orientation = Orientation.Horizontal };
      // The slim layout shows only the word, and turns it muted when no holiday is active.
      shown.Children.Add(UiBuilder.Line(slim ? "Праздник" : Localizer.Translate("Праздник · ") + Localizer.Translate(state), TypeScale.Hint,
        (Preferences.Festive || !slim) ? "Ink" : "Muted", FontWeights.SemiBold));
      var chevron = UiBuilder.Glyph(Glyphs.ChevronDown, 12, "Ink", 2.5);
      chevron.Margin = new Thickness(6, 0, 0, 0);
      shown.Children.Add(chevron);
      // The choice's default content is replaced by the label and a chevron.
      pick.Content = shown;
      pick.ToolTip = HolidayStatus;
      // Включённый праздник — поле в цвет выбора, как у переключателя сезонов.
      pick.Background = UiBuilder.Brush(Preferences.Festive ? "Selection" : "Field");
      pick.Height = 32; pick.MinHeight = 32; pick.MinWidth = 0;
      pick.Padding = new Thickness(12, 0, 10, 0);
      AutomationProperties.SetName(pick, Localizer.Translate("Праздник") + " · " + HolidayStatus);
      return pick;
    }

    // Человеческое имя набора для выбора праздника.
    string HolidayName(string id) {
      // An unknown id leaves the title null. A null id is named as "new-year".
      var set = (Desk.shelf ?? new ShelfSet[0]).FirstOrDefault(s => s.id == id);
      return ShelfName(id ?? "new-year", set == null ? null : set.title);
    }

    // Город одним слогом для строки над экраном — полный запрос там не нужен.
    string ShortCity() {
      // Keeps only the text before the first comma, so "Paris, France" becomes "Paris".
      return Localizer.City(Preferences.CityLabel.Split(',')[0]);
    }

    string RandomHero() {
      var ids = SnowmanChoices();
      // Returns null when every hero is switched off.
      return ids.Count == 0 ? null : ids[dice.Next(ids.Count)];
    }
    List<string> SnowmanChoices() {
      // The three base heroes are always candidates; four more are added when the winter workshop
      // is both owned and installed. Heroes disabled in preferences are then removed.
      var ids = new List<string> { "hero-red", "hero-green", "hero-blue" };
      if (Desk.Has("winter-workshop") && Desk.Installed("winter-workshop"))
        ids.AddRange(new[] { "hero-baker", "hero-postman", "hero-artist", "hero-traveler" });
      ids.RemoveAll(id => !Preferences.HeroEnabled(id));
      return ids;
    }
    void PlayCleaner() {
      // The flag stops a second call from restarting the audition while one is showing.
      if (showingVehicle) return;
      showingVehicle = true;
      Audition("tools", false);
      RefreshScene();
      truckTimer.Start();
    }
    // One season as a tile of its own card; the category behind it is only
    // a dimmer and a chosen season marks itself with a frame.
    FrameworkElement SeasonCard(int index) {
      // Stacks the clickable tile, a dimmer, selection frames, a stamp, a name pane and, on the
      // first card, the holiday picker. Every overlay has hit testing off so clicks reach the
      // tile.
      string key = Profile.Seasons[index], name = Profile.SeasonNames[index];
      bool chosen = Preferences.EffectiveSeason == key;
      var card = new Grid();
      var pic = new Border {
        CornerRadius = new CornerRadius(14),
        Background = new ImageBrush(ArtCatalog.Get("card-" + key)) { Stretch = Stretch.UniformToFill,
          AlignmentY = System.Windows.Media.AlignmentY.Center } };
      RenderOptions.SetBitmapScalingMode(pic, BitmapScalingMode.HighQuality);
      var tile = UiBuilder.Bare("season-" + key, pic, () => SelectSeason(key),
        Localizer.Translate(name) + (chosen ? ", " + Localizer.Translate("Выбрана") : ""));
      tile.HorizontalContentAlignment = HorizontalAlignment.Stretch;
      tile.VerticalContentAlignment = VerticalAlignment.Stretch;
      card.Children.Add(tile);
      // The unchosen ones give way behind the pointer too, so wherever you
      // point, the season you would pick is the bright one.
      var dim = new Border { CornerRadius = new CornerRadius(14), Background = UiBuilder.Tint("Base", .38),
        IsHitTestVisible = false, Visibility = chosen ? Visibility.Collapsed : Visibility.Visible };
      card.Children.Add(dim);
      // Only unchosen cards get hover handlers; a chosen card never has a dimmer to toggle.
      if (!chosen) { tile.MouseEnter += (s, e) => dim.Visibility = Visibility.Collapsed;
                     tile.MouseLeave += (s, e) => dim.Visibility = Visibility.Visible; }
      if (chosen) {
        // The frame radii grow with their negative margins, 14+2=16 and 14+4=18, so the base gap
        // ring and the accent ring stay concentric with the 14px photo corners.
        card.Children.Add(new Border { BorderBrush = UiBuilder.Brush("Base"), BorderThickness = new Thickness(2),
          CornerRadius = new CornerRadius(16), Margin = new Thickness(-2),
          IsHitTestVisible = false });
        card.Children.Add(new Border { BorderBrush = UiBuilder.Brush("Accent"), BorderThickness = new Thickness(2),
          CornerRadius = new CornerRadius(18), Margin = new Thickness(-4),
          IsHitTestVisible = false });
        var stamp = new StackPanel { Orientation = Orientation.Horizontal };
        var mark = UiBuilder.Glyph(Glyphs.Check, 14, "AccentInk", 3);
        mark.Margin = new Thickness(0, 0, 5, 0);
        stamp.Children.Add(mark);
        stamp.Children.Add(UiBuilder.Line("Выбрана", TypeScale.Hint, "AccentInk", FontWeights.Bold));
        card.Children.Add(new Border { Child = stamp, Height = 26,
          Padding = new Thickness(8, 0, 10, 0), CornerRadius = new CornerRadius(13),
          Background = UiBuilder.Brush("Accent"), HorizontalAlignment = HorizontalAlignment.Left,
          VerticalAlignment = VerticalAlignment.Top, Margin = new Thickness(10),
          IsHitTestVisible = false });
      }
      // The season's name sits on a pane of its own, however busy the photo is.
      card.Children.Add(new Border { Height = 46, CornerRadius = new CornerRadius(10),
        Background = UiBuilder.Tint("Sidebar", .9), Padding = new Thickness(14, 0, 6, 0),
        VerticalAlignment = VerticalAlignment.Bottom, Margin = new Thickness(8),
        IsHitTestVisible = false,
        Child = UiBuilder.Line(name, 16, "Ink", FontWeights.SemiBold) });
      // Only the first season card carries the holiday picker.
      if (index == 0) {
        var pick = HolidayPicker();
        pick.HorizontalAlignment = HorizontalAlignment.Right;
        pick.VerticalAlignment = VerticalAlignment.Bottom;
        pick.Margin = new Thickness(0, 0, 14, 15);
        card.Children.Add(pick);
      }
      return card;
    }
    void UseTool() {
      if (!ToolActive) return;
      // Each use removes 5 units, clamped at 0. For example, 7 becomes 2 and is not swept; 2
      // becomes 0 and is swept.
      buildup = Math.Max(0, buildup - 5);
      Swept = buildup <= 0;
      Audition("tools", false);
      RefreshScene();
    }
    internal void OpenSettings(string section) {
      Tab = section;
      // pendingSection makes the rebuilt Settings page scroll to this section once it is laid out.
      pendingSection = section;
      Page = "settings";
      statusMessage = "";
      Render(true);
    }
    void Settings() {
      // Both collections are refilled by this render, so stale anchors and buttons from the
      // previous page must go first.
      sectionAnchors.Clear();
      tocItems.Clear();
      Heading("Настройки");
      // In slim mode the table-of-contents and gap columns collapse to zero width.
      var row = UiBuilder.Columns(UiBuilder.Px(slim ? 0 : 216), UiBuilder.Px(slim ? 0 : 32), UiBuilder.Star(1));
      row.Margin = new Thickness(0, 20, 0, 0);
      var toc = new StackPanel { VerticalAlignment = VerticalAlignment.Top };
      var groups = new StackPanel();
      // Each entry holds a key, a title and an icon name. Any key without its own case is filled
      // by AppSettings.
      foreach (var s in SettingsSections) {
        if (!slim) toc.Children.Add(TocItem(s[0], s[1], s[2]));
        // Only the first group has no top margin.
        var wrap = new StackPanel { Margin = new Thickness(0, groups.Children.Count > 0 ? 28 : 0, 0, 0) };
        var label = new StackPanel { Orientation = Orientation.Horizontal, Height = 32,
          Margin = new Thickness(0, 0, 0, 10) };
        label.Children.Add(UiBuilder.Image(s[2], 32, 32));
        var title = UiBuilder.Line(s[1], TypeScale.Section, "Ink", FontWeights.SemiBold);
        title.Margin = new Thickness(10, 0, 0, 0);
        label.Children.Add(title);
        wrap.Children.Add(label);
        var rows = new StackPanel();
        switch (s[0]) {
          case "weather": WeatherSettings(rows); break;
          case "windows": WindowSettings(rows); break;
          case "motion": MotionSettings(rows); break;
          case "buildup": BuildupSettings(rows); break;
          case "sound": SoundSettings(rows); break;
          default: AppSettings(rows); break;
        }
        wrap.Children.Add(Group(rows));
        UiBuilder.Tag(wrap, "section-" + s[0], s[1]);
        sectionAnchors[s[0]] = wrap;
        groups.Children.Add(wrap);
      }
      if (!slim) UiBuilder.Put(row, toc, 0);
      UiBuilder.Put(row, groups, 2);
      body.Children.Add(row);
      if (!slim) KeepInView(toc, row);
      var owner = scroll;
      // A re-render replaces scroll but leaves this handler on the old viewer, so it checks
      // ownership first. It also skips while a programmatic jump is pending.
      owner.ScrollChanged += (s, e) => {
        if (!ReferenceEquals(scroll, owner) || pendingSection != null) return;
        SetActiveSection(SectionAt(owner));
      };
      // Reapplies the highlight to the freshly built toc items. When nothing is pending, the
      // highlight is then reset to "weather".
      SetActiveSection(activeSection);
      if (pendingSection != null) {
        string target = pendingSection;
        // At Loaded priority the anchors are loaded, which ScrollToSection requires.
        // pendingSection is cleared first and then set again by that call.
        Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() => {
          if (!ReferenceEquals(scroll, owner)) return;
          pendingSection = null;
          ScrollToSection(target);
        }));
      } else {
        SetActiveSection("weather");
      }
    }
    FrameworkElement TocItem(string key, string label, string icon) {
      var item = new Grid();
      var content = new StackPanel { Orientation = Orientation.Horizontal };
      content.Children.Add(UiBuilder.Image(icon, 28, 28));
      var caption = UiBuilder.Line(label, TypeScale.Body, "Muted", FontWeights.Medium);
      caption.Margin = new Thickness(10, 0, 0, 0);
      content.Children.Add(caption);
      var button = UiBuilder.Bare("toc-" + key, content, () => ScrollToSection(key), label);
      button.Height = 40;
      button.Padding = new Thickness(10, 0, 10, 0);
      button.HorizontalContentAlignment = HorizontalAlignment.Left;
      button.Margin = new Thickness(0, 0, 0, 2);
      var rail = new Border { Width = 3, Height = 16, CornerRadius = new CornerRadius(2),
        Background = UiBuilder.Brush("Accent"), HorizontalAlignment = HorizontalAlignment.Left,
        VerticalAlignment = VerticalAlignment.Top, Margin = new Thickness(0, 12, 0, 0),
        IsHitTestVisible = false, Visibility = Visibility.Collapsed };
      item.Children.Add(button);
      item.Children.Add(rail);
      // Hover changes only inactive items, so the active highlight is never overwritten.
      button.MouseEnter += (s, e) => { if (activeSection != key) { button.Background = UiBuilder.Brush("Surface"); caption.Foreground = UiBuilder.Brush("Ink"); } };
      button.MouseLeave += (s, e) => { if (activeSection != key) { button.Background = Brushes.Transparent; caption.Foreground = UiBuilder.Brush("Muted"); } };
      tocItems.Add(Tuple.Create(key, button, caption, rail));
      return item;
    }
    void SetActiveSection(string key) {
      activeSection = key;
      foreach (var item in tocItems) {
        bool active = item.Item1 == key;
        item.Item2.Background = active ? UiBuilder.Brush("Selection") : Brushes.Transparent;
        item.Item3.Foreground = UiBuilder.Brush(active ? "Ink" : "Muted");
        item.Item3.FontWeight = active ? FontWeights.SemiBold : FontWeights.Medium;
        item.Item4.Visibility = active ? Visibility.Visible : Visibility.Collapsed;
        // The active item is marked for screen readers through its item status.
        AutomationProperties.SetItemStatus(item.Item2, active ? Localizer.Translate("Открыт") : "");
      }
    }
    double SectionTop(FrameworkElement anchor) {
      // Adds body's top margin to the position measured inside body, so the value can be compared
      // with the scroll viewer's offset.
      return anchor.TranslatePoint(new Point(0, 0), body).Y + body.Margin.Top;
    }
    string SectionAt(ScrollViewer owner) {
      // Within 2px of the bottom the last section counts as active even if its top never reaches
      // the threshold.
      if (owner.ScrollableHeight > 0 && owner.VerticalOffset >= owner.ScrollableHeight - 2)
        return SettingsSections[SettingsSections.Length - 1][0];
      string current = SettingsSections[0][0];
      // The last section whose top lies within 140px of the viewport top wins. For example, with
      // an offset of 600 and tops at 0, 520 and 900, 520-600 qualifies and 900-600=300 does not,
      // so the second section wins.
      foreach (var item in SettingsSections) {
        FrameworkElement target;
        if (sectionAnchors.TryGetValue(item[0], out target) && target.IsLoaded
            && SectionTop(target) - owner.VerticalOffset <= 140) current = item[0];
      }
      return current;
    }
    void ScrollToSection(string key) {
      FrameworkElement target;
      // Unloaded anchors are skipped because their position cannot be measured yet.
      if (scroll == null || !sectionAnchors.TryGetValue(key, out target) || !target.IsLoaded) return;
      // Leaves 20px above the section heading, clamped at the top of the content.
      scroll.ScrollToVerticalOffset(Math.Max(0, SectionTop(target) - 20));
      pendingSection = key;
      SetActiveSection(key);
      var owner = scroll;
      // Clears the pending key at Background priority, after the scroll events from this jump have
      // been handled, and only if the page was not rebuilt meanwhile.
      Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => {
        if (ReferenceEquals(scroll, owner)) pendingSection = null;
      }));
    }
    static Border Group(StackPanel rows) {
      for (int i = 0; i < rows.Children.Count; i++) {
        var row = rows.Children[i] as Border;
        // Removes the first row's border so the group has no divider at its top edge.
        if (row != null && i == 0) row.BorderThickness = new Thickness(0);
      }
      var block = UiBuilder.Box(rows, 14, true, "Surface");
      // Clips the rows to a radius of 13 inside the box's 14 corner, so tinted sub-row backgrounds
      // do not spill past it. The clip is rebuilt on every resize.
      rows.SizeChanged += (s, e) => rows.Clip = new RectangleGeometry(
        new Rect(rows.RenderSize), 13, 13);
      return block;
    }
    static Border AddRow(StackPanel rows, UIElement content, double minHeight = 64, bool sub = false) {
      // UiBuilder.Row is told whether this is the first row in the list.
      var row = UiBuilder.Row(content, rows.Children.Count == 0, minHeight);
      // Sub rows get the field background and a 46px left indent.
      if (sub) {
        row.Background = UiBuilder.Brush("Field");
        row.Padding = new Thickness(46, 12, 18, 12);
      }
      rows.Children.Add(row);
      return row;
    }
    /// <summary>
    /// Builds an optional icon column, the title and hint, and an optional editor on the right. It
    /// returns the row so callers can adjust it further.
    /// </summary>
    Border SettingRow(StackPanel rows, string title, string hint, FrameworkElement editor,
                      bool sub = false, string icon = null) {
      var grid = UiBuilder.Columns(GridLength.Auto, UiBuilder.Star(1), GridLength.Auto);
      if (icon != null) {
        var art = UiBuilder.Image(icon, 32, 32);
        art.Margin = new Thickness(0, 0, 16, 0);
        UiBuilder.Put(grid, art, 0);
      }
      UiBuilder.Put(grid, UiBuilder.Label(title, hint), 1);
      if (editor != null) {
        editor.VerticalAlignment = VerticalAlignment.Center;
        editor.Margin = new Thickness(16, 0, 0, 0);
        UiBuilder.Put(grid, editor, 2);
      }
      return AddRow(rows, grid, 64, sub);
    }
  }
}
