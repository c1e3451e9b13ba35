/*
 * Provides character-level helpers for text parsing, centred on "#"-prefixed hex colour strings
 * that parseColor packs into a 32-bit ARGB value.
 */
namespace velleza.util
{
    public static class Parser
    {
        public static bool isHexChar(int code)
        {
            // Codes of '0'-'9', 'a'-'f' and 'A'-'F'.
            return ((code >= 48 && code <= 57) || (code >= 97 && code <= 102) || (code >= 65 && code <= 70));
        }

        public static bool isColor(string str)
        {
            // Tests only the character after "#" and the last character.
            return str != null && str.Length > 1 && str[0] == '#' && isHexChar(str[1]) && isHexChar(str[str.Length - 1]);
        }

        public static int hexCharToNumber(int code)
        {
            // Lowercase is tested first because 'a' (97) lies above 'A' (65); the code is taken to
            // be a hex digit.
            if (code >= 97) return (code - 97) + 10;
            else if (code >= 65) return (code - 65) + 10;
            else return (code - 48);
        }
        public static uint parseColor(string str, int p = 0, int len = -1)
        {
            if (len == -1) len = str.Length;
            // The four-character "#rgb" form doubles each digit: "#f80" gives 0xFFFF8800.
            if (len == 4)
            {
                uint re = (uint)hexCharToNumber(str[p + 1]);
                re = re | (re << 4);
                uint gr = (uint)hexCharToNumber(str[p + 2]);
                gr = gr | (gr << 4);
                uint bl = (uint)hexCharToNumber(str[p + 3]);
                bl = bl | (bl << 4);
                return 0xff000000 | (re << 16) | (gr << 8) | bl;
            }
            else
            {
                int end = p + len;
                p++;

                // Longer forms pack digits from the high nibble down: seven characters start at
                // bit 20 under an opaque 0xFF alpha, and more than seven start at bit 28, so
                // "#80FF0000" yields 0x80FF0000 with alpha taken from the string.
                int shift = (len > 7) ? 28 : 20;
                uint color = (len > 7) ? 0 : 0xff000000;
                while (p < end)
                {
                    int v = hexCharToNumber(str[p++]);
                    color |= (uint)(v << shift);
                    shift -= 4;
                }

                return color;
            }
        }

        public static bool checkStr(string str, int start, string check)
        {
            if (start + check.Length > str.Length) return false;
            for (int i = 0; i < check.Length; i++)
            {
                if (str[start + i] != check[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Every character at or below space counts as whitespace, control characters included.
        /// </summary>
        public static int skipWhitespace(string str, int start)
        {
            while (start < str.Length && str[start] <= ' ') start++;
            return start;
        }
    }
}
