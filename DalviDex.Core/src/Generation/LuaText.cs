using System.Text;

namespace DalviDex.Core.Generation
{
    public static class LuaText
    {
        /// <summary>
        /// A Lua string literal in double quotes; null gives the empty literal "".
        /// </summary>
        public static string Quote(string s)
        {
            var sb = new StringBuilder("\"");
            foreach (char c in s ?? "")
            {
                switch (c)
                {
                    case '\\': sb.Append("\\\\"); break;
                    case '"': sb.Append("\\\""); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default:
                        // Other control characters go as three-digit escapes, so a digit after
                        // one is not read into it: ESC gives \027.
                        if (c < ' ' || c == '\x7f')
                            sb.Append('\\').Append(((int)c).ToString("000"));
                        else
                            sb.Append(c);
                        break;
                }
            }
            return sb.Append('"').ToString();
        }
    }

    public static class LuaStrip
    {
        /// <summary>
        /// Removes -- and --[[ ]] / --[==[ ]==] comments; string literals and line breaks stay.
        /// </summary>
        public static string Comments(string lua)
        {
            var sb = new StringBuilder(lua.Length);
            int i = 0;
            while (i < lua.Length)
            {
                char c = lua[i];
                if (c == '-' && i + 1 < lua.Length && lua[i + 1] == '-')
                {
                    int level = LongBracket(lua, i + 2);
                    if (level >= 0)
                    {
                        int end = LongEnd(lua, i + 2, level);
                        // Line breaks of a long comment stay, so line numbers do not move.
                        foreach (char x in lua.Substring(i, end - i))
                            if (x == '\n') sb.Append('\n');
                        i = end;
                    }
                    else
                    {
                        while (i < lua.Length && lua[i] != '\n') i++;
                    }
                    continue;
                }
                int start = i;
                if (c == '"' || c == '\'')
                {
                    i++;
                    while (i < lua.Length && lua[i] != c && lua[i] != '\n')
                        i += lua[i] == '\\' ? 2 : 1;
                    i = System.Math.Min(lua.Length, i + 1);
                }
                else if (c == '[' && LongBracket(lua, i) >= 0)
                {
                    i = LongEnd(lua, i, LongBracket(lua, i));
                }
                else
                {
                    i++;
                }
                sb.Append(lua, start, i - start);
            }
            return sb.ToString();
        }

        /// <summary>The level of a long bracket [==[ at pos, or -1 when there is none.</summary>
        private static int LongBracket(string s, int pos)
        {
            if (pos >= s.Length || s[pos] != '[') return -1;
            int j = pos + 1;
            while (j < s.Length && s[j] == '=') j++;
            return j < s.Length && s[j] == '[' ? j - pos - 1 : -1;
        }

        /// <summary>The position just past the closing ]==] of a long bracket opened at pos.</summary>
        private static int LongEnd(string s, int pos, int level)
        {
            string close = "]" + new string('=', level) + "]";
            int k = s.IndexOf(close, pos + level + 2, System.StringComparison.Ordinal);
            return k < 0 ? s.Length : k + close.Length;
        }
    }
}
