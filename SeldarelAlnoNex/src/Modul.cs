/*
 * Converts serial numbers between text and a 32-bit value. The top four bits hold a hardware type
 * from 0 to 8 and the low 28 bits hold the serial part.
 */
using System;
using System.Linq;

namespace Seldarel.AlnoNex
{
	class Modul
	{
		public static uint StringToSeriennummer(string txt)
		{
			uint Seriennummer = 0;
			uint hardwareType = 0;

			try {
				if (txt.Length == 0) {
					return 0;
				}
				string Separator = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencyGroupSeparator;
				if (Separator.Length > 0 && Separator[0] == 160) Separator = ".";
				String[] parts = txt.Split(new string[] { Separator }, StringSplitOptions.None);
				if (parts.Length == 1 && txt.Contains(".")) parts = txt.Split(".".ToArray(), StringSplitOptions.None);
				if (parts.Length == 4 || parts.Length == 2) {
					hardwareType = 1;
				}
				foreach (String s in parts) {
					uint num = 0;
					if (!uint.TryParse(s, out num)) {
						return 0;
					}
					if (hardwareType == 1) {
						if (num > 8) return 0;
						hardwareType = num << 28;
					} else {
						Seriennummer *= 1000;
						Seriennummer += num;
					}
				}
			}
			catch (Exception ex) {
				Global.debug(ex);
			}
			return (hardwareType + Seriennummer);
		}

		public static String SeriennummerToString(UInt32 Seriennummer, bool leadZero = false)
		{
			// The type is scaled by 1,000,000,000 and added to the serial part. For example, type
			// 1 and serial 234567890 give "1,234,567,890" with group separators.
			if (leadZero) return (String.Format("{0:0,000,000,000}", (ulong)(Seriennummer >> 28) * 1000000000 + (Seriennummer & 0x0FFFFFFF)));
			return (String.Format("{0:000,000,000}", (ulong)(Seriennummer >> 28) * 1000000000 + (Seriennummer & 0x0FFFFFFF)));
		}

		public static String FormatSeriennummer(String Seriennummer)
		{
			// Strings shorter than 13 characters are right-padded with zeros; longer ones stay
			// unchanged.
			Seriennummer = Seriennummer.Replace('_', '0');
			Seriennummer = Seriennummer.Replace(' ', '0');
			while (Seriennummer.Length < 13) {
				Seriennummer += "0";
			}
			return Seriennummer;
		}

		public static bool IsSerialnumberValid(UInt32 Serialnumber)
		{
			// Only the low 28 bits, the serial part, are checked, so a number with just a
			// hardware type and no serial part counts as invalid.
			return ((Serialnumber & 0x0FFFFFFF) == 0) ? false : true;
		}
	}
}
