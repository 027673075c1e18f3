/*
 * Builds the shelf tiles for collections, the confirmation dialog for removing a collection from
 * the PC, and an arrangement mode in which the main window hides while a borderless topmost
 * toolbar lets the user drag items onto monitors. BeginArrangement creates a session id and the
 * toolbar, reports "arrange" through ShelfAction, and starts a 600 ms timer. The timer rebuilds
 * when state is dirty and ends the session when another window fills a whole screen.
 * UpdateArrangement rebuilds the toolbar from installed sets and keeps one window per placement
 * key in placedWindows. FinishArrangement closes all of it and reports "finishLayout" with the
 * same session id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Media;
using System.Runtime.InteropServices;
using System.Text;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using Cursor = System.Windows.Input.Cursor;
using Cursors = System.Windows.Input.Cursors;
using Size = System.Windows.Size;
using Point = System.Windows.Point;
using Color = System.Windows.Media.Color;
using Screen = System.Windows.Forms.Screen;
using Button = System.Windows.Controls.Button;
using MessageBox = System.Windows.MessageBox;
using MouseButtonEventArgs = System.Windows.Input.MouseButtonEventArgs;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;

namespace SyvaVel {
    internal sealed partial class MainWindow : Window {
        /// <summary>
        /// Builds one shelf tile. In compact mode, variants are shown as a single glyph. Otherwise
        /// the first two variant pictures are staggered, or a single picture is shown. Below that
        /// come the name, the optional counter and a tool note. Only owned sets with an action get
        /// a clickable tile with a check badge; all others get a static "Surface" box.
        /// </summary>
        Border ShelfMember(ShelfSet set, string id, string image, bool on,
                Action action, FrameworkElement counter, double width,
                string[] variants = null, bool compact = false) {
            var content = new Grid { Height = compact ? 108 : 180, Width = width - 4 };
            if (variants != null && compact) {
                var glyph = UiBuilder.Glyph("M2,5 L6,5 C11,5 12,15 17,15 L21,15 M17,12 L21,15 17,18 M2,15 L6,15 C8,15 9,13 10,12 M12,8 C14,5 15,5 17,5 L21,5 M17,2 L21,5 17,8",
                    40, "Ink", 2.4, false);
                glyph.VerticalAlignment = VerticalAlignment.Top;
                glyph.Margin = new Thickness(0, 14, 0, 0);
                content.Children.Add(glyph);
            } else if (variants != null) {
                // At most two variants are drawn: the first at the top left with a 10 px top
                // margin, the second at the right 65 px down, so they overlap diagonally.
                for (int v = 0; v < Math.Min(2, variants.Length); v++) {
                    var half = MemberPic(set, variants[v], width * 0.55, 68);
                    half.VerticalAlignment = VerticalAlignment.Top;
                    half.HorizontalAlignment = v == 0 ? HorizontalAlignment.Left : HorizontalAlignment.Right;
                    half.Margin = new Thickness(8, v == 0 ? 10 : 65, 8, 0);
                    content.Children.Add(half);
                }
            } else {
                // Picture height is 62 when compact, 80 when a counter needs room in the footer,
                // and 100 otherwise.
                var icon = MemberPic(set, image, width - 22, compact ? 62 : counter != null ? 80 : 100);
                icon.VerticalAlignment = VerticalAlignment.Top;
                icon.Margin = new Thickness(2, compact ? 4 : 10, 2, 0);
                content.Children.Add(icon);
            }
            var foot = new StackPanel { VerticalAlignment = VerticalAlignment.Bottom,
                Margin = new Thickness(5, 0, 5, 10) };
            var label = UiBuilder.Text(MemberName(set, id), 14, "Ink", true);
            label.TextAlignment = TextAlignment.Center;
            foot.Children.Add(label);
            if (counter != null) foot.Children.Add(counter);
            content.Children.Add(foot);
            // The note appears only for ids listed in set.tools; "leaf-vacuum" gets its own
            // wording and every other tool says it replaces the standard one.
            if (set.tools != null && set.tools.Contains(id)) {
                var replaces = UiBuilder.Text(id == "leaf-vacuum" ? Localizer.Choose("Собирает листья", "Collects leaves")
                    : Localizer.Choose("Вместо обычной", "Replaces standard tool"), TypeScale.Hint, "Muted", false);
                replaces.TextAlignment = TextAlignment.Center;
                foot.Children.Add(replaces);
            }
            // The badge shows a tick and accent fill when on, and an empty outlined circle when
            // off; the tile background switches between "Selection" and "Field" the same way.
            if (action != null && set.owned) {
                var mark = UiBuilder.Line(on ? "✓" : "", TypeScale.Body, on ? "AccentInk" : "Muted", FontWeights.Bold);
                mark.TextAlignment = TextAlignment.Center;
                content.Children.Add(new Border {
                    Width = 26, Height = 26, CornerRadius = new CornerRadius(13),
                    Margin = new Thickness(8),
                    Background = on ? UiBuilder.Brush("Accent") : Brushes.Transparent,
                    BorderBrush = UiBuilder.Brush(on ? "Accent" : "Line"), BorderThickness = new Thickness(2),
                    Child = mark, HorizontalAlignment = HorizontalAlignment.Right,
                    VerticalAlignment = VerticalAlignment.Top
                });
                var b = UiBuilder.Bare("member-" + id, content, action, MemberName(set, id));
                // Zero padding lets the content grid, which is 4 px narrower than the tile width,
                // fill the clickable element.
                b.Padding = new Thickness(0);
                return UiBuilder.Box(b, 14, true, on ? "Selection" : "Field");
            }
            return UiBuilder.Box(content, 14, true, "Surface");
        }

        /// <summary>
        /// Returns the dialog without showing it, so the caller decides how to open it. The text
        /// tells the user the collection stays among their purchases and can be downloaded again.
        /// </summary>
        internal Window RemoveCollectionDialog(ShelfSet set) {
            DockPanel box; var dialog = StudioDialog(Localizer.Choose("Удалить с компьютера?", "Remove from this PC?"), 420, 190, out box);
            string name = ShelfName(set.id, set.title);
            DialogHead(box, Localizer.Choose("Удалить с компьютера?", "Remove from this PC?"),
                Localizer.Choose("«" + name + "» останется в ваших покупках. Коллекцию можно скачать снова.",
                    "“" + name + "” will stay in your purchases. You can download it again."));
            var actions = new StackPanel { Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Bottom };
            var cancel = UiBuilder.Button("remove-cancel", Localizer.Choose("Отмена", "Cancel"), () => dialog.Close(), null);
            // IsCancel makes Escape press Cancel, which only closes the dialog.
            cancel.IsCancel = true; actions.Children.Add(cancel);
            // The dialog is closed before "removeLocal" is sent for the set id, so it is already
            // gone while the removal is handled.
            var confirm = UiBuilder.Button("remove-confirm", Localizer.Choose("Удалить", "Remove"), () => {
                dialog.Close(); ShelfAction("removeLocal", set.id, "", null);
            }, null);
            confirm.Margin = new Thickness(8, 0, 0, 0); actions.Children.Add(confirm);
            box.Children.Add(actions); return dialog;
        }

        /// <summary>
        /// Adds a titled group with an optional action control and hint, followed by a wrapping row
        /// of the given elements. An empty list adds nothing, so no heading is left without
        /// content.
        /// </summary>
        void ShelfSection(Panel parent, string title,
                IList<UIElement> contents, string hint = null,
                FrameworkElement action = null) {
            if (contents.Count == 0) return;
            // Width is capped at the window width minus 70 but never below 290; for example, a 300
            // px window still gives 290.
            var group = new StackPanel { MaxWidth = Math.Max(290, ActualWidth - 70), Margin = new Thickness(0, 5, 16, 16) };
            var heading = new StackPanel { Orientation = Orientation.Horizontal };
            heading.Children.Add(UiBuilder.Line(title, TypeScale.Section, "Ink", FontWeights.SemiBold));
            if (action != null) {
                action.Margin = new Thickness(12, 0, 0, 0);
                heading.Children.Add(action);
            }
            group.Children.Add(heading);
            if (hint != null) group.Children.Add(UiBuilder.Text(hint, TypeScale.Hint, "Muted", false));
            var shelf = new WrapPanel { Margin = new Thickness(0, 10, 0, 0) };
            // Each element must be a FrameworkElement, or the cast throws. Any margin it already
            // had is replaced by the 8 px right and bottom spacing.
            foreach (FrameworkElement it in contents) {
                it.Margin = new Thickness(0, 0, 8, 8);
                shelf.Children.Add(it);
            }
            group.Children.Add(shelf);
            parent.Children.Add(group);
        }

        /// <summary>
        /// Returns the window's DPI as a scale over 96, for example 144 gives 1.5. A zero result,
        /// or a system without GetDpiForWindow, falls back to 1.
        /// </summary>
        static double Dpi(Window w) {
            try { uint d = GetDpiForWindow(new WindowInteropHelper(w).Handle); return d == 0 ? 1 : d / 96.0; }
            catch (EntryPointNotFoundException) { return 1; }
        }

        /// <summary>
        /// Creates a chromeless, topmost, non-activating window sized to its content and kept off
        /// the taskbar. AttachArrangement is hooked to SourceInitialized, so it runs once the
        /// native handle exists.
        /// </summary>
        static Window OverlayForArrange(string name, bool transparent) {
            var overlay = new ArrangementWindow();
            overlay.window = new Window { Title = name, WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize, AllowsTransparency = true,
                Background = transparent ? Brushes.Transparent : UiBuilder.Brush("Base"),
                ShowInTaskbar = false, Topmost = true, ShowActivated = false,
                SizeToContent = SizeToContent.WidthAndHeight, WindowStartupLocation = WindowStartupLocation.Manual };
            overlay.window.SourceInitialized += overlay.AttachArrangement;
            return overlay.window;
        }

        void BeginArrangement() {
            // A second call while the toolbar exists does nothing.
            if (arrangeBar != null) return;
            // Setting arrangeDirty to true forces the first UpdateArrangement to build the
            // content. arrangeReady stays false until monitors are known.
            arrangeSession = Guid.NewGuid().ToString("N"); arrangeMonitorKey = null; arrangeReady = false; arrangeDirty = true; arrangeBarMoved = false;
            arrangeBar = OverlayForArrange(Localizer.Choose("Расставьте предметы", "Arrange objects"), true);
            arrangeBar.MaxWidth = Math.Min(1080, Math.Max(280, SystemParameters.WorkArea.Width - 32));
            // Each size change re-centres the toolbar horizontally in the work area until the user
            // has dragged it by its title.
            arrangeBar.SizeChanged += delegate { if (arrangeBar != null && !arrangeBarMoved) arrangeBar.Left = SystemParameters.WorkArea.Left + (SystemParameters.WorkArea.Width - arrangeBar.ActualWidth) / 2; };
            arrangeBar.Top = SystemParameters.WorkArea.Top + 20;
            arrangeBar.PreviewKeyDown += delegate(object sender, KeyEventArgs e) { if (e.Key == Key.Escape) { e.Handled = true; FinishArrangement(); } };
            // Closing the toolbar by any other route also ends the session. The null check stops
            // recursion, because FinishArrangement clears arrangeBar before closing it.
            arrangeBar.Closed += delegate { if (arrangeBar != null) FinishArrangement(); };
            // Rebuilds are skipped while the mouse is captured, so a pending rebuild is retried
            // once capture is lost.
            arrangeBar.LostMouseCapture += RetryArrangement;
            ShelfAction("arrange", "", "", arrangeSession);
            Hide(); UpdateArrangement(false); arrangeBar.Show(); arrangeBar.Activate();
            gameCheck = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(600) };
            // Every 600 ms a dirty state is rebuilt, then the foreground window is checked. The
            // toolbar, placed item windows, the desktop and taskbar classes, and maximized windows
            // that keep their caption bits (0x00C00000) are all ignored.
            gameCheck.Tick += delegate {
                if (arrangeDirty) UpdateArrangement(false);
                IntPtr h = GetForegroundWindow();
                if (h == IntPtr.Zero || arrangeBar == null || h == new WindowInteropHelper(arrangeBar).Handle
                        || placedWindows.Values.Any(w => new WindowInteropHelper(w).Handle == h)) return;
                StringBuilder className = new StringBuilder(128); GetClassName(h, className, className.Capacity);
                if (new[]{"Progman","WorkerW","Shell_TrayWnd","Shell_SecondaryTrayWnd"}.Contains(className.ToString())) return;
                if (IsZoomed(h) && (GetWindowStyle(h, -16) & 0x00C00000) == 0x00C00000) return;
                NativeArea rect;
                if (!GetWindowRect(h, out rect)) return;
                System.Drawing.Rectangle screen = Screen.FromHandle(h).Bounds;
                // A window whose rectangle covers its whole screen ends arrangement without
                // activating the main window, so that full-screen window keeps focus.
                if (rect.left <= screen.Left && rect.top <= screen.Top && rect.right >= screen.Right && rect.bottom >= screen.Bottom)
                    FinishArrangement(false);
            };
            gameCheck.Start();
        }

        void FinishArrangement(bool foreground = true) {
            // arrangeBar is cleared first, so the Closed handler and any repeated call return at
            // once.
            Window bar = arrangeBar; if (bar == null) return; arrangeBar = null;
            // The session id is read before it is cleared, so "finishLayout" still carries it.
            if (gameCheck != null) { gameCheck.Stop(); gameCheck = null; } string session = arrangeSession; arrangeSession = null; arrangeMonitorKey = null; arrangeReady = false;
            foreach (var w in placedWindows.Values) w.Close(); placedWindows.Clear();
            if (bar.IsVisible) bar.Close(); ShelfAction("finishLayout", "", "", session); Show();
            if (foreground) Activate();
        }

        void RetryArrangement(object sender, MouseEventArgs args) {
            // Queued at Background priority so the rebuild runs after the capture change has
            // finished processing.
            if (arrangeDirty) Dispatcher.BeginInvoke(new Action(delegate { UpdateArrangement(false); }), DispatcherPriority.Background);
        }

        /// <summary>
        /// Rebuilds the toolbar and reconciles item windows only when something changed. Monitor
        /// data is used only when there is no bridge, or when Desk.layoutSession matches this
        /// session, so monitors reported for another session are treated as none.
        /// </summary>
        void UpdateArrangement(bool catalogChanged = false) {
            if (arrangeBar == null) return;
            ShelfMonitor[] monitors = bridge == null || Desk.layoutSession == arrangeSession ? Desk.monitors : null;
            if (monitors == null) monitors = new ShelfMonitor[0];
            // The key joins each monitor's id, device, bounds and primary flag; any change to
            // these marks the layout dirty.
            string key = string.Join("|", monitors.Select(d => string.Join(",", d.id, d.device, d.left, d.top, d.right, d.bottom, d.primary)));
            arrangeDirty |= catalogChanged || key != arrangeMonitorKey;
            // A rebuild is skipped while another is running or the mouse is captured, because
            // replacing the content would discard the element being dragged.
            if (!arrangeDirty || rebuildingArrange || Mouse.Captured != null) return;
            // Once the layout is ready, an empty monitor list leaves the existing windows alone
            // instead of closing them all.
            if (arrangeReady && monitors.Length == 0) return;
            rebuildingArrange = true;
            try {
                var keep = new HashSet<string>(); var shown = new StackPanel { Margin = new Thickness(18) };
                var heading = UiBuilder.Columns(new[] { UiBuilder.Star(1), GridLength.Auto, UiBuilder.Px(10), GridLength.Auto });
                var title = UiBuilder.Line(Localizer.Choose("Расставьте предметы", "Arrange objects"), TypeScale.Section, "Ink", FontWeights.SemiBold);
                title.Cursor = Cursors.SizeAll;
                title.ToolTip = Localizer.Choose("Переместить панель", "Move toolbar");
                title.MouseLeftButtonDown += delegate { if (arrangeBar != null) { arrangeBarMoved = true; arrangeBar.DragMove(); } };
                title.VerticalAlignment = VerticalAlignment.Center;
                UiBuilder.Put(heading, title, 0, 0);
                UiBuilder.Put(heading, UiBuilder.Button("arrange-reset", Localizer.Choose("Отменить изменения", "Undo changes"),
                    delegate { ShelfAction("restoreLayout", "", "", arrangeSession); }, null), 1, 0);
                UiBuilder.Put(heading, UiBuilder.Primary("arrange-done", Localizer.Choose("Готово", "Done"),
                    () => FinishArrangement(), null), 3, 0);
                shown.Children.Add(heading);
            var hintText = UiBuilder.Text(Localizer.Choose("Перетащите предмет в любое место. Подведите его к панели задач, чтобы поставить на край.",
                    "Drag an object anywhere. Move it down to the taskbar to dock it on the edge."), 14, "Muted", false);
            hintText.Margin = new Thickness(0, 4, 0, 0);
            shown.Children.Add(hintText);
            var shelf = new WrapPanel { Margin = new Thickness(0, 12, 0, 0) };
            shown.Children.Add(shelf);
            // Only sets that are owned, enabled and installed appear on the toolbar.
            IEnumerable<ShelfSet> installed = (Desk.shelf ?? new ShelfSet[0]).Where(
                s => s.owned && s.enabled && s.installed);
            foreach (ShelfSet set in installed) {
                ShelfItem[] items = set.items ?? new ShelfItem[0];
                for (int i = 0; i < items.Length; i++) { ShelfItem item = items[i];
                    var tile = new StackPanel { Width = 134, Margin = new Thickness(4) };
                    // A click sends "plus" for the item. Dragging is handled by the handlers
                    // below.
                    var image = UiBuilder.Bare("place-" + item.id, MemberPic(set, item.asset, 80, 50), () => ShelfAction("plus", set.id, item.id, null), MemberName(set, item.id));
                    Point start = new Point(); bool dragging = false;
                    image.PreviewMouseLeftButtonDown += delegate(object o, MouseButtonEventArgs e) { start = e.GetPosition(image); dragging = false; };
                    image.MouseMove += delegate(object o, MouseEventArgs e) {
                        // Dragging starts only with the left button held and after the pointer
                        // moves at least 8 units from the press point, so small jitters still
                        // count as clicks.
                        if (e.LeftButton != MouseButtonState.Pressed || (e.GetPosition(image) - start).Length < 8) return;
                        dragging = true; image.CaptureMouse();
                    };
                    image.PreviewMouseLeftButtonUp += delegate(object o, MouseButtonEventArgs e) {
                        // The drop uses the screen pixel position of the cursor. A drop over the
                        // toolbar, or on a screen with no matching monitor, places nothing.
                        if (!dragging || !image.IsMouseCaptured) return;
                        dragging = false; image.ReleaseMouseCapture();
                        System.Drawing.Point pointer = System.Windows.Forms.Cursor.Position;
                        if (InToolbar(pointer.X, pointer.Y)) return;
                        ShelfMonitor monitor = MonitorAt(pointer.X, pointer.Y);
                        // The pointer Y serves as both the foot and the pointer for docking, and
                        // index 0 is sent as the place.
                        if (monitor != null) { SendPosition("plus", set, item, 0, monitor, pointer.X, pointer.Y, DockAt(monitor, pointer.Y, pointer.Y, Dpi(arrangeBar))); e.Handled = true; }
                    };
                    tile.Children.Add(image);
                    var label = UiBuilder.Text(MemberName(set, item.id), TypeScale.Hint, "Ink", true); label.TextAlignment = TextAlignment.Center;
                    tile.Children.Add(label); tile.Children.Add(Counter(set, item));
                    shelf.Children.Add(UiBuilder.Box(tile, 12, true, "Surface"));
                    ShelfPlace[] places = item.places ?? new ShelfPlace[0];
                    for (int place = 0; place < places.Length; place++) {
                        ShelfPlace spot = places[place];
                        // An unknown monitor id falls back to the primary monitor, then to the
                        // first one. With no monitors the place is skipped.
                        ShelfMonitor monitor = monitors.FirstOrDefault(m => m.id == spot.monitor)
                            ?? monitors.FirstOrDefault(m => m.primary) ?? monitors.FirstOrDefault();
                        if (monitor == null) continue;
                        string asset = item.asset;
                        // The spot's own member picture is used only when the set has that picture
                        // and no choice is stored for the item, or the stored choice is "random".
                        if (!string.IsNullOrEmpty(spot.member) && set.pictures != null && set.pictures.ContainsKey(spot.member)) {
                            string choice; if (set.choices == null || !set.choices.TryGetValue(item.id, out choice) || choice == "random") asset = spot.member;
                        }
                        // The key holds everything a placed window shows. Any change produces a
                        // new key, so a fresh window is made and the old one is closed below.
                        // Invariant formatting keeps the key the same across cultures.
                        string windowKey = string.Join("|", set.id, item.id, place, monitor.id, monitor.left, monitor.top,
                            monitor.right, monitor.bottom, Convert.ToString(spot.x, CultureInfo.InvariantCulture),
                            Convert.ToString(spot.y, CultureInfo.InvariantCulture), asset,
                            item.height, item.visible, MemberName(set, item.id));
                        keep.Add(windowKey);
                        if (!placedWindows.ContainsKey(windowKey))
                            placedWindows.Add(windowKey, PlaceWindow(set, item, place, spot, monitor, asset));
                    }
                }
            }
            // Windows whose keys were not produced in this pass are closed and removed. ToArray
            // copies the keys first so the dictionary can be changed while looping.
            bool missing(string k) { return !keep.Contains(k); }
            foreach (string k in placedWindows.Keys.Where(missing).ToArray()) { placedWindows[k].Close(); placedWindows.Remove(k); }
            var panel = UiBuilder.Box(shown, 16, true, "Surface");
            // Width allows 146 per tile for up to 7 tiles plus 36, with at least 584. For example,
            // 3 tiles give 474 and are raised to 584, while 7 or more give 1058, capped by
            // MaxWidth.
            panel.Width = Math.Min(arrangeBar.MaxWidth, Math.Max(584, Math.Min(7, shelf.Children.Count) * 146 + 36));
            arrangeBar.Content = panel; arrangeMonitorKey = key; arrangeDirty = false;
            // "layoutReady" is sent once per session, the first time monitors are known.
            if (monitors.Length > 0 && !arrangeReady) { arrangeReady = true; ShelfAction("layoutReady", "", "", arrangeSession); }
            } finally { rebuildingArrange = false; }
        }

        /// <summary>
        /// Tests a screen pixel point against the toolbar's native rectangle with inclusive edges.
        /// The result is false when there is no toolbar.
        /// </summary>
        bool InToolbar(int x, int y) {
            NativeArea rect;
            return arrangeBar != null && GetWindowRect(new WindowInteropHelper(arrangeBar).Handle, out rect)
                && x >= rect.left && x <= rect.right && y >= rect.top && y <= rect.bottom;
        }

        /// <summary>
        /// Finds the monitor for a screen point by matching the Windows Forms screen device name
        /// without regard to case. The result is null when none matches.
        /// </summary>
        ShelfMonitor MonitorAt(int x, int y) {
            ShelfMonitor[] monitors = Desk.monitors ?? new ShelfMonitor[0];
            string device = Screen.FromPoint(new System.Drawing.Point(x, y)).DeviceName;
            return monitors.FirstOrDefault(m => string.Equals(m.device, device, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Docks when the pointer is at or below the monitor's bottom edge, or the foot is within
        /// 16 px scaled by DPI of it. For example, at dpi 1.5 and bottom 1080, a foot of 1056 or
        /// more docks.
        /// </summary>
        static bool DockAt(ShelfMonitor monitor, int foot, int pointer, double dpi) {
            return pointer >= monitor.bottom || foot >= monitor.bottom - (int)Math.Round(16 * dpi);
        }

        /// <summary>
        /// Sends the position as fractions of the monitor's size, so it does not depend on
        /// resolution. For example, x 2880 on a monitor spanning 1920 to 3840 gives 0.5.
        /// Math.Max(1, …) avoids dividing by zero, a docked item sends a null y, and nothing is
        /// sent without a bridge.
        /// </summary>
        void SendPosition(string op, ShelfSet set, ShelfItem item, int index,
                ShelfMonitor monitor, int x, int foot, bool docked) {
            if (bridge != null) bridge.Send(new { kind = "catalog", action = op, pack = set.id,
                item = item.id, place = index, monitor = monitor.id,
                x = (double)(x - monitor.left) / Math.Max(1, monitor.right - monitor.left),
                y = docked ? (double?)null : (double)(foot - monitor.top) / Math.Max(1, monitor.bottom - monitor.top) });
        }
    }
}
