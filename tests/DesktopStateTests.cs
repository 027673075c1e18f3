/*
 * Checks that JavaScriptSerializer reads one engine line into a DesktopState, down to the nested
 * shelf sets, items, places and monitors. It also checks that the Has, Installed and Price helpers
 * answer from the owned, installed and prices lists, and that they answer false or null when those
 * lists were never set.
 */
using System;
using System.Web.Script.Serialization;
using Xunit;

namespace SyvaVel.Tests
{
    public sealed class DesktopStateTests
    {
        /// <summary>
        /// The line mixes shapes: null fields, a nested map of string lists, and places whose x is
        /// a string in one place and a number in the other.
        /// </summary>
        private const string Line = "{\"event\":null,\"mode\":\"licensed\",\"owned\":[\"dralavex-base\",\"toy-garage\"],\"installed\":[\"dralavex-base\"],"
            + "\"prices\":{\"winter-birds\":\"199 ₽\"},\"snowHints\":null,\"devices_used\":1,\"device_limit\":2,\"license_details_as_of\":1765000000,"
            + "\"services\":{\"updateStatus\":\"current\",\"startupEnabled\":true},\"cities\":[{\"id\":4,\"label\":\"Мурманск\"}],"
            + "\"legacyOptions\":{\"scene\":\"leaves\",\"fps_limit\":30},"
            + "\"shelf\":[{\"id\":\"toy-garage\",\"owned\":true,\"price\":12345,\"remaining\":null,\"title\":{\"ru\":\"Гараж\"},"
            + "\"heroSeasons\":{\"red\":[\"winter\"]},\"pictures\":{\"plow\":{\"path\":\"p.png\",\"columns\":4,\"rows\":2,\"sequence\":[0,1]}},"
            + "\"items\":[{\"id\":\"plow\",\"asset\":\"plow\",\"height\":48.5,\"visible\":true,"
            + "\"places\":[{\"monitor\":\"1\",\"x\":\"left:40\",\"y\":null},{\"monitor\":\"2\",\"x\":0.25,\"y\":0.5}]}]}],"
            + "\"monitors\":[{\"id\":\"1\",\"device\":\"DISPLAY1\",\"right\":1920,\"bottom\":1080,\"primary\":true}]}";

        [Fact]
        public void AnEngineLineIsReadIntoTheState()
        {
            var state = new JavaScriptSerializer().Deserialize<DesktopState>(Line);
            Assert.Equal("licensed", state.mode);
            Assert.True(state.Has("toy-garage"));
            Assert.False(state.Has("winter-birds"));
            Assert.True(state.Installed("dralavex-base"));
            Assert.False(state.Installed("toy-garage"));
            // Price reads only the prices map, so toy-garage, though owned, has no entry there and
            // gives null.
            Assert.Equal("199 ₽", state.Price("winter-birds"));
            Assert.Null(state.Price("toy-garage"));
            Assert.Null(state.snowHints);
            Assert.Equal(2, state.device_limit);
            // license_details_as_of is compared as a long.
            Assert.Equal(1765000000L, state.license_details_as_of);
            Assert.True(state.services.startupEnabled);
            Assert.Equal("Мурманск", state.cities[0].label);
            Assert.Equal(30, state.legacyOptions.fps_limit);

            ShelfSet set = state.shelf[0];
            Assert.True(set.owned);
            // A shelf set carries its own integer price, separate from the state's prices map of
            // strings.
            Assert.Equal(12345, set.price);
            Assert.Null(set.remaining);
            Assert.Equal("Гараж", set.title["ru"]);
            Assert.Equal(new[] { "winter" }, set.heroSeasons["red"]);
            Assert.Equal(new[] { 0, 1 }, set.pictures["plow"].sequence);
            ShelfItem item = set.items[0];
            Assert.Equal(48.5, item.height);
            // x keeps a string as given, so a place can name a position in text.
            Assert.Equal("left:40", item.places[0].x);
            Assert.Null(item.places[0].y);
            Assert.Equal(.25, Convert.ToDouble(item.places[1].x));
            Assert.Equal(.5, item.places[1].y);
            // The monitor string on a place matches the id in the monitors list.
            Assert.Equal(state.monitors[0].id, item.places[0].monitor);
            Assert.Equal(1920, state.monitors[0].right);
        }

        [Fact]
        public void AStateWithoutListsOwnsAndPricesNothing()
        {
            // owned, installed and prices are left unset here, and the helpers must cope with
            // that.
            var state = new DesktopState { mode = "off", available = true };
            Assert.False(state.Has("dralavex-base"));
            Assert.False(state.Installed("dralavex-base"));
            Assert.Null(state.Price("dralavex-base"));
        }
    }
}
