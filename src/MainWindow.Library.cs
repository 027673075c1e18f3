/*
 * Builds the library page of the main window. The page has a header row with the global character
 * and object switches and the arrange button, an optional restart prompt, and then the owned and
 * not-owned collections as card grids, or one collection's detail view. Library reads Desk.shelf
 * and the shelfDetail field. OpenShelf sets that field, reports a "view" action and re-renders, so
 * the next Library call shows ShelfDetails instead of the grid. Each card pairs ShelfCover for the
 * image with ShelfStatus for the caption line. The restart prompt hands off to a launcher through
 * RestartForCollection, and its "Later" choice is remembered in deferredNotice.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace SyvaVel {
internal sealed partial class MainWindow : Window {
  // Состояние витринной коллекции по данным движка: установлена, включена или скачивается.
  private string ShelfStatus(ShelfSet  set) {
    // For owned sets the checks run in a fixed priority: restart states, removal, compatibility,
    // download progress and errors, and only then installed, enabled and holiday. So an owned set
    // that is both incompatible and "downloading" reports the required version, not the
    // percentage.
    if (set.owned) {
      // A set waiting for a restart reads as pending only if it is enabled; a disabled one falls
      // back to the plain translated "off" label.
      if (set.download == "restart_ready")
        return set.enabled ? Localizer.Choose("Включится после перезапуска","Ready after restart") : Localizer.Translate("Выключено");
      if (set.download == "restart_retry")    return Localizer.Choose("Не удалось включить коллекцию","Could not enable the collection");
      if (set.download == "removing")         return Localizer.Choose("Удаляется с компьютера","Removing from this PC");
      if (!set.compatible)                    return Localizer.Choose("Нужна Dralavex ","Requires Dralavex ") + set.minimum;
      if (set.download == "downloading")      return Localizer.Choose("Скачивается ","Downloading ") + set.percent + "%";
      if (set.download == "queued")           return Localizer.Choose("В очереди","Queued");
      if (set.download == "disk_full")        return Localizer.Choose("Не хватает места","Not enough disk space");
      if (set.download == "connection_error" || set.download == "invalid_package") return Localizer.Choose("Не скачалось","Download failed");
      if (!set.installed)                     return Localizer.Choose("Можно скачать","Available to download");
      if (!set.enabled)                        return Localizer.Choose("Выключено","Off");
      // Only the holiday set matching Desk.activeHoliday reads as showing now; the other holiday
      // sets show the calendar label.
      if (set.holiday)                        return set.id != Desk.activeHoliday ? Localizer.Translate("По календарю") : Localizer.Choose("Показывается сейчас","Showing now");
      if (set.id == "toy-garage")               return Localizer.Choose("Снегоуборщик, сборщик, ящик","Snowplow, leaf collector, toolbox");
      if (set.id == "base")                    return Localizer.Choose("6 героев","6 characters");
      {
        // Null member or item arrays count as zero. Only exactly 4 characters and 2 objects get a
        // count caption; any other mix falls through to "Ready".
        int heroes = (set.members ?? new string[0]).Length, parts = (set.items ?? new ShelfItem[0]).Length;
        if (heroes == 4 && parts == 2) return Localizer.Choose("4 героя и 2 предмета","4 characters and 2 objects");
      }
      return Localizer.Choose("Готово","Ready");
    }
    // For sets not owned, sold out takes precedence even while the set is still listed; an
    // unlisted set that is not sold out reads as retired.
    if (!set.listed || set.stock == "sold_out") return set.stock == "sold_out" ? Localizer.Choose("Закончились","Sold out") : Localizer.Choose("Закончился","Retired");
    if (set.ownerFreeUntil > 0) return OwnerOffer(set);
    if (set.limited)           return set.remaining == null ? Localizer.Choose("Лимитированная","Limited edition") : Localizer.Choose("Осталось ","Remaining · ") + set.remaining;
    // A null price yields an empty status, zero reads as free, and any other value is formatted by
    // Rubles.
    return set.price == null ? "" : set.price == 0 ? Localizer.Choose("Бесплатно","Free") : Rubles(set.price.Value);
  }

  private static string OwnerOffer (ShelfSet set) {
    // ownerFreeUntil is treated as an exclusive Unix-seconds cutoff. One second is subtracted so
    // the shown day is the last covered one: a cutoff at midnight in UTC+3 displays the day
    // before. The ToOffset call pins the date to UTC+3 regardless of the local clock.
    DateTimeOffset until = DateTimeOffset.FromUnixTimeSeconds(set.ownerFreeUntil - 1).ToOffset(TimeSpan.FromHours(3));
    return Localizer.Choose("Владельцам бесплатно по " + until.ToString("d MMMM", CultureInfo.GetCultureInfo("ru-RU")), "Free for owners through " + until.ToString("MMM d", CultureInfo.GetCultureInfo("en-US")));
  }

  // Обложка коллекции на витрине; при наведении оживает, если у коллекции есть анимация.
  private static Border ShelfCover(ShelfSet set, double w, double h) {
    // The motion preview is read as a 4×2 sprite sheet, playing frames 0 to 7 at 8 fps. A set
    // without motion, or without a preview path, gets no animation.
    ShelfPicture move = set.previewMotion && !String.IsNullOrEmpty(set.preview) ? new ShelfPicture { path = set.preview, columns = 4, rows = 2, sequence = Enumerable.Range(0,8).ToArray(), fps = 8 } : null;
    // If no frame comes back from the sheet, the cover falls back to the still art from ShelfArt.
    ImageSource frame = move == null ? null : ReadPortrait(move, -1), cover = frame ?? ShelfArt(set.id, set.preview, true);
    Border b = new Border { Width = w, Height = h, CornerRadius = new CornerRadius(12), Background = new ImageBrush(cover) { Stretch = Stretch.UniformToFill } };
    var brush = (ImageBrush) b.Background;
    // The brush is captured so the hover callback swaps only its ImageSource. Null frames are
    // ignored, so the cover keeps the last image shown.
    AnimateOnHover(b, move, delegate(ImageSource next) { if (next != null) brush.ImageSource = next; });
    // && binds tighter than ||, so two cases are dimmed: owned-but-disabled sets, and not-owned
    // sets that are unlisted or sold out.
    b.Opacity = set.owned && !set.enabled || !set.owned && (!set.listed || set.stock == "sold_out") ? 0.48 : 1.0;
    return b;
  }

  private void RestartForCollection() {
    string exe = typeof(Entry).Assembly.Location;
    // The executable is expected at versions/<folder>/; the grandparent of the executable must be
    // named "versions" for a restart to happen.
    DirectoryInfo versions = Directory.GetParent(Path.GetDirectoryName(exe));
    // Программа запущена не из папки версии (например, при разработке): перезапускать нечего.
    if (versions == null || versions.Name != "versions") return;
    string launcher = Path.Combine(versions.Parent.FullName, "Dralavex.exe");
    // Passes this process id after --after-gui. It adds --paused when the mode is off or a quick
    // pause is active, so the paused state carries into the new process.
    string arg = "--after-gui " + Process.GetCurrentProcess().Id + (Desk.mode == "off" || Desk.quickPaused ? " --paused" : "");
    Process.Start(new ProcessStartInfo(launcher, arg) { UseShellExecute = false });
    // The launcher is started before this window exits.
    ExitPreview();
  }
  private void AddRestartNotice(ShelfSet[] sets) {
    ShelfSet pending = sets.FirstOrDefault(s => s.id == Desk.restartCollection);
    // Nothing is shown unless Desk.restartCollection names a set on the shelf. After "Later" the
    // notice stays hidden only for that same id; a different pending id shows it again.
    if (pending == null || deferredNotice == pending.id) return;
    var row = new WrapPanel { Margin = new Thickness(0,8,0,12), VerticalAlignment = VerticalAlignment.Center };
    string label = ShelfName(pending.id, pending.title);
    row.Children.Add(UiBuilder.Text(Localizer.Choose("Перезапустить Dralavex, чтобы включить «" + label + "»?", "Restart Dralavex to turn on “" + label + "”?"), TypeScale.Body, "Ink", false));
    Button yes = UiBuilder.Primary("restart-for-collection", Localizer.Choose("Перезапустить","Restart"), RestartForCollection);
    yes.Margin = new Thickness(12,0,8,0); row.Children.Add(yes);
    row.Children.Add(UiBuilder.Button("restart-later", Localizer.Choose("Позже","Later"), delegate { deferredNotice = pending.id; Render(false); }));
    body.Children.Add(row);
  }

  /// <summary>
  /// Passing null returns to the grid without reporting a view action.
  /// </summary>
  private void OpenShelf(string id) { shelfDetail = id; Page = "library"; if (id != null) ShelfAction("view", id); Render(true); }
  private void Library() {
    ShelfSet[] sets = Desk.shelf ?? new ShelfSet[0];
    AddRestartNotice(sets);
    ShelfSet viewed = sets.FirstOrDefault(s => s.id == shelfDetail);
    // The restart notice has already been added above, so it appears on both the detail view and
    // the grid.
    if (viewed != null) { ShelfDetails(viewed); return; }
    var cols = UiBuilder.Columns(UiBuilder.Star(1), GridLength.Auto, GridLength.Auto, GridLength.Auto);
    var head = UiBuilder.Line(Localizer.Translate("Герои и коллекции"), TypeScale.Page, "Ink", FontWeights.SemiBold);
    UiBuilder.Put(cols, head, 0, 0);
    // Column 0 holds the heading, the two switches take columns 1 and 2, and the arrange button is
    // placed in column 3.
    int c = 1;
    foreach (string key in new[] { "heroes_on", "items_on" }) {
      bool heroes = key == "heroes_on";
      var switchPanel = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0,0,20,0) };
      string label = heroes ? Localizer.Choose("Герои","Characters") : Localizer.Choose("Предметы","Objects");
      var labelText = UiBuilder.Line(label, TypeScale.Body, "Ink", FontWeights.SemiBold); labelText.Margin = new Thickness(0,0,9,0); switchPanel.Children.Add(labelText);
      switchPanel.Children.Add(UiBuilder.Switch("catalog-" + key, label, (heroes ? Desk.heroesOn : Desk.itemsOn), delegate(bool value) { ShelfAction(key, "", "", value); }, engineReady));
      UiBuilder.Put(cols, switchPanel, c++, 0);
    }
    var arrange = UiBuilder.Primary("catalog-arrange", Localizer.Choose("Расставить предметы","Arrange objects"), BeginArrangement);
    // Arranging is offered only when at least one owned, enabled set carries one or more items.
    arrange.IsEnabled = sets.Any(s => s.owned && s.enabled && (s.items ?? new ShelfItem[0]).Length > 0);
    UiBuilder.Put(cols, arrange, 3, 0);
    body.Children.Add(cols);
    AddWinterOffer(body);
    // The catalog message goes through ShelfName with an empty id; a blank result adds nothing.
    string catalogMessage = ShelfName("", Desk.catalogMessage);
    if (!String.IsNullOrWhiteSpace(catalogMessage)) body.Children.Add(UiBuilder.Text(catalogMessage, TypeScale.Body, "Ink", false));
    // With no sets at all, the loading text is shown and the method returns, so neither section
    // heading is built.
    if (sets.Length == 0) { body.Children.Add(UiBuilder.Text(Localizer.Choose("Загружаем коллекции…","Loading collections…"), TypeScale.Body, "Ink", false)); return; }
    // Owned sets are rendered first under "Mine", then the rest; an empty group is skipped with
    // its heading.
    foreach (bool owned in new[] { true, false }) {
      ShelfSet[] part = sets.Where(s => s.owned == owned).ToArray();
      if (part.Length == 0) continue;
      var sub = UiBuilder.Line(owned ? Localizer.Choose("Мои","Mine") : Localizer.Choose("Можно добавить","Available to add"), TypeScale.Section, "Ink", FontWeights.SemiBold);
      sub.Margin = new Thickness(0,20,0,12);
      body.Children.Add(sub);
      // Сетка ровная: при узком окне тремя в ряд, иначе четырьмя; обложка 3:2, подпись под ней.
      int perRow = ActualWidth < 930 ? 3 : 4;
      // The 62 and the 16-pixel gaps come off the window width before dividing, with a floor of
      // 120. At width 1000: four per row, (1000 − 62 − 48) / 4 = 222.5, so the cover is about 148
      // high. At width 900: three per row, (900 − 62 − 32) / 3 ≈ 268.7.
      double cellWidth = Math.Max(120, (ActualWidth - 62 - (perRow - 1) * 16) / perRow);
      var cells = new List<UIElement>();
      foreach (var set in part) {
        var card = new StackPanel();
        var pic = new Grid();
        pic.Children.Add(ShelfCover(set, double.NaN, cellWidth * 2 / 3));

        if (set.fresh || set.gift) {
          // When a set is both a gift and fresh, the gift label wins.
          string tag = set.gift ? Localizer.Choose("Подарок","Gift") : Localizer.Choose("Новое","New");
          // The badge ignores hit testing, so clicks on it still reach the card button underneath.
          var badge = new Border { Background = UiBuilder.Brush("Accent"), BorderBrush = UiBuilder.Brush("AccentInk"), BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(7), Padding = new Thickness(10,3,10,4), IsHitTestVisible = false, Child = UiBuilder.Line(tag, 14, "AccentInk", FontWeights.Bold) };
          badge.HorizontalAlignment = HorizontalAlignment.Left; badge.VerticalAlignment = VerticalAlignment.Top; badge.Margin = new Thickness(10);
          pic.Children.Add(badge);
        }
        card.Children.Add(pic);
        var title = UiBuilder.Line(ShelfName(set.id, set.title), TypeScale.Body, "Ink", FontWeights.SemiBold);
        // Only owned, installed and compatible sets get a toggle and the reserved caption space.
        bool installed = set.owned && set.installed && set.compatible;
        // Справа от подписи оставляем место под переключатель коллекции.
        double switchRoom = installed ? 60 : 0;
        title.Margin = new Thickness(0,9,switchRoom,1); card.Children.Add(title);
        var status = UiBuilder.Line(ShelfStatus(set), TypeScale.Hint, "Muted", FontWeights.Normal);
        status.Margin = new Thickness(0,0,switchRoom,0); card.Children.Add(status);
        // The whole card is one button that opens the detail view, with the title text passed
        // alongside it.
        Button cardButton = UiBuilder.Bare("pack-" + set.id, card, delegate { OpenShelf(set.id); }, title.Text);

        cardButton.HorizontalContentAlignment = HorizontalAlignment.Stretch; cardButton.VerticalContentAlignment = VerticalAlignment.Top;
        cardButton.Padding = new Thickness(0);
        // The toggle is a sibling of the card button in this Grid, not a child of it, and sits
        // over its bottom-right corner.
        var shelfDeck = new Grid { VerticalAlignment = VerticalAlignment.Top }; shelfDeck.Children.Add(cardButton);
        if (installed) {
          var on = UiBuilder.Switch("pack-enabled-" + set.id, title.Text, set.enabled, delegate(bool value) { ToggleCollection(set, value); }, engineReady);
          on.HorizontalAlignment = HorizontalAlignment.Right; on.VerticalAlignment = VerticalAlignment.Bottom; on.Margin = new Thickness(0,0,0,4);
          on.ToolTip = set.enabled ? Localizer.Choose("Выключить коллекцию","Turn collection off") : Localizer.Choose("Включить коллекцию","Turn collection on"); shelfDeck.Children.Add(on);
        }
        cells.Add(shelfDeck);
      }
      // Cards are laid out perRow to a row, with the same 16-pixel column gap used in the width
      // calculation and 20 between rows.
      body.Children.Add(UiBuilder.Cells(perRow, 16, 20, cells, double.NaN));
    }
  }
}
}
