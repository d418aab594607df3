/*
 * Emits boolean Lua tests for whether a unit is moving, is dead or a ghost, and can be attacked by
 * the player, each yielding 1 or 0.
 */
using DalviDex.Core.Generation;

namespace DalviDex.Core.Conditions
{
    [ArgumentKind("В движении")]
    public sealed class IsMovingArg : Argument
    {
        public override bool IsBoolean => true;

        public string Unit { get; set; } = "player";

        public override string GetCode(GenContext ctx)
        {
            // Any nonzero speed counts as moving.
            return "((GetUnitSpeed(" + ctx.Unit(Unit) + ") ~= 0) and 1 or 0)";
        }
    }


    [ArgumentKind("Цель мертва")]
    public sealed class UnitIsDeadArg : Argument
    {
        public override bool IsBoolean => true;

        public string Unit { get; set; } = "target";

        public override string GetCode(GenContext ctx)
        {
            return "(UnitIsDeadOrGhost(" + ctx.Unit(Unit) + ") and 1 or 0)";
        }
    }

    [ArgumentKind("Враждебная цель")]
    public sealed class CanAttackArg : Argument
    {
        public override bool IsBoolean => true;

        public string Unit { get; set; } = "target";

        public override string GetCode(GenContext ctx)
        {
            // Only an explicit false from UnitCanAttack gives 0; true, and also nil, give 1.
            return "((UnitCanAttack(\"player\", " + ctx.Unit(Unit) + ") == false) and 0 or 1)";
        }
    }
}
