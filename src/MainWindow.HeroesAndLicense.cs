/*
 * Builds the WPF pieces for the hero grid, the collection cards, the hero detail panel and the
 * license page. Hero tiles and the detail switch change either SelectedHero or
 * Preferences.HiddenHeroes. They call Persist where the hidden list changed, then Render with the
 * automation id of the control that was used. Download buttons send a "download" command through
 * bridge only when a bridge exists, and show a notice either way. License() appends its sections
 * to body in a fixed order. ActivationCard carries the typed key and selection over from the
 * previous activationInput, so each rebuild keeps what the user entered.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Threading;

namespace SyvaVel {
sealed partial class MainWindow : Window{
    /// <summary>
    /// hero[0] is the key and hero[1] the display name. A hero counts as shown only when its set is
    /// available and it is not hidden. So a hero in a set that is not downloaded is dimmed to 0.35
    /// opacity even if the user never hid it. The eye button is a second child of the same Grid
    /// cell, placed top-right over the tile. Its clicks therefore go to ToggleHero rather than to
    /// the tile's SelectHero.
    /// </summary>
    FrameworkElement HeroCard(string[] hero, HeroSet set){
        var key=hero[0]; var name=hero[1];
        var ready=SetAvailable(set);
        var shown=ready&&Preferences.HeroEnabled(key);
        var selected=SelectedHero==key;
        var anchor=new Grid();
        var stack=new StackPanel{ VerticalAlignment=VerticalAlignment.Center, HorizontalAlignment=System.Windows.HorizontalAlignment.Center };
        var image=UiBuilder.Image("hero-"+key,84,84); image.Opacity=shown?1:0.35; stack.Children.Add(image);
        var label=UiBuilder.Line(name,TypeScale.Body,shown?"Ink":"Muted",FontWeights.SemiBold); label.LineHeight=20; label.TextAlignment=TextAlignment.Center; label.HorizontalAlignment=System.Windows.HorizontalAlignment.Center; label.Margin=new Thickness(0,6,0,0); stack.Children.Add(label);
        // The accessible name is the translated name plus a "hidden" suffix when not shown, then a
        // "details" suffix.
        var tile=UiBuilder.Card("item-"+key,stack,()=>SelectHero(key),Localizer.Translate(name)+(shown?"":Localizer.Translate(", скрыт"))+Localizer.Translate(", подробнее"));
        tile.Padding=new Thickness(10); if(selected){tile.Background=UiBuilder.Brush("Selection");tile.BorderBrush=UiBuilder.Brush("Accent");}
        anchor.Children.Add(tile);
        var eye=UiBuilder.Bare("hero-enabled-"+key,UiBuilder.Glyph(shown?Glyphs.Eye:Glyphs.EyeOff,18,"Muted",2,false),()=>ToggleHero(key),Localizer.Translate("Показывать героя «")+Localizer.Translate(name)+Localizer.Choose("»","”"));
        eye.Width=30;eye.Height=30;eye.HorizontalAlignment=System.Windows.HorizontalAlignment.Right;eye.VerticalAlignment=VerticalAlignment.Top;eye.Margin=new Thickness(0,6,6,0);
        // When the set is unavailable the eye is disabled and its tooltip asks the user to
        // download the collection first. ShowOnDisabled lets that tooltip still appear on the
        // disabled button.
        eye.ToolTip=Localizer.Translate(!ready?"Сначала скачайте коллекцию":shown?"Показывается · нажмите, чтобы скрыть":"Скрыт · нажмите, чтобы показывать");eye.IsEnabled=ready;ToolTipService.SetShowOnDisabled(eye,true);
        eye.MouseEnter+=(s,e)=>eye.Background=UiBuilder.Brush("Selection");eye.MouseLeave+=(s,e)=>eye.Background=Brushes.Transparent;AutomationProperties.SetItemStatus(eye,Localizer.Translate(shown?"Показывается":"Скрыт"));
        anchor.Children.Add(eye);return anchor;
    }
    /// <summary>
    /// Flips visibility: an enabled hero is added to HiddenHeroes, a hidden one is removed. Persist
    /// runs before Render, so the rebuilt UI and the saved preferences agree.
    /// </summary>
    void ToggleHero(string key){if(Preferences.HeroEnabled(key))Preferences.HiddenHeroes.Add(key);else Preferences.HiddenHeroes.Remove(key);Persist();Render(false,"hero-enabled-"+key);}
    /// <summary>
    /// Clicking the already selected tile returns early, so no re-render happens.
    /// </summary>
    void SelectHero(string key){if(key==SelectedHero)return;SelectedHero=key;Render(false,"item-"+key);}

    /// <summary>
    /// Not owned gives "can buy", with the price appended when Desk.Price returns one. Owned gives
    /// "in your gift" when Desk.full, otherwise "purchased", plus "need to download" when the pack
    /// is not installed. For example, an owned, uninstalled pack without full reads "purchased ·
    /// need to download".
    /// </summary>
    string PackStatus(string key){
        if(!Desk.Has(key))return Desk.Price(key)==null?Localizer.Translate("Можно купить"):Localizer.Translate("Можно купить · ")+Desk.Price(key);
        return Localizer.Translate(Desk.full?"В вашем подарке":"Куплено")+(Desk.Installed(key)?"":Localizer.Translate(" · нужно скачать"));
    }

    /// <summary>
    /// Column 0 holds the picture and column 1 the title and caption. Column 2 is filled only for
    /// packs not owned that have a price. Column 3 holds the action button. An owned, installed
    /// pack gets no button at all. The cast list is added to the caption only when the pack is
    /// owned.
    /// </summary>
    Border PackCard(PackInfo pack,bool owned){
        var grid=UiBuilder.Columns(GridLength.Auto,UiBuilder.Star(1),GridLength.Auto,GridLength.Auto);
        UiBuilder.Put(grid,PackPicture(pack.Key),0);
        var text=new StackPanel{VerticalAlignment=VerticalAlignment.Center,Margin=new Thickness(16,0,12,0)};
        var title=new StackPanel{Orientation=Orientation.Horizontal};
        title.Children.Add(UiBuilder.Line(pack.Title,TypeScale.Section,"Ink",FontWeights.SemiBold));if(owned){var tag=UiBuilder.Pill(Desk.full?"В подарке":"Куплено",true);tag.Margin=new Thickness(10,0,0,0);title.Children.Add(tag);}text.Children.Add(title);
        var caption=UiBuilder.Line(Localizer.Translate(pack.SeasonLabel)+(pack.Cast!=null&&owned?" · "+Localizer.Translate(pack.Cast):""),TypeScale.Hint,"Muted",FontWeights.Normal);caption.Margin=new Thickness(0,4,0,0);text.Children.Add(caption);
        UiBuilder.Put(grid,text,1);
        if(owned){if(!Desk.Installed(pack.Key))UiBuilder.Put(grid,UiBuilder.Button("pack-download","Скачать",()=>{if(bridge!=null)bridge.Send(new BridgeCommand<string,string>("download",pack.Key));Notice("Проверяем коллекцию для загрузки.");},Localizer.Translate("Скачать «")+Localizer.Translate(pack.Title)+Localizer.Choose("»","”")),3);}
        else{var price=Desk.Price(pack.Key);if(price!=null){var priceTag=UiBuilder.Line(price,TypeScale.Body,"Ink",FontWeights.SemiBold);priceTag.Margin=new Thickness(0,0,16,0);UiBuilder.Put(grid,priceTag,2);}UiBuilder.Put(grid,UiBuilder.Button("pack-buy-"+pack.Key,"Подробнее ↗",()=>OpenWeb("#collection-"+pack.Key),Localizer.Choose("«","“")+Localizer.Translate(pack.Title)+Localizer.Translate("» — подробнее на сайте")),3);}
        var border=UiBuilder.Box(grid,14,true,"Surface");border.Height=96;border.Padding=new Thickness(8,8,16,8);AutomationProperties.SetAutomationId(border,"pack-"+pack.Key);return border;
    }

    /// <summary>
    /// An offer is just a pack card rendered as not owned.
    /// </summary>
    Border OfferCard(PackInfo pack){return PackCard(pack,false);}

    /// <summary>
    /// Wide art, at least 1.3 times as wide as tall, is shown as a 128x80 cover. For example,
    /// 260x200 passes because 260 &gt;= 200*1.3 = 260. Anything narrower, such as 200x200, is drawn
    /// at 72x72 inside a 128x80 framed box on the Field background.
    /// </summary>
    static FrameworkElement PackPicture(string key){var source=ArtCatalog.Get("collection-"+key);if(source.PixelWidth>=source.PixelHeight*1.3)return UiBuilder.Cover("collection-"+key,128,80,10);return new Border{Width=128,Height=80,CornerRadius=new CornerRadius(10),Background=UiBuilder.Brush("Field"),Child=UiBuilder.Image("collection-"+key,72,72)};}

    /// <summary>
    /// The status line depends on set.Kind. A "pack" set uses PackStatus, a "holiday" set uses the
    /// holiday's state, and any other kind is labelled as part of the base app. The show switch is
    /// disabled when the set is not available. It writes HiddenHeroes directly from the new switch
    /// value instead of toggling.
    /// </summary>
    Border HeroPanel(){
        var hero=HeroRow(SelectedHero);var set=SetOf(SelectedHero);var ready=SetAvailable(set);
        var panel=new DockPanel{LastChildFill=false};
        var image=new Border{Height=196,CornerRadius=new CornerRadius(12),Background=UiBuilder.Brush("Field"),Child=UiBuilder.Image("hero-"+hero[0],176,176)};DockPanel.SetDock(image,Dock.Top);panel.Children.Add(image);
        var status=set.Kind=="pack"?Localizer.Translate(set.Title)+" · "+PackStatus(set.Pack).ToLowerInvariant():set.Kind=="holiday"?Localizer.Translate(set.Title)+" · "+Localizer.Translate(HolidayState(HolidayOf(set))).ToLowerInvariant():Localizer.Translate(set.Title)+Localizer.Translate(" · в базовой Dralavex");
        var category=UiBuilder.Text(status,TypeScale.Hint,"Muted",false);category.Margin=new Thickness(0,16,0,0);DockPanel.SetDock(category,Dock.Top);panel.Children.Add(category);
        var name=UiBuilder.Text(hero[1],TypeScale.Section,"Ink",true);name.Margin=new Thickness(0,4,0,0);DockPanel.SetDock(name,Dock.Top);panel.Children.Add(name);
        var summary=UiBuilder.Text(hero[2],TypeScale.Body,"Ink",false);summary.Margin=new Thickness(0,8,0,0);DockPanel.SetDock(summary,Dock.Top);panel.Children.Add(summary);
        var grid=UiBuilder.Columns(UiBuilder.Star(1),GridLength.Auto);UiBuilder.Put(grid,UiBuilder.Text("Показывать на рабочем столе",TypeScale.Body,"Ink",false),0);
        UiBuilder.Put(grid,UiBuilder.Switch("hero-show",Localizer.Translate("Показывать героя «")+Localizer.Translate(hero[1])+Localizer.Choose("»","”"),ready&&Preferences.HeroEnabled(hero[0]),on=>{if(on)Preferences.HiddenHeroes.Remove(hero[0]);else Preferences.HiddenHeroes.Add(hero[0]);Persist();Render(false,"hero-show");},ready),1);
        var visibilityBorder=new Border{Child=grid,BorderBrush=UiBuilder.Brush("Line"),BorderThickness=new Thickness(0,1,0,0),Padding=new Thickness(0,16,0,0),Margin=new Thickness(0,16,0,0)};DockPanel.SetDock(visibilityBorder,Dock.Top);panel.Children.Add(visibilityBorder);
        Button action;
        // Holiday sets: the bullfinch hero starts the "bird" practice, and other holiday heroes
        // open the seasons control. A pack set that is not available gets a download button if
        // owned, or a website link if not. Everything else, including available pack sets, gets
        // the snowman practice.
        if(set.Kind=="holiday")action=hero[0]=="bullfinch"?UiBuilder.Button("hero-action","Встретить снегиря",()=>Practice("bird")):UiBuilder.Button("hero-action","Праздник — на «Сезонах»",()=>OpenSeasonControl("home-holiday"));
        else if(set.Kind=="pack"&&!ready)action=UiBuilder.Button("hero-action",Owns(set.Pack)?"Скачать коллекцию":"Подробнее о коллекции ↗",()=>{if(Owns(set.Pack)){if(bridge!=null)bridge.Send(new BridgeCommand<string,string>("download",set.Pack));Notice("Проверяем коллекцию для загрузки.");}else OpenWeb("#collection-"+set.Pack);});
        else action=UiBuilder.Button("hero-action","Слепить снеговика",()=>Practice("snow"));
        // DockPanel arranges children in collection order. Inserting the bottom-docked button at
        // index 0 reserves its slot before the top-docked content takes space inside the
        // fixed-height box.
        action.Height=40;action.Margin=new Thickness(0,16,0,0);DockPanel.SetDock(action,Dock.Bottom);panel.Children.Insert(0,action);
        var box=UiBuilder.Tag(UiBuilder.Box(panel,14,true,"Surface"),"hero-detail","Подробности о герое");box.Padding=new Thickness(20);box.Height=525;box.VerticalAlignment=VerticalAlignment.Top;return box;
    }

    void OpenPack(string key){ShelfAction("open","","",null);OpenShelf(key);}

    /// <summary>
    /// owned only changes the heading, hides the hint and adds a fallback message. The input and
    /// the button are the same in both cases.
    /// </summary>
    Border ActivationCard(bool owned){
        var panel=new StackPanel();
        panel.Children.Add(UiBuilder.Text(owned?"Подарочный код или ключ":"Активировать Dralavex",TypeScale.Section,"Ink",true));
        if(!owned){var hint=UiBuilder.Text("Введите ключ из «Моих покупок» или подарочный код для приложения.",TypeScale.Hint,"Muted",false);hint.Margin=new Thickness(0,4,0,0);panel.Children.Add(hint);}
        var grid=UiBuilder.Columns(UiBuilder.Star(1),UiBuilder.Px(8),GridLength.Auto);grid.Margin=new Thickness(0,12,0,0);panel.Children.Add(grid);
        var key=UiBuilder.Input("activation-key","Подарочный код или ключ","Ключ или подарочный код",double.NaN);key.Height=40;key.MaxLength=200;
        // The page is rebuilt on every render. Copying text and selection from the previous box
        // before replacing activationInput keeps the user's typing across rebuilds.
        if(activationInput!=null){key.Text=activationInput.Text;key.Select(activationInput.SelectionStart,activationInput.SelectionLength);}
        activationInput=key;UiBuilder.Put(grid,key,0);
        var activate=UiBuilder.Primary("activate","Активировать",()=>{
            // The code is trimmed before the length check. For example, " ab12 " becomes "ab12"
            // with length 4, which is rejected, and focus returns to the box. Without a bridge
            // nothing is sent and only a notice is shown.
            var code=key.Text.Trim();if(code.Length<5){Notice("Проверьте ключ или подарочный код.");key.Focus();return;}
            if(bridge!=null){bridge.Send(new ActivationCommand<string,string>("activate",code));Notice("Проверяем код…");}
            else Notice("Активация работает в полной сборке с движком.");
        });activate.Height=40;UiBuilder.Put(grid,activate,2);
        // Enter raises the button's Click event, so it runs the same validation and send as
        // clicking the button. Handled stops further processing of the key.
        key.KeyDown+=(s,e)=>{if(e.Key==Key.Return){activate.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));e.Handled=true;}};
        var status=LicenseMessage(Desk.storeStatus);
        // The message appears when the store status maps to text, or when the user owns the app.
        // With no status text, owned users see a muted hint about where gifted collections appear.
        if(status!=null||owned){var message=UiBuilder.Text(status??"Коллекции из подарка появятся в «Героях и коллекциях».",TypeScale.Hint,status==null?"Muted":"Ink",false);message.Margin=new Thickness(0,10,0,0);panel.Children.Add(message);}
        var box=UiBuilder.Box(panel,14,true,"Surface");box.Padding=new Thickness(24,16,24,16);return box;
    }

    /// <summary>
    /// Sections are appended to body in this order: activation (only when not owned), the details
    /// box, the actions row, then the collections and support row. Ownership is judged solely by
    /// whether Desk has "dralavex-base".
    /// </summary>
    void License(){
        Heading("Моя лицензия");
        var owned=Desk.Has("dralavex-base");
        var activation=ActivationCard(owned);
        // When not owned, the activation card goes first on the page. When owned, the same card is
        // placed in the actions grid.
        if(!owned){activation.Margin=new Thickness(0,16,0,0);body.Children.Add(activation);}

        var header=UiBuilder.Columns(GridLength.Auto,UiBuilder.Star(1),GridLength.Auto);
        UiBuilder.Put(header,UiBuilder.Image("icon-purchases",64,64),0);
        var text=new StackPanel{VerticalAlignment=VerticalAlignment.Center,Margin=new Thickness(16,0,0,0)};
        var titleLine=new StackPanel{Orientation=Orientation.Horizontal};
        titleLine.Children.Add(UiBuilder.Line(owned?Desk.full?"Dralavex · полный доступ в подарок":"Dralavex · полный доступ":"Знакомство с Dralavex",TypeScale.Section,"Ink",FontWeights.SemiBold));
        var status=UiBuilder.Pill(owned?"Активна":"Без ключа",owned);status.Margin=new Thickness(10,0,0,0);titleLine.Children.Add(status);text.Children.Add(titleLine);
        var summary=UiBuilder.Text(owned?"Все сезоны, праздники и герои базовой версии. Обновления — бесплатно.":"В окне можно играть сколько угодно. Раз в день — пять минут на рабочем столе.",TypeScale.Hint,"Muted",false);summary.Margin=new Thickness(0,4,0,0);text.Children.Add(summary);
        UiBuilder.Put(header,text,1);
        if(!owned)UiBuilder.Put(header,UiBuilder.Primary("license-buy",Localizer.Choose("Купить Dralavex","Buy Dralavex"),()=>OpenWeb("")),2);

        var details=new DockPanel{LastChildFill=false};
        DockPanel.SetDock(header,Dock.Top);details.Children.Add(header);
        if(owned){
            var facts=new List<UIElement>();
            // 253402300799 is the largest value DateTimeOffset.FromUnixTimeSeconds accepts, and it
            // throws outside 0 to that limit. Out-of-range or missing timestamps simply drop the
            // fact.
            if(Desk.license_details_as_of!=null&&Desk.license_details_as_of.Value>=0&&Desk.license_details_as_of.Value<=253402300799){
                var checkedAt=DateTimeOffset.FromUnixTimeSeconds(Desk.license_details_as_of.Value).LocalDateTime;
                // The short date pattern "d" is formatted with en-US or ru-RU, chosen by
                // Localizer.English, not by the system culture.
                facts.Add(Fact("license-checked",Localizer.Choose("Сведения на","Last checked"),checkedAt.ToString("d",new CultureInfo(Localizer.English?"en-US":"ru-RU"))));
            }
            // Counts appear only when both devices_used and device_limit are present. Otherwise a
            // prompt to connect is shown.
            var seats=Desk.devices_used!=null&&Desk.device_limit!=null?string.Format(Localizer.Choose("Занято {0} из {1}","{0} of {1} in use"),Desk.devices_used,Desk.device_limit):Localizer.Choose("Занятые места появятся после подключения","Connect to see how many seats are in use");
            facts.Add(Fact("license-seats",Localizer.Choose("Компьютеры","Computers"),seats));
            // The account email fact is skipped for direct gifts and when the masked email is
            // blank.
            if(!Desk.direct_gift&&!String.IsNullOrWhiteSpace(Desk.account_email_masked))facts.Add(Fact("license-email",Localizer.Choose("Аккаунт на сайте","Account"),Desk.account_email_masked));
            // One cell per fact, so the grid has one to three columns. The seats fact is always
            // added.
            var factsGrid=UiBuilder.Cells(facts.Count,24,0,facts);
            var factsBorder=new Border{Child=factsGrid,BorderBrush=UiBuilder.Brush("Line"),BorderThickness=new Thickness(0,1,0,0),Padding=new Thickness(0,18,0,0),Margin=new Thickness(0,0,0,6)};
            DockPanel.SetDock(factsBorder,Dock.Bottom);details.Children.Add(factsBorder);
        }
        // The box is 214 tall when owned, which leaves room for the bottom facts strip, and 124
        // otherwise.
        var detailsBox=UiBuilder.Box(details,14,true,"Surface");detailsBox.Padding=new Thickness(24,20,24,20);detailsBox.Height=owned?214:124;detailsBox.Margin=new Thickness(0,20,0,0);body.Children.Add(detailsBox);

        // Owned users get two equal columns with a 16px gap: transfer on the left, activation on
        // the right. Others get a plain Grid holding only the gift card.
        var actions=owned?UiBuilder.Columns(UiBuilder.Star(1),UiBuilder.Px(16),UiBuilder.Star(1)):new Grid();actions.Height=owned?196:162;actions.Margin=new Thickness(0,16,0,0);
        var transferText=new DockPanel{LastChildFill=false};
        var transferTitle=UiBuilder.Text(owned?"Перенести на другой ПК":"Подарить Dralavex",TypeScale.Section,"Ink",true);DockPanel.SetDock(transferTitle,Dock.Top);transferText.Children.Add(transferTitle);
        var transferCopy=UiBuilder.Text(owned?Desk.direct_gift?Localizer.Choose("Попросите того, кто выдал код, освободить старый ПК в разделе «Лицензии и ПК». Введите тот же код на новом ПК. Перенос бесплатный.","Ask the person who gave you the code to release the old PC in Licenses and PCs. Enter the same code on your new PC. The transfer is free."):Localizer.Choose("В «Моих покупках» → «Ваши компьютеры» нажмите «Освободить место» у старого ПК и подтвердите. Введите тот же ключ на новом ПК. Перенос бесплатный.","In My purchases → Your computers, choose Free up slot for the old PC and confirm. Enter the same key on your new PC. The transfer is free."):"Друг получит ссылку на подарок. Если в подарке есть Dralavex, после получения ключ появится в «Моих покупках».",TypeScale.Body,"Muted",false);transferCopy.Margin=new Thickness(0,8,0,0);DockPanel.SetDock(transferCopy,Dock.Top);transferText.Children.Add(transferCopy);
        // Not owned gives the gift link. A direct gift goes to support, because the code's issuer
        // must free the old PC. Otherwise the account button points to the purchases page.
        var transferAction=!owned?UiBuilder.Button("gift","Подарить Dralavex ↗",()=>OpenWeb("gift/")):Desk.direct_gift?UiBuilder.Button("transfer-support",Localizer.Choose("Написать в поддержку","Contact support"),ShowSupport):AccountButton();
        transferAction.HorizontalAlignment=System.Windows.HorizontalAlignment.Left;DockPanel.SetDock(transferAction,Dock.Bottom);transferText.Children.Add(transferAction);
        var transferCard=UiBuilder.Box(transferText,14,true,"Surface");transferCard.Padding=new Thickness(24,20,24,20);UiBuilder.Put(actions,transferCard,0);
        if(owned)UiBuilder.Put(actions,activation,2);
        body.Children.Add(actions);

        var support=UiBuilder.Columns(UiBuilder.Star(1),UiBuilder.Px(16),UiBuilder.Star(1));support.Height=88;support.Margin=new Thickness(0,16,0,0);
        // mine keeps the order of Packs, so mine[0] supplies both the cover and the first title.
        var mine=Packs.Where(p=>Owns(p.Key)).ToList();
        var shelf=UiBuilder.Columns(GridLength.Auto,UiBuilder.Star(1),GridLength.Auto);
        UiBuilder.Put(shelf,mine.Count>0?(UIElement)UiBuilder.Cover("collection-"+mine[0].Key,96,60,8):UiBuilder.Image("icon-catalog",60,60),0);
        var shelfText=new StackPanel{VerticalAlignment=VerticalAlignment.Center,Margin=new Thickness(14,0,8,0)};
        shelfText.Children.Add(UiBuilder.Line(mine.Count>0?"Ваши коллекции":"Коллекции",TypeScale.Hint,"Muted",FontWeights.Normal));
        var shelfTitle=new StackPanel{Orientation=Orientation.Horizontal,Margin=new Thickness(0,2,0,0)};
        // Zero packs show "no purchases yet" and one pack shows its title. With three packs the
        // line reads the first title followed by " and 2 more" (or " + 2" in English).
        shelfTitle.Children.Add(UiBuilder.Line(mine.Count==0?"Пока нет покупок":mine.Count==1?mine[0].Title:Localizer.Translate(mine[0].Title)+Localizer.Choose(" и ещё "," + ")+(mine.Count-1),TypeScale.Body,"Ink",FontWeights.SemiBold));
        if(mine.Count>0){var tag=UiBuilder.Pill(Desk.full?"В подарке":"Куплено",true);tag.Margin=new Thickness(8,0,0,0);shelfTitle.Children.Add(tag);}
        shelfText.Children.Add(shelfTitle);UiBuilder.Put(shelf,shelfText,1);
        // GalleryTab is set before Navigate, so the library opens on owned items when there are
        // any, otherwise on all.
        UiBuilder.Put(shelf,UiBuilder.Link("license-library",mine.Count>0?"Открыть":"Посмотреть",()=>{GalleryTab=mine.Count>0?"mine":"all";Navigate("library");}),2);
        var shelfPanel=UiBuilder.Box(shelf,14,true,"Surface");shelfPanel.Padding=new Thickness(12,0,16,0);UiBuilder.Put(support,shelfPanel,0);
        var help=UiBuilder.Columns(GridLength.Auto,UiBuilder.Star(1),GridLength.Auto,UiBuilder.Px(8),GridLength.Auto);
        UiBuilder.Put(help,UiBuilder.Image("icon-support",48,48),0);
        var helpText=UiBuilder.Line("Есть вопрос?",TypeScale.Hint,"Muted",FontWeights.Normal);helpText.Margin=new Thickness(12,0,8,0);UiBuilder.Put(help,helpText,1);
        var helpButton=UiBuilder.Button("support","Поддержка ↗",ShowSupport);helpButton.VerticalAlignment=VerticalAlignment.Center;UiBuilder.Put(help,helpButton,2);
        // Owned users get the gift link here. Others already have it in the transfer card, so this
        // slot gets the account button instead.
        Button giftButton=owned?UiBuilder.Button("gift","Подарить Dralavex ↗",()=>OpenWeb("gift/")):AccountButton();giftButton.VerticalAlignment=VerticalAlignment.Center;
        UiBuilder.Put(help,giftButton,4);var helpBorder=UiBuilder.Box(help,14,true,"Surface");helpBorder.Padding=new Thickness(16,0,16,0);UiBuilder.Put(support,helpBorder,2);
        body.Children.Add(support);
    }

    /// <summary>
    /// The button is disabled when Desk.accountUrl is null or blank.
    /// </summary>
    Button AccountButton(){var account=UiBuilder.Button("account","Мои покупки ↗",OpenAccount);account.IsEnabled=!String.IsNullOrWhiteSpace(Desk.accountUrl);return account;}

    /// <summary>
    /// Stacks a muted label over a bold value. The value line is tagged with the given id and uses
    /// the value as its accessible name.
    /// </summary>
    static FrameworkElement Fact(string id,string label,string value){
        var stack=new StackPanel();stack.Children.Add(UiBuilder.Line(label,TypeScale.Hint,"Muted",FontWeights.Normal));
        var line=UiBuilder.RawText(value,TypeScale.Body,"Ink",FontWeights.SemiBold);line.Margin=new Thickness(0,4,0,0);UiBuilder.Tag(line,id,value);stack.Children.Add(line);return stack;
    }
}

}
