/*
 * Static helpers that parse text into numbers, throwing on bad input, and that format serial
 * numbers for display.
 */
using System;
using System.ComponentModel;

namespace Dorlarel.Shared
{
	public class InputUtils
	{
		public static int TextToInt(string text)
		{
			int result = 0;
			if (!Int32.TryParse(text, out result))
			{
				throw new Exception("TextToInt: invalid text '" + text + "'");
			}

			return result;
		}

		public static decimal TextToDecimal(string text)
		{
			// Every '.' becomes the current culture's decimal separator, so "1.5" parses as 1.5
			// under a comma culture as well as under a point culture.
			var sep = System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator;
			text = text.Replace(".", sep);
			decimal result = 0.0M;
			// Parsing uses the current culture, and a failure throws a plain Exception that quotes
			// the already rewritten text.
			if (!decimal.TryParse(text, out result))
			{
				throw new Exception("TextToDecimal: invalid text '" + text + "'");
			}

			return result;
		}

		public static string FormatSerialNo(int? serialNo)
		{
			if (!serialNo.HasValue)
				return "Unknown";
			
			else
			{
				var SerialNo = serialNo.ToString();
				// 12345 becomes "12 - 345"; fewer than three digits are returned unchanged.
				if (SerialNo.Length < 3)
					return SerialNo;
				// Exactly three digits still split, so 123 yields " - 123" with an empty prefix.
				var serialSub = SerialNo.Substring(SerialNo.Length - 3);
				var prodWeek = SerialNo.Substring(0, SerialNo.Length - 3) + " - " + serialSub;
				return prodWeek;
			}
		}
		public static string DISSerialToString(int value)
		{
			// 0 == uninitialized/volatile setting, unknown actual value
			if (0 == value)
			{
				return "";
			}

			// -1 (0xFFFFFFFF) means explicitly invalid / n/a
			if (-1 == value)
			{
				return "N/A";
			}

			string tmp = value.ToString();
			// Only numbers longer than three digits split, so 1234567 gives "1234 - 567" while 123
			// stays "123".
			if (tmp.Length > 3)
			{
				int insertAt = tmp.Length - 3;
				tmp = tmp.Insert(insertAt, " - ");
			}
			return tmp;
		}

		public static T GetTfromString<T>(string mystring)
		 {
			 // Uses T's TypeDescriptor converter with the invariant culture, so
			 // GetTfromString<decimal>("1.5") reads '.' as the separator whatever the current
			 // culture is.
			 return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(mystring);
		 }
	}
}
