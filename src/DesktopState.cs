/*
 * Gives the shapes of the engine's state lines. DesktopConnection.Read deserializes each line into
 * one DesktopState, and the nested arrays and dictionaries of that line fill the smaller classes
 * below. Every property has a public setter because JavaScriptSerializer fills an object through
 * its setters. Nothing here checks or merges states. Has, Installed and Price only look up keys in
 * the arrays and the dictionary of the same object.
 */
using System;
using System.Collections.Generic;

namespace SyvaVel
{
    /// <summary>
    /// One state line from the desktop engine, read by JavaScriptSerializer; property names are the
    /// engine's JSON fields. A field the engine leaves out keeps its default.
    /// </summary>
    internal sealed class DesktopState
    {
        /// <summary>
        /// The @ prefix lets a property carry the C# keyword event as its name, so it still matches
        /// the JSON field "event".
        /// </summary>
        public string @event { get; set; }
        public string mode { get; set; }
        public string message { get; set; }
        public string welcomeStep { get; set; }
        public string activeHoliday { get; set; }
        public string holidayMode { get; set; }
        public string holidaySeason { get; set; }
        public string season { get; set; }
        public string city { get; set; }
        public string forecast { get; set; }
        public string storeStatus { get; set; }
        public string initialLanguage { get; set; }
        /// <summary>
        /// These field names keep the engine's snake_case spelling because the serializer finds a
        /// property by its name. Renaming one here drops that field without any error.
        /// </summary>
        public string account_email_masked { get; set; }
        public string accountUrl { get; set; }
        public string cityQuery { get; set; }
        public string restartCollection { get; set; }
        public string layoutSession { get; set; }
        /// <summary>
        /// A bool that the line leaves out reads as false, so false cannot be told apart from
        /// absent. The nullable fields further down keep that difference.
        /// </summary>
        public bool snowLesson { get; set; }
        public bool introWeather { get; set; }
        public bool tool { get; set; }
        public bool sculpt { get; set; }
        public bool quickPaused { get; set; }
        public bool shovelCursorActive { get; set; }
        public bool festive { get; set; }
        public bool profileReady { get; set; }
        public bool askCity { get; set; }
        public bool citySearching { get; set; }
        public bool catalogNew { get; set; }
        public bool heroesOn { get; set; }
        public bool itemsOn { get; set; }
        public bool automaticDownloads { get; set; }
        public bool full { get; set; }
        public bool available { get; set; }
        public bool direct_gift { get; set; }
        public int soundToggleCount { get; set; }
        /// <summary>Seconds left of the desktop demo.</summary>
        public int remaining { get; set; }
        public int shelfRevision { get; set; }
        public int maxItems { get; set; }
        /// <summary>
        /// Null here means the line carried no such field, or carried JSON null. A reader can keep
        /// that apart from false or 0.
        /// </summary>
        public bool? snowHints { get; set; }
        public int? device_limit { get; set; }
        public int? devices_used { get; set; }
        /// <summary>Unix seconds.</summary>
        public long? license_details_as_of { get; set; }
        public int[] rates { get; set; }
        public string[] owned { get; set; }
        public string[] installed { get; set; }
        /// <summary>
        /// Each value in a JSON object must convert to the declared type. If one does not,
        /// Deserialize throws, and DesktopConnection.Read skips the whole line, not just this
        /// field.
        /// </summary>
        public Dictionary<string, bool> rules { get; set; }
        public Dictionary<string, string> desktopShovels { get; set; }
        /// <summary>Display prices by product key, already formatted by the engine.</summary>
        public Dictionary<string, string> prices { get; set; }
        public Dictionary<string, string> programs { get; set; }
        /// <summary>Language code to text.</summary>
        public Dictionary<string, string> catalogMessage { get; set; }
        public Dictionary<string, DesktopProgramInfo> programDetails { get; set; }
        public ProgramServiceState services { get; set; }
        public ShelfSet[] shelf { get; set; }
        public ShelfMonitor[] monitors { get; set; }
        public DesktopCity[] cities { get; set; }
        public LegacyOptions legacyOptions { get; set; }

        /// <summary>
        /// A null list counts as none. Array.IndexOf compares with string equality, which is exact
        /// and case-sensitive. With owned = ["base"], Has("base") is true and Has("Base") is false.
        /// Installed works the same way on its own list.
        /// </summary>
        internal bool Has(string key) { return owned != null && Array.IndexOf(owned, key) >= 0; }
        internal bool Installed(string key) { return installed != null && Array.IndexOf(installed, key) >= 0; }
        /// <summary>The display price, or null when the engine names none.</summary>
        internal string Price(string key)
        {
            string price;
            // The null check on prices keeps a state without any prices from throwing. TryGetValue
            // leaves price null when the key is missing.
            return prices != null && prices.TryGetValue(key, out price) ? price : null;
        }
    }

    internal sealed class DesktopCity
    {
        public int id { get; set; }
        public string label { get; set; }
    }

    /// <summary>Settings of an older installation, sent once with the "initial" event.</summary>
    internal sealed class LegacyOptions
    {
        public string scene { get; set; }
        public string holiday { get; set; }
        public string ui_theme { get; set; }
        public bool over_apps { get; set; }
        public bool sound_enabled { get; set; }
        public int overlay_percent { get; set; }
        public int idle_percent { get; set; }
        public int idle_minutes { get; set; }
        public int fps_limit { get; set; }
        public int music_volume { get; set; }
        public int weather_volume { get; set; }
        public int cleanup_volume { get; set; }
    }

    /// <summary>
    /// The owned and installed flags of a set travel with that set. They are separate values from
    /// DesktopState.owned and installed, and this code does not tie them together.
    /// </summary>
    internal sealed class ShelfSet
    {
        public string id { get; set; }
        public string download { get; set; }
        public string minimum { get; set; }
        public string stock { get; set; }
        public string preview { get; set; }
        public bool owned { get; set; }
        public bool installed { get; set; }
        public bool enabled { get; set; }
        public bool holiday { get; set; }
        public bool gift { get; set; }
        public bool fresh { get; set; }
        public bool compatible { get; set; }
        public bool listed { get; set; }
        public bool limited { get; set; }
        public bool available { get; set; }
        public bool previewMotion { get; set; }
        public int percent { get; set; }
        /// <summary>
        /// This is nullable, unlike DesktopState.remaining, so a set that sends no count reads as
        /// null rather than 0. The same holds for price.
        /// </summary>
        public int? remaining { get; set; }
        /// <summary>In kopecks.</summary>
        public int? price { get; set; }
        /// <summary>
        /// This is not nullable, so a set without the field reads as 0.
        /// </summary>
        public long ownerFreeUntil { get; set; }
        public string[] members { get; set; }
        public string[] tools { get; set; }
        public string[] hidden { get; set; }
        public string[] follow { get; set; }
        public ShelfItem[] items { get; set; }
        public ShelfGroup[] groups { get; set; }
        public Dictionary<string, string> title { get; set; }
        public Dictionary<string, string> description { get; set; }
        public Dictionary<string, string> choices { get; set; }
        public Dictionary<string, string> heroModes { get; set; }
        public Dictionary<string, string[]> heroSeasons { get; set; }
        public Dictionary<string, string[]> contents { get; set; }
        /// <summary>
        /// A JSON object whose values are objects becomes nested dictionaries, keyed first by the
        /// outer field names and then by the inner ones.
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> names { get; set; }
        public Dictionary<string, ShelfPicture> pictures { get; set; }
    }

    internal sealed class ShelfGroup
    {
        public string id { get; set; }
        /// <summary>
        /// The @ prefix lets the C# keyword default serve as the name of the JSON field "default".
        /// </summary>
        public string @default { get; set; }
        public string interaction { get; set; }
        public string[] members { get; set; }
        public Dictionary<string, string> title { get; set; }
    }

    internal sealed class ShelfItem
    {
        public string id { get; set; }
        public string asset { get; set; }
        public ShelfPlace[] places { get; set; }
        public bool windows { get; set; }
        public bool visible { get; set; }
        public double height { get; set; }
        public double anchorX { get; set; }
        public double anchorY { get; set; }
    }

    internal sealed class ShelfPlace
    {
        public string monitor { get; set; }
        public string member { get; set; }
        /// <summary>A fraction of the monitor width, or text such as "left:40".</summary>
        public object x { get; set; }
        /// <summary>Null while the item is docked on the bottom edge.</summary>
        public double? y { get; set; }
    }

    internal sealed class ShelfMonitor
    {
        public string id { get; set; }
        public string device { get; set; }
        /// <summary>
        /// The four edges arrive as whole numbers. Where a width is needed, it is right minus left:
        /// left -1920 and right 0 give 1920 for a monitor to the left of the origin.
        /// </summary>
        public int left { get; set; }
        public int top { get; set; }
        public int right { get; set; }
        public int bottom { get; set; }
        public bool primary { get; set; }
    }

    internal sealed class ShelfPicture
    {
        public string path { get; set; }
        public int columns { get; set; }
        public int rows { get; set; }
        public int cell { get; set; }
        public int fps { get; set; }
        /// <summary>
        /// The sequence is null when the line has none. columns, rows, cell and fps read as 0 when
        /// they are left out.
        /// </summary>
        public int[] sequence { get; set; }
    }
}
