/*
 * Builds the main window's navigation buttons, page headings, tray icon and menu, and the home
 * page with its season cards and action tiles, and drives the preview scene's buildup. The tray
 * menu is rebuilt each time it opens. Each item's enabled state comes from TrayEnabled, and its
 * click goes through DoTray, which checks TrayEnabled again. In demo or licensed mode, commands
 * are forwarded to the desktop with Send; otherwise they run as in-window practice lessons picked
 * by LessonFor. Closing either hides the window to the tray or tears everything down through
 * Release, which runs at most once. The methods share the fields Page, ToolActive, Swept,
 * showingVehicle, buildup and the timers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Forms = System.Windows.Forms;
using WControls = System.Windows.Controls;
using WAutomation = System.Windows.Automation;
using WMedia = System.Windows.Media;

namespace SyvaVel
{
    internal sealed partial class MainWindow : Window
    {
        /// <summary>
        /// Builds one navigation button for a page key. Its look and badge are fixed when it is
        /// built, so the buttons have to be rebuilt whenever Page or the gift and update flags
        /// change.
        /// </summary>
        private Button Nav(string key, string label, bool last = false)
        {
            bool on = Page == key;
            // A null shelf counts as no gift, and one gifted item is enough to show the badge.
            bool gift = Desk.shelf != null && Desk.shelf.Any(s => s.gift);
            // The update badge needs a channel other than the two store channels and a status of
            // "available" or "ready". A null services object means no update.
            bool update = Desk.services != null && Desk.services.channel != "msstore" && Desk.services.channel != "store" &&
                (Desk.services.updateStatus == "available" || Desk.services.updateStatus == "ready");
            // For the library button, news takes priority over selection, so a selected library
            // button with news still gets the accent caption colour.
            bool news = key == "library" && Desk.catalogNew;
            var caption = UiBuilder.Line(label, TypeScale.Body, news ? "Accent" : on ? "Ink" : "Muted", on ? FontWeights.SemiBold : FontWeights.Medium);
            var content = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
            content.Children.Add(caption);
            // The && operators bind tighter than ||, so a badge appears only on the library button
            // when there is a gift, or on the settings button when there is an update.
            if (key == "library" && gift || key == "settings" && update)
            {
                bool library = key == "library";
                FrameworkElement badge = library
                    ? (FrameworkElement)new WControls.Image { Source = ArtCatalog.Get("catalog-gift"), Width = 20, Height = 20 }
                    : new Border { Child = UiBuilder.Line("↑", 16, "AccentInk", FontWeights.Bold), Background = UiBuilder.Brush("Accent"), Width = 21, Height = 21, CornerRadius = new CornerRadius(11), Padding = new Thickness(3, 0, 0, 0) };
                badge.Margin = new Thickness(6, 0, 0, 0);
                badge.ToolTip = library ? Localizer.Choose("Получен подарок", "Gift received") : Localizer.Choose("Доступно обновление", "Update available");
                // A settings badge stays still while a gift is pending. A badge also stays at full
                // opacity when the system turns client-area animation off.
                if (library || !gift)
                {
                    // While a gift is waiting, only the gift badge pulses.
                    if (SystemParameters.ClientAreaAnimation)
                        badge.BeginAnimation(OpacityProperty, new DoubleAnimation(1, 0.48, TimeSpan.FromSeconds(1.5)) { AutoReverse = true, RepeatBehavior = RepeatBehavior.Forever });
                }
                content.Children.Add(badge);
            }
            // The handler uses the update value captured when the button was built. With an update
            // pending, settings opens at its app section instead of the default page.
            var b = UiBuilder.Bare("nav-" + key, content, delegate
            {
                if (key == "settings" && update) { OpenSettings("app"); return; }
                Navigate(key);
            }, label);
            b.Height = 34;
            // In the slim layout, side padding drops from 14 to 10.
            b.Padding = new Thickness(slim ? 10 : 14, 0, slim ? 10 : 14, 0);
            // Only the last button has no right gap, so a row of buttons ends flush.
            b.Margin = new Thickness(0, 0, last ? 0 : 4, 0);
            UiBuilder.Selected(b, on);
            // Gives screen readers a status on the button for the page that is open.
            if (on) AutomationProperties.SetItemStatus(b, Localizer.Translate("Открыт"));
            // Hover handling skips the selected button. MouseLeave puts back the caption colour
            // used at build time, which is the accent colour when news is set.
            b.MouseEnter += delegate { if (!on) { b.Background = UiBuilder.Brush("Surface"); caption.Foreground = UiBuilder.Brush("Ink"); } };
            b.MouseLeave += delegate { if (!on) { b.Background = WMedia.Brushes.Transparent; caption.Foreground = UiBuilder.Brush(news ? "Accent" : "Muted"); } };
            return b;
        }

        /// <summary>
        /// Adds to body a row with the title on the left and an optional action on the right, then
        /// an optional muted subtitle under it.
        /// </summary>
        private void Heading(string title, FrameworkElement action = null, string subtitle = null)
        {
            Grid row = UiBuilder.Columns(UiBuilder.Star(1), GridLength.Auto);
            TextBlock heading = UiBuilder.Text(title, TypeScale.Page, "Ink", true); heading.Height = 36;
            UiBuilder.Put(row, heading, 0, 0);
            if (action != null) { action.VerticalAlignment = VerticalAlignment.Center; UiBuilder.Put(row, action, 1, 0); }
            body.Children.Add(row);
            if (subtitle != null)
            {
                TextBlock sub = UiBuilder.Text(subtitle, TypeScale.Body, "Muted", false);
                sub.Margin = new Thickness(0, 6, 0, 0);
                body.Children.Add(sub);
            }
        }

        /// <summary>
        /// Returns a row instead of adding it. The empty star column between the tag and the right
        /// element pushes the right element to the far edge.
        /// </summary>
        private FrameworkElement SectionHead(string title, FrameworkElement tag = null, FrameworkElement right = null)
        {
            Grid head = UiBuilder.Columns(GridLength.Auto, GridLength.Auto, UiBuilder.Star(1), GridLength.Auto);
            head.Height = 28;
            UiBuilder.Put(head, UiBuilder.Line(title, TypeScale.Section, "Ink", FontWeights.SemiBold), 0, 0);
            if (tag != null) { tag.Margin = new Thickness(10, 0, 0, 0); UiBuilder.Put(head, tag, 1, 0); }
            if (right != null) { right.VerticalAlignment = VerticalAlignment.Center; UiBuilder.Put(head, right, 3, 0); }
            return head;
        }

        /// <summary>
        /// The menu is filled before the NotifyIcon becomes visible, then rebuilt on every Opening,
        /// so its labels and enabled states match the state when it is opened.
        /// </summary>
        private void MakeTray()
        {
            trayArtwork = ArtCatalog.Icon();
            trayFont = new TrayTypeface();
            TrayMenu = new Forms.ContextMenuStrip { ShowImageMargin = false, ShowCheckMargin = false, Padding = new Forms.Padding(4), Font = trayFont.Font };
            // High contrast mode uses the system renderer instead of the custom look.
            TrayMenu.Renderer = SystemParameters.HighContrast ? (Forms.ToolStripRenderer)new Forms.ToolStripSystemRenderer() : new TrayAppearance();
            BuildTrayMenu();
            TrayMenu.Opening += delegate(object sender, CancelEventArgs args)
            {
                BuildTrayMenu();
                // Cancelling when the rebuild produced no items stops an empty menu from popping
                // up.
                args.Cancel = TrayMenu.Items.Count == 0;
            };
            tray = new Forms.NotifyIcon { Icon = trayArtwork, Text = Title, ContextMenuStrip = TrayMenu, Visible = true };
            tray.MouseClick += delegate(object sender, Forms.MouseEventArgs e)
            {
                // Only a left click restores the window. A right click is left to the attached
                // ContextMenuStrip.
                if (e.Button == Forms.MouseButtons.Left)
                    ShowFromTray();
            };
        }

        internal void BuildTrayMenu()
        {
            // Returns without doing anything if it is called before MakeTray has created the menu.
            if (TrayMenu == null)
                return;
            // Colours are applied again on each rebuild, so a theme change shows the next time the
            // menu opens.
            TrayMenu.BackColor = TrayAppearance.ColorOf("Surface");
            TrayMenu.ForeColor = TrayAppearance.ColorOf("Ink");
            // Items are removed and disposed one at a time, because Items.Clear does not dispose
            // the removed items.
            while (TrayMenu.Items.Count > 0)
            {
                Forms.ToolStripItem stale = TrayMenu.Items[0];
                TrayMenu.Items.RemoveAt(0);
                stale.Dispose();
            }
            foreach (KeyValuePair<string, string> entry in new MenuEntries(-2) { Owner = this })
            {
                // A "-" key is the separator marker, and its label is ignored.
                if (entry.Key == "-")
                {
                    TrayMenu.Items.Add(new Forms.ToolStripSeparator());
                    continue;
                }
                string command = entry.Key;
                Forms.ToolStripItem item = TrayMenu.Items.Add(entry.Value);
                item.Name = command;
                item.Padding = new Forms.Padding(13, 5, 20, 5);
                // The enabled state is only a snapshot from when the menu was built. DoTray checks
                // it again when the item is clicked.
                item.Enabled = TrayEnabled(command);
                item.Click += delegate { DoTray(command); };
            }
        }

        /// <summary>
        /// Yields pairs of command and translated label, in three branches. Demo and licensed modes
        /// get fixed labels. Off mode gets only the open command. Every other mode gets labels that
        /// follow the tool, the page, the season and the vehicle.
        /// </summary>
        internal IEnumerable<KeyValuePair<string, string>> TrayCommands()
        {
            if (Desk.mode == "licensed" || Desk.mode == "demo")
            {
                yield return Pair("open", "Открыть Dralavex");
                yield return Pair("tool", "Убрать лопату");
                // The snowball entry exists only in winter, and the plow entry exists in every
                // season except spring.
                if (Preferences.EffectiveSeason == "winter")
                    yield return Pair("snowball", "Покатать комок");
                if (Preferences.EffectiveSeason != "spring")
                    yield return Pair("plow", "Уборщик");
                yield return Pair("-", "");
                yield return Pair("pause", Desk.quickPaused ? "Восстановить сцену" : "Временно убрать с рабочего стола");
                yield return Pair("quit", "Закрыть окно настройки");
                yield break;
            }
            if (Desk.mode == "off")
            {
                yield return Pair("open", "Открыть Dralavex");
                yield break;
            }
            // The open label asks for activation until the base package is owned.
            yield return Pair("open", Desk.Has("dralavex-base") ? "Открыть Dralavex" : "Активировать Dralavex");
            string season = Preferences.EffectiveSeason;
            // An active tool gets a generic label on the home page and a season-specific one
            // elsewhere. Winter maps to the shovel, summer to the mower, and spring or autumn to
            // the broom. For example, autumn with no active tool yields the label that takes the
            // broom.
            yield return Pair("tool", ToolActive ? (Page == "home" ? "Убрать инструмент" : season == "winter" ? "Убрать лопату" : season == "summer" ? "Убрать косилку" : "Убрать метлу")
                : season == "winter" ? "Взять лопату" : season == "summer" ? "Взять косилку" : "Взять метлу");
            if (season == "winter")
                yield return Pair("snowball", showingVehicle ? "Дождитесь уборщика" : "Покатать комок");
            if (season != "spring")
                yield return Pair("plow", Preferences.EffectiveSeason == "winter" ? (Swept ? "У края уже чисто" : "Уборщик") : Preferences.EffectiveSeason == "summer" ? "Газонокосилка" : "Дворник");
            yield return Pair("-", "");
            // The pause label depends on the window mode: 1 pauses or resumes, 0 puts effects to
            // sleep, and without a desktop session the item only reports that effects aren't used.
            yield return Pair("pause", desktopSession && Preferences.WindowMode == 1
                ? (Desk.quickPaused ? "Возобновить эффекты" : "Пауза эффектов")
                : (desktopSession && Preferences.WindowMode == 0 ? "Привести эффекты в спящий режим" : "Рабочий стол не использует эффекты"));
            yield return Pair("quit", "Выйти из Dralavex");
        }

        /// <summary>
        /// Every label goes through Translate, including the separator's empty label.
        /// </summary>
        private static KeyValuePair<string, string> Pair(string k, string v) { return new KeyValuePair<string, string>(k, Localizer.Translate(v)); }

        /// <summary>
        /// Demo and licensed modes enable everything. Otherwise the tool is always enabled, the
        /// snowball only in winter with no vehicle, and the plow only when the scene is not swept,
        /// no vehicle is showing and it is not spring. All other commands fall through as enabled.
        /// For example, autumn, not swept and no vehicle enables the plow.
        /// </summary>
        internal bool TrayEnabled(string command)
        {
            if (Desk.mode == "licensed" || Desk.mode == "demo")
                return true;
            if (command == "tool") return true;
            if (command == "snowball") return !showingVehicle && Preferences.EffectiveSeason == "winter";
            return command != "plow" || (Swept || showingVehicle || Preferences.EffectiveSeason == "spring") == false;
        }

        internal void DoTray(string cmd)
        {
            // The same guard applies to callers outside the tray, so a command can't run while the
            // menu would show it disabled.
            if (!TrayEnabled(cmd))
                return;
            if (cmd == "open") { ShowFromTray(); return; }
            if (cmd == "quit") { ExitPreview(); return; }
            if (cmd == "pause")
            {
                // When effects are off and the base package is not owned, pause instead opens the
                // window on the home page.
                if (Desk.mode == "off" && !Desk.Has("dralavex-base")) { ShowFromTray(); Navigate("home"); return; }
                DesktopAction();
                return;
            }
            // Any command other than the three scene commands is ignored.
            if (cmd != "tool" && cmd != "plow" && cmd != "snowball") return;
            // With desktop effects running, the command is forwarded. Otherwise the window comes
            // forward and plays the matching practice lesson.
            if (Desk.mode == "demo" || Desk.mode == "licensed")
            {
                Send(cmd);
                return;
            }
            ShowFromTray();
            Practice(LessonFor(cmd));
        }

        internal void ShowFromTray()
        {
            // Shows the window, then restores it from minimized, then activates it, so the
            // activation lands on a visible, normal-sized window.
            if (!IsVisible) Show();
            if (WindowState == WindowState.Minimized) WindowState = WindowState.Normal;
            Activate();
        }

        internal void ExitPreview()
        {
            // ending must be set before Close so ClosingWindow skips hiding to the tray and skips
            // its own shutdown call.
            ending = true;
            Close();
            if (desktopSession) Application.Current.Shutdown();
        }

        private void ClosingWindow(object sender, CancelEventArgs e)
        {
            // Settings are saved on every close attempt, including the ones that only hide the
            // window.
            SaveNow();
            // With the tray option on in a desktop session, a user close becomes a hide. The close
            // is cancelled and sample playback stops, while the tray and timers stay alive.
            if (!ending && desktopSession && Preferences.ToTray)
            {
                e.Cancel = true;
                Hide();
                samples.Stop();
                return;
            }
            Release();
            // A close started by ExitPreview shuts the application down there, so this call only
            // handles a close that did not start from ExitPreview.
            if (desktopSession && !ending) Application.Current.Shutdown();
        }

        internal void Release()
        {
            // The released flag makes a second call do nothing. RefreshScene also reads it to stop
            // animating after teardown.
            if (released) return;
            released = true;
            StopPractice();
            saveTimer.Stop();
            noticeTimer.Stop();
            truckTimer.Stop();
            buildupTimer.Stop();
            samples.Dispose();
            SetDesktopShovel(false, false, new Dictionary<string, string>());
            if (scene != null) scene.Stop();
            if (bridge != null) bridge.Dispose();
            // The icon is hidden before it is disposed so it leaves the notification area straight
            // away.
            if (tray != null) { tray.Visible = false; tray.Dispose(); }
            if (TrayMenu != null) TrayMenu.Dispose();
            if (trayArtwork != null) trayArtwork.Dispose();
            if (trayFont != null) trayFont.Dispose();
        }

        internal void Audition(string channel, bool feedback)
        {
            // With sound off, nothing plays, and the notice appears only when feedback was asked
            // for.
            if (!Preferences.Sound) { if (feedback) Notice("Сначала включите звук."); return; }
            // Any channel other than music or weather uses the tools volume.
            int level = channel == "music" ? Preferences.Music : channel == "weather" ? Preferences.Weather : Preferences.Tools;
            // Playback happens only in a desktop session, but the notice is still shown. A level
            // of zero is still passed to Play.
            if (desktopSession) samples.Play(channel, level);
            if (feedback) Notice(level == 0 ? "Громкость этого канала равна нулю." : "Звучит короткий пример.");
        }

        /// <summary>
        /// Puts the preview back to its starting state: no vehicle, not swept, buildup 12 of the 36
        /// maximum, and no active tool.
        /// </summary>
        internal void ResetScene()
        {
            truckTimer.Stop();
            showingVehicle = false;
            Swept = false;
            buildup = 12;
            ToolActive = false;
        }

        internal void RefreshScene()
        {
            // The scene animates only while it exists, the window is visible and not minimized,
            // the home page is open and Release has not run.
            bool animate = scene != null && IsVisible && WindowState != WindowState.Minimized && Page == "home" && !released;
            if (scene != null)
            {
                scene.Draw(Preferences, false, ToolActive, Swept, showingVehicle, SimIdle, animate);
                scene.SetBuildup(Preferences.EffectiveSeason, buildup);
            }
            // The buildup timer runs only while animating, with no vehicle, a positive rate for
            // the season's main material, and buildup below the cap of 36. In every other case it
            // stops.
            if (animate && !showingVehicle && Preferences.BuildupRates[Profile.MainMaterial[Preferences.SeasonIndex]] > 0 && buildup < 36)
                buildupTimer.Start();
            else buildupTimer.Stop();
        }

        /// <summary>
        /// Growth is amount × rate / 100. For example, amount 2 and rate 50 give 1.0, so buildup
        /// 35.5 is clamped to 36 and the timer stops.
        /// </summary>
        private void AdvanceBuildup(double amount)
        {
            if (showingVehicle || scene == null) return;
            double growth = amount * Preferences.BuildupRates[Profile.MainMaterial[Preferences.SeasonIndex]] / 100.0;
            // A zero or negative rate, or a non-positive amount, leaves the scene unchanged.
            if (growth <= 0) return;
            buildup = Math.Min(36, buildup + growth);
            // Once at least 1 unit has built up again, the scene no longer counts as swept, which
            // turns the plow command back on.
            if (Swept && buildup >= 1) Swept = false;
            scene.SetBuildup(Preferences.EffectiveSeason, buildup);
            if (buildup >= 36) buildupTimer.Stop();
        }

        /// <summary>
        /// Outside winter this does nothing.
        /// </summary>
        private void MakeSnowball()
        {
            if (Preferences.EffectiveSeason != "winter")
                return;
            Practice("snow");
        }

        /// <summary>
        /// Lays out seven rows: status, gap, season cards (star-sized, at least 150 tall), gap,
        /// section head, gap, action tiles. compactHeight shrinks the gaps and the tile row.
        /// </summary>
        private void Home()
        {
            var home = new Grid();
            home.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto, MinHeight = 48 });
            home.RowDefinitions.Add(new RowDefinition { Height = new GridLength(compactHeight ? 12 : 20) });
            home.RowDefinitions.Add(new RowDefinition { Height = UiBuilder.Star(1), MinHeight = 150 });
            home.RowDefinitions.Add(new RowDefinition { Height = new GridLength(compactHeight ? 14 : 24) });
            home.RowDefinitions.Add(new RowDefinition { Height = new GridLength(24) });
            home.RowDefinitions.Add(new RowDefinition { Height = new GridLength(12) });
            home.RowDefinitions.Add(new RowDefinition { Height = new GridLength(compactHeight ? 72 : 88) });
            homeSurface.Children.Add(home);
            var stack = new StackPanel();
            stack.Children.Add(SeasonStatus());
            // The activation prompt needs the engine to be ready, missing, or not in use in a
            // desktop session, and also needs the base package to be unowned and the mode not
            // licensed.
            if ((engineReady || !desktopSession || engineMissing) && !Desk.Has("dralavex-base") && Desk.mode != "licensed")
            {
                Grid start = UiBuilder.Columns(GridLength.Auto, UiBuilder.Px(12), UiBuilder.Star(1));
                start.Margin = new Thickness(0, 8, 0, 0);
                Button act = UiBuilder.Button("home-activate", "Активировать Dralavex", () => { Navigate("license"); Highlight("activation-key"); });
                UiBuilder.Put(start, act, 0, 0);
                UiBuilder.Put(start, UiBuilder.Text("Уже есть ключ или подарочный код?", TypeScale.Hint, "Muted", false), 2, 0);
                stack.Children.Add(start);
            }
            UiBuilder.Put(home, stack, 0, 0);
            var picture = new List<UIElement>();
            // Adds one card for each entry in Profile.Seasons.
            for (int i = 0; i < Profile.Seasons.Length; i++) picture.Add(SeasonCard(i));
            Grid pickerRow = UiBuilder.Cells(4, slim ? 12 : 16, 0, picture);
            pickerRow.RowDefinitions[0].Height = UiBuilder.Star(1);
            UiBuilder.Put(home, pickerRow, 0, 2);
            // outside means effects are running on the desktop: demo or licensed mode and not
            // quick-paused. It decides both the hint text and where each tile's action goes.
            bool outside = !Desk.quickPaused && (Desk.mode == "demo" || Desk.mode == "licensed");
            UiBuilder.Put(home, SectionHead(SeasonCan[Preferences.SeasonIndex], null, UiBuilder.Line(outside ? "Всё происходит на рабочем столе" : "Пока эффекты на паузе, можно попробовать в окне", TypeScale.Hint, "Muted", FontWeights.Normal)), 0, 4);
            Grid actions = UiBuilder.Cells(3, slim ? 12 : 16, 0, SeasonActions(outside));
            actions.RowDefinitions[0].Height = UiBuilder.Star(1);
            UiBuilder.Put(home, actions, 0, 6);
        }

        /// <summary>
        /// Always yields the tool tile, adds the snowball tile in winter and the plow tile outside
        /// spring, then pads with a guide tile up to three. Winter gets three season tiles, summer
        /// and autumn get two plus the guide, and spring gets one plus the guide.
        /// </summary>
        private List<UIElement> SeasonActions(bool outside)
        {
            string season = Preferences.EffectiveSeason;
            // On the desktop the active state comes from Desk.tool, and in the window it comes
            // from ToolActive.
            bool active = outside ? Desk.tool : ToolActive;
            var tiles = new List<UIElement>();
            string title = active
                ? (season == "winter" && !Desk.sculpt ? Localizer.Choose("Убрать лопату", "Put away the shovel") : "Убрать инструмент")
                : season == "winter" ? "Взять лопату" : season == "summer" ? "Взять косилку" : "Взять метлу";
            string hint = season == "winter"
                ? Localizer.Choose("Левой кнопкой сдвигайте снег, правой катайте ком", "Left-drag to move snow. Right-drag to roll a ball.")
                : season == "spring" ? "Проведите по лепесткам у нижнего края"
                : season == "summer" ? "Проведите по выросшей траве" : "Проведите вдоль слоя листьев";
            tiles.Add(ActionTile("home-tool", season == "winter" ? "icon-shovel" : season == "spring" ? "icon-bloom" : season == "summer" ? "icon-sunshine" : "icon-leaf", title, hint, delegate
            {
                // Desktop shovel mode is requested before the tool command is sent. It is switched
                // on only when the tool is currently off, ForceCursor is not set and the season is
                // winter.
                if (outside) { SetDesktopShovel(!Desk.tool && !ForceCursor && season == "winter", false, null); Send("tool"); }
                else Practice(LessonFor("tool"));
            }));
            if (season == "winter")
                tiles.Add(ActionTile("home-snowball", "icon-characters", "Слепить снеговика",
                    Localizer.Choose("Левой кнопкой скатайте два кома. Перетащите один на другой", "Left-drag to roll two balls. Drag one on top of the other"),
                    delegate
                    {
                        if (outside) Send("snowball");
                        else Practice("snow");
                    }));
            if (season != "spring")
                tiles.Add(ActionTile("home-plow", "icon-plow", season == "summer" ? "Пустить косилку" : "Позвать уборщика",
                    season == "winter" ? "Машина расчистит снег у нижнего края экрана" : season == "summer" ? "Газонокосилка подстрижёт траву у края" : "Уборщик сметёт листья в большую кучу",
                    delegate
                    {
                        if (outside) Send("plow");
                        else Practice(LessonFor("plow"));
                    }));
            if (tiles.Count < 3)
                tiles.Add(ActionTile("home-guide", "icon-catalog", "Все занятия", "Что можно делать в другие сезоны", delegate { Navigate("guide"); }));
            return tiles;
        }

        /// <summary>
        /// Builds a card with an icon (48 px when compact, 60 px otherwise), a bold title and a
        /// muted hint. The translated hint is also used as the tooltip.
        /// </summary>
        private Button ActionTile(string id, string icon, string title, string hint, Action action)
        {
            var row = UiBuilder.Columns(GridLength.Auto, UiBuilder.Star(1));
            row.Margin = new Thickness(12, 0, 16, 0);
            UiBuilder.Put(row, UiBuilder.Image(icon, compactHeight ? 48 : 60, compactHeight ? 48 : 60), 0, 0);
            var text = new StackPanel { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(14, 0, 0, 0) };
            TextBlock head = UiBuilder.Line(title, TypeScale.Body, "Ink", FontWeights.SemiBold);
            head.LineHeight = 20;
            text.Children.Add(head);
            TextBlock sub = UiBuilder.Text(hint, TypeScale.Hint, "Muted", false);
            sub.LineHeight = 17;
            sub.Margin = new Thickness(0, 3, 0, 0);
            text.Children.Add(sub);
            UiBuilder.Put(row, text, 1, 0);
            Button tile = UiBuilder.Card(id, row, action, title);
            tile.ToolTip = Localizer.Translate(hint);
            return tile;
        }

        /// <summary>
        /// Maps a command and a season to a lesson name. Snowball always maps to "snow". Plow maps
        /// to grass in summer, leaves in autumn and plow otherwise. Any other command maps by
        /// season, with "shovel" for winter or any season it does not recognize.
        /// </summary>
        internal static string LessonFor(string command, string season)
        {
            if (command == "snowball") return "snow";
            if (command == "plow") return season == "summer" ? "grass" : season == "autumn" ? "leaves" : "plow";
            return season == "spring" ? "petals" : season == "summer" ? "grass" : season == "autumn" ? "leaves" : "shovel";
        }

        /// <summary>
        /// Uses the effective season, not the stored one.
        /// </summary>
        private string LessonFor(string command)
        {
            return LessonFor(command, Preferences.EffectiveSeason);
        }

        internal string ModeStatus { get { return Localizer.Translate(Preferences.Automatic ? "По погоде города" : "Вручную"); } }
        /// <summary>
        /// Desk's holiday mode takes precedence. After it, the Holiday setting decides: 2 means
        /// none, 0 follows the calendar and the Festive flag, and any other value means the New
        /// Year and Christmas option.
        /// </summary>
        internal string HolidayStatus
        {
            get
            {
                if (Desk.holidayMode == "manual") return HolidayName(Desk.activeHoliday) + Localizer.Choose(" · показан вручную", " · shown manually");
                if (Desk.holidayMode == "calendar") return !string.IsNullOrEmpty(Desk.activeHoliday) ? HolidayName(Desk.activeHoliday) + Localizer.Choose(" · по календарю", " · on the calendar") : Localizer.Translate("По календарю · сейчас выключен");
                if (Preferences.Holiday == 2) return Localizer.Translate("Без праздника");
                if (Preferences.Holiday == 0) return Localizer.Translate(Preferences.Festive ? "По календарю · сейчас включён" : "По календарю · сейчас выключен");
                return Localizer.Translate(Preferences.Festive ? "Новый год и Рождество · включён" : "Новый год и Рождество · появится зимой");
            }
        }
        /// <summary>
        /// Switches to the home page and clears the status message, then renders the page again
        /// before highlighting the requested control.
        /// </summary>
        internal void OpenSeasonControl(string id)
        {
            Page = "home";
            statusMessage = "";
            Render(true, null);
            Highlight(id == "season-mode" ? "season-mode" : id);
        }

        private void SelectMode(bool automatic)
        {
            // Returns early only if the mode is unchanged and neither flag is set. Picking the
            // current mode again still clears the holiday-weather and intro flags.
            if (Preferences.Automatic == automatic && !Preferences.HolidayWeather && !Preferences.IntroSeason) return;
            // When leaving automatic mode, the manual season starts at the weather season, so the
            // scene keeps the season it was showing.
            if (Preferences.Automatic && !automatic) Preferences.Season = Preferences.WeatherSeason;
            Preferences.HolidayWeather = false; Preferences.IntroSeason = false; Preferences.WelcomeWinter = false; Preferences.Automatic = automatic;
            ResetScene(); Persist(); Render(false, automatic ? "mode-weather" : "mode-manual");
        }

        /// <summary>
        /// Picking a season always switches to manual mode. The notice appears only when automatic
        /// mode was on before.
        /// </summary>
        private void SelectSeason(string season)
        {
            bool weatherChoice = Preferences.Automatic;
            Preferences.WelcomeWinter = false; Preferences.HolidayWeather = false; Preferences.IntroSeason = false; Preferences.Automatic = false; Preferences.Season = season;
            ResetScene(); Persist(); Render(false, "season-" + season);
            if (weatherChoice) Notice("Выбран сезон вручную. Выбор по погоде выключен.");
        }

        private RadioButton ModeChoice(string id, string caption, bool automatic)
        {
            bool selected = Preferences.Automatic == automatic;
            // Both choices share one group name, so checking one unchecks the other.
            var choice = UiBuilder.Tag(new RadioButton {
                GroupName = "SeasonSelection", IsChecked = selected,
                Style = (Style)Application.Current.FindResource("SeasonSegment"),
                Content = UiBuilder.Line(caption, TypeScale.Body, selected ? "Ink" : "Muted", selected ? FontWeights.SemiBold : FontWeights.Medium)
            }, id, caption);
            // The handler is attached after IsChecked is set, so building the selected choice does
            // not call SelectMode.
            choice.Checked += delegate { SelectMode(automatic); };
            return choice;
        }

        internal string SceneSummary
        {
            get
            {
                // Counts the rules that are switched off. Their number appears in the reach text.
                int off = 0; foreach (bool on in Preferences.Rules.Values) if (!on) off++;
                // Window mode 1 shows effects on the desktop only. Otherwise effects cover windows
                // too, with the number of excluded applications when any are excluded.
                string reach = Preferences.WindowMode == 1 ? "только рабочий стол" : (off > 0 ? Localizer.Translate("рабочий стол и окна, кроме ") + off + " " + Plural(off, "приложения", "приложений", "приложений") : "рабочий стол и окна");
                // An active holiday wins. If there is none, the Festive setting falls back to
                // Profile.Holidays[1], and otherwise the festive part is empty.
                string festive = string.IsNullOrEmpty(Desk.activeHoliday) ? (Preferences.Festive ? Localizer.Translate(Profile.Holidays[1]) : "") : HolidayName(Desk.activeHoliday);
                return Localizer.Translate(Preferences.EffectiveName) + (festive.Length > 0 ? " · " + festive : "") + " · " + Localizer.Translate(reach);
            }
        }

        /// <summary>
        /// Russian plural choice: n ending in 1 gives one and 2–4 gives few, except 11–14, which
        /// always give many. For example, 1 and 21 give one, 3 gives few, and 12, 25 and 111 give
        /// many. English only tells 1 from everything else.
        /// </summary>
        private static string Plural(int n, string one, string few, string many)
        {
            if (Localizer.English) return Localizer.Translate(n == 1 ? one : many);
            int m = n % 100; if (m >= 11 && m <= 14) return many; m = n % 10;
            return m == 1 ? one : m >= 2 && m <= 4 ? few : many;
        }
    }
}
