/*
 * The app's main window keeps the UI state (page, tabs, selections, layout flags) and rebuilds its
 * whole visual tree from scratch on every Render call instead of updating elements in place. The
 * constructor sizes the window to the work area, derives the slim, compactHeight and secondNavRow
 * layout flags, wires timers and window events, and in a desktop session creates the tray and
 * connects to the desktop once loaded. Tray and startup entry points only record intent in
 * startAtLogin and desktopMenuAction; HandleDesktopMenu and HandleStartupLaunch consume that
 * intent later. Settings changes are sent at once but written to disk through a debounced timer,
 * and notices appear in a toast that clears itself after five seconds.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml.Linq;

namespace SyvaVel {
sealed partial class MainWindow : Window {
const string ArrangementProperty="Dralavex.ItemArrangement.Overlay";
/// <summary>
/// startAtLogin marks a launch through the startup path; HandleStartupLaunch clears it once it has
/// acted on it.
/// </summary>
bool startAtLogin,awaitStartupEffects;
/// <summary>
/// Holds at most one pending tray request, "shovel" or "snowplow"; a newer request overwrites an
/// older one that has not yet been handled.
/// </summary>
string desktopMenuAction;
internal readonly Profile Preferences; internal string Page="home",Tab="weather",GalleryTab="all",SelectedHero="red",SelectedPack="winter-birds";
internal bool ToolActive,Swept,SimIdle;
/// <summary>
/// buildup starts at 12.0; while buildupTimer runs it adds 0.6 every 4 seconds, and truckTimer
/// resets it to 0.
/// </summary>
double buildup=12.0;readonly DispatcherTimer buildupTimer=new DispatcherTimer();readonly Random dice=new Random();
readonly SnowPlay game=new SnowPlay();
readonly bool desktopSession;
/// <summary>
/// slim, compactHeight and secondNavRow mirror the width and height thresholds checked in the
/// constructor and in SizeChanged.
/// </summary>
bool ending,released,dark,slim,compactHeight,secondNavRow,showingVehicle;string statusMessage="";
StackPanel body;Grid homeSurface,noticeLayer;ScrollViewer scroll;TextBlock message;
Border toast;ScenePreview scene;System.Windows.Forms.NotifyIcon tray;System.Drawing.Icon trayArtwork;TrayTypeface trayFont;
readonly AudioSamples samples=new AudioSamples();
readonly DispatcherTimer saveTimer=new DispatcherTimer(),noticeTimer=new DispatcherTimer(),truckTimer=new DispatcherTimer();
/// <summary>
/// Four entries ordered winter, spring, summer, autumn, the same order as SeasonWhen.
/// </summary>
static readonly string[] SeasonCan={"Зимой можно","Весной можно","Летом можно","Осенью можно"};
/// <summary>
/// Each row holds a section key, its visible title and a third id string; activeSection starts at
/// the first key, "weather".
/// </summary>
static readonly string[][] SettingsSections={
new[]{"weather","Погода","settings-weather"},
new[]{"windows","Окна и приложения","settings-windows"},
new[]{"motion","Движение","settings-motion"},
new[]{"buildup","Снег и дождь","settings-buildup"},
new[]{"sound","Звук","settings-sound"},
new[]{"app","Программа","settings-app"}};
readonly Dictionary<string,FrameworkElement> sectionAnchors=new Dictionary<string,FrameworkElement>();
readonly List<Tuple<string,Button,TextBlock,Border>> tocItems=new List<Tuple<string,Button,TextBlock,Border>>();
string pendingSection,activeSection="weather";int lastIdleMinutes=5;
static readonly string[][] Heroes;
internal static readonly HeroSet[] HeroSets;
internal static readonly HolidayInfo[] HolidayCatalog;
/// <summary>
/// Seasons lists the season keys a pack belongs to, so "toy-garage" counts for both winter and
/// autumn; SelectedPack's default "winter-birds" is one of these keys.
/// </summary>
internal static readonly PackInfo[] Packs={
new PackInfo{Key="winter-workshop",Title="Зимняя мастерская",SeasonLabel="Зима",Cast="почтальон, пекарь, художник и путешественник",Seasons=new[]{"winter"}},
new PackInfo{Key="winter-birds",Title="Зимние птицы",SeasonLabel="Зима",Seasons=new[]{"winter"}},
new PackInfo{Key="toy-garage",Title="Игрушечный гараж",SeasonLabel="Зима и осень",Seasons=new[]{"winter","autumn"}},
new PackInfo{Key="woodland-neighbors",Title="Лесные соседи",SeasonLabel="Осень",Seasons=new[]{"autumn"}}};
static readonly string[][] HeroFilters;
Border heroPanel;
TextBox activationInput;
/// <summary>
/// Desk starts in mode "off", so until its state changes HandleDesktopMenu treats the desktop as
/// not running.
/// </summary>
internal DesktopState Desk=new DesktopState{mode="off",available=true};
DesktopConnection bridge;
bool engineReady;
bool engineMissing;
bool starting;
bool requestingPrograms;
Window cityDialog;string cityQuery="";StackPanel cityMatches;string lastCities="";
internal string LastDesktopCommand;
// Rows: id, season, image, title, source, action, detail; the first row is winter's.
static readonly string[][] Activities={
new[]{"snow","winter","icon-characters","Слепить снеговика","Инструмент: лопата","Зажмите левую кнопку и тяните по сугробу. Скатайте так два кома.","Зажмите левую кнопку на коме и положите его сверху на другой."},
new[]{"plow","winter","icon-plow","Позвать уборщика","Меню у часов или «Сезоны»","Выберите «Позвать уборщика» в меню возле часов. У нижней кромки появится машина.","Потом уезжает на соседний монитор."},
new[]{"bird","winter","bird","Встретить снегиря","Когда включён праздник","Включите праздник «Новый год и Рождество» на экране «Сезоны». Снегирь прилетит сам.","Проследите, где он сядет после полёта."},
new[]{"petals","spring","icon-bloom","Собрать лепестки","Инструмент: метла","Возьмите метлу и проведите левой кнопкой по лепесткам у нижнего края.","На расчищенном месте снова появятся лепестки."},
new[]{"grass","summer","icon-sunshine","Подстричь траву","Инструмент: косилка","Возьмите косилку и проведите по выросшей траве. Можно пустить газонокосилку.","Через время трава снова подрастёт."},
new[]{"leaves","autumn","icon-leaf","Смести листья","Инструмент: метла","Возьмите метлу и проведите вдоль слоя листьев. Уборщик соберёт большую кучу.","Листопад снова наполнит край."}};
static readonly string[] SeasonWhen={"Зимой","Весной","Летом","Осенью"};
string lesson="snow";bool practicing;ScenePreview lessonScene;readonly SnowPlay lessonGame=new SnowPlay();DispatcherTimer practiceTimer;
static ControlTemplate rowTemplate;
bool rulesRequested,servicesExpanded;string applicationQuery="";StackPanel applicationRows;
readonly List<Tuple<Border,string,bool>> filterRows=new List<Tuple<Border,string,bool>>();
Border serviceHeader;FrameworkElement serviceChevron;
bool updatingStartup;bool waitingForStartup,waitingForUpdate;
int startupAttempt,updateAttempt,supportAttempt;
Window supportWindow;Action paintSupport;string supportId;
string draftEmail="",draftSubject="",draftMessage="";int draftKind;bool draftConsent;
bool supportSending;
string shelfDetail;
bool checkOnReturn;
/// <summary>
/// Each key maps to a two-element array: the Russian name at index 0 and the English name at index
/// 1.
/// </summary>
static readonly Dictionary<string,string[]> shelfNames=new Dictionary<string,string[]>{
{"base",new[]{"Базовая","Base"}},{"new-year",new[]{"Новый год и Рождество","New Year and Christmas"}},
{"winter-workshop",new[]{"Зимняя мастерская","Winter Workshop"}},{"winter-birds",new[]{"Зимние птицы","Winter Birds"}},
{"toy-garage",new[]{"Игрушечный гараж","Toy Garage"}},{"woodland-neighbors",new[]{"Лесные соседи","Woodland Neighbors"}},
{"red",new[]{"В красной шапке","Red hat"}},{"green",new[]{"С лопатой","With a shovel"}},{"blue",new[]{"Со снежком","With a snowball"}},{"bullfinch",new[]{"Снегирь","Bullfinch"}}};
/// <summary>
/// These caches are static, so every MainWindow instance shares them.
/// </summary>
static readonly Dictionary<string,BitmapSource> covers=new Dictionary<string,BitmapSource>(),portraits=new Dictionary<string,BitmapSource>(),sheets=new Dictionary<string,BitmapSource>();
static DispatcherTimer previewTimer;static Action stopPreview;
string deferredNotice="";
Window arrangeBar;readonly Dictionary<string,Window> placedWindows=new Dictionary<string,Window>();
string arrangeSession,arrangeMonitorKey;DispatcherTimer gameCheck;
bool rebuildingArrange,arrangeDirty,arrangeReady,arrangeBarMoved;
string lastWelcomeTarget="";
/// <summary>
/// Keys compare case-insensitively; once two or more shovels are stored, mouse moves drive the
/// desktop shovel cursor instead of the lesson cursor.
/// </summary>
Dictionary<string,PreparedShovel> desktopShovels=new Dictionary<string,PreparedShovel>(StringComparer.OrdinalIgnoreCase);
bool pendingDesktopShovel;

[DllImport("user32",EntryPoint="GetWindowRect")] static extern bool GetWindowRect(IntPtr h,out NativeArea area);
[DllImport("user32",EntryPoint="GetForegroundWindow")] static extern IntPtr GetForegroundWindow();
[DllImport("user32",EntryPoint="IsZoomed")] static extern bool IsZoomed(IntPtr h);
[DllImport("user32",EntryPoint="GetWindowLongW")] static extern int GetWindowStyle(IntPtr h,int index);
[DllImport("user32",EntryPoint="SetProp",CharSet=CharSet.Unicode,SetLastError=true)] static extern bool SetProp(IntPtr h,string key,IntPtr value);
[DllImport("user32",EntryPoint="RemoveProp",CharSet=CharSet.Unicode)] static extern IntPtr RemoveProp(IntPtr h,string key);
[DllImport("user32",EntryPoint="GetClassName",CharSet=CharSet.Unicode)] static extern int GetClassName(IntPtr h,StringBuilder s,int n);
[DllImport("user32",EntryPoint="SetWindowPos")] static extern bool SetWindowPos(IntPtr h,IntPtr other,int x,int y,int w,int height,uint flags);
[DllImport("user32",EntryPoint="GetDpiForWindow")] static extern uint GetDpiForWindow(IntPtr h);

/// <summary>
/// Only sets the flag; unlike StartFromWindows it does not connect.
/// </summary>
internal void StartOnReady(){
 startAtLogin=true;
}
/// <summary>
/// Any action other than the two known ones is dropped. When engineReady is false, the action stays
/// stored until HandleDesktopMenu is called later.
/// </summary>
internal void FromDesktopMenu(string action){
 if(action!="shovel" && action!="snowplow") return;
 desktopMenuAction=action;
 if(engineReady) HandleDesktopMenu();
}

/// <summary>
/// Consumes the pending tray action at most once. While the desktop is off during a startup launch
/// and the base pack is owned, the action is left pending without being cleared, because
/// HandleStartupLaunch is about to request a start. The field is cleared before any work so that a
/// repeated call cannot replay it. With the desktop off, the request only brings the window up on
/// the home or license page and the action itself is discarded.
/// </summary>
internal void HandleDesktopMenu(){
 if(desktopMenuAction==null) return;
 if(Desk.mode=="off" && startAtLogin && Desk.Has("dralavex-base")) return;
 string action=desktopMenuAction;
 desktopMenuAction=null;
 if(Desk.mode=="off"){ShowFromTray();Navigate(Desk.Has("dralavex-base")?"home":"license");return;}
 // "tool" is sent only when Desk.tool is false, so a repeated shovel request does not send it a
 // second time.
 if(action=="shovel" && !Desk.tool) Send("tool");
 if(action=="snowplow") Send("plow");
}
internal void StartFromWindows(){
 startAtLogin=true;
 ConnectDesktop();
}
/// <summary>
/// Outside a startup launch this behaves exactly like HandleDesktopMenu. Otherwise the flag is
/// cleared first. If the start request is sent, a pending menu action stays stored, and because
/// startAtLogin is now false, the guard in HandleDesktopMenu no longer holds it back on a later
/// call.
/// </summary>
internal void HandleStartupLaunch(){
 if(!startAtLogin){HandleDesktopMenu();return;}
 startAtLogin=false;
 if(Desk.mode=="off" && Desk.Has("dralavex-base")) Send("startIfLicensed");
 else HandleDesktopMenu();
}

internal System.Windows.Controls.Grid Shell{get;private set;}
internal System.Windows.Forms.ContextMenuStrip TrayMenu{get;private set;}
/// <summary>
/// Width is clamped between 460 and 1120 from the work area minus 20: a 1400-wide area gives 1120,
/// 900 gives 880, and 400 gives 460. Height works the same way with 390, 760 and a margin of 16.
/// The minimum size is capped at the starting size so it never exceeds it.
/// </summary>
public MainWindow(Profile profile,bool windowsSession){
Preferences=profile;desktopSession=windowsSession;Localizer.Set(Preferences.Language);Title="Dralavex";FontFamily=TypeScale.Face;FontSize=TypeScale.Body;UseLayoutRounding=true;SnapsToDevicePixels=true;
TextOptions.SetTextFormattingMode(this,TextFormattingMode.Ideal);
var work=SystemParameters.WorkArea;Width=Math.Min(1120,Math.Max(460,work.Width-20));Height=Math.Min(760,Math.Max(390,work.Height-16));
MinWidth=Math.Min(680,Width);MinHeight=Math.Min(440,Height);
WindowStartupLocation=WindowStartupLocation.CenterScreen;Icon=ArtCatalog.Get("logo");
dark=UiBuilder.ApplyTheme(Preferences.Theme);slim=Width<930;secondNavRow=Width<670;compactHeight=Height<580;Background=UiBuilder.Brush("Base");
// With two or more desktop shovels the handler returns early, even when no shovel cursor update is
// pending.
PreviewMouseMove+=delegate{if(desktopShovels.Count>=2){if(pendingDesktopShovel) UpdateDesktopShovelCursor(true);return;}if(lessonScene!=null) lessonScene.RefreshToolCursor();};
// Each Persist restarts this 250 ms timer, so a burst of changes is written to disk once, 250 ms
// after the last one.
saveTimer.Interval=TimeSpan.FromMilliseconds(250);saveTimer.Tick+=delegate{SaveNow();};
noticeTimer.Interval=TimeSpan.FromSeconds(5);noticeTimer.Tick+=delegate{noticeTimer.Stop();statusMessage="";UpdateNotice();};
buildupTimer.Interval=TimeSpan.FromSeconds(4);buildupTimer.Tick+=delegate{AdvanceBuildup(0.6);};
// One-shot: it stops itself, hides the vehicle, marks the scene swept and empties the buildup.
truckTimer.Interval=TimeSpan.FromMilliseconds(1450);truckTimer.Tick+=delegate{truckTimer.Stop();showingVehicle=false;Swept=true;buildup=0;RefreshScene();};
// The window re-renders only when a size crosses one of the 930, 580 or 670 thresholds, and it
// passes false so the scroll position is kept.
SizeChanged+=delegate{bool tiny=ActualWidth<930,squeeze=ActualHeight<580,stack=ActualWidth<670;if(tiny!=slim || squeeze!=compactHeight || stack!=secondNavRow){slim=tiny;compactHeight=squeeze;secondNavRow=stack;Render(false);}};
StateChanged+=delegate{RefreshScene();};IsVisibleChanged+=delegate{RefreshScene();};
SourceInitialized+=delegate{SetTitleTheme();};
// Escape is handled only while a tool is active; otherwise the key passes on to other handlers.
PreviewKeyDown+=delegate(object sender,KeyEventArgs e){if(e.Key==Key.Escape && ToolActive){ToolActive=false;RefreshScene();Notice("Инструмент убран.");e.Handled=true;}};
Closing+=ClosingWindow;
// The desktop connection waits for Loaded so that the window exists before any reply can touch the
// UI.
if(desktopSession){MakeTray();Loaded+=delegate{ConnectDesktop();};}
Render(true);}
void SetTitleTheme(){Background=UiBuilder.Brush("Base");UiBuilder.PaintCaption(this,dark);}

/// <summary>
/// The "language" focus id sends focus back to the language control in the rebuilt tree, and the
/// tray menu is rebuilt so its labels follow the new language.
/// </summary>
internal void ChangeLanguage(string language){Preferences.Language=language;Preferences.HasLanguagePreference=true;Localizer.Set(language);statusMessage="";Persist();Render(false,"language");BuildTrayMenu();}
internal void Persist(){Persist(null,null);}
/// <summary>
/// Options go out on every call, but the disk write is debounced through saveTimer.
/// </summary>
void Persist(string holidayPack,bool? enabled){
 saveTimer.Stop();saveTimer.Start();SendOptions(holidayPack,enabled);
}
internal void SaveNow(){
 // SaveFailed is checked right after Save, so a failure is reported as a notice and not thrown.
 saveTimer.Stop();Preferences.Save();if(Preferences.SaveFailed) Notice("Не удалось сохранить настройки.");
}
/// <summary>
/// Restarting the timer gives the newest message the full five seconds, even when it replaces an
/// earlier one.
/// </summary>
internal void Notice(string text){statusMessage=text;UpdateNotice();noticeTimer.Stop();noticeTimer.Start();}
void UpdateNotice(){
 // message is null until the first Render has built the toast.
 if(message==null)return;
 message.Text=Localizer.Translate(statusMessage);toast.Visibility=statusMessage.Length==0?Visibility.Collapsed:Visibility.Visible;
}
internal void Navigate(string page){
 // The library page always closes any open shelf detail and sends a shelf "open" action. If it is
 // already showing, it re-renders only when a detail had been open.
 if(page=="library"){bool looking=shelfDetail!=null;shelfDetail=null;ShelfAction("open","","",null);if(Page==page){if(looking)Render(true);return;}}
 if(Page==page)return;
 // Leaving a page discards any typed activation text, and the reference is dropped because the
 // next Render rebuilds the control.
 if(activationInput!=null){activationInput.Clear();activationInput=null;}
 Page=page;statusMessage="";Render(true);
}
internal void SelectTab(string tab){OpenSettings(tab);}

/// <summary>
/// The old tree is thrown away, so the focused element's automation id and the scroll offset are
/// captured first. Running scenes and timers are stopped before their elements are replaced.
/// </summary>
internal void Render(bool resetScroll,string newFocus=null){
 string focusId=null;var old=Keyboard.FocusedElement as DependencyObject;
 if(old!=null && IsKeyboardFocusWithin) focusId=AutomationProperties.GetAutomationId(old);
 if(newFocus!=null) focusId=newFocus;
 // Example: a call with resetScroll false and the page scrolled to 320 restores 320; a reset or
 // the home page, which has no ScrollViewer, gives 0.
 double offset=resetScroll||scroll==null?0:scroll.VerticalOffset;
 StopPractice();buildupTimer.Stop();if(scene!=null){scene.Stop();scene=null;}
 Shell=new Grid{Background=UiBuilder.Brush("Base"),UseLayoutRounding=true,SnapsToDevicePixels=true};
 TextElement.SetFontFamily(Shell,TypeScale.Face);TextElement.SetFontSize(Shell,TypeScale.Body);
 TextElement.SetForeground(Shell,UiBuilder.Brush("Ink"));
 Shell.RowDefinitions.Add(new RowDefinition{Height=GridLength.Auto});
 Shell.RowDefinitions.Add(new RowDefinition{Height=UiBuilder.Star(1)});Content=Shell;
 SeasonNavigation();
 // The notice layer shares row 1 with the page, so the toast overlays the content instead of
 // taking space.
 noticeLayer=new Grid();UiBuilder.Put(Shell,noticeLayer,0,1);
 double side=slim?16:24;
 scroll=null;
 if(Page=="home"){
  homeSurface=new Grid{Margin=new Thickness(side,compactHeight?14:20,side,compactHeight?14:24)};
  noticeLayer.Children.Add(homeSurface);Home();
 } else {
  scroll=new ScrollViewer{VerticalScrollBarVisibility=ScrollBarVisibility.Auto,HorizontalScrollBarVisibility=ScrollBarVisibility.Disabled,Style=(Style)Application.Current.FindResource("PageScroll")};
  body=new StackPanel{Margin=new Thickness(side,20,side,24)};scroll.Content=body;
  noticeLayer.Children.Add(scroll);
  if(Page=="settings")Settings();
  else if(Page=="library")Library();
  else if(Page=="guide")Guide();
  else License();
 }
 message=UiBuilder.Tag(UiBuilder.Text("",TypeScale.Hint,"Ink",false),"status","Состояние");
 toast=new Border{Child=message,Background=UiBuilder.Brush("Surface"),
  BorderBrush=UiBuilder.Brush("Line"),BorderThickness=new Thickness(1),
  CornerRadius=new CornerRadius(10),Padding=new Thickness(14,9,14,10),
  MaxWidth=440,HorizontalAlignment=HorizontalAlignment.Right,VerticalAlignment=VerticalAlignment.Bottom,
  Margin=new Thickness(side,0,side,18),IsHitTestVisible=false};
 noticeLayer.Children.Add(toast);UpdateNotice();
 WelcomeStrip();
 ScrollViewer ownerScroll=scroll;
 // The restore waits for Loaded priority because the new elements are not laid out yet. The
 // ownerScroll check skips it when a later Render has already replaced the ScrollViewer.
 if(offset>0 && scroll!=null) Dispatcher.BeginInvoke(DispatcherPriority.Loaded,new Action(delegate{if(scroll==ownerScroll)scroll.ScrollToVerticalOffset(offset);}));
 // Focus is restored only while the window is active and only to a focusable element found in the
 // new tree.
 if(!string.IsNullOrEmpty(focusId)) Dispatcher.BeginInvoke(DispatcherPriority.Loaded,new Action(delegate{if(scroll==ownerScroll && IsActive){var target=Find(Shell,focusId);if(target!=null && target.Focusable) target.Focus();}}));
}
/// <summary>
/// A depth-first, pre-order search of the visual tree that returns the first element whose
/// automation id matches, or null. It sees only realized visual children, which is why callers
/// defer it to Loaded priority.
/// </summary>
internal static FrameworkElement Find(DependencyObject root,string id){
 if(root==null)return null;var element=root as FrameworkElement;
 if(element!=null && AutomationProperties.GetAutomationId(element)==id)return element;
 for(int n=0;n<VisualTreeHelper.GetChildrenCount(root);n++){var found=Find(VisualTreeHelper.GetChild(root,n),id);if(found!=null)return found;}return null;
}
/// <summary>
/// Draws a ring adorner around the target for 1800 ms. Ids starting with "section-" are not
/// scrolled into view here, and an element without an adorner layer gets no ring.
/// </summary>
internal void Highlight(string id){
 Dispatcher.BeginInvoke(DispatcherPriority.Loaded,new Action(delegate{
  var target=Find(Shell,id);if(target==null)return;
  if(!id.StartsWith("section-",StringComparison.Ordinal))target.BringIntoView();
  var layer=AdornerLayer.GetAdornerLayer(target);if(layer==null)return;
  var ring=new RingAdorner(target);layer.Add(ring);
  var timer=new DispatcherTimer{Interval=TimeSpan.FromMilliseconds(1800)};
  timer.Tick+=delegate{timer.Stop();layer.Remove(ring);};timer.Start();
  if(target.Focusable && IsActive) target.Focus();
 }));
}
/// <summary>
/// Builds a three-column bar with the brand, the primary pages and the utility pages. When
/// secondNavRow is set, the utility links move to a second row spanning all three columns, and the
/// bar height becomes automatic instead of 54.
/// </summary>
void SeasonNavigation(){
 Grid global=UiBuilder.Columns(GridLength.Auto,UiBuilder.Star(1),GridLength.Auto);
 global.Margin=new Thickness(slim?14:24,0,slim?14:24,0);
 StackPanel brand=new StackPanel{Orientation=Orientation.Horizontal,VerticalAlignment=VerticalAlignment.Center,
  Margin=new Thickness(0,0,slim?14:28,0)};
 brand.Children.Add(UiBuilder.Image("logo",30,30));
 // The wordmark is left out in slim layouts, so only the logo remains.
 if(!slim){TextBlock word=UiBuilder.Line("Dralavex",TypeScale.Section,"Ink",FontWeights.Bold);word.Margin=new Thickness(10,0,0,0);brand.Children.Add(word);}
 UiBuilder.Put(global,brand,0,0);
 StackPanel primary=new StackPanel{Orientation=Orientation.Horizontal,VerticalAlignment=VerticalAlignment.Center};
 primary.Children.Add(Nav("home","Сезоны",false));
 primary.Children.Add(Nav("library","Герои и коллекции",false));
 primary.Children.Add(Nav("guide","Чем заняться",false));
 UiBuilder.Put(global,primary,1,0);
 StackPanel utility=new StackPanel{Orientation=Orientation.Horizontal,VerticalAlignment=VerticalAlignment.Center};
 utility.Children.Add(Nav("settings","Настройки",false));
 utility.Children.Add(Nav("license","Моя лицензия",true));
 if(secondNavRow){
  global.RowDefinitions.Add(new RowDefinition{Height=new GridLength(53)});
  global.RowDefinitions.Add(new RowDefinition{Height=new GridLength(46)});
  // In the two-row layout primary spans columns 1 and 2, taking the space left free when utility
  // moves to the second row.
  Grid.SetColumnSpan(primary,2);
  UiBuilder.Put(global,utility,0,1);Grid.SetColumnSpan(utility,3);utility.VerticalAlignment=VerticalAlignment.Top;
 } else UiBuilder.Put(global,utility,2,0);
 Border bar=new Border{Child=global,Height=secondNavRow?double.NaN:54,Background=UiBuilder.Brush("Sidebar"),
  BorderBrush=UiBuilder.Brush("Line"),BorderThickness=new Thickness(0,0,0,1)};
 Shell.Children.Add(bar);
}
}
}
