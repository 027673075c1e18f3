/*
 * Part of the main window that puts shelf items on the desktop for arranging, swaps the pointer to
 * a per-screen shovel cursor, and draws the welcome-lesson guidance strip. PlaceWindow makes one
 * borderless overlay per item. The overlay keeps its anchor point in physical screen pixels and
 * moves and clips itself to the current monitor. Drags, drops and key presses are sent through the
 * bridge as move or remove commands. SetDesktopShovel holds the decoded cursors shared with the
 * mouse-move and lesson-scene handlers. WelcomeStrip chooses a lesson hint from the desktop state,
 * adds it as a row of Shell, and then rings the control it refers to once layout is done.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using WF = System.Windows.Forms;

namespace SyvaVel {
internal sealed partial class MainWindow : Window {
        Window PlaceWindow(ShelfSet set, ShelfItem item, int index, ShelfPlace place, ShelfMonitor monitor, string asset) {
            Window w = OverlayForArrange(MemberName(set, item.id), true);
            // Items get a floor of 30 device-independent units of height, so an item with a tiny
            // or zero height can still be grabbed.
            double height = Math.Max(30, item.height);
            Canvas hit = new Canvas { Background = Brushes.Transparent, Cursor = Cursors.Hand, ClipToBounds = true };
            Image pic = MemberPic(set, asset, double.NaN, height);
            // Width follows the image's own proportions; with no image or a zero-height source the
            // overlay is square.
            double aspect = pic.Source != null && pic.Source.Height > 0 ? pic.Source.Width / pic.Source.Height : 1;
            // Hidden items are still placed, just drawn at 45% opacity so a position can be chosen
            // ahead of time.
            pic.Opacity = item.visible ? 1 : 0.45;
            hit.Children.Add(pic);
            hit.ToolTip = item.visible ? Localizer.Choose("Перетащите по рабочему столу", "Drag across the desktop") : Localizer.Choose("Сейчас предмет скрыт. Место для него можно выбрать заранее.", "This object is hidden. You can choose its position now.");
            hit.LostMouseCapture += RetryArrangement;
            w.SizeToContent = SizeToContent.Manual;
            w.Width = height * aspect;
            w.Height = height;
            // Kept invisible until the first position call below, so the window never flashes at
            // its default spot.
            w.Opacity = 0;
            w.Content = hit;
            w.Show();
            // The handle exists only after Show, and SetWindowPos inside position needs it.
            IntPtr handle = new WindowInteropHelper(w).Handle;
            // center and foot are the item's anchor point in physical screen pixels; position and
            // the initial placement below overwrite them.
            int center = monitor.left;
            int foot = monitor.bottom;
            int grabX = 0;
            int grabY = 0;
            bool docked = !place.y.HasValue;
            // Custom anchors count only when anchorY is positive; otherwise the anchor is the
            // bottom-center of the picture (0.5, 1).
            double anchorX = item.anchorY > 0 ? item.anchorX : 0.5;
            double anchorY = item.anchorY > 0 ? item.anchorY : 1;
            // Puts the anchor at (x, y) on monitor m. A docked item stands on the monitor bottom;
            // a free one is clamped vertically inside the monitor.
            Action<int, int, ShelfMonitor, bool> position = (x, y, m, dock) => {
                center = x;
                docked = dock;
                // The free lower limit is 1.5% of monitor height below its top, rounded up: a
                // 0–1080 monitor gives ceil(16.2) = 17, so y = 5 becomes 17.
                foot = dock ? m.bottom : Math.Max(m.top + (int)Math.Ceiling((m.bottom - m.top) * 0.015), Math.Min(m.bottom, y));
                // Moving the window can carry it onto a monitor with another DPI, so the sizes are
                // recomputed once more if Dpi(w) changed after the move.
                for (int attempt = 0; attempt < 2; attempt++) {
                    double dpi = Dpi(w);
                    // Physical size tracks DPI only between 0.85 and 1.65: height 100, aspect 0.8
                    // at dpi 2.0 gives 132×165 pixels and a picture of 66×82.5 units.
                    double scale = Math.Max(0.85, Math.Min(1.65, dpi));
                    int pixelWidth = Math.Max(1, (int)Math.Round(height * aspect * scale));
                    int pixelHeight = (int)Math.Round(height * scale);
                    int left = x - (int)Math.Round(anchorX * pixelWidth);
                    int top = foot - (int)Math.Round(anchorY * pixelHeight);
                    // The window is cut to the monitor's bounds; the picture is shifted left or up
                    // inside the clipping canvas by the amount cut off, so only the on-screen part
                    // shows.
                    int clipLeft = Math.Max(left, m.left);
                    int clipRight = Math.Min(left + pixelWidth, m.right);
                    int clipTop = Math.Max(top, m.top);
                    int clipBottom = Math.Min(top + pixelHeight, m.bottom);
                    pic.Width = pixelWidth / dpi;
                    pic.Height = pixelHeight / dpi;
                    Canvas.SetLeft(pic, (left - clipLeft) / dpi);
                    Canvas.SetTop(pic, (top - clipTop) / dpi);
                    // Width and height stay at least 1 even when the item is pushed fully past an
                    // edge.
                    SetWindowPos(handle, IntPtr.Zero, clipLeft, clipTop, Math.Max(1, clipRight - clipLeft), Math.Max(1, clipBottom - clipTop), 20);
                    if (Dpi(w) == dpi) return;
                }
            };
            // A string x such as "left:200" or "right:200" is an edge offset; any other value is
            // read as a fraction of monitor width.
            string edge = place.x as string;
            double offset;
            if (edge != null && edge.Contains(":") && double.TryParse(edge.Split(':')[1], NumberStyles.Number, CultureInfo.InvariantCulture, out offset)) {
                // The window is first put on the target monitor so that Dpi(w) below reads that
                // monitor's DPI.
                position(monitor.left + (monitor.right - monitor.left) / 2, monitor.bottom, monitor, true);
                // The offset is scaled like the sprite and kept between 1.5% and 98.5% of the
                // width: 200 at scale 1.25 on 1920 pixels gives 250/1920 ≈ 0.13, a distance of
                // 250.
                double fraction = Math.Max(0.015, Math.Min(0.985, offset * Math.Max(0.85, Math.Min(1.65, Dpi(w))) / (monitor.right - monitor.left)));
                int distance = (int)Math.Round(fraction * (monitor.right - monitor.left));
                // Anything not starting with "left" is measured inward from the right edge.
                center = edge.StartsWith("left") ? monitor.left + distance : monitor.right - distance;
            } else {
                center = monitor.left + (int)Math.Round(Convert.ToDouble(place.x, CultureInfo.InvariantCulture) * (monitor.right - monitor.left));
            }
            // A missing y means docked, and its fraction defaults to 1, the monitor bottom.
            int bottom = monitor.top + (int)Math.Round((place.y ?? 1) * (monitor.bottom - monitor.top));
            position(center, bottom, monitor, !place.y.HasValue);
            w.Opacity = 1;
            // Removal is only requested through the bridge; with no bridge nothing happens.
            Action remove = () => {
                if (bridge != null) bridge.Send(new ShelfCommand<string, string, string, string, int>("catalog", "minus", set.id, item.id, index));
            };
            ContextMenu menu = UiBuilder.Flyout();
            menu.Placement = PlacementMode.MousePoint;
            MenuItem removeItem = new MenuItem { Header = Localizer.Choose("Убрать", "Remove") };
            removeItem.Click += (sender, e) => remove();
            menu.Items.Add(removeItem);
            hit.ContextMenu = menu;
            // The grab offset keeps the anchor at the same distance from the pointer throughout
            // the drag. WinForms Cursor.Position gives physical pixels, the same units as center
            // and foot.
            hit.MouseLeftButtonDown += (sender, e) => {
                var pointer = WF.Cursor.Position;
                grabX = center - pointer.X;
                grabY = foot - pointer.Y;
                w.Activate();
                hit.CaptureMouse();
            };
            // During a drag the window only moves locally; nothing is sent until the button is
            // released.
            hit.MouseMove += (sender, e) => {
                if (!hit.IsMouseCaptured) return;
                var pointer = WF.Cursor.Position;
                ShelfMonitor target = MonitorAt(pointer.X, pointer.Y);
                // The pointer position decides the target monitor, so an item can be dragged
                // across screens; outside every monitor it stays put.
                if (target != null) position(pointer.X + grabX, pointer.Y + grabY, target, DockAt(target, pointer.Y + grabY, pointer.Y, Dpi(w)));
            };
            hit.MouseLeftButtonUp += (sender, e) => {
                if (!hit.IsMouseCaptured) return;
                hit.ReleaseMouseCapture();
                var pointer = WF.Cursor.Position;
                // Dropping over the toolbar removes the item instead of moving it.
                if (InToolbar(pointer.X, pointer.Y)) {
                    remove();
                    return;
                }
                ShelfMonitor target = MonitorAt(pointer.X, pointer.Y);
                if (target != null) SendPosition("move", set, item, index, target, pointer.X + grabX, pointer.Y + grabY, DockAt(target, pointer.Y + grabY, pointer.Y, Dpi(w)));
            };
            // Delete removes, Escape ends arranging, and arrow keys nudge the anchor. Any other
            // key returns before e.Handled, so it passes through.
            w.PreviewKeyDown += (sender, e) => {
                if (e.Key == Key.Delete) remove();
                else if (e.Key == Key.Escape) FinishArrangement(true);
                else if (e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Up || e.Key == Key.Down) {
                    // Exactly Shift gives a 10-pixel step; no modifier, or Shift combined with
                    // others, gives 2.
                    int step = Keyboard.Modifiers == ModifierKeys.Shift ? 10 : 2;
                    int x = center + (e.Key == Key.Left ? -step : e.Key == Key.Right ? step : 0);
                    int y = foot + (e.Key == Key.Up ? -step : e.Key == Key.Down ? step : 0);
                    // Up always undocks. Down docks once y reaches the monitor bottom: foot 1078,
                    // step 2 gives 1080, which docks. Left and Right keep the current dock state.
                    bool dock = e.Key != Key.Up && (e.Key == Key.Down ? y >= monitor.bottom : docked);
                    // Nudges use the monitor this window was created for and are sent at once, not
                    // moved locally first.
                    SendPosition("move", set, item, index, monitor, x, y, dock);
                } else return;
                e.Handled = true;
            };
            return w;
        }
        static Cursor DecodeDesktopShovel(string data) {
            // Empty data or more than 400000 characters gives no cursor.
            if (string.IsNullOrEmpty(data) || data.Length > 400000) return null;
            try {
                // The base64 bytes are loaded as a cursor without DPI scaling. The listed
                // exceptions give null; any other exception propagates.
                using (MemoryStream stream = new MemoryStream(Convert.FromBase64String(data))) return new Cursor(stream, false);
            } catch (FormatException) {
            } catch (ArgumentException) {
            } catch (Win32Exception) {
            } catch (IOException) {
            }
            return null;
        }
        internal Cursor DesktopShovelFor(string device) {
            PreparedShovel shovel;
            // Falls back to the arrow when the device is null or unknown, or when its image failed
            // to decode.
            if (device == null || !desktopShovels.TryGetValue(device, out shovel) || shovel.Image == null) return Cursors.Arrow;
            return shovel.Image;
        }
        Cursor ShovelAtPointer() {
            // The screen under the pointer chooses the cursor, so each monitor can show its own
            // shovel.
            return DesktopShovelFor(WF.Screen.FromPoint(WF.Cursor.Position).DeviceName);
        }
        void SetDesktopShovel(bool active, bool systemShovel = false, Dictionary<string, string> images = null) {
            Dictionary<string, PreparedShovel> previous = desktopShovels;
            // With images null the current map is kept and only the active state changes.
            if (images != null) {
                desktopShovels = new Dictionary<string, PreparedShovel>(StringComparer.OrdinalIgnoreCase);
                foreach (KeyValuePair<string, string> image in images) {
                    PreparedShovel shovel;
                    // An entry whose data is unchanged keeps its already decoded cursor instead of
                    // being decoded again.
                    if (!previous.TryGetValue(image.Key, out shovel) || shovel.Data != image.Value)
                        shovel = new PreparedShovel { Data = image.Value, Image = DecodeDesktopShovel(image.Value) };
                    desktopShovels[image.Key] = shovel;
                }
            }
            // A system shovel shows the plain arrow while active; only a desktop shovel uses the
            // per-screen images.
            pendingDesktopShovel = active && !systemShovel;
            UpdateDesktopShovelCursor(active);
            // The lesson scene is told about new images before the old cursors are disposed below.
            if (images != null && lessonScene != null) lessonScene.RefreshToolCursor();
            if (images != null) {
                foreach (KeyValuePair<string, PreparedShovel> old in previous) {
                    PreparedShovel kept;
                    // Old cursors not carried into the new map are disposed only after the window
                    // and scene have switched away from them.
                    if (old.Value.Image != null && (!desktopShovels.TryGetValue(old.Key, out kept) || kept != old.Value)) old.Value.Image.Dispose();
                }
            }
        }
        void UpdateDesktopShovelCursor(bool active) {
            Cursor cursor = null;
            // When inactive the window cursor is cleared and ForceCursor turned off.
            if (active) cursor = pendingDesktopShovel ? ShovelAtPointer() : Cursors.Arrow;
            // Nothing is reapplied when both cursor and force state are unchanged.
            if (Cursor == cursor && ForceCursor == active) return;
            Cursor = cursor;
            ForceCursor = active;
            // Applies the change now rather than on the next mouse move.
            Mouse.UpdateCursor();
        }
        void WelcomeAction(string op) {
            if (bridge != null) bridge.Send(new WelcomeCommand<string, string>("welcome", op));
        }
        void WelcomeStrip() {
            string step = Desk.welcomeStep;
            // With no step and no snow lesson there is no strip, and the remembered target resets
            // so the next strip pulses again.
            if (string.IsNullOrEmpty(step) && !Desk.snowLesson) {
                lastWelcomeTarget = "";
                return;
            }
            string target = "";
            string actionText = null;
            Action action = null;
            string message;
            // Effects being off or paused wins over every lesson step.
            if (Desk.mode == "off" || Desk.quickPaused) {
                actionText = Localizer.Choose("Включить эффекты", "Turn on effects");
                action = () => Send("start");
                message = Localizer.Choose("Чтобы продолжить знакомство, включите эффекты на рабочем столе.", "Turn on desktop effects to continue.");
            } else if (step == "collection") {
                if (Page != "library") {
                    target = "nav-library";
                    message = Localizer.Choose("Откройте «Герои и коллекции».", "Open Heroes and collections.");
                } else if (shelfDetail != "base") {
                    // With no collection open the Base cover is ringed; with another collection
                    // open the back button is.
                    target = shelfDetail == null ? "pack-base" : "catalog-back";
                    message = Localizer.Choose("Откройте обложку «Базовая».", "Open the Base collection cover.");
                } else {
                    target = "set-enabled";
                    ShelfSet basic = (Desk.shelf ?? new ShelfSet[0]).FirstOrDefault(s => s.id == "base");
                    if (basic == null || !basic.enabled) {
                        message = Localizer.Choose("Включите «Базовую», чтобы позвать первого снеговика.", "Turn on Base to invite your first snowman.");
                    } else if (!Desk.heroesOn) {
                        target = "enable-guests";
                        message = Localizer.Choose("Включите показ героев, чтобы встретить снеговика.", "Turn characters on to meet the snowman.");
                    } else if (new[] { "red", "green", "blue" }.All(k => (basic.hidden ?? new string[0]).Contains(k))) {
                        if (Preferences.EffectiveSeason != "winter") {
                            target = "";
                            actionText = Localizer.Choose("Выбрать зиму", "Choose winter");
                            action = () => SelectSeason("winter");
                            message = Localizer.Choose("Снеговики этой коллекции сейчас ждут зимы.", "The collection’s snowmen are waiting for winter.");
                        } else {
                            target = "member-red";
                            message = Localizer.Choose("Включите одного из снеговиков.", "Enable one of the snowmen.");
                        }
                    } else {
                        message = Localizer.Choose("Базовая коллекция включена.", "The Base collection is on.");
                        actionText = Localizer.Choose("Дальше", "Continue");
                        action = () => WelcomeAction("next");
                    }
                }
            } else if (Desk.sculpt && Desk.snowLesson) {
                message = Localizer.Choose("Тяните по сугробу левой кнопкой. Отпустите, когда ком готов. Скатайте ещё один и перетащите его на первый.", "Left-drag along the snowdrift. Release when the ball is ready. Roll another and drag it on top of the first.");
            } else if (Page != "home") {
                target = "nav-home";
                message = Localizer.Choose("Откройте «Сезоны», чтобы попробовать лопату.", "Open Seasons to try the shovel.");
            } else if (Preferences.EffectiveSeason != "winter") {
                actionText = Localizer.Choose("Выбрать зиму", "Choose winter");
                action = () => SelectSeason("winter");
                message = Localizer.Choose("Для занятия со снегом нужна зима.", "Choose winter to try the snow tools.");
            } else if (step == "shovel") {
                target = "home-tool";
                message = Localizer.Choose("Нажмите «Взять лопату» и подведите её к сугробу над панелью задач.", "Take the shovel and move it to the snow above the taskbar.");
            } else {
                target = "home-snowball";
                message = Localizer.Choose("Нажмите «Слепить снеговика», чтобы скатать два шара.", "Choose Make a snowman to start rolling two snowballs.");
            }
            // Side margins shrink from 24 to 14 in the narrow layout.
            DockPanel strip = new DockPanel { LastChildFill = true, Margin = new Thickness(slim ? 14 : 24, 5, slim ? 14 : 24, 5) };
            // With no step but a running snow lesson, the link ends the lesson instead of
            // skipping.
            Button skip = UiBuilder.Link("welcome-skip", string.IsNullOrEmpty(step) ? Localizer.Choose("Закончить урок", "End lesson") : Localizer.Choose("Пропустить", "Skip"), () => WelcomeAction("skip"), TypeScale.Body, null);
            skip.Margin = new Thickness(10, 0, 0, 0);
            // Docked right and added first, so Skip stays the rightmost control; the message added
            // last fills the remaining width.
            DockPanel.SetDock(skip, Dock.Right);
            strip.Children.Add(skip);
            if (actionText != null) {
                Button next = UiBuilder.Button("welcome-next", actionText, action, null);
                DockPanel.SetDock(next, Dock.Right);
                strip.Children.Add(next);
            }
            TextBlock text = UiBuilder.Text(message, TypeScale.Body, "Ink", false);
            text.VerticalAlignment = VerticalAlignment.Center;
            strip.Children.Add(text);
            // Adds a star row and makes row 1 auto-sized so the strip takes only its own height;
            // the notice layer moves down to the new row 2.
            Shell.RowDefinitions.Add(new RowDefinition { Height = UiBuilder.Star(1) });
            Shell.RowDefinitions[1].Height = GridLength.Auto;
            Grid.SetRow(noticeLayer, 2);
            UiBuilder.Put(Shell, strip, 0, 1);
            // The ring pulses and scrolls into view only when the target differs from the last
            // strip, so re-renders of the same step stay still.
            bool animate = target != lastWelcomeTarget;
            lastWelcomeTarget = target;
            // Shell is captured so the deferred callback can see whether a later render replaced
            // it.
            Grid owner = Shell;
            if (target.Length == 0) return;
            // Loaded priority lets layout finish, so the target element exists and has an adorner
            // layer.
            Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() => {
                if (Shell != owner) return;
                FrameworkElement element = Find(owner, target);
                if (element == null) return;
                if (animate) element.BringIntoView();
                AdornerLayer layer = AdornerLayer.GetAdornerLayer(element);
                if (layer == null) return;
                RingAdorner ring = new RingAdorner(element);
                layer.Add(ring);
                if (animate && SystemParameters.ClientAreaAnimation) {
                    // Fades to 0.27 and back in 450 ms, twice. FillBehavior.Stop returns the ring
                    // to full opacity when the pulse ends.
                    DoubleAnimation pulse = new DoubleAnimation(1, 0.27, TimeSpan.FromMilliseconds(450)) { AutoReverse = true, RepeatBehavior = new RepeatBehavior(2), FillBehavior = FillBehavior.Stop };
                    ring.BeginAnimation(UIElement.OpacityProperty, pulse);
                }
            }));
        }
        void OnShovelMouseMove(object sender, MouseEventArgs e) {
            // Returns early with fewer than two per-screen images; otherwise it re-resolves the
            // cursor as the pointer moves.
            if (desktopShovels.Count < 2) return;
            if (pendingDesktopShovel) UpdateDesktopShovelCursor(true);
            if (lessonScene != null) lessonScene.RefreshToolCursor();
        }
        void OnSaveRequested(object sender, EventArgs e) {
            SaveNow();
        }
        void OnNoticeTimerTick(object sender, EventArgs e) {
            // One-shot: the notice is cleared once and the timer stays stopped until restarted.
            noticeTimer.Stop();
            statusMessage = "";
            UpdateNotice();
        }
        void OnBuildupTick(object sender, EventArgs e) {
            // Each tick adds a fixed 0.6 to the buildup.
            AdvanceBuildup(0.6);
        }
        void OnTruckTimerTick(object sender, EventArgs e) {
            // One-shot: ends the vehicle display, marks the desktop swept and resets buildup to 0.
            truckTimer.Stop();
            showingVehicle = false;
            Swept = true;
            buildup = 0;
            RefreshScene();
        }
        void OnWindowSizeChanged(object sender, SizeChangedEventArgs e) {
            // Three width and height thresholds pick the layout; Render runs only when at least
            // one of them flips.
            bool narrow = ActualWidth < 930;
            bool low = ActualHeight < 580;
            bool wrapNav = ActualWidth < 670;
            if (narrow == slim && low == compactHeight && wrapNav == secondNavRow) return;
            slim = narrow;
            compactHeight = low;
            secondNavRow = wrapNav;
            Render(false, null);
        }
        void OnSceneRefreshRequested(object sender, EventArgs e) {
            RefreshScene();
        }
        void OnSceneStateChanged(object sender, DependencyPropertyChangedEventArgs e) {
            RefreshScene();
        }
        void OnTitleThemeChanged(object sender, EventArgs e) {
            SetTitleTheme();
        }
        void OnKeyDownDismissTool(object sender, KeyEventArgs e) {
            // Only Escape with a tool in hand is consumed; other keys pass on.
            if (e.Key != Key.Escape || !ToolActive) return;
            ToolActive = false;
            RefreshScene();
            Notice("Инструмент убран.");
            e.Handled = true;
        }
        void OnLoadedConnectDesktop(object sender, RoutedEventArgs e) {
            ConnectDesktop();
        }
        void OnEngineStopped() {
            engineReady = false;
            starting = false;
            // The desktop state is replaced with a fresh one in "off" mode.
            Desk = new DesktopState { mode = "off" };
            // Turns the shovel cursor off but keeps the decoded images, since images is null.
            SetDesktopShovel(false, false, null);
            RefreshProgramServices();
            Render(false, null);
            Notice("Движок завершил работу. Откройте Dralavex заново.");
        }
        void OnWindowReturned(object sender, EventArgs e) {
            // Both refreshes need a running engine; the return check runs once and then clears its
            // flag.
            if (Page == "settings" && engineReady) RefreshPrograms();
            if (checkOnReturn && engineReady) {
                checkOnReturn = false;
                ShelfAction("returned", "", "", null);
            }
        }
        static bool HasProgramInfo(KeyValuePair<string, DesktopProgramInfo> p) {
            return p.Value != null;
        }
        int ProgramSortRank(KeyValuePair<string, DesktopProgramInfo> p) {
            // Allowed programs rank 1 and others 0.
            return ProgramAllowed(p.Key) ? 1 : 0;
        }
        static bool IsNotServiceOverlay(KeyValuePair<string, DesktopProgramInfo> p) {
            // Reads p.Value without a null check, so it needs entries that pass HasProgramInfo.
            return !p.Value.serviceOverlay;
        }
        static bool IsServiceOverlay(KeyValuePair<string, DesktopProgramInfo> p) {
            return p.Value.serviceOverlay;
        }
        void ToggleServicesExpanded() {
            servicesExpanded = !servicesExpanded;
            FilterApplications();
        }
        static bool IsServiceOverlayEntry(KeyValuePair<string, DesktopProgramInfo> p) {
            return p.Value.serviceOverlay;
        }
        bool IsShelfDetailSet(ShelfSet s) {
            return s.id == shelfDetail;
        }
        static bool HasOwnedEnabledItems(ShelfSet s) {
            // A null items array counts as empty.
            return s.owned && s.enabled && (s.items ?? new ShelfItem[0]).Length > 0;
        }
    }
}
