/*
 * Builds the settings page's per-program rule rows, the startup switch and the update controls,
 * and a support dialog that sends a checked message through the engine bridge. It also loads and
 * caches shelf artwork and sprite-sheet frames, and plays hover animations for catalog items. Each
 * command goes out through bridge.Send with an attempt number that is incremented first.
 * RefreshProgramServices then reports an outcome only once the matching acknowledgement
 * (updateAck, startupAck, supportAck) appears in Desk.services. The support dialog keeps its
 * drafts in window fields so text survives closing it, and installs paintSupport, which
 * RefreshProgramServices calls on each refresh.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;

namespace SyvaVel {
sealed partial class MainWindow : Window {
  /// <summary>
  /// Adds one row to applicationRows with an icon or initial badge, the name with its executable
  /// below, and a switch that writes Preferences.Rules[key]. The row also goes into filterRows with
  /// its searchable text and serviceOverlay.
  /// </summary>
  void AddApplicationRow(string key, DesktopProgramInfo info) {
    // The display name falls back from info.name to the executable and then to the key, so the
    // title and badge always have text.
    var name = string.IsNullOrWhiteSpace(info.name) ? info.executable : info.name;
    if (string.IsNullOrWhiteSpace(name)) name = key;
    var row = UiBuilder.Columns(GridLength.Auto, UiBuilder.Star(1), GridLength.Auto);
    var badge = new Border { Width = 28, Height = 28, CornerRadius = new CornerRadius(7), Margin = new Thickness(0, 0, 16, 0) };
    badge.Child = ProgramIcon(info.iconPath);
    if (badge.Child == null) {
      // The initial comes from the last space-separated word: "Alpha Beta" gives "B".
      // GetNextTextElement keeps a surrogate pair or combining sequence whole rather than cutting
      // a character in half.
      var initial = name.Trim().Split(' ').Last();
      badge.Background = UiBuilder.Brush("Selection");
      badge.Child = new TextBlock { Text = StringInfo.GetNextTextElement(initial).ToUpperInvariant(),
        FontFamily = TypeScale.Face, FontSize = TypeScale.Hint, FontWeight = FontWeights.Bold,
        Foreground = UiBuilder.Brush("Ink"), HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
    }
    UiBuilder.Put(row, badge, 0, 0);
    var labels = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
    var title = UiBuilder.RawText(name, TypeScale.Body, "Ink", FontWeights.SemiBold); title.LineHeight = 20; labels.Children.Add(title);
    if (!string.IsNullOrWhiteSpace(info.executable)) {
      var executable = UiBuilder.RawText(info.executable, TypeScale.Hint, "Muted", FontWeights.Normal);
      executable.Margin = new Thickness(0, 2, 0, 0); labels.Children.Add(executable);
    }
    UiBuilder.Put(row, labels, 1, 0);
    // The switch is enabled only when WindowMode is 0. A toggle saves at once, but the row rebuild
    // is queued with BeginInvoke, so the rows are not replaced while the switch is still handling
    // its callback.
    var decorate = UiBuilder.Switch("rule-" + key, Localizer.Choose("Украшать окна: ", "Decorate windows: ") + name, ProgramAllowed(key), on => {
      Preferences.Rules[key] = on; Persist();
      Dispatcher.BeginInvoke(new Action(() => {
        // By the time the queued call runs, the user may have left the settings page, and then
        // there is nothing to rebuild.
        if (Page != "settings") return;
        // RefreshApplicationRows replaces every row. Focus is restored to the new switch, found by
        // its "rule-" name, only if the old row had keyboard focus.
        var focus = row.IsKeyboardFocusWithin; RefreshApplicationRows();
        var control = focus ? Find(applicationRows, "rule-" + key) : null;
        if (control != null) control.Focus();
      }));
    }, Preferences.WindowMode == 0);
    decorate.Margin = new Thickness(16, 0, 0, 0); UiBuilder.Put(row, decorate, 2, 0);
    // Badge and labels are dimmed to match the switch, which is disabled in any window mode other
    // than 0.
    if (Preferences.WindowMode != 0) { badge.Opacity = .45; labels.Opacity = .45; }
    var item = UiBuilder.Row(row, false, 56);
    item.Padding = new Thickness(18, 10, 18, 10);
    applicationRows.Children.Add(item);
    filterRows.Add(Tuple.Create(item, name + " " + info.executable, info.serviceOverlay));
  }
  /// <summary>
  /// The switch shows the engine's startupEnabled when that is known. Otherwise it shows
  /// Preferences.Startup outside a desktop session, or false inside one, where it is disabled and
  /// given an explanatory tooltip.
  /// </summary>
  ToggleButton StartupSwitch() {
    var s = Desk.services; var available = s != null && s.startupEnabled != null;
    var result = UiBuilder.Switch("startup", "Запускать вместе с Windows", available ? s.startupEnabled.Value : (!desktopSession && Preferences.Startup), on => {
      // RefreshProgramServices sets IsChecked while updatingStartup is true. This guard keeps that
      // programmatic change from sending a setStartup command back to the engine.
      if (updatingStartup || bridge == null || !bridge.Ready) return;
      // The incremented startupAttempt is what RefreshProgramServices compares with startupAck
      // before it trusts the engine's state again.
      waitingForStartup = true; bridge.Send(new { cmd = "setStartup", enabled = on, attempt = ++startupAttempt });
    }, available || !desktopSession);
    if (!available && desktopSession) {
      result.ToolTip = Localizer.Choose("Автозапуск доступен для установленной Dralavex.", "Startup is available for an installed copy of Dralavex.");
      // Without SetShowOnDisabled, WPF shows no tooltip on a disabled control, so the reason would
      // stay hidden.
      ToolTipService.SetShowOnDisabled(result, true);
    }
    return result;
  }
  /// <summary>
  /// Only the two recognised channel values add a suffix. Null services or any other channel yield
  /// just the version.
  /// </summary>
  string UpdateChannelLabel() {
    var label = Localizer.Choose("Версия ", "Version ") + Entry.Version;
    if (Desk.services == null) return label;
    if (Desk.services.channel == "prelaunch") return label + Localizer.Choose(" · предварительный канал", " · preview channel");
    if (Desk.services.channel == "production") return label + Localizer.Choose(" · основной канал", " · release channel");
    return label;
  }
  /// <summary>
  /// Statuses not listed here, including "idle", fall through to the unreachable-server text. That
  /// is why UpdateDetails filters "idle" out before calling this.
  /// </summary>
  string UpdateMessage(ProgramServiceState s) {
    switch (s.updateStatus) {
      case "checking": return Localizer.Choose("Проверяем обновления…", "Checking for updates…");
      case "downloading": return Localizer.Choose("Скачиваем обновление · ", "Downloading update · ") + s.updateProgress + "%";
      case "installing": return Localizer.Choose("Устанавливаем обновление…", "Installing the update…");
      case "current": return Localizer.Choose("У вас актуальная версия.", "You're up to date.");
      case "no_release": return Localizer.Choose("Новая версия пока не опубликована.", "No new release has been published yet.");
      case "ready": case "available": return Localizer.Choose("Доступна новая версия Dralavex ", "A new version of Dralavex is available: ") + s.updateVersion + ".";
      case "feed_expired": return Localizer.Choose("Срок публикации обновления истёк. Проверьте позже.", "The update listing has expired. Please check again later.");
      case "invalid_update": return Localizer.Choose("Обновление не прошло проверку подписи, версии или канала.", "The update did not pass the signature, version or channel checks.");
      case "unavailable": return Localizer.Choose("Для этой сборки нет канала обновлений.", "No update channel is configured for this build.");
      default: return Localizer.Choose("Не удалось связаться с сервером обновлений. Попробуйте позже.", "Could not reach the update server. Try again later.");
    }
  }
  string EngineUnavailable() { return Localizer.Choose("Не удалось связаться с движком Dralavex.", "Could not reach the Dralavex engine."); }
  /// <summary>
  /// An empty result for null, "idle" or "unavailable" collapses the details TextBlock. Notes are
  /// appended only while an update is available, ready or downloading, and only when the current
  /// language's entry ("en" or "ru") holds non-blank text.
  /// </summary>
  string UpdateDetails(ProgramServiceState s) {
    if (s == null || s.updateStatus == "idle" || s.updateStatus == "unavailable") return "";
    if (s.updateNotes != null && (s.updateStatus == "available" || s.updateStatus == "ready" || s.updateStatus == "downloading")) {
      string notes;
      if (s.updateNotes.TryGetValue(Localizer.English ? "en" : "ru", out notes) && !string.IsNullOrWhiteSpace(notes))
        return UpdateMessage(s) + "\n" + Localizer.Choose("Что нового", "What's new") + "\n" + notes;
    }
    return UpdateMessage(s);
  }
  /// <summary>
  /// Uses the same rule as CheckUpdates, so the label always names the command a click will send.
  /// </summary>
  string UpdateButtonText(ProgramServiceState s) {
    if (s != null && s.updateInstallable) {
      if (s.updateStatus == "ready") return Localizer.Choose("Установить", "Install");
      if (s.updateStatus == "available") return Localizer.Choose("Скачать", "Download");
    }
    return Localizer.Choose("Проверить", "Check");
  }
  /// <summary>
  /// Without a ready bridge, nothing is sent and a notice is shown instead. waitingForUpdate makes
  /// RefreshProgramServices post one result notice once the engine acknowledges this attempt. devel
  /// is true for every mode except "licensed".
  /// </summary>
  void CheckUpdates() {
    if (bridge == null || !bridge.Ready) { Notice(EngineUnavailable()); return; }
    var s = Desk.services;
    string command = "checkUpdates";
    if (s != null && s.updateInstallable) {
      if (s.updateStatus == "available") command = "downloadUpdate";
      if (s.updateStatus == "ready") command = "installUpdate";
    }
    waitingForUpdate = true;
    if (command == "checkUpdates") Notice(Localizer.Choose("Проверяем обновления…", "Checking for updates…"));
    bridge.Send(new { cmd = command, attempt = ++updateAttempt, devel = Desk.mode != "licensed" });
  }
  /// <summary>
  /// Controls are looked up by name only while the settings page is shown. The pending-notice
  /// checks and the support repaint run on every call, whatever the page.
  /// </summary>
  void RefreshProgramServices() {
    var s = Desk.services;
    if (Page == "settings" && Shell != null) {
      var update = Find(Shell, "check-updates") as Button;
      if (update != null) { update.IsEnabled = s == null || !s.updateBusy; update.Content = UpdateButtonText(s); }
      var details = Find(Shell, "update-details") as TextBlock;
      if (details != null) { details.Text = UpdateDetails(s); details.Visibility = details.Text.Length == 0 ? Visibility.Collapsed : Visibility.Visible; }
      var startup = Find(Shell, "startup") as ToggleButton;
      // While a startup change is pending, only state whose startupAck equals the latest attempt
      // is applied. Otherwise older engine state could flip the switch back before the change is
      // handled. A null startupEnabled disables the switch.
      if (startup != null && s != null && (!waitingForStartup || s.startupAck == startupAttempt)) {
        updatingStartup = true; try { startup.IsChecked = s.startupEnabled == true; startup.IsEnabled = s.startupEnabled != null; } finally { updatingStartup = false; }
      }
    }
    // Example: with updateAttempt 3, state carrying updateAck 2 is ignored. With ack 3, not busy
    // and a non-idle status, the message is shown once and waiting ends. Null services end the
    // wait as engine unavailable.
    if (waitingForUpdate && (s == null || (s.updateAck == updateAttempt && !s.updateBusy && s.updateStatus != "idle"))) { waitingForUpdate = false; Notice(s == null ? EngineUnavailable() : UpdateMessage(s)); }
    if (waitingForStartup && (s == null || s.startupAck == startupAttempt)) {
      waitingForStartup = false;
      // A non-empty startupStatus on the acknowledged attempt is treated as failure.
      if (s == null || !string.IsNullOrEmpty(s.startupStatus)) Notice(Localizer.Choose("Не удалось изменить автозапуск установленной Dralavex.", "Could not change startup for the installed Dralavex."));
    }
    // paintSupport is non-null only while the support dialog is open.
    if (paintSupport != null) paintSupport();
  }
  /// <summary>
  /// Only one support dialog exists at a time. A second request brings the open one forward instead
  /// of creating another.
  /// </summary>
  void ShowSupport() {
    if (supportWindow != null) { supportWindow.Activate(); return; }
    CreateSupportWindow().ShowDialog();
  }
  /// <summary>
  /// Builds the modal support form. Validation runs locally on Send, then a supportSend command
  /// carries a request id and attempt number. paintSupport matches the engine's reply to both
  /// before it changes state.
  /// </summary>
  internal Window CreateSupportWindow() {
    Window dialog = StudioDialog(Localizer.Choose("Поддержка", "Support"), 520, 640, out DockPanel content);
    supportWindow = dialog;
    DialogHead(content, Localizer.Choose("Написать в Dralavex", "Contact Dralavex"), Localizer.Choose("Обращение получит команда Dralavex. Ответим на указанную почту.", "Your message goes to the Dralavex team. We'll reply to the email below."));
    var fields = new StackPanel { Margin = new Thickness(0, 14, 0, 0) };
    var scroll = new ScrollViewer { Content = fields, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
    // Adds a muted caption followed by its editor, with spacing, to the scrolling field stack.
    Action<string, FrameworkElement> field = (name, editor) => { fields.Children.Add(UiBuilder.Text(name, TypeScale.Hint, "Muted", false)); editor.Margin = new Thickness(0, 3, 0, 10); fields.Children.Add(editor); };
    // sent belongs to this dialog instance. Once a "support_received" outcome arrives, it locks
    // the form until the dialog closes.
    bool sent = false;
    // Every draft edit clears supportId, so changed content gets a new request id. Resending an
    // unchanged draft reuses the id, which lets the engine treat it as a retry of the same
    // request.
    var kind = UiBuilder.Choice("support-kind", Localizer.Choose("Тип обращения", "Message type"), new[] { Localizer.Choose("Проблема", "Problem"), Localizer.Choose("Предложение", "Suggestion") }, draftKind, i => { draftKind = i; supportId = null; }, 210);
    field(Localizer.Choose("Тип обращения", "Message type"), kind);
    var email = UiBuilder.Input("support-email", Localizer.Choose("Почта для ответа", "Reply email"), ""); email.MaxLength = 254; email.Text = draftEmail;
    field(Localizer.Choose("Почта для ответа", "Reply email"), email);
    var subject = UiBuilder.Input("support-subject", Localizer.Choose("Тема", "Subject"), ""); subject.MaxLength = 160; subject.Text = draftSubject;
    field(Localizer.Choose("Тема", "Subject"), subject);
    var message = UiBuilder.Input("support-message", Localizer.Choose("Описание", "Description"), ""); message.AcceptsReturn = true; message.VerticalContentAlignment = VerticalAlignment.Top; message.VerticalScrollBarVisibility = ScrollBarVisibility.Auto; message.TextWrapping = TextWrapping.Wrap; message.Height = 96; message.MaxLength = 8000; message.Text = draftMessage;
    field(Localizer.Choose("Описание", "Description"), message);
    var consentLabel = Localizer.Choose("Согласен на обработку данных для ответа", "I agree to the processing of my details for a reply");
    var consent = UiBuilder.Tag(new CheckBox { Content = consentLabel, IsChecked = draftConsent, Foreground = UiBuilder.Brush("Ink") }, "support-consent", consentLabel);
    fields.Children.Add(consent);
    fields.Children.Add(UiBuilder.Link("support-privacy", Localizer.Choose("О данных ↗", "Privacy ↗"), () => OpenWeb("legal/privacy." + Localizer.Code + ".html"), TypeScale.Body));
    email.TextChanged += (sender, args) => { draftEmail = email.Text; supportId = null; };
    subject.TextChanged += (sender, args) => { draftSubject = subject.Text; supportId = null; };
    message.TextChanged += (sender, args) => { draftMessage = message.Text; supportId = null; };
    consent.Checked += (sender, args) => draftConsent = true; consent.Unchecked += (sender, args) => draftConsent = false;
    var status = UiBuilder.Text("", TypeScale.Hint, "Muted", false); status.Margin = new Thickness(0, 10, 0, 0); fields.Children.Add(status);
    var bottom = new WrapPanel { HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 14, 0, 0) };
    // The bottom bar is docked before the scroll viewer is added, so the buttons stay pinned while
    // the fields take the remaining space.
    DockPanel.SetDock(bottom, Dock.Bottom); content.Children.Add(bottom); content.Children.Add(scroll);
    // Set while a local validation message is showing. It stops paintSupport from overwriting that
    // message while support is allowed.
    bool hasLocalError = false;
    var send = UiBuilder.Primary("support-send", Localizer.Choose("Отправить", "Send"), () => {
      var s = Desk.services;
      // Without support permission, the button reads "My licence" and leads to the license page
      // instead of sending.
      if (s == null || !s.supportAllowed) { dialog.Close(); Navigate("license"); return; }
      // A send already in flight, a busy store or an accepted message blocks further sends.
      if (supportSending || s.storeBusy || sent) return;
      hasLocalError = true;
      if (!draftConsent) { status.Text = Localizer.Choose("Подтвердите обработку данных для ответа.", "Confirm that we may process these details to reply."); return; }
      // The '@' must not be the first character: "@host" is rejected and "a@host" passes. Upper
      // length limits come from MaxLength on each editor.
      if (string.IsNullOrWhiteSpace(draftEmail) || draftEmail.IndexOf('@') < 1) { status.Text = Localizer.Choose("Введите почту для ответа.", "Enter your reply email."); email.Focus(); return; }
      // Lengths are counted after Trim, so "  ab  " counts as 2 and is rejected.
      if (draftSubject.Trim().Length < 5) { status.Text = Localizer.Choose("Тема должна содержать от 5 до 160 символов.", "The subject must be 5 to 160 characters."); subject.Focus(); return; }
      if (draftMessage.Trim().Length < 20) { status.Text = Localizer.Choose("Описание должно содержать от 20 до 8000 символов.", "The description must be 20 to 8,000 characters."); message.Focus(); return; }
      if (bridge == null || !bridge.Ready) { status.Text = EngineUnavailable(); return; }
      // The id is created only if edits have not left one in place, so a failed delivery can be
      // retried under the same id.
      hasLocalError = false; if (supportId == null) supportId = Guid.NewGuid().ToString("D");
      // paintSupport runs before Send so the form disables and shows the sending text at once.
      supportSending = true; supportAttempt++; paintSupport();
      bridge.Send(new { cmd = "supportSend", request = supportId, kind = draftKind == 1 ? "suggestion" : "problem", email = draftEmail, subject = draftSubject, message = draftMessage, lang = Localizer.Code, consent = draftConsent, attempt = supportAttempt });
    }, null); bottom.Children.Add(send);
    var close = UiBuilder.Button("support-close", Localizer.Choose("Закрыть", "Close"), () => dialog.Close(), null); close.Margin = new Thickness(8, 0, 0, 0); bottom.Children.Add(close);
    // An engine outcome counts only when its request id and ack match the current supportId and
    // supportAttempt, so replies to earlier attempts or drafts are ignored.
    paintSupport = () => {
      var s = Desk.services;
      bool allowed = s != null && s.supportAllowed;
      var outcome = s != null && supportId != null && s.supportRequest == supportId && s.supportAck == supportAttempt ? s.supportStatus : null;
      if (outcome == "support_received") sent = true;
      // Any final outcome, missing services or lost permission ends the sending state. Only
      // "sending" keeps it.
      if (s == null || !allowed || (outcome != null && outcome != "sending")) supportSending = false;
      // When support is not allowed, the button stays enabled to reach the license page.
      // s.storeBusy is read only when allowed is true, which means s is non-null.
      send.IsEnabled = !sent && (!allowed || (!s.storeBusy && !supportSending));
      send.Content = allowed ? Localizer.Choose("Отправить", "Send") : Localizer.Choose("Моя лицензия", "My licence");
      foreach (FrameworkElement item in new FrameworkElement[] { email, subject, message, kind, consent }) item.IsEnabled = allowed && !sent && !supportSending;
      if (hasLocalError && allowed) return;
      if (sent) { if (s != null && s.ticket != null) status.Text = Localizer.Choose("Обращение принято. Номер ", "Message received. Reference ") + s.ticket; return; }
      if (!allowed) { status.Text = Localizer.Choose("После активации можно написать здесь. По вопросам покупки или ключа — support@helpdesk.example.", "Activate Dralavex to send a message here. For a purchase or lost key, email support@helpdesk.example."); return; }
      if (supportSending) { status.Text = Localizer.Choose("Отправляем обращение…", "Sending your message…"); return; }
      if (s.storeBusy || outcome == "store_busy") { status.Text = Localizer.Choose("Магазин обрабатывает запрос. Черновик сохранён в окне.", "The store is busy. Your draft is still here."); return; }
      switch (outcome) {
        case "support_invalid": status.Text = Localizer.Choose("Проверьте почту, тему и описание.", "Check your email, subject and description."); break;
        case "rate_limited": status.Text = Localizer.Choose("Слишком много обращений. Попробуйте позже.", "Too many requests. Try again later."); break;
        case "support_license_required": status.Text = Localizer.Choose("Обновите покупки или напишите на support@helpdesk.example.", "Refresh purchases or email support@helpdesk.example."); break;
        // No outcome yet shows what will be sent. Any unrecognised outcome invites a retry under
        // the same request id.
        default: status.Text = outcome == null ? Localizer.Choose("Отправим ваши текст и почту, версию Dralavex и сведения об активации.", "We'll send your message, email, Dralavex version and activation details.") : Localizer.Choose("Не удалось подтвердить отправку. Можно повторить с тем же номером обращения.", "Delivery could not be confirmed. You can retry with the same request ID."); break;
      }
    };
    paintSupport();
    // Closing drops the repaint hook and the window reference. After a successful send, subject,
    // message, consent and id are cleared, while email and type stay. An unsent draft is kept
    // whole for the next opening.
    dialog.Closed += (sender, args) => { paintSupport = null; supportWindow = null; if (sent) { supportId = null; draftSubject = ""; draftMessage = ""; draftConsent = false; supportSending = false; } };
    return dialog;
  }
  /// <summary>
  /// Prefers a non-blank name for the current language from names, then the built-in pair in
  /// shelfNames (index 0 Russian, 1 English), then the raw id.
  /// </summary>
  static string ShelfName(string id, Dictionary<string, string> names = null) {
    string name;
    if (names != null && names.TryGetValue(Localizer.English ? "en" : "ru", out name) && !string.IsNullOrWhiteSpace(name)) return name;
    string[] builtIn;
    return shelfNames.TryGetValue(id, out builtIn) ? builtIn[Localizer.English ? 1 : 0] : id;
  }
  static string MemberName(ShelfSet set, string id) { Dictionary<string, string> names = null; if (set.names != null) set.names.TryGetValue(id, out names); return ShelfName(id, names); }
  /// <summary>
  /// Does nothing without a bridge. Empty product and key are sent when the caller gives none.
  /// </summary>
  void ShelfAction(string op, string product = "", string key = "", object value = null) { if (bridge != null) bridge.Send(new { cmd = "catalog", op, product, key, value }); }
  /// <summary>
  /// A disk path is decoded once at 512 pixels wide and cached by path. Read or decode failures
  /// fall back to the named built-in art, then to "icon-catalog".
  /// </summary>
  static ImageSource ShelfArt(string key, string disk = null, bool cover = false) {
    if (key == "star" && !cover) return ArtCatalog.Get("live-holiday-star");
    string name = "shelf-" + (cover ? "cover-" : "") + (key == "window-candles" ? "candles" : key);
    if (!string.IsNullOrEmpty(disk)) {
      BitmapSource cached;
      if (covers.TryGetValue(disk, out cached)) return cached;
      try {
        using (var file = File.OpenRead(disk)) {
          var bitmap = new BitmapImage();
          bitmap.BeginInit();
          // OnLoad reads the whole stream during EndInit, so the file can close as the using block
          // ends. Freeze makes the bitmap read-only and shareable.
          bitmap.CacheOption = BitmapCacheOption.OnLoad;
          bitmap.DecodePixelWidth = 512;
          bitmap.StreamSource = file;
          bitmap.EndInit();
          bitmap.Freeze();
          // At 32 entries one entry is removed, whichever the dictionary enumerates first, before
          // the new one is added.
          if (covers.Count >= 32) covers.Remove(covers.Keys.First());
          return covers[disk] = bitmap;
        }
      } catch (IOException) { } catch (NotSupportedException) { } catch (FileFormatException) { } catch (UnauthorizedAccessException) { }
    }
    return ArtCatalog.TryGet(name) ?? ArtCatalog.Get("icon-catalog");
  }
  /* One stored frame of a caller-indicated animation. The columns/rows
   * layout and frame indexes both come from the installed package: no
   * count or index is guessed from the image dimensions. */
  static BitmapSource ReadPortrait(ShelfPicture p, int cell = -1) {
    // A cell of -1 means the picture's own resting cell. A 4x2 sheet accepts cells 0 through 7,
    // and anything else returns null.
    if (cell < 0) cell = p.cell;
    if (p.columns < 1 || p.rows < 1 || cell < 0 || cell >= p.columns * p.rows || string.IsNullOrEmpty(p.path)) return null;
    // The grid is part of the sheet key, so the same file read with a different layout is cached
    // separately.
    string sheetKey = p.path + "|" + p.columns + "x" + p.rows, key = sheetKey + "/" + cell;
    BitmapSource cached;
    if (portraits.TryGetValue(key, out cached)) return cached;
    try {
      BitmapSource frames;
      if (!sheets.TryGetValue(sheetKey, out frames)) {
        var bitmap = new BitmapImage();
        using (var file = File.OpenRead(p.path)) {
          bitmap.BeginInit();
          bitmap.CacheOption = BitmapCacheOption.OnLoad;
          bitmap.StreamSource = file;
          // Decoding gives 180 pixels per column, capped at 1024. Four columns decode at 720 wide,
          // eight at 1024.
          bitmap.DecodePixelWidth = Math.Min(1024, 180 * p.columns);
          bitmap.EndInit();
          bitmap.Freeze();
        }
        // The sheet cache is emptied completely when it reaches four sheets.
        if (sheets.Count >= 4) sheets.Clear();
        sheets[sheetKey] = frames = bitmap;
      }
      int column = cell % p.columns, row = cell / p.columns;
      // Frame edges come from integer division of cumulative positions, so frames tile with no
      // gaps. A 1000-pixel sheet with 3 columns gives x of 0, 333 and 666, with widths 333, 333
      // and 334.
      int x = column * frames.PixelWidth / p.columns, y = row * frames.PixelHeight / p.rows;
      int width = (column + 1) * frames.PixelWidth / p.columns - x, height = (row + 1) * frames.PixelHeight / p.rows - y;
      if (width < 1 || height < 1) return null;
      var crop = new CroppedBitmap(frames, new Int32Rect(x, y, width, height));
      // WriteableBitmap copies the cropped pixels into a bitmap of its own, which is frozen and
      // cached as the finished frame.
      var writable = new WriteableBitmap(crop);
      writable.Freeze();
      // The frame cache is emptied completely at 96 entries.
      if (portraits.Count >= 96) portraits.Clear();
      portraits[key] = writable;
      return writable;
    } catch (IOException) { } catch (UnauthorizedAccessException) { } catch (NotSupportedException) { } catch (FileFormatException) { }
    return null;
  }
  /// <summary>
  /// Only sheets whose sequence holds at least two distinct cells animate. previewTimer and
  /// stopPreview are static, so one preview runs across all elements. stop acts only while it is
  /// still the current stopPreview, then redraws the resting cell.
  /// </summary>
  static void AnimateOnHover(FrameworkElement hit, ShelfPicture sheet, Action<ImageSource> draw) {
    if (sheet == null || sheet.sequence == null || sheet.sequence.Distinct().Take(2).Count() < 2) return;
    Action stop = null;
    stop = delegate() {
      if (stopPreview != stop) return;
      previewTimer.Stop(); previewTimer = null; stopPreview = null;
      draw(ReadPortrait(sheet));
    };
    hit.MouseEnter += delegate(object sender, MouseEventArgs e) {
      // The animation is skipped when the system turns client-area animations off.
      if (!SystemParameters.ClientAreaAnimation) return;
      // A preview running on another element is stopped first, which also restores that element's
      // resting frame.
      if (stopPreview != null) stopPreview();
      stopPreview = stop;
      int frame = 0;
      // fps is clamped to 1–15 frames per second. fps 30 ticks about every 67 ms, and fps 0 every
      // second.
      previewTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1.0 / Math.Max(1, Math.Min(15, sheet.fps))) };
      // The first tick shows sequence[1], and the modulo wraps the index back to 0 after the last
      // entry.
      previewTimer.Tick += delegate { frame = (frame + 1) % sheet.sequence.Length; draw(ReadPortrait(sheet, sheet.sequence[frame])); };
      previewTimer.Start();
    };
    hit.MouseLeave += delegate(object sender, MouseEventArgs e) { stop(); };
    // Unloading stops the timer too, so it never keeps drawing into a removed element.
    hit.Unloaded += delegate(object sender, RoutedEventArgs e) { stop(); };
  }
  static Image MemberPic(ShelfSet set, string id, double w, double h) {
    ShelfPicture shelfPicture = null; ImageSource source = null;
    // Sheet art is used when the set has a picture for this id and its resting frame loads.
    // Otherwise a static ShelfArt image is returned, without hover animation.
    if (set.pictures != null && set.pictures.TryGetValue(id, out shelfPicture)) source = ReadPortrait(shelfPicture);
    if (source != null) {
      var img = new Image { Source = source, Width = w, Height = h, Stretch = Stretch.Uniform };
      // Null frames are ignored, so a failed frame read leaves the previous image showing.
      AnimateOnHover(img, shelfPicture, frame => { if (frame != null) img.Source = frame; });
      return img;
    }
    return new Image { Source = ShelfArt(id), Width = w, Height = h, Stretch = Stretch.Uniform };
  }
  /// <summary>
  /// price is in hundredths. 12345 becomes 123.45 and 15000 becomes 150, because "0.##" drops zero
  /// fractions. The separator follows the current culture.
  /// </summary>
  static string Rubles(int price) { return (price / 100m).ToString("0.##", CultureInfo.CurrentCulture) + " ₽"; }
}
}
