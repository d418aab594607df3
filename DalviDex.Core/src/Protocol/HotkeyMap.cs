using System;
using System.Collections.Generic;

namespace DalviDex.Core.Protocol
{
    public struct Hotkey
    {
        public KeyModifiers Modifiers;
        public string Key;        // имя клавиши движка
        public string WowKey;     // имя в bindings.wtf

        /// <summary>
        /// Modifiers are prefixed in the fixed order ALT, CTRL, SHIFT: Ctrl|Shift with NUMPAD5
        /// gives "CTRL-SHIFT-NUMPAD5".
        /// </summary>
        public string WowName
        {
            get
            {
                string s = "";
                if ((Modifiers & KeyModifiers.Alt) != 0) s += "ALT-";
                if ((Modifiers & KeyModifiers.Ctrl) != 0) s += "CTRL-";
                if ((Modifiers & KeyModifiers.Shift) != 0) s += "SHIFT-";
                return s + WowKey;
            }
        }
    }

    /// <summary>
    /// Раскладка клавиш сигнала: код → клавиша с модификаторами.
    /// </summary>
    public static class HotkeyMap
    {
        // полный порядок: Ctrl, Shift, Ctrl+Shift, Alt, Ctrl+Alt, Shift+Alt
        private static readonly KeyModifiers[] Mods = new KeyModifiers[]
        {
            KeyModifiers.Ctrl, KeyModifiers.Shift, KeyModifiers.Ctrl | KeyModifiers.Shift,
            KeyModifiers.Alt, KeyModifiers.Ctrl | KeyModifiers.Alt, KeyModifiers.Shift | KeyModifiers.Alt
        };
        // цифровая клавиатура: 0–9, DIVIDE, MULTIPLY, SUBTRACT, ADD, DECIMAL
        private static readonly string[] NumpadEngine =
            "NUM0 NUM1 NUM2 NUM3 NUM4 NUM5 NUM6 NUM7 NUM8 NUM9 DIVIDE MULTIPLY SUBTRACT ADD DECIMAL".Split(' ');
        /// <summary>
        /// This must stay index-aligned with NumpadEngine; both hold 15 names.
        /// </summary>
        private static readonly string[] NumpadWow =
            "NUMPAD0 NUMPAD1 NUMPAD2 NUMPAD3 NUMPAD4 NUMPAD5 NUMPAD6 NUMPAD7 NUMPAD8 NUMPAD9 NUMPADDIVIDE NUMPADMULTIPLY NUMPADMINUS NUMPADPLUS NUMPADDECIMAL".Split(' ');
        private static readonly string[] Letters = "t y u i o p g h j k l z x c v b n m".Split(' ');
        /// <summary>Основные клавиши: функциональные и цифры верхнего ряда.</summary>
        private static readonly string[] Base = "F2 F3 F5 F6 F7 F8 F9 F10 F11 F12 1 2 3 4 5 6 7 8 9 0".Split(' ');

        /// <summary>Все клавиши по порядку: имя движка и имя в bindings.wtf.</summary>
        public static IReadOnlyList<KeyValuePair<string, string>> Keys(bool letters, bool numpad, bool includeBase = true)
        {
            var list = new List<KeyValuePair<string, string>>();
            if (numpad)
                for (int i = 0; i < NumpadEngine.Length; i++)
                    list.Add(new KeyValuePair<string, string>(NumpadEngine[i], NumpadWow[i]));
            if (letters)
                foreach (string l in Letters)
                    list.Add(new KeyValuePair<string, string>(l, l.ToUpperInvariant()));
            // Base is added whenever the list would be empty, so Resolve never divides by zero.
            if (includeBase || list.Count == 0)
                foreach (string b in Base)
                    list.Add(new KeyValuePair<string, string>(b, b));
            return list;
        }

        /// <summary>Сколько кодов вмещает раскладка.</summary>
        public static int Capacity(bool letters, bool numpad, bool includeBase = true)
        {
            // Base alone gives 20 keys × 6 = 120 codes. With letters and numpad it gives (15 + 18
            // + 20) × 6 = 318.
            return Keys(letters, numpad, includeBase).Count * Mods.Length;
        }

        /// <summary>Клавиша для кода (с 1): сначала перебираются клавиши, затем модификаторы.</summary>
        public static Hotkey Resolve(int code, bool letters = false, bool numpad = false, bool includeBase = true)
        {
            if (code < 1) throw new ArgumentOutOfRangeException("code");
            var keys = Keys(letters, numpad, includeBase);
            int k = code - 1;
            // Codes run through all keys under one modifier before the next. With base only, code
            // 1 is Ctrl+F2, 20 is Ctrl+0 and 21 is Shift+F2. A key is never returned without a
            // modifier, and reordering Keys or Mods remaps every code.
            int mi = k / keys.Count;
            if (mi >= Mods.Length)
                throw new ArgumentOutOfRangeException("code", "Код выходит за ёмкость раскладки.");
            KeyValuePair<string, string> key = keys[k % keys.Count];
            return new Hotkey { Modifiers = Mods[mi], Key = key.Key, WowKey = key.Value };
        }
    }
}
