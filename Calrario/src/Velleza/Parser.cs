namespace Velleza.Util
{
    /// <summary>
    /// Helpers for the hand-written parsers of layout attribute values.
    /// </summary>
    public static class Parser
    {
        /// <summary>
        /// The first position from pos on that holds no white space, or the string's length.
        /// </summary>
        public static int skipWhitespace(string s, int pos)
        {
            while (pos < s.Length && char.IsWhiteSpace(s[pos]))
                pos++;
            return pos;
        }

        /// <summary>
        /// Whether token is found at pos, case included.
        /// </summary>
        public static bool checkStr(string s, int pos, string token)
        {
            return pos + token.Length <= s.Length && string.CompareOrdinal(s, pos, token, 0, token.Length) == 0;
        }

        /// <summary>
        /// Hex ARGB with an optional "#" or "0x": "#FF000000" is opaque black. Six digits or
        /// fewer are taken as RGB and made opaque; text that is not hex gives 0.
        /// </summary>
        public static uint parseColor(string s)
        {
            s = s.StartsWith("#") ? s.Substring(1) : s.StartsWith("0x") ? s.Substring(2) : s;
            if (!uint.TryParse(s, System.Globalization.NumberStyles.HexNumber, null, out var color))
                return 0;
            return s.Length <= 6 ? color | 0xFF000000 : color;
        }
    }
}
