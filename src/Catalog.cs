namespace SyvaVel
{
    /// <summary>A group of heroes in the window's gallery: Kind is "pack", "holiday" or the base set.</summary>
    internal sealed class HeroSet
    {
        internal string Title, Kind, Pack, Holiday;
        internal string[] Heroes, Seasons;
    }

    /// <summary>A collection sold beside the base program; Title, SeasonLabel and Cast are Localizer keys.</summary>
    internal sealed class PackInfo
    {
        internal string Key, Title, SeasonLabel, Cast;
        internal string[] Seasons;
    }

    internal sealed class HolidayInfo
    {
        internal string Key, Season;
        internal int ProfileIndex;
    }
}
