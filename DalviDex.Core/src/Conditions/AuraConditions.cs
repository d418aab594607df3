/*
 * Builds Lua expression text for aura, form and totem conditions. Each class holds user-set
 * fields, and its GetCode joins them into a call to a Lua helper. Unit tokens go through ctx.Unit
 * and name strings through LuaText.Quote. Classes that accept several names emit one call per
 * entry from ArgumentCode.Lines and pass the list to ArgumentCode.Max. Out-of-range indexes are
 * clamped into their tables rather than rejected.
 */
using System;
using System.Linq;
using DalviDex.Core.Generation;

namespace DalviDex.Core.Conditions
{
    [ArgumentKind("Текущая аура/форма")]
    public sealed class CurrentAuraArg : Argument
    {
        public int AuraId { get; set; }

        public override bool IsBoolean => true;

        public override string GetCode(GenContext ctx)
        {
            // AuraId is written as a bare integer. Because the argument reports IsBoolean,
            // Comparison tests this result against 1 or 0 instead of using its operator.
            return "(MyGetShapeshiftForm(" + AuraId + "))";
        }
    }

    [ArgumentKind("Установлен тотем")]
    public sealed class HaveTotemArg : Argument
    {
        public static readonly string[] Totems = { "Fire / Mushroom #1 / Death Knight's ghoul)", "Earth / Mushroom #2", "Water / Mushroom #3", "Air" };

        public int Slot { get; set; }

        public override string GetCode(GenContext ctx)
        {
            // Slot is a zero-based index into Totems, while the Lua call takes a one-based slot,
            // so index 0 becomes MyHaveTotem(1).
            return "MyHaveTotem(" + (Slot + 1) + ")";
        }
    }
    [ArgumentKind("Тотем по названию")]
    public sealed class TotemByNameArg : Argument
    {
        public string TotemName { get; set; } = "";

        public int CheckType { get; set; }

        public override string GetCode(GenContext ctx)
        {
            // Only CheckType 1 maps to mode 2; every other value, including negatives, yields mode
            // 1.
            int mode = CheckType == 1 ? 2 : 1;
            return ArgumentCode.Max(from p in ArgumentCode.Lines(TotemName)
                                    select "MyGetTotemInfoByName(" + LuaText.Quote(p) + "," + mode + ")");
        }
    }

    public abstract class AuraArgBase : Argument
    {
        private static readonly string[] Suffix = { "RemainTime", "Count", "Stacks", "PassedTime" };
        protected abstract string Prefix { get; }

        public string Unit { get; set; } = "target";
        public string Names { get; set; } = "";
        public int Mode { get; set; }
        public int CasterCheck { get; set; }

        public override string GetCode(GenContext ctx)
        {
            // Mode is clamped to 0..3, so the suffix is always valid: Prefix "GetBuff" with Mode 1
            // gives GetBuffCount, and Mode 7 falls back to GetBuffPassedTime.
            string fn = Prefix + Suffix[Math.Max(0, Math.Min(3, Mode))];
            string u = ctx.Unit(Unit);
            return ArgumentCode.Max(from p in ArgumentCode.Lines(Names)
                                    select fn + "(" + u + ", " + LuaText.Quote(p) + "," + CasterCheck + ")");
        }
    }
    [ArgumentKind("Баф")]
    public sealed class BuffArg : AuraArgBase
    {
        protected override string Prefix => "GetBuff";
    }

    [ArgumentKind("Дебаф")]
    public sealed class DebuffArg : AuraArgBase
    {
        protected override string Prefix => "GetDebuff";
    }

    [ArgumentKind("Тип Бафа/Дебафа")]
    public sealed class DebuffTypeArg : Argument
    {
        public static readonly string[] Types = { "Poison", "Disease", "Magic", "Curse" };
        public static readonly string[] Filters = { "HELPFUL", "HARMFUL" };

        public string Unit { get; set; } = "target";
        public int TypeIndex { get; set; }
        public int FilterIndex { get; set; } = 1;

        public override bool IsBoolean => true;

        public override string GetCode(GenContext ctx)
        {
            return "MyUnitAura(" + ctx.Unit(Unit) + ", \"" + Types[Math.Max(0, Math.Min(3, TypeIndex))] + "\", nil, 3, \"" + Filters[Math.Max(0, Math.Min(1, FilterIndex))] + "\")";
        }
    }
}
