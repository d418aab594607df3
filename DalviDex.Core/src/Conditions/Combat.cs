/*
 * Produces Lua for combo points, time since combat start, group role, specialization name and
 * active talent. Numeric arguments return the helper call unchanged, and Comparison then tests it
 * with its operator. The boolean ones wrap an equality test in "and 1 or 0", so their result is 1
 * or 0.
 */
using DalviDex.Core.Generation;

namespace DalviDex.Core.Conditions
{
    [ArgumentKind("Серия приемов")]
    public sealed class ComboPointsArg : Argument
    {
        public override string GetCode(GenContext ctx)
        {
            // Both units are fixed to player and target; this argument has no Unit property, so
            // ctx.Unit is not involved.
            return "GetComboPoints(\"player\", \"target\")";
        }
    }


    [ArgumentKind("Время с начала боя")]
    public sealed class TimeLastBattleStartArg : Argument
    {
        public override string GetCode(GenContext ctx)
        {
            return "b_getTimeLastBattleStart()";
        }
    }


    [ArgumentKind("Роль группы")]
    public sealed class RaidRoleArg : Argument
    {
        public static readonly string[] Tokens = { "NONE", "TANK", "HEALER", "DAMAGER" };

        public int RoleKey { get; set; }

        public string Unit { get; set; } = "target";

        public override bool IsBoolean => true;

        public override string GetCode(GenContext ctx)
        {
            // RoleKey is clamped to the bounds of Tokens, so -1 gives "NONE" and 9 gives
            // "DAMAGER".
            int k = System.Math.Max(0, System.Math.Min(Tokens.Length - 1, RoleKey));
            return "((MyRaidRole(" + ctx.Unit(Unit) + ") == \"" + Tokens[k] + "\") and 1 or 0)";
        }
    }

    [ArgumentKind("Специализация название")]
    public sealed class SpecializationArg : Argument
    {
        public string SpecName { get; set; } = "None";

        public override bool IsBoolean => true;

        public override string GetCode(GenContext ctx)
        {
            return "((MyGetSpecializationName() == " + LuaText.Quote(SpecName) + ") and 1 or 0)";
        }
    }


    [ArgumentKind("Активный талант")]
    public sealed class TalentActiveArg : Argument
    {
        public string TalentName { get; set; } = "";

        public override bool IsBoolean => true;

        public override string GetCode(GenContext ctx)
        {
            return "(checkPlayerTalent(" + LuaText.Quote(TalentName) + ") and 1 or 0)";
        }
    }
}
