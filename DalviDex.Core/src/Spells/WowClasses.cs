using System.Collections.Generic;
using System.Linq;

namespace DalviDex.Core.Spells
{
    /// <summary>Классы персонажей по индексу (поле ClassID заклинания).</summary>
    public static class WowClasses
    {
        /// <summary>Индекс класса → название.</summary>
        public static readonly IReadOnlyDictionary<int, string> Names =
            new Dictionary<int, string>
            {
                { 1, "Воин" },
                { 2, "Паладин" },
                { 3, "Охотник" },
                { 4, "Разбойник" },
                { 5, "Жрец" },
                { 6, "Рыцарь смерти" },
                { 7, "Шаман" },
                { 8, "Маг" },
                { 9, "Чернокнижник" },
                { 10, "Монах" },
                { 11, "Друид" },
                { 12, "Охотник на демонов" },
                { 13, "Пробудитель" },
            };

        /// <summary>Названия классов по порядку индексов.</summary>
        public static IReadOnlyList<string> All { get { return Names.Values.ToList(); } }

        /// <summary>Индекс по названию (без учёта регистра), иначе null.</summary>
        public static int? IdByName(string name)
        {
            // Null, empty and whitespace-only names return null here, before Trim can run on them.
            if (string.IsNullOrWhiteSpace(name)) return null;
            // Linear scan of the table. The input is trimmed and compared ordinally ignoring case,
            // so surrounding spaces and letter case do not affect the match.
            foreach (var kv in Names)
                if (string.Equals(kv.Value, name.Trim(), System.StringComparison.OrdinalIgnoreCase))
                    return kv.Key;
            return null;
        }
    }
}
