/*
 * Checks static helpers: serial number text, name, e-mail and IPv4 checks, temperature units, date
 * words, byte conversions, Tribool and ActionList. Culture-dependent cases run inside InCulture.
 * The shared Global.Fahrenheit flag is reset in a finally block so later tests see Celsius.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using Seldarel.AlnoNex;
using Xunit;

namespace AlnoNex.Tests
{
    [Collection("Main window")]
    public class RuleTests
    {
        private readonly MainWindow app;

        public RuleTests(MainWindow app)
        {
            this.app = app;
        }

        /// <summary>
        /// Swaps the thread culture for one action and restores it in finally, even when an
        /// assertion throws, so the culture does not leak into later tests on the same thread.
        /// </summary>
        private static void InCulture(string name, Action action)
        {
            CultureInfo old = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo(name);
            try { action(); }
            finally { Thread.CurrentThread.CurrentCulture = old; }
        }

        [Fact]
        public void Serial_number_text_both_ways()
        {
            InCulture("en-US", () =>
            {
                // Without the flag, the number is padded to nine digits in groups of three;
                // passing true, as in the third case, adds a tenth digit.
                Assert.Equal("001,234,567", Modul.SeriennummerToString(1234567));
                // (1 << 28) + 234567890 is 503003346, yet the text reads "1,234,567,890". The part
                // from bit 28 up becomes a leading digit before the nine digits of the rest.
                Assert.Equal("1,234,567,890", Modul.SeriennummerToString((1u << 28) + 234567890));
                Assert.Equal("0,001,234,567", Modul.SeriennummerToString(1234567, true));
                Assert.Equal(1234567u, Modul.StringToSeriennummer("001,234,567"));
                // Dots are accepted as separators even in en-US, while a leading 9, a stray letter
                // or an empty string each give 0.
                Assert.Equal(1234567u, Modul.StringToSeriennummer("1.234.567"));
                Assert.Equal((1u << 28) + 234567890, Modul.StringToSeriennummer("1,234,567,890"));
                Assert.Equal(0u, Modul.StringToSeriennummer("9,234,567,890"));
                Assert.Equal(0u, Modul.StringToSeriennummer("12x,567"));
                Assert.Equal(0u, Modul.StringToSeriennummer(""));
            });
            InCulture("de-DE", () => Assert.Equal(1234567u, Modul.StringToSeriennummer("1.234.567")));

            Assert.True(Modul.IsSerialnumberValid(134217728));
            Assert.False(Modul.IsSerialnumberValid(1u << 28));
            Assert.Equal("1204000000000", Modul.FormatSeriennummer("12_4"));
        }

        [Fact]
        public void Names_lose_excluded_characters_and_the_caret_stays_on_its_character()
        {
            // Each case runs on the window thread with a throwaway TextBox and returns the cleaned
            // text together with the caret position.
            Func<string, int, Tuple<string, int>> clear = (text, caret) => app.Ui(() =>
            {
                using (var box = new TextBox { Text = text, SelectionStart = caret })
                {
                    Global.ClearName(box);
                    return Tuple.Create(box.Text, box.SelectionStart);
                }
            });
            Assert.Equal(Tuple.Create("abc", 0), clear("'abc", 0));
            Assert.Equal(Tuple.Create("abc", 2), clear("ab'c", 2));
            // In "a'bc", caret 3 sits before 'c'; once the quote is removed it becomes 2, still
            // before 'c'.
            Assert.Equal(Tuple.Create("abc", 2), clear("a'bc", 3));
            Assert.False(Global.IsNameChar('\''));
        }

        [Fact]
        public void Email_lists_and_IPv4_addresses()
        {
            // Lists are separated by semicolons and may have no empty entry, and the display-name
            // form is not accepted as an address.
            Assert.True(Global.IsValidEmailList("a@b.de;c.d@e.com"));
            Assert.False(Global.IsValidEmailList("a@b.de;"));
            Assert.False(Global.IsValidEmail("Name <a@b.de>"));
            Assert.False(Global.IsValidEmail("a.b.de"));

            Assert.True(Global.IsValidIP4("192.168.0.1"));
            Assert.False(Global.IsValidIP4("10.1"));
            Assert.False(Global.IsValidIP4("1.2.3.256"));
        }

        [Fact]
        public void Temperatures_follow_the_chosen_unit()
        {
            InCulture("en-US", () => Assert.Equal("21.5°C", Global.ToLocalTemperatureString(21.54)));
            Global.Fahrenheit = true;
            try
            {
                Assert.Equal(68.0, Global.ToLocalTemperature(20.0));
                Assert.Equal(20.0, Global.ToCelsius(68.0));
                // Each Celsius figure in the text is converted in place: 25 becomes 77 and 20
                // becomes 68.
                Assert.Equal("Limit 77°F, now 68°F", Global.LocalTemperatureMessageConverter("Limit 25°C, now 20°C"));
                Assert.Equal(double.NaN, Global.CelsiusToFahrenheit(1, 20));
            }
            finally
            {
                Global.Fahrenheit = false;
            }
        }

        [Fact]
        public void Date_words_and_byte_conversions()
        {
            DateTime stamp;
            Assert.True(Global.dWort2Zeitstempel(10863, 100, out stamp));
            Assert.Equal(new DateTime(2021, 3, 15, 0, 3, 20), stamp);
            // A failed conversion returns false and leaves the stamp at DateTime.MinValue.
            Assert.False(Global.dWort2Zeitstempel(10848, 0, out stamp));
            Assert.Equal(DateTime.MinValue, stamp);

            // Reads four bytes from offset 1, low byte first: 78 56 34 12 gives 0x12345678.
            Assert.Equal(0x12345678u, Global.uInt32(new byte[] { 0, 0x78, 0x56, 0x34, 0x12 }, 1));
            Assert.Equal(-2, Global.int16(new byte[] { 0xFE, 0xFF }, 0));
            Assert.Equal(0x1234, Global.uint16(new byte[] { 0x34, 0x12 }, 0));
            // Only the last two decimal digits are packed, so 2024 gives 0x24.
            Assert.Equal((char)0x47, Global.toBCD(47));
            Assert.Equal((char)0x24, Global.toBCD(2024));
            Assert.Equal(3.3f, Global.Batteriespannung(50));
            Assert.Equal("15.03.2021", Global.dbTime(new DateTime(2021, 3, 15)));
        }

        [Fact]
        public void Tribool_and_action_list()
        {
            Global.Tribool unknown = new Global.Tribool();
            Assert.Equal(Global.Tribool.Unknown, unknown);
            // Unknown counts as false in a condition, but an explicit cast to bool throws.
            Assert.False(unknown ? true : false);
            Assert.Throws<InvalidCastException>(() => (bool)unknown);
            Assert.True((bool)(Global.Tribool)true);

            int calls = 0;
            var actions = new Global.ActionList((sender, e) => calls++);
            actions.Add("first");
            actions.Add("second");
            Assert.Equal("second", actions.Action);
            actions.Remove("second");
            Assert.Equal("first", actions.Action);
            actions.Remove("unknown");
            // Only three of the four Add and Remove calls above reach the handler.
            Assert.Equal(3, calls);
            actions.Add("third");
            // An empty string removes every entry and leaves Action empty.
            actions.Remove("");
            Assert.Equal("", actions.Action);
            Assert.Empty(actions);
        }
    }
}
