/*
 * Builds the main window's practice lesson view, its modal dialogs (help, about, city picker) and
 * the per-application decoration rules in settings. PracticeView gives a ScenePreview a private
 * copy of the user's preferences and adds buttons that fit the chosen lesson. The dialogs share
 * StudioDialog, DialogHead and DialogClose. The city picker sends a search over bridge, and
 * ShowCityResults fills the list later; the shared fields cityMatches, cityQuery and lastCities
 * tie the two together. ProgramAllowed resolves a rule by key and then by executable name, and
 * RefreshApplicationRows builds rows that FilterApplications shows or hides by applicationQuery
 * and servicesExpanded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace SyvaVel {
    internal sealed partial class MainWindow : Window {

        /// <summary>
        /// Rebuilds the practice page for the current lesson: heading, scene, action buttons and a
        /// note, all added to body in that order. It ends by calling draw, so the first lesson
        /// frame is painted only after the scene frame is in the tree.
        /// </summary>
        private void PracticeView() {
            // Only the shovel and snow lessons count as outdoor; they get snow hints and the roll
            // and stack buttons instead of a lesson-specific button.
            bool outdoor=lesson=="shovel"||lesson=="snow";
            // An unknown lesson falls back to the first activity. Entry 0 is matched against
            // lesson; entries 1, 3, 5 and 6 are used below as season, heading, lead and note text.
            var selected=Array.Find(Activities,a=>a[0]==lesson)??Activities[0];
            // Back clears practicing and re-renders with Render(true), leaving the lesson page.
            var back=UiBuilder.Button("practice-back",UiBuilder.IconCaption(Glyphs.ChevronLeft,"Все занятия",TypeScale.Body,false,16,"Ink"),
                ()=>{practicing=false;Render(true);},"Все занятия");
            Heading(lesson=="shovel"?"Взять лопату":selected[3],back,
                outdoor?Localizer.Choose("Попробуйте на сугробе у нижнего края площадки.","Try the snowdrift at the bottom of the practice area."):selected[5]);
            // The lesson runs on a fresh Profile built from the current preferences. Holiday is 1
            // only for the bird lesson and 2 for the rest.
            var state=new Profile(null,null){Season=selected[1],Holiday=lesson=="bird"?1:2,
                Theme=Preferences.Theme,FrameRate=Preferences.FrameRate,Density=Preferences.Density,Work=Preferences.Work,Idle=Preferences.Idle,IdleMinutes=Preferences.IdleMinutes};
            // Array.Copy copies element by element, so the lesson can change its rates without
            // touching Preferences.BuildupRates. Preferences.BuildupRates must be at least as long
            // as the lesson's array, or the copy throws.
            Array.Copy(Preferences.BuildupRates,state.BuildupRates,state.BuildupRates.Length);
            state.HiddenHeroes.UnionWith(Preferences.HiddenHeroes);
            // lessonActions carries the owner window, the chosen activity row, the lesson profile
            // and the starting material amount that its callbacks work on.
            var lessonActions=new LessonActions{Owner=this,selected=selected,state=state,material=29};
            // Compact layouts get a 220 px scene instead of 400 px. Clipping keeps scene drawing
            // inside the rounded frame.
            var host=new Grid{Height=compactHeight?220:400,ClipToBounds=true};
            // Both the local draw and lessonActions.draw point at RefreshLesson, so the lesson
            // object can redraw itself with the same routine.
            Action draw=lessonActions.draw=lessonActions.RefreshLesson;
            var actions=new WrapPanel{VerticalAlignment=VerticalAlignment.Top,HorizontalAlignment=HorizontalAlignment.Left,Margin=new Thickness(12,12,12,0)};
            // The lesson's material, vehicle and buttons live in lessonActions; a finished gesture
            // redraws, and a sweep takes material away.
            lessonScene=new ScenePreview(lessonGame,RandomHero,ShovelAtPointer,lessonActions.Redraw,lessonActions.ConsumeMaterial,false);
            // The first hint flag is off for the shovel lesson. The second reports whether any
            // snowman choice is currently available.
            if(outdoor)lessonScene.ShowSnowHints(lesson!="shovel",SnowmanChoices().Count!=0);
            host.Children.Add(lessonScene);host.Children.Add(actions);
            if(outdoor){
                lessonActions.rollButton=AddAction(actions,"practice-roll","Скатать шар",lessonActions.RollNext);
                // After a piece is dropped the hints are recomputed with the first flag off, since
                // the snowman has been started.
                lessonActions.stackButton=AddAction(actions,"practice-stack","Положить шар сверху",()=>{lessonActions.DropPiece();lessonScene.ShowSnowHints(false,SnowmanChoices().Count!=0);});
            }else if(lesson=="bird")AddAction(actions,"practice-bird","Повторить полёт",lessonActions.VisitBird);
            else if(lesson=="plow"||lesson=="grass"||lesson=="leaves")
                AddAction(actions,"practice-cleaner",lesson=="grass"?"Пустить косилку":"Позвать уборщика",lessonActions.StartPlow);
            // Reset clears lessonGame and re-renders with Render(false). Unlike the back button,
            // it leaves practicing set, so the same lesson page is rebuilt.
            AddAction(actions,"practice-reset","Начать заново",()=>{lessonGame.Clear();Render(false);});
            var sceneFrame=UiBuilder.Box(host,14,true,"Field");sceneFrame.Margin=new Thickness(0,16,0,0);sceneFrame.ClipToBounds=true;
            body.Children.Add(sceneFrame);
            // Outdoor lessons skip the activity note. The idle sentence is appended only when idle
            // is being simulated and IdleMinutes is positive.
            var note=UiBuilder.Text((outdoor?"":Localizer.Translate(selected[6]))+(SimIdle&&Preferences.IdleMinutes>0?Localizer.Translate(" Сейчас показан режим простоя."):"")+Localizer.Translate(" Всё происходит только в этом окне."),
                TypeScale.Hint,"Muted",false);
            note.Margin=new Thickness(0,10,0,0);body.Children.Add(note);draw();
            // The bird visit waits for Loaded so the scene has a size. The handler reads the
            // lessonScene field when the event fires, so it targets whichever scene is current
            // then, and does nothing if it is null.
            if(lesson=="bird")host.Loaded+=(sender,e)=>{if(lessonScene!=null)lessonScene.BirdVisit();};
        }

        /// <summary>
        /// Wraps the button as a small one with an 8 px right and bottom gap for the WrapPanel. It
        /// returns the button so callers can keep it, as rollButton and stackButton do.
        /// </summary>
        private Button AddAction(Panel group,string id,string text,Action action){
            var button=UiBuilder.Small(UiBuilder.Button(id,text,action));button.Margin=new Thickness(0,0,8,8);group.Children.Add(button);return button;
        }

        /// <summary>
        /// Creates an owned, fixed-size dialog, centred on the main window and capped to the work
        /// area minus 16 px. For example, a 560 px request on a 540 px tall work area gives 524.
        /// The caption is painted on SourceInitialized because the native window exists only from
        /// then on. Escape closes the dialog. body is a DockPanel with LastChildFill, so callers
        /// must add docked parts before the content that should fill the rest.
        /// </summary>
        private Window StudioDialog(string title,int width,int height,out DockPanel body) {
            var d=new Window{
                Title=Localizer.Translate(title),Owner=this,WindowStyle=WindowStyle.SingleBorderWindow,ResizeMode=ResizeMode.NoResize,
                WindowStartupLocation=WindowStartupLocation.CenterOwner,
                Width=Math.Min(width,SystemParameters.WorkArea.Width-16),
                Height=Math.Min(height,SystemParameters.WorkArea.Height-16),
                ShowInTaskbar=false,Background=UiBuilder.Brush("Base"),Foreground=UiBuilder.Brush("Ink"),
                FontFamily=TypeScale.Face,FontSize=TypeScale.Body,Icon=ArtCatalog.Get("logo"),
                UseLayoutRounding=true};
            TextOptions.SetTextFormattingMode(d,TextFormattingMode.Ideal);
            d.SourceInitialized+=(s,e)=>UiBuilder.PaintCaption(d,dark);
            body=new DockPanel{Margin=new Thickness(20),LastChildFill=true};
            d.Content=body;
            d.PreviewKeyDown+=(_,e)=>{if(e.Key==Key.Escape){e.Handled=true;d.Close();}};
            return d;
        }

        private static void DialogHead(DockPanel body,string title,string lead) {
            var head=new StackPanel();
            DockPanel.SetDock(head,Dock.Top);
            head.Children.Add(UiBuilder.Text(title,TypeScale.Section,"Ink",true));
            if(lead!=null){
                var leadText=UiBuilder.Text(lead,TypeScale.Hint,"Muted",false);leadText.Margin=new Thickness(0,4,0,0);head.Children.Add(leadText);
            }
            body.Children.Add(head);
        }

        /// <summary>
        /// Docks the right-aligned close button at the bottom. It has to be added before the
        /// filling content, or LastChildFill would stretch it instead.
        /// </summary>
        private static Button DialogClose(DockPanel body,Window d) {
            var close=UiBuilder.Button("dialog-close","Закрыть",()=>d.Close());
            close.HorizontalAlignment=HorizontalAlignment.Right;close.Margin=new Thickness(0,16,0,0);
            DockPanel.SetDock(close,Dock.Bottom);body.Children.Add(close);return close;
        }

        /// <summary>
        /// Shows the help window modally and returns when it closes.
        /// </summary>
        internal void ShowHelp(){HelpWindow().ShowDialog();}

        /// <summary>
        /// Returns the help dialog without showing it, so the caller decides how to open it. Each
        /// row closes the dialog before running its action, so navigation and highlighting happen
        /// in the main window once the dialog is gone.
        /// </summary>
        internal Window HelpWindow() {
            DockPanel body;
            var d=StudioDialog("Где что найти?",480,560,out body);
            DialogHead(body,"Где что найти?","Нажмите на пункт — откроется нужное место, и оно ненадолго подсветится.");
            DialogClose(body,d);
            var rows=new StackPanel();
            Action<string,string,string,Action> row=(id,title,where,go)=>{
                var content=UiBuilder.Columns(UiBuilder.Star(1),GridLength.Auto);
                var text=new StackPanel{VerticalAlignment=VerticalAlignment.Center};
                var strong=UiBuilder.Line(title,TypeScale.Body,"Ink",FontWeights.SemiBold);strong.LineHeight=20;text.Children.Add(strong);
                var caption=UiBuilder.Line(where,TypeScale.Hint,"Muted",FontWeights.Normal);caption.LineHeight=17;caption.Margin=new Thickness(0,1,0,0);text.Children.Add(caption);
                UiBuilder.Put(content,text,0,0);UiBuilder.Put(content,UiBuilder.Glyph(Glyphs.ChevronRight,16,"Muted",2.5,false),1,0);
                // The accessible name joins the translated title and location, so the row reads as
                // one phrase.
                var b=UiBuilder.Bare("help-"+id,content,()=>{d.Close();go();},Localizer.Translate(title)+". "+Localizer.Translate(where));
                // The first row is 52 px with no top border; later rows are 51 px plus a 1 px
                // border line, so every row box ends up 52 px tall.
                b.Height=rows.Children.Count==0?52:51;b.Padding=new Thickness(16,0,12,0);
                b.HorizontalContentAlignment=HorizontalAlignment.Stretch;b.Template=RowTemplate();
                b.MouseEnter+=(s,e)=>b.Background=UiBuilder.Brush("Selection");
                b.MouseLeave+=(s,e)=>b.Background=Brushes.Transparent;
                var box=new Border{BorderBrush=UiBuilder.Brush("Line"),
                    BorderThickness=new Thickness(0,rows.Children.Count==0?0:1,0,0),Child=b};
                rows.Children.Add(box);
            };
            row("effects","Включить эффекты или поставить на паузу","Сезоны · переключатель вверху",()=>OpenSeasonControl("desktop-start"));
            row("weather","Выбрать сезон и праздник","Сезоны · карточки сезонов",()=>OpenSeasonControl("season-"+Preferences.EffectiveSeason));
            // The location names the season's tool from SeasonCan at the current season index.
            // Choose picks the closing quote mark that matches the opening one in each language.
            row("snow","Слепить снеговика, позвать уборщика",Localizer.Translate("Сезоны · «")+Localizer.Translate(SeasonCan[Preferences.SeasonIndex])+Localizer.Choose("»","”"),()=>OpenSeasonControl("home-tool"));
            row("heroes","Скрыть или показать героя","Герои и коллекции",()=>{GalleryTab="all";Navigate("library");Highlight("hero-detail");});
            row("windows","Не украшать окна приложения","Настройки · Окна и приложения",()=>{OpenSettings("windows");Highlight("section-windows");});
            row("motion","Меньше снега, тише звук","Настройки · Движение, Снег и дождь, Звук",
                ()=>{OpenSettings("motion");Highlight("section-motion");});
            row("license","Ключ, покупки и подарки","Моя лицензия",()=>Navigate("license"));
            var panel=UiBuilder.Box(rows,12,true,"Surface");panel.Margin=new Thickness(0,14,0,0);panel.VerticalAlignment=VerticalAlignment.Top;
            // Clipping to radius 11, just inside the box's radius of 12, keeps hover backgrounds
            // of the first and last rows within the rounded corners. It is rebuilt on every size
            // change because it depends on RenderSize.
            rows.SizeChanged+=(s,e)=>rows.Clip=new RectangleGeometry(new Rect(rows.RenderSize),11,11);
            body.Children.Add(panel);
            return d;
        }

        /// <summary>
        /// Builds the bare row template once and caches it in rowTemplate. Sealing makes it
        /// shareable across buttons. Background and Padding are bound to the button, so the hover
        /// handlers in HelpWindow and the padding set per row take effect.
        /// </summary>
        private static ControlTemplate RowTemplate() {
            if(rowTemplate!=null)return rowTemplate;
            var root=new FrameworkElementFactory(typeof(Border));
            root.SetBinding(Border.BackgroundProperty,new System.Windows.Data.Binding("Background"){RelativeSource=System.Windows.Data.RelativeSource.TemplatedParent});
            root.SetBinding(Border.PaddingProperty,new System.Windows.Data.Binding("Padding"){RelativeSource=System.Windows.Data.RelativeSource.TemplatedParent});
            var presenter=new FrameworkElementFactory(typeof(ContentPresenter));
            presenter.SetValue(FrameworkElement.VerticalAlignmentProperty,VerticalAlignment.Center);
            root.AppendChild(presenter);
            rowTemplate=new ControlTemplate(typeof(Button)){VisualTree=root};rowTemplate.Seal();return rowTemplate;
        }

        /// <summary>
        /// Header is docked at the top and the close button at the bottom; the text is added last,
        /// so it fills what remains. The dialog is shown modally here.
        /// </summary>
        private void ShowAbout() {
            DockPanel body;
            var d=StudioDialog("О программе",440,330,out body);
            var header=UiBuilder.Columns(GridLength.Auto,UiBuilder.Star(1));DockPanel.SetDock(header,Dock.Top);
            UiBuilder.Put(header,UiBuilder.Image("logo",56,56),0,0);
            var identity=UiBuilder.Label("Dralavex",Localizer.Translate("Версия ")+Entry.Version,TypeScale.Body,TypeScale.Hint);identity.Margin=new Thickness(14,0,0,0);UiBuilder.Put(header,identity,1,0);
            body.Children.Add(header);DialogClose(body,d);
            var text=UiBuilder.Text("Сезонные эффекты для рабочего стола Windows.\n\nШрифт Manrope — SIL Open Font License 1.1.\nИллюстрации и герои — Dralavex.",TypeScale.Body,"Muted",false);
            text.Margin=new Thickness(0,18,0,0);text.VerticalAlignment=VerticalAlignment.Top;body.Children.Add(text);
            d.ShowDialog();
        }

        /// <summary>
        /// Keeps a single city dialog: while cityDialog is set, a call only activates it. The
        /// dialog resets the shared search fields that ShowCityResults checks.
        /// </summary>
        private void PickCity(){
            if(cityDialog!=null){cityDialog.Activate();return;}
            DockPanel body;var d=StudioDialog("Город для погоды",456,440,out body);cityDialog=d;
            DialogHead(body,"Город для погоды",Localizer.Translate("Сейчас выбран: ")+Localizer.City(Preferences.CityLabel));
            DialogClose(body,d);
            var search=new StackPanel{Margin=new Thickness(0,16,0,0)};DockPanel.SetDock(search,Dock.Top);body.Children.Add(search);
            var row=UiBuilder.Columns(UiBuilder.Star(1),UiBuilder.Px(8),GridLength.Auto);search.Children.Add(row);
            var field=UiBuilder.Input("city-query","Название города","Название города");UiBuilder.Put(row,field,0,0);
            cityMatches=new StackPanel();cityQuery="";lastCities=null;
            var scroller=new ScrollViewer{Content=cityMatches,VerticalScrollBarVisibility=ScrollBarVisibility.Auto,Margin=new Thickness(0,12,0,0)};
            body.Children.Add(scroller);
            // Search needs at least two characters after trimming; shorter queries return without
            // clearing earlier results. With a bridge, the query is sent and results arrive later
            // through ShowCityResults. Without one, a notice replaces the list.
            Action find=()=>{
                cityQuery=field.Text.Trim();
                if(cityQuery.Length<2)return;
                cityMatches.Children.Clear();lastCities=null;
                cityMatches.Children.Add(UiBuilder.Text("Ищем город…",TypeScale.Hint,"Muted",false));
                if(bridge!=null)bridge.Send(new SearchMessage<string,string>("search",cityQuery));
                else {cityMatches.Children.Clear();cityMatches.Children.Add(UiBuilder.Text("Поиск города работает в полной сборке с движком.",TypeScale.Hint,"Muted",false));}
            };
            var submit=UiBuilder.Primary("city-search","Найти",find);submit.IsEnabled=false;UiBuilder.Put(row,submit,2,0);
            // Any edit clears cityQuery and lastCities. This makes ShowCityResults drop late
            // answers for the previous text until the next search.
            field.TextChanged+=(sender,e)=>{
                submit.IsEnabled=field.Text.Trim().Length>=2;cityQuery="";lastCities=null;cityMatches.Children.Clear();
            };
            field.KeyDown+=(_,e)=>{if(e.Key==Key.Return && submit.IsEnabled){find();e.Handled=true;}};
            var popular=new WrapPanel{Margin=new Thickness(0,10,0,0)};search.Children.Add(popular);
            // A suggestion sets the field text, which runs the TextChanged reset and enables
            // submit. find then searches the localized city name.
            foreach(var city in new[]{"Москва","Сочи","Мурманск"}){string value=city;var b=UiBuilder.Small(UiBuilder.Button("suggest-"+value,Localizer.City(value),()=>{field.Text=Localizer.City(value);find();}));b.Margin=new Thickness(0,0,8,0);popular.Children.Add(b);}
            // Clearing the shared fields on close makes ShowCityResults ignore any state that
            // arrives after the dialog is gone.
            d.Closed+=(_,e)=>{cityDialog=null;cityMatches=null;cityQuery="";lastCities=null;};
            d.Loaded+=(s,e)=>field.Focus();d.ShowDialog();
        }

        /// <summary>
        /// Fills the open city dialog from an engine state. States are ignored when no dialog is
        /// open, no search is pending, the state answers another query, or it has no city array.
        /// </summary>
        private void ShowCityResults(DesktopState state) {
            if(cityMatches==null||cityQuery.Length==0||state.cityQuery!=cityQuery||state.cities==null)return;
            // The signature avoids rebuilding identical lists. One city with id 5 and label "A",
            // not searching and with a null message, gives "5_A" + "False" + "" = "5_AFalse".
            var signature=string.Join("|",Array.ConvertAll(state.cities,c=>c.id+"_"+c.label))+state.citySearching+state.message;
            if(signature==lastCities)return;lastCities=signature;cityMatches.Children.Clear();
            // Choosing a city sends its id over bridge, when there is one, and closes the dialog.
            foreach(var city in state.cities){var c=city;var b=UiBuilder.Button("city-result-"+c.id,c.label,()=>{
                    if(bridge!=null)bridge.Send(new CitySelectedMessage<string,int>("city",c.id));
                    cityDialog.Close();});
                b.HorizontalContentAlignment=HorizontalAlignment.Left;b.FontWeight=FontWeights.Medium;b.Margin=new Thickness(0,0,0,6);cityMatches.Children.Add(b);}
            // An empty result shows the searching text, then the engine's message, and falls back
            // to the not-found hint.
            if(state.cities.Length==0)
                cityMatches.Children.Add(UiBuilder.Text(state.citySearching?"Ищем город…":string.IsNullOrWhiteSpace(state.message)?"Город не найден. Проверьте название.":state.message,TypeScale.Hint,"Muted",false));
        }

        /// <summary>
        /// Looks up a rule for the exact key first. Failing that, it takes the executable from
        /// programDetails or derives it from the key, then checks "exe:" plus that file name. For
        /// example, "C:\Apps\x.exe" with no direct rule checks "exe:x.exe". Programs with no rule,
        /// and package keys, are allowed by default.
        /// </summary>
        internal bool ProgramAllowed(string key) {
            bool enabled;
            if(Preferences.Rules.TryGetValue(key,out enabled))return enabled;
            DesktopProgramInfo info;
            var file=Desk.programDetails!=null && Desk.programDetails.TryGetValue(key,out info)?info.executable:RuleFileName(key);
            return !string.IsNullOrEmpty(file) && Preferences.Rules.TryGetValue("exe:"+file,out enabled)?enabled:true;
        }

        /// <summary>
        /// Package keys have no file name and yield "". An "exe:" prefix is stripped, matched
        /// case-insensitively; any other key is treated as a path.
        /// </summary>
        private static string RuleFileName(string key) {
            if(key.StartsWith("package:",StringComparison.OrdinalIgnoreCase))return "";
            return key.StartsWith("exe:",StringComparison.OrdinalIgnoreCase)?key.Substring(4):Path.GetFileName(key);
        }

        /// <summary>
        /// Matches the three named executables case-insensitively, by file name only.
        /// </summary>
        private static bool OwnExecutable(string key) {
            var file=RuleFileName(key);
            return string.Equals(file,"Dralavex.exe",StringComparison.OrdinalIgnoreCase)
                || string.Equals(file,"Dralavex-Studio.exe",StringComparison.OrdinalIgnoreCase)
                || string.Equals(file,"DesktopEngine.exe",StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The saved query is put into the box before the handler is attached, so restoring it does
        /// not trigger a filter pass.
        /// </summary>
        private void DrawApplicationRules(StackPanel rows,TextBox search) {
            applicationRows=new StackPanel();rows.Children.Add(applicationRows);
            search.Text=applicationQuery;
            search.TextChanged+=(sender,e)=>{applicationQuery=search.Text;FilterApplications();};
            RefreshApplicationRows();
        }
        /// <summary>
        /// Detailed program info is used as is when present. Otherwise it is built from the plain
        /// program list, minus the app's own executables, with the executable derived by
        /// RuleFileName. If neither list exists, the result is empty.
        /// </summary>
        private IEnumerable<KeyValuePair<string,DesktopProgramInfo>> ApplicationPrograms() {
            if(Desk.programDetails!=null)return Desk.programDetails;
            if(Desk.programs==null)return Enumerable.Empty<KeyValuePair<string,DesktopProgramInfo>>();
            return Desk.programs
                .Where(p=>!OwnExecutable(p.Key))
                .Select(p=>new KeyValuePair<string,DesktopProgramInfo>(p.Key,new DesktopProgramInfo{name=p.Value,executable=RuleFileName(p.Key)}));
        }
        /// <summary>
        /// Runs only while the rows exist and the settings page is showing. Ordinary rows come
        /// first; service entries follow under a collapsible header. filterRows and the header
        /// fields are cleared first, so FilterApplications never sees rows from an earlier build.
        /// </summary>
        private void RefreshApplicationRows() {
            if(applicationRows==null||Page!="settings")return;
            var all=ApplicationPrograms();
            var apps=all.Where(HasProgramInfo)
                .OrderBy(ProgramSortRank).ToList();
            applicationRows.Children.Clear();filterRows.Clear();serviceHeader=null;serviceChevron=null;
            foreach(var item in apps.Where(IsNotServiceOverlay))AddApplicationRow(item.Key,item.Value);
            int serviceCount=apps.Count(IsServiceOverlay);
            // Without service windows, no header is built and serviceHeader stays null, which
            // FilterApplications checks.
            if(serviceCount>0){
                var header=string.Format(Localizer.Choose("Служебные окна · {0} — прозрачные оверлеи не украшаются",
                    "Service windows · {0} — transparent overlays are excluded"),serviceCount);
                var content=new StackPanel{Orientation=Orientation.Horizontal};
                serviceChevron=UiBuilder.Glyph(Glyphs.ChevronRight,13,"Muted",2);serviceChevron.Margin=new Thickness(0,0,16,0);
                // The chevron turns about its centre, so the 90° turn in FilterApplications does
                // not shift it.
                serviceChevron.RenderTransformOrigin=new Point(.5,.5);
                content.Children.Add(serviceChevron);
                content.Children.Add(UiBuilder.Line(header,TypeScale.Hint,"Muted",FontWeights.Normal));
                var button=UiBuilder.Bare("service-windows",content,ToggleServicesExpanded,header);
                button.HorizontalContentAlignment=HorizontalAlignment.Left;
                serviceHeader=UiBuilder.Row(button,false,44);serviceHeader.Padding=new Thickness(16,0,16,0);
                applicationRows.Children.Add(serviceHeader);
                foreach(var item in apps.Where(IsServiceOverlayEntry))AddApplicationRow(item.Key,item.Value);
            }
            // Applies the current query and expansion straight away to the new rows.
            FilterApplications();
        }
        /// <summary>
        /// Any search text counts as expanded, so matching service rows show while typing. An empty
        /// query matches every row, because IndexOf returns 0 for "". The service header shows only
        /// when some service row matches, even while collapsed, and the chevron turns 90° when
        /// expanded.
        /// </summary>
        private void FilterApplications(){
            var text=applicationQuery.Trim();bool expanded=servicesExpanded||text.Length>0,visibleServices=false;
            foreach(var item in filterRows){
                bool matches=item.Item2.IndexOf(text,StringComparison.OrdinalIgnoreCase)>=0;
                if(item.Item3&&matches)visibleServices=true;
                item.Item1.Visibility=matches&&(!item.Item3||expanded)?Visibility.Visible:Visibility.Collapsed;
            }
            if(serviceHeader!=null){
                serviceHeader.Visibility=visibleServices?Visibility.Visible:Visibility.Collapsed;
                serviceChevron.RenderTransform=new RotateTransform(expanded?90:0);
            }
        }

        /// <summary>
        /// Loads an icon only from a rooted .png path, decoded at 32 px wide to limit memory.
        /// OnLoad reads the whole image before the stream closes, and Freeze makes the bitmap
        /// read-only. Unreadable, missing or malformed files, and the listed exceptions, give null,
        /// the same as an unsuitable path.
        /// </summary>
        private static Image ProgramIcon(string file) {
            if(string.IsNullOrWhiteSpace(file)||!Path.IsPathRooted(file)||
                !file.EndsWith(".png",StringComparison.OrdinalIgnoreCase))return null;
            try {
                using(var stream=File.OpenRead(file)){
                    var image=new BitmapImage();image.BeginInit();
                    image.CacheOption=BitmapCacheOption.OnLoad;image.DecodePixelWidth=32;image.StreamSource=stream;image.EndInit();
                    image.Freeze();return new Image{Source=image,Stretch=Stretch.Uniform,SnapsToDevicePixels=true};
                }
            } catch(IOException) {} catch(UnauthorizedAccessException) {}
            catch(NotSupportedException) {} catch(FormatException) {} catch(ArgumentException) {}
            return null;
        }
    }
}
