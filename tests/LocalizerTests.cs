/*
 * Tests the static Localizer: Set chooses English for en, Russian for ru or an unsupported code,
 * and for auto follows the thread's UI culture. Translate, City and Choose return English text in
 * English mode, and the Russian input in Russian mode or when no English entry exists. Both tests
 * set ru again in finally because the language is shared by the whole process.
 */
using System.Globalization;
using System.Threading;
using Xunit;

namespace SyvaVel.Tests
{
    // Localizer keeps one language for the process; no other test class changes it.
    public sealed class LocalizerTests
    {
        [Fact]
        public void SetChoosesTheLanguageFromThePreference()
        {
            // The UI culture is saved here and restored in finally so that later tests on this
            // thread see the original.
            CultureInfo culture = Thread.CurrentThread.CurrentUICulture;
            try
            {
                Localizer.Set("en");
                Assert.True(Localizer.English);
                Assert.Equal("en", Localizer.Code);
                Localizer.Set("ru");
                Assert.False(Localizer.English);
                // de is not a supported preference, so it falls back to Russian.
                Localizer.Set("de");
                Assert.False(Localizer.English);

                Thread.CurrentThread.CurrentUICulture = new CultureInfo("ru-RU");
                Localizer.Set("auto");
                Assert.False(Localizer.English);
                // With auto, a non-Russian culture such as de-DE gives English.
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("de-DE");
                Localizer.Set("auto");
                Assert.True(Localizer.English);
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = culture;
                Localizer.Set("ru");
            }
        }

        [Fact]
        public void TranslateAndCityFallBackToTheRussianText()
        {
            try
            {
                Localizer.Set("ru");
                Assert.Equal("Сезоны", Localizer.Translate("Сезоны"));
                Assert.Equal("Москва", Localizer.City("Москва"));
                Assert.Equal("Зима", Localizer.Choose("Зима", "Winter"));

                Localizer.Set("en");
                Assert.Equal("Seasons", Localizer.Translate("Сезоны"));
                // A string missing from the table comes back unchanged, and null stays null.
                Assert.Equal("Нет такой строки", Localizer.Translate("Нет такой строки"));
                Assert.Null(Localizer.Translate(null));
                Assert.Equal("Murmansk", Localizer.City("Мурманск"));
                // Казань has no English entry here, so City returns the Russian name.
                Assert.Equal("Казань", Localizer.City("Казань"));
                Assert.Null(Localizer.City(null));
                Assert.Equal("Winter", Localizer.Choose("Зима", "Winter"));
            }
            finally { Localizer.Set("ru"); }
        }
    }
}
