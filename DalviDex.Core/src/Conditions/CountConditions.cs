/*
 * Generates Lua for counts: enemies, enemies carrying a named damage-over-time effect, damaged
 * allies and nameplates. Integer modes pass through as literals. Doubles are formatted with the
 * invariant culture, so a decimal point is emitted whatever the machine locale. Kind indexes are
 * clamped into their tables.
 */
using System;
using System.Globalization;
using System.Linq;
using DalviDex.Core.Generation;

namespace DalviDex.Core.Conditions
{
    [ArgumentKind("Количество врагов")]
    public sealed class EnemiesCountArg : Argument
    {
        public int Mode1 { get; set; }
        public int Mode2 { get; set; }

        public override string GetCode(GenContext ctx)
        {
            // Mode values are not range-checked here; they are written into the call as given.
            return "(b_getenemiescount(" + Mode1 + ", " + Mode2 + "))";
        }
    }

    [ArgumentKind("Количество врагов PVP")]
    public sealed class EnemiesCountPvpArg : Argument
    {
        public int Mode1 { get; set; }

        public override string GetCode(GenContext ctx)
        {
            return "(b_getenemiescountpvp(" + Mode1 + "))";
        }
    }

    [ArgumentKind("Количество врагов с активным ДоТ")]
    public sealed class EnemiesWithDotsArg : Argument
    {
        public string BuffName { get; set; } = "";
        public int Mode { get; set; }

        public override string GetCode(GenContext ctx)
        {
            string[] names = ArgumentCode.Lines(BuffName);
            // With no names there is nothing to count, so a literal 0 is emitted instead of an
            // empty call list.
            if (names.Length == 0)
            {
                return "0";
            }
            string[] parts = names.Select(p => "b_getenemieswithdotscount(" + LuaText.Quote(p) + ")").ToArray();
            // Mode 1 adds the per-name counts, so two names give "(b_getenemieswithdotscount(…) +
            // b_getenemieswithdotscount(…))". Every other Mode goes through ArgumentCode.Max.
            if (Mode == 1)
            {
                return "(" + string.Join(" + ", parts) + ")";
            }
            return ArgumentCode.Max(parts);
        }
    }

    [ArgumentKind("Количество поврежденных союзников")]
    public sealed class DamagedAllyCountArg : Argument
    {
        public double Health { get; set; } = 50.0;

        public override string GetCode(GenContext ctx)
        {
            // A Health of 37.5 is written as "37.5" even under a locale that uses a decimal comma,
            // giving CheckDamagedAllyCount(37.5).
            return "CheckDamagedAllyCount(" + Convert.ToString(Health, CultureInfo.InvariantCulture) + ")";
        }
    }

    [ArgumentKind("Количество панелей существ на экране")]
    public sealed class NameplateCountArg : Argument
    {
        public int EnemyMode { get; set; }
        public int CombatMode { get; set; }

        public override string GetCode(GenContext ctx)
        {
            return "(b_nameplateCount(" + EnemyMode + ", " + CombatMode + "))";
        }
    }

    [ArgumentKind("Количество панелей существ в радиусе")]
    public sealed class NameplateCountInRangeArg : Argument
    {
        public static readonly string[] Kinds = { "harm", "friend" };

        public double Range { get; set; } = 8.0;
        public int KindIndex { get; set; }
        public bool OnlyPlayers { get; set; }

        public override string GetCode(GenContext ctx)
        {
            // KindIndex is clamped to 0..1, and the bool becomes a Lua literal; the defaults give
            // MyNameplatesInRange("harm", 8, false).
            return "MyNameplatesInRange(\"" + Kinds[Math.Max(0, Math.Min(1, KindIndex))] + "\", " + Convert.ToString(Range, CultureInfo.InvariantCulture) + ", " + (OnlyPlayers ? "true" : "false") + ")";
        }
    }
}
