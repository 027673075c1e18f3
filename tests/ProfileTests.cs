/*
 * Each test gets a fresh temporary folder, created in the constructor and deleted with everything
 * in it by Dispose; Write puts a preferences.xml into a subfolder of it. The tests save a Profile
 * and read it back, check that out-of-range numbers are clamped, that a file with an unexpected
 * root is ignored, that a previous folder is read only when the current one has no file, that
 * unsupported languages are dropped, and how the effective season is chosen.
 */
using System;
using System.IO;
using System.Xml.Linq;
using Xunit;

namespace SyvaVel.Tests
{
    public sealed class ProfileTests : IDisposable
    {
        /// <summary>
        /// The GUID in N format, without dashes, gives each test instance its own folder.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "dralavex-" + Guid.NewGuid().ToString("N"));

        public ProfileTests() { Directory.CreateDirectory(folder); }

        public void Dispose() { Directory.Delete(folder, true); }

        private string Write(string subfolder, string xml)
        {
            string directory = Path.Combine(folder, subfolder);
            Directory.CreateDirectory(directory);
            File.WriteAllText(Path.Combine(directory, "preferences.xml"), xml);
            return directory;
        }

        [Fact]
        public void SavedPreferencesAreReadBack()
        {
            var saved = new Profile(folder) { Season = "summer", Automatic = true, WindowMode = 1, Music = 10, Theme = 2, Language = "en", HasLanguagePreference = true };
            saved.BuildupRates[4] = 150;
            saved.Rules["exe:notepad.exe"] = false;
            // The hero is hidden as bullfinch but queried below as hero-bullfinch, so HeroEnabled
            // has to match both forms.
            saved.HiddenHeroes.Add("bullfinch");
            saved.Save();

            var read = new Profile(folder);
            Assert.False(saved.SaveFailed);
            Assert.Equal("summer", read.Season);
            Assert.True(read.Automatic);
            Assert.Equal(1, read.WindowMode);
            Assert.Equal(10, read.Music);
            Assert.Equal(2, read.Theme);
            Assert.Equal("en", read.Language);
            Assert.Equal(150, read.BuildupRates[4]);
            Assert.False(read.Rules["exe:notepad.exe"]);
            Assert.False(read.HeroEnabled("hero-bullfinch"));
            // Save must leave no .tmp file behind in the folder.
            Assert.Empty(Directory.GetFiles(folder, "*.tmp"));
        }

        [Fact]
        public void NumbersAreClampedToTheirRange()
        {
            // Traced values: music 150 becomes 100, density -5 becomes 0, rate-snow 400 becomes
            // 300 in slot 0, rate-rain 250 becomes 200 in slot 4, idleMinutes 45 becomes 30, scope
            // 7 becomes WindowMode 1, and the unparsable fps gives 1.
            string directory = Write("clamp", "<DralavexInterfacePreview><music>150</music><density>-5</density><rate-snow>400</rate-snow>"
                + "<rate-rain>250</rate-rain><idleMinutes>45</idleMinutes><scope>7</scope><fps>x</fps></DralavexInterfacePreview>");
            var p = new Profile(directory);
            Assert.Equal(100, p.Music);
            Assert.Equal(0, p.Density);
            Assert.Equal(300, p.BuildupRates[0]);
            Assert.Equal(200, p.BuildupRates[4]);
            Assert.Equal(30, p.IdleMinutes);
            Assert.Equal(1, p.WindowMode);
            Assert.Equal(1, p.FrameRate);
        }

        [Fact]
        public void AFileWithAForeignRootIsIgnored()
        {
            // With a root other than DralavexInterfacePreview the values inside are ignored, the
            // defaults winter and 25 stay, and the profile counts as a first run.
            var p = new Profile(Write("foreign", "<Other><season>summer</season><music>5</music></Other>"));
            Assert.Equal("winter", p.Season);
            Assert.Equal(25, p.Music);
            Assert.True(p.FirstRunProfile);
        }

        [Fact]
        public void ThePreviousPreviewFolderIsReadOnlyWhenTheCurrentHasNoFile()
        {
            string previous = Write("previous", "<DralavexInterfacePreview><season>autumn</season></DralavexInterfacePreview>");
            string current = Path.Combine(folder, "current");
            // The current folder has no file yet, so the season comes from the previous folder;
            // Save then writes into the current folder.
            var p = new Profile(current, previous);
            Assert.Equal("autumn", p.Season);
            p.Save();
            Assert.True(File.Exists(Path.Combine(current, "preferences.xml")));

            Write("previous", "<DralavexInterfacePreview><season>spring</season></DralavexInterfacePreview>");
            // Once the current folder has its own file, a later change to the previous folder is
            // no longer read.
            Assert.Equal("autumn", new Profile(current, previous).Season);
        }

        [Fact]
        public void OnlyKnownLanguagesAreKept()
        {
            var unknown = new Profile(Write("de", "<DralavexInterfacePreview><language>de</language></DralavexInterfacePreview>"));
            Assert.Equal("auto", unknown.Language);
            Assert.False(unknown.HasLanguagePreference);
            unknown.Save();
            // An unsupported language is reset to auto, and Save writes no language element at
            // all.
            Assert.Null(XElement.Load(Path.Combine(folder, "de", "preferences.xml")).Element("language"));

            var english = new Profile(Write("en", "<DralavexInterfacePreview><language>en</language></DralavexInterfacePreview>"));
            Assert.Equal("en", english.Language);
            Assert.True(english.HasLanguagePreference);
        }

        [Fact]
        public void TheHolidaySeasonOverridesWeatherAndManualChoice()
        {
            // Profile(null) works without a folder. Without Automatic the manual Season wins; with
            // it, WeatherSeason wins; HolidaySeason overrides both, and winter has index 0.
            var p = new Profile(null) { Season = "spring", WeatherSeason = "summer" };
            Assert.Equal("spring", p.EffectiveSeason);
            p.Automatic = true;
            Assert.Equal("summer", p.EffectiveSeason);
            Assert.Equal("Лето", p.EffectiveName);
            p.HolidaySeason = "winter";
            Assert.Equal("winter", p.EffectiveSeason);
            Assert.Equal(0, p.SeasonIndex);
        }
    }
}
