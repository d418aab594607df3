/*
 * Emits fixed Lua expressions for the player's swimming, outdoor, mounted, chat and eclipse state.
 * Each is a boolean argument, and the Lua "x and 1 or 0" form turns the game's true/false or nil
 * result into the number 1 or 0 that Comparison checks.
 */
using DalviDex.Core.Generation;

namespace DalviDex.Core.Conditions
{
    [ArgumentKind("Персонаж плывет")]
    public sealed class IsSwimmingArg : Argument
    {
        public override bool IsBoolean => true;

        public override string GetCode(GenContext ctx)
        {
            return "(IsSwimming() and 1 or 0)";
        }
    }


    [ArgumentKind("Под открытым небом")]
    public sealed class IsOutdoorsArg : Argument
    {
        public override bool IsBoolean => true;

        public override string GetCode(GenContext ctx)
        {
            return "(IsOutdoors() and 1 or 0)";
        }
    }


    [ArgumentKind("На средстве передвижения")]
    public sealed class IsMountedArg : Argument
    {
        public override bool IsBoolean => true;

        public override string GetCode(GenContext ctx)
        {
            return "(IsMounted() and 1 or 0)";
        }
    }


    [ArgumentKind("Чат активен")]
    public sealed class IsChatActiveArg : Argument
    {
        public override bool IsBoolean => true;

        public override string GetCode(GenContext ctx)
        {
            return "(MyIsChatActive() and 1 or 0)";
        }
    }


    [ArgumentKind("Затмение положительное")]
    public sealed class EclipseDirectionArg : Argument
    {
        public override bool IsBoolean => true;

        public override string GetCode(GenContext ctx)
        {
            // The direction string is compared against "sun", so any other value, including nil,
            // produces 0.
            return "((GetEclipseDirection() == \"sun\") and 1 or 0)";
        }
    }
}
