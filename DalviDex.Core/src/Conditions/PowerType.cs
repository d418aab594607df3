using System;
using System.Collections.Generic;

namespace DalviDex.Core.Conditions
{
    /// <summary>Ресурс юнита: здоровье или тип силы WoW по номеру Enum.PowerType.</summary>
    public sealed class PowerType
    {
        private static readonly Dictionary<string, int> Numbers = new Dictionary<string, int>
        {
            { "MANA", 0 }, { "RAGE", 1 }, { "FOCUS", 2 }, { "ENERGY", 3 }, { "COMBO_POINTS", 4 },
            { "RUNES", 5 }, { "RUNIC_POWER", 6 }, { "SOUL_SHARDS", 7 }, { "LUNAR_POWER", 8 },
            { "HOLY_POWER", 9 }, { "MAELSTROM", 11 }, { "CHI", 12 }, { "INSANITY", 13 },
            { "ARCANE_CHARGES", 16 }, { "FURY", 17 }, { "PAIN", 18 }, { "ESSENCE", 19 },
        };

        /// <summary>
        /// Null for HEALTH, which has API calls of its own.
        /// </summary>
        private readonly int? _number;

        private PowerType(int? number) => _number = number;

        public static PowerType Find(string key)
        {
            if (key == "HEALTH") return new PowerType(null);
            int n;
            if (key != null && Numbers.TryGetValue(key, out n)) return new PowerType(n);
            throw new InvalidOperationException("Неизвестный тип ресурса: " + key);
        }

        public string Current(string u) =>
            _number == null ? "UnitHealth(" + u + ")" : "UnitPower(" + u + ", " + _number + ")";

        public string Max(string u) =>
            _number == null ? "UnitHealthMax(" + u + ")" : "UnitPowerMax(" + u + ", " + _number + ")";

        /// <summary>
        /// A max of 0 gives 0 instead of a division by zero.
        /// </summary>
        public string Percent(string u) =>
            "((" + Max(u) + " > 0) and (" + Current(u) + " * 100 / " + Max(u) + ") or 0)";
    }
}
