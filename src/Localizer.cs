/*
 * Supplies the interface text in Russian or English. Localizer.Set picks a language from a stored
 * preference, and after that Translate, Choose and City turn Russian source text into English only
 * while English is on. Russian strings are the lookup keys, so any label shown through Translate
 * must match a dictionary key exactly, including spaces and punctuation, or it stays in Russian.
 * UiNames holds a set of those Russian keys as constants so callers and the dictionary share one
 * spelling. Glyphs holds vector path data for small icons, and CounterTables exposes two shared
 * string-to-count maps that nothing here fills.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using SyvaVel;

namespace SyvaVel
{
    /// <summary>
    /// Holds the language state for the whole process. It is static, so every caller sees the same
    /// state, and one call to Set switches all later lookups at once. Text already on screen keeps
    /// its language; only lookups made after Set change.
    /// </summary>
    internal static class Localizer
    {
        /// <summary>
        /// The three preference values that Set recognises, in the order a picker would list them.
        /// Set compares its argument against "en" and "auto" directly, not against this array, so
        /// changing the strings here without changing Set breaks the match.
        /// </summary>
        internal static readonly string[] Preferences = { "ru", "en", "auto" };
        /// <summary>
        /// False until Set is first called, because an auto-property starts at its default. Until
        /// then every lookup returns the Russian text unchanged. Only Set can change it, through
        /// the private setter.
        /// </summary>
        internal static bool English { get; private set; }
        /// <summary>
        /// Derived on each read rather than stored, so it can never disagree with English. It
        /// returns exactly "en" or "ru", even when the preference was "auto".
        /// </summary>
        internal static string Code { get { return English ? "en" : "ru"; } }

        /// <summary>
        /// Resolves a preference to a yes-or-no English flag. Examples: "en" gives English; "ru"
        /// gives Russian; "auto" with a German UI culture ("de") gives English; "auto" with a
        /// Russian UI culture gives Russian. Null, an empty string or any unknown value gives
        /// Russian, because neither branch of the test is true.
        /// </summary>
        internal static void Set(string preference)
        {
            // CurrentUICulture is read at the moment Set runs, so with "auto" a later culture
            // change has no effect until Set is called again. The OrdinalIgnoreCase test accepts
            // "RU" as well as "ru". The leading test is a plain == comparison, so "EN" or " en" is
            // not treated as English.
            English = preference == "en" || (preference == "auto" && !System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName.Equals("ru", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Chooses between two texts the caller supplies, without using the dictionary. It suits
        /// strings that are built at runtime or that have no key. Unlike Translate, it returns the
        /// english argument even when that is null or empty, as long as English is on.
        /// </summary>
        internal static string Choose(string russian, string english) { return English ? english : russian; }

        /// <summary>
        /// Translates a city name for display, but only for the three cities that have entries. Any
        /// other name comes back as given, even if it happens to equal some other key in the
        /// dictionary. So a user-typed place name is never turned into an unrelated interface word.
        /// </summary>
        internal static string City(string name)
        {
            // Returns early when Russian is active, or when the name is null or empty, so null
            // passes through unchanged. With Russian on, "Москва" stays "Москва".
            if (!English || string.IsNullOrEmpty(name)) { return name; }
            // With English on, "Москва" goes through Translate and comes back as "Moscow". Adding
            // a city means adding both a condition here and a dictionary entry. With only the
            // entry, this method still returns the Russian name.
            if (name == "Москва" || name == "Сочи" || name == "Мурманск") { return Translate(name); }
            return name;
        }

        /// <summary>
        /// Main lookup used for interface labels. The result is the English entry only when English
        /// is on, the source is not null and the exact key exists. In every other case the source
        /// itself is returned, so a missing entry shows Russian text instead of failing.
        /// </summary>
        internal static string Translate(string source)
        {
            string translated;
            // The null check has to come before TryGetValue, which throws on a null key. The
            // English test comes first, so Russian mode never touches the dictionary. Example:
            // with English on, Translate(" из ") gives " of ", and Translate("Неизвестно") gives
            // "Неизвестно" back because it has no entry.
            return English && source != null && Translations.TryGetValue(source, out translated) ? translated : source;
        }

        /// <summary>
        /// Russian-to-English table, compared ordinally: keys must match byte for byte, so case,
        /// the kind of quote mark («» versus ""), the ellipsis character and leading or trailing
        /// spaces all count. Fragments such as "Праздник · ", " и ещё " and " из " carry their
        /// spaces because callers join them with other text, and their English values keep the same
        /// spacing. Several keys may share a value, as with "Открыть" and "Открыт" both giving
        /// "Open". A repeated key makes the collection initializer throw when the class is first
        /// used, which disables every member of Localizer.
        /// </summary>
        private static readonly Dictionary<string, string> Translations = new Dictionary<string, string>(StringComparer.Ordinal)
        {
            { "Сезоны", "Seasons" }, { "Герои и коллекции", "Heroes and collections" }, { "Чем заняться", "Activities" }, { "Настройки", "Settings" }, { "Моя лицензия", "My license" },
            { "Выбрана", "Selected" }, { "Скатать шар", "Roll a snowball" }, { "Слепить снеговика", "Build a snowman" }, { "Взять лопату", "Pick up the shovel" }, { "Взять метлу", "Pick up the broom" }, { "Взять косилку", "Pick up the mower" }, { "Убрать инструмент", "Put away the tool" }, { "Позвать уборщика", "Call the cleaner" }, { "Пустить косилку", "Start the mower" }, { "Запустить эффекты", "Start effects" }, { "Остановить эффекты", "Stop effects" }, { "Завершить демо", "End demo" }, { "Где что найти?", "Where is everything?" }, { "Попробовать на рабочем столе", "Try on your desktop" }, { "Попробовать здесь", "Try it here" }, { "Открыть Dralavex", "Open Dralavex" }, { "Выход", "Exit" }, { "Изменить на «Сезонах»", "Change in Seasons" },
            { "Зимой можно", "Winter activities" }, { "Весной можно", "Spring activities" }, { "Летом можно", "Summer activities" }, { "Осенью можно", "Autumn activities" }, { "Всё происходит на рабочем столе", "These activities take place on your desktop" }, { "Пока эффекты на паузе, можно попробовать в окне", "While effects are paused, you can try them in this window" }, { "Левой кнопкой — переносить снег, правой — катать шар", "Left-drag to move snow; right-drag to roll a snowball" }, { "Проведите по лепесткам у нижнего края", "Sweep through the petals along the bottom edge" }, { "Проведите по выросшей траве", "Drag over the tall grass" }, { "Проведите вдоль слоя листьев", "Sweep along the layer of leaves" },
            { "Скатайте два шара и поставьте один на другой", "Roll two snowballs and stack one on top of the other" }, { "Машина расчистит снег у нижнего края экрана", "The snowplow clears the bottom of your screen" }, { "Газонокосилка подстрижёт траву у края", "The mower trims the grass along the edge" }, { "Уборщик сметёт листья в большую кучу", "The cleaner sweeps the leaves into a pile" }, { "Все занятия", "All activities" }, { "Что можно делать в другие сезоны", "Explore activities for the other seasons" },
            { "По погоде города", "City weather" }, { "Вручную", "Manual" }, { "Без праздника", "No holiday" }, { "По календарю · сейчас включён", "Calendar · currently on" }, { "По календарю · сейчас выключен", "Calendar · currently off" }, { "Новый год и Рождество · включён", "New Year and Christmas · on" }, { "Новый год и Рождество · появится зимой", "New Year and Christmas · appears in winter" }, { "Выбран сезон вручную. Выбор по погоде выключен.", "You chose a season manually. Weather-based selection is now off." }, { "только рабочий стол", "desktop only" }, { "рабочий стол и окна, кроме ", "desktop and windows except " }, { "приложения", "app" }, { "приложений", "apps" }, { "рабочий стол и окна", "desktop and windows" },
            { "Эффекты недоступны", "Effects unavailable" }, { "Подключаем эффекты…", "Connecting to effects…" }, { "Эффекты работают", "Effects are running" }, { "Эффекты на паузе", "Effects are paused" }, { "Рядом с программой нет движка эффектов. В окне всё работает.", "The effects engine is missing. Activities in this window are available." }, { "Город для погоды: ", "Weather location: " }, { "Одна проба в день. Если завершить её раньше, следующая будет доступна завтра.", "One demo per day. If you end it early, you can try again tomorrow." }, { "Выбор сезона", "Season selection" }, { "Праздник зимой", "Winter holiday" }, { "По календарю", "Use calendar" }, { "Выкл.", "Off" },
            { "Вкл.", "On" }, { "Праздник", "Holiday" }, { "Праздник · ", "Holiday · " }, { "Праздник зимой. ", "Winter holiday. " }, { "Инструмент: лопата", "Tool: shovel" }, { "Зажмите левую кнопку и тяните по сугробу. Скатайте так два кома.", "Hold the left button and drag along the snowdrift to roll a ball. Roll two balls." }, { "Зажмите левую кнопку на коме и положите его сверху на другой.", "Hold the left button on a snowball, then drag it on top of the other." }, { "Третий шар увеличит того же героя.", "Add a third snowball to make the same character bigger." },
            { "Меню у часов или «Сезоны»", "Tray menu or Seasons" }, { "Выберите «", "Choose “" }, { "» в меню возле часов. У нижней кромки появится машина.", "” from the tray menu. A snowplow will appear at the bottom of the screen." }, { "Потом уезжает на соседний монитор.", "It then travels to the next monitor." }, { "Встретить снегиря", "Meet the bullfinch" }, { "Когда включён праздник", "While the holiday is on" }, { "Включите праздник «Новый год и Рождество» на экране «Сезоны». Снегирь прилетит сам.", "Turn on New Year and Christmas in Seasons. The bullfinch will fly in on its own." }, { "Проследите, где он сядет после полёта.", "Watch where it lands after its flight." },
            { "Собрать лепестки", "Gather petals" }, { "Инструмент: метла", "Tool: broom" }, { "Возьмите метлу и проведите левой кнопкой по лепесткам у нижнего края.", "Pick up the broom and left-drag through the petals at the bottom edge." }, { "На расчищенном месте снова появятся лепестки.", "More petals will gather where you swept." }, { "Подстричь траву", "Mow the grass" }, { "Инструмент: косилка", "Tool: mower" }, { "Возьмите косилку и проведите по выросшей траве. Можно пустить газонокосилку.", "Take the mower and drag it through the tall grass, or send the lawn mower out." }, { "Через время трава снова подрастёт.", "The grass grows back over time." }, { "Смести листья", "Sweep the leaves" }, { "Возьмите метлу и проведите вдоль слоя листьев. Уборщик соберёт большую кучу.", "Take the broom and sweep along the leaves. The cleaner gathers them into a pile." }, { "Листопад снова наполнит край.", "Falling leaves will cover the edge again." },
            { "Зимой", "In winter" }, { "Весной", "In spring" }, { "Летом", "In summer" }, { "Осенью", "In autumn" }, { "Каждое занятие можно попробовать здесь, в окне Dralavex, — на рабочем столе ничего не изменится.", "Try each activity here in Dralavex. Your desktop stays as it is." }, { "Сейчас", "Current season" }, { "В другие сезоны", "In other seasons" }, { "Положить шар сверху", "Stack a snowball" }, { "Повторить полёт", "Replay the flight" }, { "Начать заново", "Start over" }, { " Сейчас показан режим простоя.", " Idle mode is being shown." }, { " Всё происходит только в этом окне.", " This activity takes place in this window." },
            { "Снегирь", "Bullfinch" }, { "Прилетает с края экрана и отдыхает на зимней раме.", "Flies in from the edge of the screen and rests on a wintry window frame." }, { "Оленёнок", "Fawn" }, { "Гуляет по заснеженному краю и останавливается принюхаться.", "Walks along the snowy edge and pauses to sniff the air." }, { "Дед Мороз", "Father Frost" }, { "Появляется в Новый год и Рождество с мешком подарков.", "Brings a sack of gifts at New Year and Christmas." }, { "Почтальон", "Postman" }, { "Синяя фуражка, письмо с печатью и сумка через плечо.", "Wears a blue cap and carries a sealed letter and a shoulder bag." }, { "Пекарь", "Baker" }, { "Носит полосатый шарф и поднимает пряник в пухлой варежке.", "Wears a striped scarf and holds up a gingerbread cookie in a fluffy mitten." }, { "Художник", "Artist" }, { "Лиловый берет с пером, монокль и брошка-снежинка.", "A lilac beret with a feather, a monocle and a snowflake brooch." }, { "Путешественник", "Traveler" }, { "Отправляется в путь с рюкзаком, компасом и очками на шапке.", "Sets out with a backpack, a compass and goggles perched on his hat." },
            { "В красной шапке", "Red hat" }, { "Один из снеговиков, которых можно слепить в зимней мини-игре.", "One of the snowmen you can build in the winter mini-game." }, { "С лопатой", "With a shovel" }, { "Зелёный шарф и лопата для зимних сугробов.", "A green scarf and a shovel for the snowdrifts." }, { "Со снежком", "With a snowball" }, { "У этого снеговика в синем шарфе уже готов снежок.", "This blue-scarved snowman already has a snowball ready." }, { "Базовая зима", "Classic winter" }, { "Праздничная зима", "Festive winter" }, { "Зимняя мастерская", "Winter Workshop" }, { "Новый год и Рождество", "New Year and Christmas" }, { "Зимние птицы", "Winter Birds" }, { "Зима", "Winter" }, { "почтальон, пекарь, художник и путешественник", "postman, baker, artist and traveler" }, { "Лесные соседи", "Woodland Neighbors" }, { "Осень", "Autumn" }, { "Игрушечный гараж", "Toy Garage" }, { "Зима и осень", "Winter and autumn" },
            { "Все", "All" }, { "Весна", "Spring" }, { "Лето", "Summer" }, { "Праздники", "Holidays" }, { "Мои покупки", "My purchases" }, { "Выбран", "Selected" }, { "Можно добавить", "More to add" }, { "Покупка открывается на сайте", "Purchases open on the website" }, { "Пока нет купленных коллекций.", "No purchased collections yet." }, { "Праздников пока нет.", "No holidays yet." }, { "Для этого сезона героев пока нет. Сезонные эффекты работают и без них.", "No heroes for this season yet. The seasonal effects still work." }, { "Показать всё", "Show all" }, { "Праздник включён", "Holiday on" }, { "Праздник выключен", "Holiday off" }, { "По календарю · сейчас не время", "Calendar · outside holiday dates" }, { "Включится зимой", "Turns on in winter" }, { "Праздник: ", "Holiday: " }, { "В базовой Dralavex", "Included in Dralavex" }, { "герой", "hero" }, { "героя", "heroes" }, { "героев", "heroes" },
            { ", скрыт", ", hidden" }, { ", подробнее", ", details" }, { "Показывать героя «", "Show “" }, { "Сначала скачайте коллекцию", "Download the collection first" }, { "Показывается · нажмите, чтобы скрыть", "Visible · click to hide" }, { "Скрыт · нажмите, чтобы показывать", "Hidden · click to show" }, { "Показывается", "Visible" }, { "Скрыт", "Hidden" }, { "Можно купить", "Available to buy" }, { "Можно купить · ", "Available to buy · " }, { "В вашем подарке", "Included in your gift" }, { "Куплено", "Purchased" }, { " · нужно скачать", " · download needed" }, { "В подарке", "Included in gift" }, { "Скачать", "Download" }, { "Проверяем коллекцию для загрузки.", "Checking the collection for download." }, { "Скачать «", "Download “" }, { "Подробнее ↗", "View details ↗" }, { "» — подробнее на сайте", "” · details on the website" }, { " · в базовой Dralavex", " · included in Dralavex" }, { "Показывать на рабочем столе", "Show on desktop" }, { "Праздник — на «Сезонах»", "Manage holiday in Seasons" }, { "Скачать коллекцию", "Download collection" }, { "Подробнее о коллекции ↗", "View collection details ↗" },
            { "Подробности о герое", "Hero details" }, { "Dralavex · полный доступ в подарок", "Dralavex · full-access gift" }, { "Dralavex · полный доступ", "Dralavex · full access" }, { "Знакомство с Dralavex", "Discover Dralavex" }, { "Активна", "Active" }, { "Без ключа", "No license" }, { "Все сезоны, праздники и герои базовой версии. Обновления — бесплатно.", "All seasons, holidays and heroes in the base app. Updates are free." }, { "В окне можно играть сколько угодно. Раз в день — пять минут на рабочем столе.", "Play in this window as long as you like. Try it on your desktop for five minutes each day." }, { "Купить Dralavex · 299 ₽", "Buy Dralavex · ₽299" }, { "Ключ", "License key" }, { "Сохранён на этом ПК", "Saved on this PC" }, { "Компьютеры", "Computers" }, { "Этот ПК · занято ", "This PC · using " }, { " из ", " of " }, { "Этот ПК", "This PC" },
            { "Аккаунт на сайте", "Website account" }, { "Не указан", "Not specified" }, { "Перенести на другой ПК", "Move to another PC" }, { "Подарить Dralavex", "Gift Dralavex" }, { "Лицензия работает на двух личных компьютерах. Освободите место в «Моих покупках» на сайте и введите ключ на новом ПК.", "This license works on two personal computers. Free up a slot in My purchases on the website, then enter the key on the new PC." }, { "Друг получит ссылку на подарок. Если в подарке есть Dralavex, после получения ключ появится в «Моих покупках».", "Your friend gets a gift link. If the gift includes Dralavex, the license key appears in My purchases after they claim it." }, { "Мои покупки ↗", "My purchases ↗" }, { "Подарить Dralavex ↗", "Gift Dralavex ↗" }, { "Подарочный код или ключ", "Gift code or license key" }, { "Активировать Dralavex", "Activate Dralavex" }, { "Уже есть ключ или подарочный код?", "Already have a license key or gift code?" }, { "Введите ключ из «Моих покупок» или подарочный код для приложения.", "Enter the license key from My purchases or a gift code for the app." }, { "Ключ или подарочный код", "License key or gift code" }, { "Лицензия активирована на этом компьютере.", "Your license is active on this PC." }, { "Активировать", "Activate" }, { "Проверяем код…", "Checking the code…" }, { "Активация работает в полной сборке с движком.", "Activation requires the full app with the desktop engine." }, { "Коллекции из подарка появятся в «Героях и коллекциях».", "Gift collections will appear in Heroes and collections." }, { "Ваши коллекции", "Your collections" }, { "Коллекции", "Collections" }, { "Пока нет покупок", "No purchases yet" },
            { " и ещё ", " and " }, { "Открыть", "Open" }, { "Посмотреть", "View" }, { "Есть вопрос?", "Have a question?" }, { "Поддержка ↗", "Support ↗" }, { "Для первой активации используйте опубликованную Dralavex. Подключённую на этом ПК лицензию программа подхватит сама.", "Use the published version of Dralavex for your first activation. This app will pick up an existing license on this PC." }, { "Проверьте ключ или подарочный код.", "Check your license key or gift code." }, { "Этот подарок принимают в «Моих покупках» на сайте.", "Redeem this gift in My purchases on the website." }, { "Все места уже заняты. Освободите компьютер в «Моих покупках».", "All slots are in use. Free up a computer in My purchases." }, { "Магазин сейчас недоступен. Попробуйте позже.", "The store is unavailable right now. Try again later." },
            { "Погода", "Weather" }, { "Окна и приложения", "Windows and apps" }, { "Движение", "Motion" }, { "Снег и дождь", "Snow and rain" }, { "Звук", "Sound" }, { "Программа", "App" }, { "Открыт", "Open" }, { "Город", "City" }, { "По нему выбирается сезон и считается время праздников", "Sets the weather season and local holiday times" }, { "Город: ", "City: " }, { "без праздника", "no holiday" }, { "праздник по календарю", "holiday by calendar" }, { " включён", " on" }, { " — зимой", " · in winter" }, { "Сезон и праздник", "Season and holiday" }, { "Сезон и праздник: ", "Season and holiday: " }, { "Где показывать эффекты", "Where to show effects" }, { "Снег и листья ложатся на рамы обычных окон", "Snow and leaves settle on ordinary window frames" }, { "Найти приложение", "Find an app" }, { "Поиск", "Search" }, { "Добавить…", "Add…" }, { "Добавить приложение", "Add an app" }, { "Какие окна украшать", "Which windows to decorate" }, { "Список обновляется сам. Выключенные — вверху", "The list refreshes automatically. Disabled apps appear first." }, { "Сейчас эффекты только на рабочем столе", "Effects are currently on the desktop only" }, { "Плотность", "Density" }, { "Сколько снега, лепестков, листьев и пуха в воздухе", "Amount of snow, petals, leaves and fluff in the air" }, { "Пока вы работаете", "While you work" }, { "Сколько из них пролетает поверх окон", "How many particles pass over windows" }, { "Оживлять, когда компьютер простаивает", "Increase activity when idle" }, { "Больше движения на свободном экране", "More motion while the screen is idle" }, { "Через сколько минут", "Minutes until idle" }, { "мин", "min" }, { "Через", "After" }, { "Без мыши и клавиатуры", "Without mouse or keyboard input" }, { "Плотность при простое", "Idle density" }, { "Показан режим простоя.", "Showing idle mode." }, { "Снег", "Snow" }, { "Листья", "Leaves" }, { "Лепестки", "Petals" }, { "Трава", "Grass" }, { "Дождь", "Rain" }, { "Как быстро копится на окнах · зима, весна и осень", "How quickly snow builds up on windows · winter, spring and autumn" }, { "Как быстро копятся · осень", "How quickly leaves collect · autumn" }, { "Как быстро копятся · весна", "How quickly petals collect · spring" }, { "Как быстро отрастает · весна и лето", "How quickly grass grows · spring and summer" }, { "Сколько воды остаётся после дождя · все сезоны", "Water left after rain · all seasons" }, { "Звук включён", "Sound on" }, { "Звук выключен", "Sound off" }, { "Громкость каждого канала — ниже", "Adjust each channel below" }, { "Включите, чтобы слышать музыку, погоду и уборку", "Turn on to hear music, weather and cleanup sounds" }, { "Музыка", "Music" }, { "Новогодние и рождественские мелодии", "New Year and Christmas melodies" }, { "Дождь, ветер и шелест листьев", "Rain, wind and rustling leaves" }, { "Уборка", "Cleanup" }, { "Лопата, снежки и уборочная машина", "Shovel, snowballs and the cleaner" }, { "Прослушать: ", "Play sample: " }, { "Прослушать", "Play sample" }, { "Включите звук, чтобы послушать", "Turn on sound to hear a sample" }, { "Язык", "Language" }, { "Русский", "Russian" }, { "Английский язык подключается в рабочей программе.", "English is available in the full app." }, { "Тема", "Theme" }, { "Плавность", "Frame rate" }, { "Частота движения в окне и на рабочем столе", "Animation speed in this window and on the desktop" }, { "Запускать вместе с Windows", "Start with Windows" }, { "При закрытии окна оставаться у часов", "Keep Dralavex in the tray when the window closes" }, { "Эффекты продолжат работать. «Выход» — в меню значка", "Effects will keep running. Choose Exit from the tray menu to quit." }, { "Обновления", "Updates" }, { "Версия ", "Version " }, { "Проверить", "Check" }, { "Проверка обновлений подключается в рабочей программе.", "Update checks are available in the full app." }, { "Поддержка", "Support" }, { "Вопрос, ошибка или идея", "Question, issue or idea" }, { "Написать ↗", "Contact support ↗" },
            { "О программе", "About" }, { " · авторы и лицензии", " · credits and licenses" }, { "Украшения рамы", "Window decorations" }, { "Проводник", "File Explorer" }, { "Украшать окна: ", "Decorate windows: " }, { "Закрыть", "Close" }, { "Нажмите на пункт — откроется нужное место, и оно ненадолго подсветится.", "Choose an item to jump to it. It will be highlighted briefly." }, { "Включить эффекты или поставить на паузу", "Start or pause effects" }, { "Сезоны · переключатель вверху", "Seasons · switch at the top" }, { "Выбрать сезон и праздник", "Choose a season and a holiday" }, { "Сезоны · карточки сезонов", "Seasons · season cards" }, { "Слепить снеговика, позвать уборщика", "Build a snowman or call the cleaner" }, { "Сезоны · «", "Seasons · “" }, { "Скрыть или показать героя", "Show or hide a hero" }, { "Не украшать окна приложения", "Exclude an app's windows" }, { "Настройки · Окна и приложения", "Settings · Windows and apps" }, { "Меньше снега, тише звук", "Less snow, quieter sound" }, { "Настройки · Движение, Снег и дождь, Звук", "Settings · Motion, Snow and rain, Sound" }, { "Ключ, покупки и подарки", "License key, purchases and gifts" },
            { "Сезонные эффекты для рабочего стола Windows.\n\nШрифт Manrope — SIL Open Font License 1.1.\nИллюстрации и герои — Dralavex.", "Seasonal effects for your Windows desktop.\n\nManrope font — SIL Open Font License 1.1.\nIllustrations and characters by Dralavex." }, { "Город для погоды", "Weather location" }, { "Сейчас выбран: ", "Currently selected: " }, { "Название города", "City name" }, { "Ищем город…", "Searching for a city…" }, { "Поиск города работает в полной сборке с движком.", "City search requires the full app with the desktop engine." }, { "Найти", "Search" }, { "Москва", "Moscow" }, { "Сочи", "Sochi" }, { "Мурманск", "Murmansk" }, { "Город не найден. Проверьте название.", "City not found. Check the spelling." }, { "Инструмент убран.", "Tool put away." }, { "Снеговик готов!", "Your snowman is ready!" }, { "Для лепки включите снеговика в «Базовой» или «Зимней мастерской».", "To build a snowman, enable one in Base or Winter Workshop." }, { "Не удалось сохранить настройки.", "Couldn't save your settings." }, { "Состояние", "Status" }, { "Сначала включите звук.", "Turn on sound first." }, { "Громкость этого канала равна нулю.", "The volume for this channel is zero." }, { "Звучит короткий пример.", "Playing a short sample." }, { "Рабочий стол и окна", "Desktop and windows" }, { "Только рабочий стол", "Desktop only" }, { "Тёмная", "Dark" }, { "Светлая", "Light" }, { "Как в Windows", "Use Windows setting" }, { "30 кадров/с", "30 fps" }, { "60 кадров/с", "60 fps" }, { "По частоте монитора", "Match the monitor" }, { "Движок завершил работу. Откройте Dralavex заново.", "The engine has stopped. Reopen Dralavex." }, { "Движок эффектов не найден. Окно работает, рабочий стол — нет.", "The effects engine is missing. Activities in this window are available." }, { "Запускаем…", "Starting…" }, { "Завершаем…", "Stopping…" }, { " · 5 мин", " · 5 min" }, { "Следующая проба завтра", "Next demo tomorrow" }, { "Не удалось открыть браузер. Сайт Dralavex доступен по адресу dralavex.com.", "Couldn't open the browser. Visit desktop-seasons.example." }, { "Приложения Windows (*.exe)|*.exe", "Windows apps (*.exe)|*.exe" }, { "Добавить правило для приложения", "Add an application rule" }, { "Игровой край окна Dralavex", "Dralavex play area" }, { "Отсутствует изображение ", "Missing image " }, { "Выберите «Позвать уборщика» в меню возле часов. У нижней кромки появится машина.", "Choose “Call the cleaner” from the tray menu. A snowplow appears at the bottom of the screen." }, { "Сегодняшняя проба закончилась. В окне Dralavex можно играть дальше.", "Today's demo has ended. You can keep playing in the Dralavex window." }, { "На рабочем столе уже открыта другая Dralavex. Выберите «Выход» возле её значка и повторите запуск. Время пробы сохранено.", "Another copy of Dralavex is already on your desktop. Choose Exit from its tray menu, then try again. Your demo time is saved." }, { "Магазин ещё обновляется. Повторите активацию через несколько секунд.", "The store is syncing. Try activating again in a few seconds." }, { "Показ на рабочем столе завершён.", "Desktop effects have stopped." }, { "По этому запросу городов не найдено.", "No cities match your search." }, { "Шар готов. Перетащите его на другой шар.", "Your snowball is ready. Drag it onto another snowball." }, { "На этом краю пока мало снега.", "There isn't enough snow along this edge yet." }, { "Готово.", "Done." }, { "Сейчас нечего убирать или уборщик уже занят.", "There is nothing to clear here, or the cleaner is already busy." }, { "Не удалось показать эффекты. Можно попробовать ещё раз.", "Couldn't display the effects. Try again." }, { "Не удалось выполнить действие. Попробуйте ещё раз.", "Couldn't complete this action. Try again." }, { "Авто", "Automatic" },
        };
    }

    /// <summary>
    /// Icon outlines written as SVG-style path data: M moves, l and h and v draw relative lines, a
    /// draws arcs, c draws curves and Z or z closes a shape. Coordinates stay within a 0–24 square,
    /// so a shape drawn into a 24-unit box fits without offset. Nothing here parses the strings;
    /// whatever renders them must understand the same path syntax.
    /// </summary>
    internal static class Glyphs
    {
        /// <summary>
        /// Tick mark made of two joined relative segments, an open stroke with no closing Z. It is
        /// meant to be stroked, not filled.
        /// </summary>
        internal const string Check = "M5 12.5l4.5 4.5l9.5 -9.5";
        internal const string ChevronDown = "M6 9l6 6l6 -6";
        internal const string ChevronLeft = "M15 6l-6 6l6 6";
        internal const string ChevronRight = "M9 6l6 6l-6 6";
        /// <summary>
        /// Two overlapping rounded squares built from lines and corner arcs of radius 2. The front
        /// square is closed with Z. The back square is an open outline that stops at the front
        /// square's edges, so the two never overlap in the drawing.
        /// </summary>
        internal const string Copy = "M10 8h8a2 2 0 0 1 2 2v8a2 2 0 0 1 -2 2h-8a2 2 0 0 1 -2 -2v-8a2 2 0 0 1 2 -2Z M16 8V6a2 2 0 0 0 -2 -2H6a2 2 0 0 0 -2 2v8a2 2 0 0 0 2 2h2";
        /// <summary>
        /// Two subpaths: a small circle for the pupil, drawn as two half-arcs of radius 2, and an
        /// almond outline made of four curves that starts and ends at (21,12).
        /// </summary>
        internal const string Eye = "M10 12a2 2 0 1 0 4 0a2 2 0 0 0 -4 0 M21 12c-2.4 4 -5.4 6 -9 6c-3.6 0 -6.6 -2 -9 -6c2.4 -4 5.4 -6 9 -6c3.6 0 6.6 2 9 6";
        /// <summary>
        /// The eye outline broken into open pieces so it leaves gaps, plus a separate diagonal from
        /// (3,3) to (21,21) for the slash. The gaps line up with the diagonal, so editing one
        /// subpath without the others makes the outline overlap the slash.
        /// </summary>
        internal const string EyeOff = "M10.585 10.587a2 2 0 0 0 2.829 2.828 M16.681 16.673a8.717 8.717 0 0 1 -4.681 1.327c-3.6 0 -6.6 -2 -9 -6c1.272 -2.12 2.712 -3.678 4.32 -4.674 M10.18 6.18a9.055 9.055 0 0 1 1.82 -0.18c3.6 0 6.6 2 9 6c-0.666 1.11 -1.379 2.067 -2.138 2.87 M3 3l18 18";
        /// <summary>
        /// The circle is one arc of radius 9 that ends 0.01 units right of where it starts. An arc
        /// whose start and end points are the same draws nothing, so this tiny offset is what makes
        /// a near-complete circle appear. The last subpath is a 0.01-long segment that draws the
        /// question mark's dot when stroked with round caps.
        /// </summary>
        internal const string Help = "M12 3a9 9 0 1 0 0.01 0Z M9.6 9.3a2.5 2.5 0 0 1 4.8 0.9c0 1.7 -2.4 2.2 -2.4 3.6 M12 17.2h0.01";
        /// <summary>
        /// Triangle with one vertical side, closed with z. Unlike most of the outlines here, it
        /// works as a filled shape.
        /// </summary>
        internal const string Play = "M7 4.5v15l12.5 -7.5z";
        /// <summary>
        /// Lens circle drawn with the same 0.01 offset arc as Help, radius 6.5 centred at
        /// (10.5,10.5), plus a diagonal handle running to the corner at (20,20).
        /// </summary>
        internal const string Search = "M10.5 4a6.5 6.5 0 1 0 0.01 0Z M20 20l-4.5 -4.5";
    }

    /// <summary>
    /// Russian labels kept as constants. Each value is also a key in the Localizer dictionary, so
    /// Localizer.Translate(UiNames.Exit) gives "Exit" when English is on. Because these are const,
    /// their values are built into any assembly that uses them, so changing one needs both a
    /// matching dictionary key and a rebuild of those callers.
    /// </summary>
    internal static class UiNames
    {
        /// <summary>
        /// Label for picking up the broom tool. The same Russian verb phrase pattern, "Взять …", is
        /// used for the shovel and the mower.
        /// </summary>
        internal const string Broom = "Взять метлу";
        internal const string ChangeOnSeasons = "Изменить на «Сезонах»";
        internal const string EndDemo = "Завершить демо";
        internal const string Exit = "Выход";
        internal const string Guide = "Чем заняться";
        internal const string Help = "Где что найти?";
        internal const string Library = "Герои и коллекции";
        internal const string License = "Моя лицензия";
        internal const string Mower = "Взять косилку";
        internal const string OpenApp = "Открыть Dralavex";
        internal const string Plow = "Позвать уборщика";
        internal const string PutAway = "Убрать инструмент";
        internal const string RollBall = "Скатать шар";
        internal const string MakeSnowman = "Слепить снеговика";
        internal const string Seasons = "Сезоны";
        /// <summary>
        /// Feminine form of "selected". The separate dictionary key "Выбран" is the masculine form,
        /// and both give "Selected", so the English text is the same whichever form a caller uses.
        /// </summary>
        internal const string Selected = "Выбрана";
        internal const string Settings = "Настройки";
        internal const string Shovel = "Взять лопату";
        internal const string StartEffects = "Запустить эффекты";
        internal const string StartMower = "Пустить косилку";
        internal const string StopEffects = "Остановить эффекты";
        internal const string TryDesktop = "Попробовать на рабочем столе";
        /// <summary>
        /// In-window counterpart of TryDesktop. Both translate independently, so each label can be
        /// renamed on its own.
        /// </summary>
        internal const string TryHere = "Попробовать здесь";
    }
}
/// <summary>
/// Declared in the global namespace, outside SyvaVel, so callers reach it without a using directive
/// for that namespace. It is not static, yet its only members are static fields, so an instance
/// adds no state of its own.
/// </summary>
internal class CounterTables
{
    /// <summary>
    /// Shared map from a string key to an integer count. Nothing here assigns it, so it is null
    /// until some code sets it, and reading or adding through it before then throws
    /// NullReferenceException. Dictionary is not thread-safe, so writes from more than one thread
    /// need outside locking.
    /// </summary>
    internal static System.Collections.Generic.Dictionary<string, int> CountsByKey;
    /// <summary>
    /// Second map with the same shape as CountsByKey, keyed by label instead. It has the same
    /// null-until-assigned rule and the same need for outside locking when written from several
    /// threads. The two maps are separate objects, so updating one never changes the other.
    /// </summary>
    internal static System.Collections.Generic.Dictionary<string, int> CountsByLabel;
}
