/*
 * Holds helper types nested in the main window, several of which keep an Owner reference and call
 * back into it. RingAdorner draws a focus ring. MenuEntries is a hand-written iterator that yields
 * the clock menu's key and text pairs, in an order that depends on season and effects mode.
 * LessonActions keeps the lesson scene's material, vehicle and button state, redraws through its
 * draw delegate and shares the window's practice timer. The shelf classes bind a set, item, key or
 * flag so window methods can be passed as simple callbacks, and ArrangementWindow tags a native
 * window with a property that it removes when the window is destroyed.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using System.Xml.Linq;
using Microsoft.Win32;
using MessageBox = System.Windows.MessageBox;
namespace SyvaVel {
  sealed partial class MainWindow : Window {
    /// <summary>
    /// Draws a 2.5-pixel rounded ring 5 pixels outside the adorned element's bounds, using the
    /// Focus brush. The adorner ignores hit tests, so clicks reach the element beneath it.
    /// </summary>
    sealed class RingAdorner : Adorner {
      internal RingAdorner(UIElement target) : base(target) { IsHitTestVisible = false; }
      protected override void OnRender(DrawingContext dc) {
        var rect = new Rect(AdornedElement.RenderSize);
        rect.Inflate(5, 5);
        dc.DrawRoundedRectangle(null, new Pen(UiBuilder.Brush("Focus"), 2.5), rect, 12, 12);
      }
    }

    /// <summary>
    /// Four ints in sequential layout, matching the field order of a Win32 RECT for interop.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    struct NativeArea {
      public int left;
      public int top;
      public int right;
      public int bottom;
    }

    sealed class PreparedShovel {
      internal string Data;
      internal Cursor Image;
    }

    // Пункты меню у часов: открыть, эффекты, инструмент, сезонные действия, выход.
    sealed class MenuEntries : IEnumerable<KeyValuePair<string, string>>,
        IEnumerator<KeyValuePair<string, string>> {
      /// <summary>
      /// stepState is -2 for a fresh enumerable, 0 to 8 for the next step, and -1 while a step is
      /// running, so a re-entrant MoveNext returns false.
      /// </summary>
      KeyValuePair<string, string> current;
      int stepState;
      readonly int initialThreadId;
      public MainWindow Owner;
      public string Season;

      public MenuEntries(int state) {
        stepState = state;
        initialThreadId = Environment.CurrentManagedThreadId;
      }

      IEnumerator<KeyValuePair<string, string>> IEnumerable<KeyValuePair<string, string>>.GetEnumerator() {
        MenuEntries entries;
        // The first enumeration on the creating thread reuses this object. Any other enumeration
        // gets a fresh instance that starts at 0 with the same Owner. Season is not copied, but
        // step 3 sets it before it is used.
        if (Environment.CurrentManagedThreadId == initialThreadId && stepState == -2) {
          stepState = 0;
          entries = this;
        } else {
          entries = new MenuEntries(0);
          entries.Owner = Owner;
        }
        return entries;
      }

      System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
        return ((IEnumerable<KeyValuePair<string, string>>)this).GetEnumerator();
      }

      bool System.Collections.IEnumerator.MoveNext() {
        int state = stepState;
        if (state < 0 || state > 8) return false;
        stepState = -1;
        // Each case yields one pair and names the next step. Traced by season: spring gives open,
        // pause, separator, tool, separator, quit; summer and other seasons add plow before the
        // second separator; winter adds snowball and then plow, eight entries in all.
        switch (state) {
          case 0:
            return Yield(Pair("open", "Открыть Dralavex"), 1);
          case 1:
            // The text depends first on Desk.mode (demo or licensed), then on whether the base
            // pack is present.
            return Yield(Pair("pause", Owner.Desk.mode == "demo" ? "Завершить демо"
              : Owner.Desk.mode == "licensed" ? "Остановить эффекты"
              : Owner.Desk.Has("dralavex-base") ? "Запустить эффекты"
              : Localizer.Translate("Попробовать на рабочем столе") + "…"), 2);
          case 2:
            return Yield(Pair("-", ""), 3);
          case 3:
            // Season is read once here, and steps 4 and 5 reuse it.
            Season = Owner.Preferences.EffectiveSeason;
            // With effects off, the window's own ToolActive decides whether a tool is held;
            // otherwise Desk.tool decides.
            return Yield(Pair("tool", (Owner.Desk.mode == "off" ? Owner.ToolActive : Owner.Desk.tool)
              ? "Убрать инструмент"
              : Season == "winter" ? "Взять лопату"
              : Season == "summer" ? "Взять косилку" : "Взять метлу"), 4);
          case 4:
            if (Season == "winter") return Yield(Pair("snowball", "Скатать шар"), 5);
            return PlowOrSeparator();
          case 5:
            return PlowOrSeparator();
          case 6:
            return Yield(Pair("-", ""), 7);
          case 7:
            return Yield(Pair("quit", "Выход"), 8);
          default:
            return false;
        }
      }

      /// <summary>
      /// Spring has no plow entry, so it jumps straight to the separator at step 7, which skips
      /// step 6.
      /// </summary>
      bool PlowOrSeparator() {
        if (Season != "spring")
          return Yield(Pair("plow", Season == "summer" ? "Пустить косилку" : "Позвать уборщика"), 6);
        return Yield(Pair("-", ""), 7);
      }

      bool Yield(KeyValuePair<string, string> entry, int next) {
        current = entry;
        stepState = next;
        return true;
      }

      KeyValuePair<string, string> IEnumerator<KeyValuePair<string, string>>.Current {
        get { return current; }
      }

      object System.Collections.IEnumerator.Current {
        get { return current; }
      }

      /// <summary>
      /// A pass cannot be restarted; calling GetEnumerator again returns a new instance starting at
      /// step 0.
      /// </summary>
      void System.Collections.IEnumerator.Reset() {
        throw new NotSupportedException();
      }

      void IDisposable.Dispose() {
      }
    }

    // Действия сцены-урока: перерисовка, снег, комья, птица и уборщик.
    sealed class LessonActions {
      /// <summary>
      /// selected must hold at least two entries, because RefreshLesson passes selected[1] to the
      /// scene.
      /// </summary>
      public string[] selected;
      public Profile state;
      public double material;
      public bool vehicle;
      public Action draw;
      public Button stackButton;
      public Button rollButton;
      public MainWindow Owner;

      public void Redraw() {
        draw();
      }

      public void ConsumeMaterial() {
        // Each use removes 7 units and stops at zero: 10 becomes 3, then 0.
        material = Math.Max(0, material - 7);
        draw();
      }

      public void RefreshLesson() {
        if (Owner.lessonScene == null) return;
        // Passes the scene whether material is used up, whether the plow is out, whether simulated
        // idle applies (SimIdle with a positive IdleMinutes), and whether the window is shown and
        // not minimized.
        Owner.lessonScene.Draw(state, false, true, material == 0, vehicle,
          Owner.SimIdle && Owner.Preferences.IdleMinutes > 0,
          Owner.IsVisible && Owner.WindowState != System.Windows.WindowState.Minimized);
        Owner.lessonScene.SetBuildup(selected[1], material);
        if (stackButton != null) {
          var items = Owner.lessonGame.Items;
          // Stacking needs a size-1 piece, at least two pieces under size 3, and either CanBuild
          // or a size-2 piece. Sizes [1,2] enable it; sizes [1,1] enable it only when CanBuild is
          // true.
          stackButton.IsEnabled = items.Any(IsSizeOne) && items.Count(IsSmall) >= 2
            && (Owner.lessonScene.CanBuild || items.Any(IsSizeTwo));
        }
        // Rolling stays available while there are fewer than 16 pieces.
        if (rollButton != null) rollButton.IsEnabled = Owner.lessonGame.Items.Count < 16;
      }

      public void RollNext() {
        Owner.lessonGame.TryRollNext();
        draw();
      }

      public void DropPiece() {
        // Drops the last size-1 piece at the X of the first other piece under size 3. With sizes
        // [2,1,1], the third piece drops at the first one's X. Nothing happens if either piece is
        // missing.
        if (Owner.lessonGame.Items.Count < 2) return;
        SnowPlay.Piece source = Owner.lessonGame.Items.FindLast(piece => piece.Size == 1);
        SnowPlay.Piece target = Owner.lessonGame.Items.Find(piece => !ReferenceEquals(piece, source) && piece.Size < 3);
        if (target != null && source != null) {
          Owner.lessonGame.Drop(source, target.X, Owner.RandomHero);
          draw();
        }
      }

      public void VisitBird() {
        draw();
        Owner.lessonScene.BirdVisit();
      }

      public void StartPlow() {
        vehicle = true;
        draw();
        // Any earlier plow timer is stopped and replaced, so only one is pending. Its tick stops
        // the timer, making it one-shot: after 1450 ms it hides the vehicle and clears all
        // material.
        if (Owner.practiceTimer != null) Owner.practiceTimer.Stop();
        Owner.practiceTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(1450) };
        Owner.practiceTimer.Tick += (sender, e) => {
          Owner.practiceTimer.Stop();
          vehicle = false;
          material = 0;
          draw();
        };
        Owner.practiceTimer.Start();
      }

      static bool IsSizeOne(SnowPlay.Piece p) { return p.Size == 1; }
      static bool IsSmall(SnowPlay.Piece p) { return p.Size < 3; }
      static bool IsSizeTwo(SnowPlay.Piece p) { return p.Size == 2; }
    }

    /// <summary>
    /// Binds a key so ShelfAction can be called with a single bool, with the set and item arguments
    /// left empty.
    /// </summary>
    sealed class ShelfFlagSetter {
      public string Key;
      public MainWindow Owner;

      public void SetShelfFlag(bool v) {
        Owner.ShelfAction(Key, "", "", v);
      }
    }

    /// <summary>
    /// Predicate that keeps shelf sets whose owned flag equals the one stored here.
    /// </summary>
    sealed class OwnedFilter {
      public bool owned;

      public bool MatchesOwned(ShelfSet s) {
        return s.owned == owned;
      }
    }

    /// <summary>
    /// Ties one shelf set to window calls, so they can serve as callbacks that take no argument or
    /// a single flag.
    /// </summary>
    sealed class ShelfHandlers {
      public OwnedFilter Filter;
      public ShelfSet set;
      public MainWindow Owner;

      public void OpenSelectedShelf() {
        Owner.OpenShelf(set.id);
      }

      public void ToggleCollectionFor(bool v) {
        Owner.ToggleCollection(set, v);
      }
    }

    sealed class ShelfItemContext {
      public MainWindow Owner;
      public ShelfSet set;
      public ShelfItem item;
    }

    sealed class ShelfItemAction {
      public ShelfItemContext Context;
      public bool plus;

      /// <summary>
      /// Sends plus or minus for this item within its set, passing no flag value.
      /// </summary>
      public void ApplyPlusMinus() {
        Context.Owner.ShelfAction(plus ? "plus" : "minus", Context.set.id, Context.item.id, null);
      }
    }

    // Помечает окно свойством расстановки и снимает его при уничтожении окна.
    sealed class ArrangementWindow {
      /// <summary>
      /// WM_NCDESTROY is the last message a window receives, so the property is removed just before
      /// the handle goes away.
      /// </summary>
      const int WmNcDestroy = 0x0082;
      public Window window;
      // Держит делегат живым: AddHook хранит обработчики по слабой ссылке.
      static HwndSourceHook hook;

      /// <summary>
      /// The window must already have a handle. If SetProp fails, a Win32Exception is raised with
      /// the last error code.
      /// </summary>
      public void AttachArrangement(object sender, EventArgs e) {
        IntPtr handle = new WindowInteropHelper(window).Handle;
        if (!SetProp(handle, ArrangementProperty, new IntPtr(1)))
          throw new Win32Exception(Marshal.GetLastWin32Error());
        HwndSource source = HwndSource.FromHwnd(handle);
        // One static hook instance serves every window. It is created on first use and added to
        // each window's source.
        if (hook == null) hook = HandleWindowMessage;
        source.AddHook(hook);
      }

      static IntPtr HandleWindowMessage(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled) {
        if (msg == WmNcDestroy) RemoveProp(hwnd, ArrangementProperty);
        // Returning zero without setting handled lets normal processing of the message continue.
        return IntPtr.Zero;
      }
    }
  }
}
