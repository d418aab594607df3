using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace DalviDex.Core.Wow
{
    /// <summary>
    /// Файл SavedVariables WoW: присваивания «Имя = значение» верхнего уровня. Таблицы читаются
    /// в Dictionary&lt;object, object&gt; (ключи – строки и числа), числа – в double, nil – в null.
    /// </summary>
    public static class LuaSavedVars
    {
        /// <summary>
        /// Reads only top-level "Name = value" pairs. A later assignment to the same name
        /// overwrites an earlier one, and a file holding only blanks and comments gives an empty
        /// dictionary. Bad input throws InvalidDataException with a line number.
        /// </summary>
        public static Dictionary<string, object> ReadFile(string path)
        {
            var r = new Reader(File.ReadAllText(path));
            var vars = new Dictionary<string, object>();
            while (!r.AtEnd())
            {
                string name = r.Name();
                r.Expect('=');
                vars[name] = r.Value();
            }
            return vars;
        }

        /// <summary>
        /// A cursor over the whole text. Every read first skips blanks and comments through AtEnd.
        /// </summary>
        private sealed class Reader
        {
            private readonly string _s;
            private int _i;

            public Reader(string s) => _s = s;

            /// <summary>Skips blanks and -- comments; true when nothing is left.</summary>
            public bool AtEnd()
            {
                while (_i < _s.Length)
                {
                    if (char.IsWhiteSpace(_s[_i])) _i++;
                    else if (_s[_i] == '-' && _i + 1 < _s.Length && _s[_i + 1] == '-')
                        while (_i < _s.Length && _s[_i] != '\n') _i++;
                    else return false;
                }
                return true;
            }

            /// <summary>
            /// At the end this returns '\0', which matches no expected character. An unclosed table
            /// therefore fails in Value instead of reading past the text.
            /// </summary>
            private char Peek() => AtEnd() ? '\0' : _s[_i];

            public void Expect(char c)
            {
                if (Peek() != c) throw Error("ожидается «" + c + "»");
                _i++;
            }

            public string Name()
            {
                AtEnd();
                int start = _i;
                while (_i < _s.Length && (char.IsLetterOrDigit(_s[_i]) || _s[_i] == '_')) _i++;
                if (_i == start) throw Error("ожидается имя переменной");
                return _s.Substring(start, _i - start);
            }

            public object Value()
            {
                char c = Peek();
                if (c == '{') return Table();
                if (c == '"' || c == '\'') return Str();
                // A lone "-" or "." also lands in Number and fails there as an invalid number.
                if (c == '-' || c == '.' || char.IsDigit(c)) return Number();
                // Only the bare words true, false and nil are values. Any other word throws.
                string word = Name();
                switch (word)
                {
                    case "true": return true;
                    case "false": return false;
                    case "nil": return null;
                    default: throw Error("неизвестное значение «" + word + "»");
                }
            }

            private Dictionary<object, object> Table()
            {
                var t = new Dictionary<object, object>();
                // Kept as a double so that positional keys and numeric [n] keys box to equal
                // doubles. In "{ "a", [1] = "b" }" both write key 1, and "b" wins.
                double next = 1;
                Expect('{');
                // A trailing separator is allowed: after "{1,}" the loop sees '}' and stops.
                while (Peek() != '}')
                {
                    if (Peek() == '[')
                    {
                        // Peek has already skipped blanks, so _i is on '['.
                        _i++;
                        object key = Value();
                        Expect(']');
                        Expect('=');
                        // A nil value is stored as a null entry under its key.
                        t[key] = Value();
                    }
                    else
                    {
                        // Positional items are numbered from 1, apart from [n] keys, as in Lua.
                        t[next++] = Value();
                    }
                    // Both ',' and ';' separate fields.
                    if (Peek() == ',' || Peek() == ';') _i++;
                    else if (Peek() != '}') throw Error("ожидается «,» или «}»");
                }
                // Consumes the '}' that stopped the loop.
                _i++;
                return t;
            }

            private string Str()
            {
                // Entered only from Value, with _i on the opening quote.
                char q = _s[_i++];
                var sb = new StringBuilder();
                while (true)
                {
                    // A raw newline inside a string is an error. A backslash followed by a newline
                    // is accepted below.
                    if (_i >= _s.Length || _s[_i] == '\n') throw Error("строка не закрыта");
                    char c = _s[_i++];
                    if (c == q) return sb.ToString();
                    if (c != '\\')
                    {
                        sb.Append(c);
                        continue;
                    }
                    if (_i >= _s.Length) throw Error("строка не закрыта");
                    c = _s[_i++];
                    switch (c)
                    {
                        case 'n': case '\n': sb.Append('\n'); break;
                        case 'r': sb.Append('\r'); break;
                        case 't': sb.Append('\t'); break;
                        case 'a': sb.Append('\a'); break;
                        case 'b': sb.Append('\b'); break;
                        case 'f': sb.Append('\f'); break;
                        case 'v': sb.Append('\v'); break;
                        default:
                            if (char.IsDigit(c))
                            {
                                // \ddd: up to three decimal digits.
                                int code = c - '0';
                                // The k < 2 bound allows three digits at most: "\0275" reads as
                                // char 27 and then the digit '5'.
                                for (int k = 0; k < 2 && _i < _s.Length && char.IsDigit(_s[_i]); k++)
                                    code = code * 10 + (_s[_i++] - '0');
                                sb.Append((char)code);
                            }
                            else
                            {
                                sb.Append(c);   // \\, \", \' и прочие – сам символ
                            }
                            break;
                    }
                }
            }

            private double Number()
            {
                int start = _i;
                if (_s[_i] == '-') _i++;
                // Letters are taken too, and a sign only right after e or E, so "1.5e-3" is one
                // token. The whole token must then parse as an invariant-culture double.
                while (_i < _s.Length && (char.IsLetterOrDigit(_s[_i]) || _s[_i] == '.'
                    || ((_s[_i] == '-' || _s[_i] == '+') && (_s[_i - 1] == 'e' || _s[_i - 1] == 'E'))))
                    _i++;
                double d;
                string text = _s.Substring(start, _i - start);
                if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                    throw Error("неверное число «" + text + "»");
                return d;
            }

            private InvalidDataException Error(string what)
            {
                // The line number is 1-based and counts the newlines before the cursor.
                int line = 1;
                for (int k = 0; k < _i && k < _s.Length; k++)
                    if (_s[k] == '\n') line++;
                return new InvalidDataException("Ошибка в файле SavedVariables, строка " + line + ": " + what + ".");
            }
        }
    }
}
