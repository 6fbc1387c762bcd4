/*
 * Helpers that parse and format 32-bit values as decimal or "0x" hex, and convert between string
 * dictionaries and NameValuePair arrays for XML.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace EvbeFen.XmlFiles
{
    public static class XmlUtils
    {
        public static uint ParseUInt32(string value)
        {
            // Only a lowercase "0x" prefix counts: "0x1A" parses as 26 and "26" as 26. "0X1A"
            // falls through to decimal parsing and throws a FormatException.
            if (value.StartsWith("0x", StringComparison.InvariantCulture))
            {
                return uint.Parse(value.Substring(2), NumberStyles.HexNumber);
            }
            else
            {
                return uint.Parse(value);
            }
        }

        public static string ToHexString(uint value)
        {
            // Pads to at least six hex digits without truncating: 26 becomes "0x00001A" and
            // 0x1234567 becomes "0x1234567".
            return string.Format("0x{0:X6}", value);
        }

        public static NameValuePair[] ToNameValuePairArray(IDictionary<string, string> dict)
        {
            NameValuePair[] attribs = new NameValuePair[dict.Count];

        	int i = 0;
            foreach (KeyValuePair<string, string> pair in dict)
            {
				attribs[i++] = new NameValuePair(
					pair.Key, pair.Value);
            }

            return attribs;
        }

		public static Dictionary<string, string> ToDictionary(NameValuePair[] arr)
        {
			Dictionary<string, string> dict = new Dictionary<string, string>();

			for (int i = 0; i < arr.Length; i++)
			{
				NameValuePair nvp = arr[i];
				// Dictionary.Add throws ArgumentException on a repeated name and
				// ArgumentNullException on a null name, so the input must have unique, non-null
				// names.
				dict.Add(nvp.Name, nvp.Value);
			}

            return dict;
        }
    }
}
