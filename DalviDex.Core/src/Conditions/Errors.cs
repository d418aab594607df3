/*
 * Emits Lua for the time since a UI error or a miss event. UiErrorsArg maps ErrorId to one of
 * eight helpers and passes the unit only to the first five. LastMissArg passes the clamped miss
 * type and whether the unit is the source.
 */
using System;
using DalviDex.Core.Generation;

namespace DalviDex.Core.Conditions
{
    [ArgumentKind("Сообщения об ошибках")]
    public sealed class UiErrorsArg : Argument
    {
        public static readonly string[] Names = { "Стена (LOS)", "Цель не перед юнитом", "Не перед целью", "Не за спиной", "Иммунитет", "Оглушение", "Безмолвие", "Потеря контроля" };

        public string Unit { get; set; } = "target";
        public int ErrorId { get; set; }

        public override string GetCode(GenContext ctx)
        {
            string u = ctx.Unit(Unit);
            // ErrorId indexes the Names list in order; ids 5 to 7 emit calls that take no unit
            // argument.
            switch (ErrorId)
            {
                case 0:
                    return "b_getTimeUnitWallBlock(" + u + ")";
                case 1:
                    return "b_getTimeUnitNotInFront(" + u + ")";
                case 2:
                    return "b_getTimeNotInFront(" + u + ")";
                case 3:
                    return "b_getTimeUnitNotBehind(" + u + ")";
                case 4:
                    return "b_getTimeUnitImmune(" + u + ")";
                case 5:
                    return "b_getTimeStuned()";
                case 6:
                    return "b_getTimeSilenced()";
                case 7:
                    return "b_getTimeNotInControl()";
                default:
                    // Unlike the clamped indexes elsewhere, an id outside 0..7 throws, so
                    // generation stops instead of emitting a default check.
                    throw new InvalidOperationException("Неизвестная ошибка интерфейса: " + ErrorId);
            }
        }
    }
    [ArgumentKind("Последний промах")]
    public sealed class LastMissArg : Argument
    {
        public static readonly string[] MissTypes = { "ABSORB", "BLOCK", "DEFLECT", "DODGE", "EVADE", "IMMUNE", "MISS", "PARRY", "REFLECT", "RESIST" };

        public string Unit { get; set; } = "target";
        public int MissIndex { get; set; }
        public bool IsSource { get; set; } = true;

        public override string GetCode(GenContext ctx)
        {
            // MissIndex is clamped to 0..9, so a bad index picks "ABSORB" or "RESIST"; IsSource
            // becomes the Lua literal true or false.
            return "getUnitMissTime(" + ctx.Unit(Unit) + ", \"" + MissTypes[Math.Max(0, Math.Min(9, MissIndex))] + "\", " + (IsSource ? "true" : "false") + ")";
        }
    }
}
