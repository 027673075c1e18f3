/*
 * Builds the detail page for one collection by appending controls to the window's body in order: a
 * back link, the cover beside the title and description, an action row, and then card sections for
 * groups, characters, tools, objects and window/sky items. The action row depends on the set's
 * state. Installed owned sets get management controls, incompatible sets get a settings link,
 * owned sets that are not installed get a download button, and all others get store buttons.
 * Holiday sets are switched by a three-way radio row whose choice SetHolidayChoice writes to
 * Preferences and persists. Every other change is sent through ShelfAction, the bridge or a web
 * page.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace SyvaVel {
internal sealed partial class MainWindow : Window {
 void ShelfDetails(ShelfSet set){
  Button back=UiBuilder.Link("catalog-back","‹  "+Localizer.Translate("Герои и коллекции"),()=>OpenShelf(null),TypeScale.Body);
  back.HorizontalAlignment=HorizontalAlignment.Left;body.Children.Add(back);
  var cover=ShelfCover(set,240,160);
  var columns=UiBuilder.Columns(UiBuilder.Px(240),UiBuilder.Px(24),UiBuilder.Star(1));columns.Margin=new Thickness(0,12,0,14);UiBuilder.Put(columns,cover,0,0);
  var detailsPanel=new DockPanel();var text=new StackPanel();string localizedTitle=ShelfName(set.id,set.title);
  text.Children.Add(UiBuilder.Line(localizedTitle,TypeScale.Page,"Ink",FontWeights.SemiBold));
  string detail=ShelfName("",set.description);
  // The base and new-year ids always replace the supplied description with fixed text.
  if(set.id=="base")detail=Localizer.Choose("Герои появляются в свой сезон. Выберите «Круглый год», чтобы любимый герой приходил в любое время.","Characters visit in their own seasons. Choose “Year-round” to welcome a favorite any time.");
  if(set.id=="new-year")detail=Localizer.Choose("Гирлянды, ёлка, свечи и три гостя.","Garlands, a tree, candles and three visitors.");
  text.Children.Add(UiBuilder.Text(detail,TypeScale.Body,"Ink",false));DockPanel.SetDock(text,Dock.Top);detailsPanel.Children.Add(text);
  var buttons=new WrapPanel{VerticalAlignment=VerticalAlignment.Bottom};detailsPanel.Children.Add(buttons);UiBuilder.Put(columns,detailsPanel,2,0);
  body.Children.Add(columns);
  // The branches are checked in order, so an owned set that is not installed but is incompatible
  // gets the version button and not the download button.
  if(set.installed&&set.owned){
   // Sending the pack action with true asks again for the set to be enabled after a failed
   // restart.
   if(set.download=="restart_retry")buttons.Children.Add(UiBuilder.Button("retry-runtime",Localizer.Choose("Повторить","Try again"),()=>ShelfAction("pack",set.id,"",true)));
   if(set.download=="restart_ready"&&set.enabled)buttons.Children.Add(UiBuilder.Button("restart-pending",Localizer.Choose("Перезапустить Dralavex","Restart Dralavex"),RestartForCollection));
   if(set.id=="base"||set.id=="new-year")buttons.Children.Add(UiBuilder.Button("check-included",Localizer.Choose("Проверить обновления","Check for updates"),()=>ShelfAction("checkIncluded",set.id,"")));
   // Holiday sets get the calendar/show/off radio row instead of the on/off switch. The winter
   // link is only considered for new-year, and AddWinterOffer may still add nothing.
   if(set.holiday){buttons.Children.Add(HolidayModes(set));if(set.id=="new-year")AddWinterOffer(buttons);}
   else{
    buttons.Children.Add(UiBuilder.Switch("set-enabled",localizedTitle,set.enabled,v=>ShelfAction("pack",set.id,"",v),true));
    var state=UiBuilder.Text(set.enabled?Localizer.Choose("Включена","On"):Localizer.Choose("Выключена","Off"),TypeScale.Body,"Ink",false);
    state.Margin=new Thickness(8,8,16,0);buttons.Children.Add(state);
   }
   // The arrange button appears only when the set has at least one object.
   if(set.items!=null&&set.items.Length>0)buttons.Children.Add(UiBuilder.Button("set-arrange",Localizer.Choose("Расставить предметы","Arrange objects"),BeginArrangement));
   // The base and new-year sets get no overflow menu, so they cannot be removed from this page.
   if(set.id!="base"&&set.id!="new-year"){
    // The button's own action is empty; the menu is opened by the Click handler attached after the
    // menu items are built.
    var more=UiBuilder.Button("set-more","···",()=>{}, Localizer.Choose("Действия с набором","Collection actions"));
    var menu=UiBuilder.Flyout();menu.PlacementTarget=more;more.ContextMenu=menu;
    // Vehicle entries exist only when the tools include leaf-vacuum, and then there are exactly
    // two: snow and leaves.
    if((set.tools??new string[0]).Contains("leaf-vacuum"))foreach(string type in new[]{"snow","leaves"}){
     bool snow=type=="snow";string label=snow?Localizer.Choose("Позвать снегоуборщик","Call the snowplow"):Localizer.Choose("Позвать сборщик листьев","Call the leaf collector");
     // Snow counts as eligible unless choices holds snowplow = "off"; a null dictionary or a
     // missing key counts as eligible. Leaves are eligible unless leaf-vacuum is hidden.
     bool eligible=snow?set.choices==null||!set.choices.TryGetValue("snowplow",out string arrival)||arrival!="off":!(set.hidden??new string[0]).Contains("leaf-vacuum");
     // The entry is disabled whenever the set is off, the desk mode is not "licensed" or quick
     // pause is on; only otherwise does eligibility decide.
     var call=UiBuilder.Tag(new MenuItem{Header=label,IsEnabled=!set.enabled||Desk.mode!="licensed"||Desk.quickPaused?false:eligible},"set-call-"+type,label);
     // The handler captures its own copy of the vehicle type, so each entry sends the type it was
     // built for.
     string target=type;call.Click+=(s,e)=>ShelfAction("callVehicle",set.id,target,null);menu.Items.Add(call);
    }
    var remove=UiBuilder.Tag(new MenuItem{Header=Localizer.Choose("Удалить с компьютера","Remove from this PC")},"set-remove-local",Localizer.Choose("Удалить с компьютера","Remove from this PC"));remove.ToolTip=Localizer.Choose("Набор останется в ваших покупках.","The collection stays in your purchases.");remove.Click+=(s,e)=>RemoveCollectionDialog(set).ShowDialog();menu.Items.Add(remove);more.Click+=(s,e)=>{menu.IsOpen=true;};
    buttons.Children.Add(more);
   }
  } else if(!set.compatible){buttons.Children.Add(UiBuilder.Button("set-update",Localizer.Choose("Нужна Dralavex ","Requires Dralavex ")+set.minimum,()=>OpenSettings("app")));}
  else if(set.owned){bool running=set.download=="downloading"||set.download=="queued"||set.download=="removing";bool failed=set.download=="disk_full"||set.download=="connection_error"||set.download=="invalid_package";Button download=UiBuilder.Primary("set-download",running?ShelfStatus(set):failed?Localizer.Choose("Повторить","Retry"):Localizer.Choose("Скачать","Download"),()=>{ if(bridge!=null)bridge.Send(new BridgeCommand<string,string>("download",set.id)); });download.IsEnabled=!running;buttons.Children.Add(download);if(failed)buttons.Children.Add(UiBuilder.Text(ShelfStatus(set),TypeScale.Body,"Ink",false));}
  else {
   // Buying is offered only when the set is listed, not sold out, available and has a price;
   // otherwise the status text is shown instead.
   if(set.listed&&set.stock!="sold_out"&&set.available&&set.price.HasValue){
    if(set.ownerFreeUntil>0)text.Children.Add(UiBuilder.Text(OwnerOffer(set),TypeScale.Hint,"Muted",false));
    // A price of 0 shows "Get", and BuySet then claims the set directly instead of opening a
    // purchase page.
    buttons.Children.Add(UiBuilder.Primary("set-buy",set.price.Value==0&&set.price.HasValue?Localizer.Choose("Получить","Get"):Localizer.Choose("Купить за ","Buy for ")+Rubles(set.price.Value),()=>BuySet(set,false)));
    buttons.Children.Add(UiBuilder.Button("set-gift",Localizer.Choose("Подарить","Give as a gift"),()=>BuySet(set,true)));
   }else buttons.Children.Add(UiBuilder.Text(ShelfStatus(set),TypeScale.Body,"Ink",false));
  }
  // Keys that belong to any group are gathered so that they appear only in their group section and
  // are skipped in the character, tool and window/sky lists.
  var groupMembers=new HashSet<string>((set.groups??new ShelfGroup[0]).SelectMany(g=>g.members));
  var cards=new WrapPanel{Margin=new Thickness(0,6,0,0)};
  body.Children.Add(cards);
  foreach(ShelfGroup g in set.groups??new ShelfGroup[0]){
   // The selection starts from the group default, or "random" when there is none, and a saved
   // choice for the group id overrides it.
   string picked=g.@default??"random";if(set.choices!=null&&set.choices.ContainsKey(g.id))picked=set.choices[g.id];
   var options=new List<UIElement>();
   // Owners see a "random" card before the members; non-owners see only the members.
   foreach(string key in (set.owned?new[]{"random"}:new string[0]).Concat(g.members)){
    bool wide=g.members.Length>3;
    // Clicking the card that is already selected sends nothing. The random card receives the
    // member list. Groups with more than three members use 150-wide cards, others 132.
    options.Add(ShelfMember(set,key,key,picked==key,()=>{if(picked!=key)ShelfAction("group",set.id,g.id,key);},null,wide?150:132,key=="random"?g.members:null,wide));
    // When a specific member is picked, every other card is dimmed to 0.65 opacity; "random" and
    // "off" leave all cards at full opacity.
    if(set.owned&&picked!="random"&&picked!="off"&&picked!=key)options[options.Count-1].Opacity=.65;
   }
   // Groups with the brew interaction get a fixed potion title and a note in place of the group
   // title.
   bool brew=g.interaction=="brew";
   string title=brew?Localizer.Choose("Цвет зелья","Potion color"):ShelfName(g.id,g.title);
   string note=brew?Localizer.Choose("В режиме «Случайно» зелье само меняет цвет. Нажмите на котёл, чтобы ускорить смену.","In Random mode the potion changes color as it brews. Click the cauldron for an immediate change."):null;
   // Only owners get the off link, and it is disabled while the group is already off.
   Button off=set.owned?UiBuilder.Link("group-off-"+g.id,picked=="off"?Localizer.Choose("Выключено","Off"):Localizer.Choose("Выключить","Turn off"),()=>ShelfAction("group",set.id,g.id,"off"),TypeScale.Body):null;
   if(off!=null)off.IsEnabled=picked!="off";
   ShelfSection(cards,title+(set.owned?"":Localizer.Choose(" · один на выбор"," · choose one")),options,note,off);
  }
  // The link to enable characters appears only for owners when characters are globally off and
  // this set has members.
  if(set.owned&&!Desk.heroesOn&&(set.members??new string[0]).Length>0)body.Children.Add(UiBuilder.Link("enable-guests",Localizer.Choose("Герои выключены · Включить","Characters are off · Enable"),()=>ShelfAction("heroes_on","","",true),TypeScale.Body));
  foreach(string[] kind in new[]{set.members,set.tools}) if(kind!=null){
   var choices=new List<UIElement>();
   // The toy-shovel tool of the toy-garage set is never shown as a card.
   foreach(string key in kind.Where(k=>!groupMembers.Contains(k))) if(!(set.id=="toy-garage"&&kind==set.tools&&key=="toy-shovel")){
    bool visible=!(set.hidden??new string[0]).Contains(key);
    // Base characters with a hero mode entry get the three-way mode card; every other key gets a
    // toggle card, 132 wide for tools and 152 for characters.
    if(set.id=="base"&&kind==set.members&&set.heroModes!=null&&set.heroModes.ContainsKey(key))choices.Add(BaseHeroCard(set,key,visible));else choices.Add(ShelfMember(set,key,key,visible,()=>ShelfAction("member",set.id,key),null,kind==set.tools?132:152));
   }
   ShelfSection(cards,kind==set.members?Localizer.Choose("Герои","Characters"):kind==set.tools?Localizer.Choose("Для уборки","Cleanup tools"):Localizer.Choose("На окнах и в небе","On windows and in the sky"),choices);
  }
  var objects=new List<UIElement>();foreach(ShelfItem item in set.items??new ShelfItem[0])objects.Add(ObjectCard(set,item));ShelfSection(cards,Localizer.Choose("Предметы","Objects"),objects);
  var sky=new List<UIElement>();
  // Follow keys that belong to a group are left out, as in the sections above.
  foreach(string key in set.follow??new string[0]) if(!groupMembers.Contains(key)){
   bool visible=!(set.hidden??new string[0]).Contains(key);
   var card=UiBuilder.Columns(UiBuilder.Px(76),UiBuilder.Star(1),UiBuilder.Px(32));card.Width=235;card.Height=72;
   UiBuilder.Put(card,MemberPic(set,key,72,56),0,0);
   var title=UiBuilder.Text(MemberName(set,key),14,"Ink",true);title.VerticalAlignment=VerticalAlignment.Center;UiBuilder.Put(card,title,1,0);
   // Owners get a clickable card with a check mark that toggles the item; non-owners get the same
   // card without a check and without an action.
   if(set.owned){var check=UiBuilder.Line(visible?"✓":"○",19,visible?"Accent":"Muted",FontWeights.Bold);check.VerticalAlignment=VerticalAlignment.Center;UiBuilder.Put(card,check,2,0);
    var bare=UiBuilder.Bare("member-"+key,card,()=>ShelfAction("member",set.id,key),title.Text);sky.Add(UiBuilder.Box(bare,14,true,"Surface"));
   } else sky.Add(UiBuilder.Box(card,14,true,"Surface"));
  }
  ShelfSection(cards,Localizer.Choose("На окнах и в небе","On windows and in the sky"),sky);
  // When no section put anything into cards, the set's plain content lines for the current
  // language ("en" or "ru") are listed instead.
  if(cards.Children.Count==0&&set.contents!=null&&set.contents.TryGetValue(Localizer.English?"en":"ru",out var lines))foreach(string line in lines)body.Children.Add(UiBuilder.Text(line,TypeScale.Body,"Ink",false));
 }
 /// <summary>
 /// For holiday sets, true maps to choice 1 (show now) and false maps to choice 2 (off); other sets
 /// send the pack action directly.
 /// </summary>
 void ToggleCollection(ShelfSet set,bool enabled){if(set.holiday)SetHolidayChoice(set,enabled?1:2);else ShelfAction("pack",set.id,"",enabled);}
 /// <summary>
 /// Choices are 0 for calendar, 1 for show now and 2 for off. Choice 1 makes this set the manual
 /// holiday. Choices 0 and 2 clear the manual holiday only if it was this set, and 0 also resets
 /// Holiday to 0. The set is persisted as enabled for 0 and 1. For example, choosing 2 on the
 /// manual set clears ManualHoliday and persists it disabled.
 /// </summary>
 void SetHolidayChoice(ShelfSet set,int choice){
  Preferences.WelcomeWinter=false;
  if(choice==1){Preferences.ManualHoliday=set.id;Preferences.HolidayWeather=false;}
  else{if(Preferences.ManualHoliday==set.id){Preferences.ManualHoliday="";Preferences.HolidayWeather=false;}if(choice==0)Preferences.Holiday=0;}
  Persist(set.id,choice!=2);
 }
 void AddWinterOffer(Panel panel){
  // The link is added only when new-year is both the active and the manual holiday, holiday
  // weather is off and the effective season is not already winter.
  if(Desk.activeHoliday!="new-year"||Preferences.ManualHoliday!="new-year"||Preferences.HolidayWeather||Preferences.EffectiveSeason=="winter")return;
  var winter=UiBuilder.Link("offer-winter",Localizer.Choose("Включить зиму","Switch to winter"),()=>{Preferences.HolidayWeather=true;Persist();},TypeScale.Body);
  winter.HorizontalAlignment=HorizontalAlignment.Left;panel.Children.Add(winter);
 }
 FrameworkElement HolidayModes(ShelfSet set){
  // Example: if the set is enabled, Holiday is 2 and ManualHoliday names another set, the
  // condition fails and "Off" (2) starts checked. If ManualHoliday names this set, it starts at 1.
  var row=new StackPanel{Orientation=Orientation.Horizontal};int initial=set.enabled&&(Preferences.Holiday!=2||Preferences.ManualHoliday==set.id)?Preferences.ManualHoliday==set.id?1:0:2;
  string[] labels={Localizer.Translate("По календарю"),Localizer.Choose("Показать сейчас","Show now"),Localizer.Choose("Выключен","Off")};
  // The Checked handler is attached after IsChecked is set, so building the row sends no choice.
  // Index 0 is tagged set-calendar, 1 set-holiday and 2 set-holiday-off.
  for(int i=0;i<labels.Length;i++){int choice=i;var radio=UiBuilder.Tag(new RadioButton{GroupName="holiday-details",Style=(Style)Application.Current.FindResource("SeasonSegment"),IsChecked=initial==i,Content=UiBuilder.Line(labels[i],14,"Ink",initial==i?FontWeights.SemiBold:FontWeights.Normal)},i==1?"set-holiday":i==0?"set-calendar":"set-holiday-off",labels[i]);radio.Checked+=(s,e)=>SetHolidayChoice(set,choice);row.Children.Add(radio);}
  var box=UiBuilder.Box(row,8,true,"Surface");box.Margin=new Thickness(0,0,12,0);return box;
 }
 void BuySet(ShelfSet set,bool asGift){
  // Only a free purchase for oneself is claimed in place. Gifts and paid sets open the web page
  // with the escaped set id and set checkOnReturn first.
  if(!asGift&&set.price==0&&set.price!=null){ShelfAction("claim",set.id,"",null);return;}
  checkOnReturn=true;OpenWeb((asGift?"gift/?pack=":"account/?buy=")+Uri.EscapeDataString(set.id));
 }
 FrameworkElement Counter(ShelfSet set,ShelfItem item){
  // A null places list counts as zero objects on the desktop.
  int count=(item.places??new ShelfPlace[0]).Length;var row=new StackPanel{Orientation=Orientation.Horizontal,HorizontalAlignment=HorizontalAlignment.Center};
  // The loop adds the minus button, then the number, then the plus button. Plus is enabled below
  // Desk.maxItems and minus above zero; with maxItems 3 and count 3, only minus is enabled.
  foreach(bool plus in new[]{false,true}){if(plus){var number=UiBuilder.Line(count.ToString(),14,"Ink",FontWeights.Bold);number.Width=28;number.TextAlignment=TextAlignment.Center;row.Children.Add(number);}var button=UiBuilder.Small(UiBuilder.Button((plus?"add-":"remove-")+item.id,plus?"+":"−",()=>ShelfAction(plus?"plus":"minus",set.id,item.id)));button.Width=34;button.Height=34;button.MinWidth=0;button.Padding=new Thickness(0);button.IsEnabled=plus?count<Desk.maxItems:count>0;row.Children.Add(button);}
  return row;
 }
 FrameworkElement ObjectCard(ShelfSet set,ShelfItem item){
  var panel=new StackPanel{Width=200,Margin=new Thickness(8)};
  panel.Children.Add(MemberPic(set,item.asset,150,72));
  var title=UiBuilder.Line(MemberName(set,item.id),14,"Ink",FontWeights.SemiBold);title.HorizontalAlignment=HorizontalAlignment.Center;panel.Children.Add(title);
  // Counter and window controls appear only for owners; others see just the picture and the name.
  if(set.owned){
   var count=new StackPanel{Orientation=Orientation.Horizontal,HorizontalAlignment=HorizontalAlignment.Center,Margin=new Thickness(0,5,0,8)};
   var label=UiBuilder.Line(Localizer.Choose("На столе","On desktop"),12,"Muted",FontWeights.Normal);label.VerticalAlignment=VerticalAlignment.Center;label.Margin=new Thickness(0,0,5,0);count.Children.Add(label);count.Children.Add(Counter(set,item));panel.Children.Add(count);
   string toggleLabel=Localizer.Choose("Отображать на окнах","Show on windows");
   // The window switch stays disabled unless the set is both enabled and installed.
   var toggle=UiBuilder.Switch("object-windows-"+item.id,toggleLabel,item.windows,v=>ShelfAction("objectWindows",set.id,item.id,v),set.enabled&&set.installed);
   var window=new StackPanel{Orientation=Orientation.Horizontal,HorizontalAlignment=HorizontalAlignment.Center};var toggleText=UiBuilder.Line(toggleLabel,12,"Ink",FontWeights.Normal);toggleText.VerticalAlignment=VerticalAlignment.Center;toggleText.Margin=new Thickness(0,0,5,0);window.Children.Add(toggleText);window.Children.Add(toggle);panel.Children.Add(window);
  }return UiBuilder.Box(panel,14,true,"Surface");
 }
 FrameworkElement BaseHeroCard(ShelfSet set,string key,bool visible){
  // Without a stored mode, a visible hero defaults to "seasonal" and a hidden one to "off".
  string mode;if(set.heroModes==null||!set.heroModes.TryGetValue(key,out mode))mode=visible?"seasonal":"off";
  string[] modes={"seasonal","always","off"};
  string[] labels={Localizer.Choose("По сезону","By season"),Localizer.Choose("Круглый год","Year-round"),Localizer.Choose("Выключено","Off")};
  var stack=new StackPanel();
  if(set.heroSeasons!=null&&set.heroSeasons.TryGetValue(key,out var seasonKeys)){
   // Season keys are matched by index into Profile.Seasons to get their names; unknown keys are
   // dropped.
   var seasons=seasonKeys.Select(s=>Array.IndexOf(Profile.Seasons,s)).Where(i=>i>=0).Select(i=>Localizer.Translate(Profile.SeasonNames[i]));
   var note=UiBuilder.Line(string.Join(" · ",seasons),TypeScale.Hint,"Muted",FontWeights.Normal);note.TextAlignment=TextAlignment.Center;stack.Children.Add(note);
  }
  // An unrecognised mode gives index −1, which Math.Max turns into 0, the "By season" option.
  var choice=UiBuilder.Choice("member-"+key,MemberName(set,key),labels,Math.Max(0,Array.IndexOf(modes,mode)),i=>ShelfAction("baseHeroMode",set.id,key,modes[i]));
  choice.Padding=new Thickness(6,0,6,0);choice.Margin=new Thickness(2,5,2,0);stack.Children.Add(choice);
  // The card is highlighted only while the hero is visible, the set is enabled and characters are
  // globally on.
  var card=ShelfMember(set,key,key,visible,null,stack,160);card.Background=UiBuilder.Brush(visible&&set.enabled&&Desk.heroesOn?"Selection":"Field");return card;
 }
}
}
