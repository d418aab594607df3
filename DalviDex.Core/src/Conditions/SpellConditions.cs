/*
 * Generates Lua for spell conditions: cast readiness, cooldown and charge queries, range checks,
 * override checks and what a unit is casting. SpellStateBase holds the shared switch over
 * CheckType and asks subclasses only for the spell reference text. That text is a formatted
 * integer for SpellStateArg and raw user text for SpellIdStateArg. Boolean variants turn the Lua
 * result into 1 or 0, and multi-name arguments emit one call per entry and merge them with
 * ArgumentCode.Max.
 */
using System;
using System.Globalization;
using System.Linq;
using DalviDex.Core.Generation;

namespace DalviDex.Core.Conditions
{
    [ArgumentKind("Готово к применению")]
    public sealed class ReadyForCastArg : Argument
    {
        public string Unit { get; set; } = "target";
        public int SpellId { get; set; }
        public int UnitType { get; set; }
        public int InMove { get; set; }

        public override bool IsBoolean => true;

        public override string GetCode(GenContext ctx)
        {
            // Only InMove 1 becomes true; every other value passes false. The arguments go in the
            // order unit type, unit token, spell id, moving flag.
            return "(MyReadyForCast(" + UnitType + "," + ctx.Unit(Unit) + "," + SpellId + ", " + (InMove == 1 ? "true" : "false") + ") and 1 or 0)";
        }
    }

    /// <summary>Общая основа для запросов состояния способности — по ID из каталога и по введённому ID.</summary>
    public abstract class SpellStateBase : Argument
    {
        public static readonly string[] CheckTypes = { "Осталось перезарядки", "Заряды", "Время произношения", "В радиусе",
            "Текущее заклинание", "Время с успешного применения", "Последнее применённое", "Время с отправки" };

        public string Unit { get; set; } = "target";
        public int CheckType { get; set; }

        protected abstract string SpellRef { get; }

        public override string GetCode(GenContext ctx)
        {
            string sp = SpellRef;
            // Cases 0 to 2 first resolve the id to a name through MyGetSpellName, while the other
            // cases pass the reference directly; cases 4 and 6 are turned into 1 or 0.
            switch (CheckType)
            {
                case 0:
                    return "GetLastCD(MyGetSpellName(" + sp + "))";
                case 1:
                    return "MyGetSpellCharges(MyGetSpellName(" + sp + "))";
                case 2:
                    return "MyCastTime(MyGetSpellName(" + sp + "))";
                case 3:
                    return "MyIsSpellInRange(" + sp + ", " + ctx.Unit(Unit) + ")";
                case 4:
                    return "(IsCurrentSpell(" + sp + ") and 1 or 0)";
                case 5:
                    return "(b_check_SPELLCAST_SUCCEEDED(" + sp + "))";
                case 6:
                    return "(b_is_last_SPELLCAST_SUCCEEDED(" + sp + ") and 1 or 0)";
                case 7:
                    return "(b_check_SPELLCAST_SEND(" + sp + "))";
                default:
                    // A CheckType outside 0..7 throws instead of being clamped, so generation
                    // stops on such a value.
                    throw new InvalidOperationException("Неизвестный тип проверки способности: " + CheckType);
            }
        }
    }

    [ArgumentKind("Способность")]
    public sealed class SpellStateArg : SpellStateBase
    {
        public int SpellId { get; set; }

        protected override string SpellRef => SpellId.ToString(CultureInfo.InvariantCulture);
    }

    [ArgumentKind("Способность по ID")]
    public sealed class SpellIdStateArg : SpellStateBase
    {
        public string SpellIdText { get; set; } = "0";

        /// <summary>
        /// The text is inserted unquoted and unchecked, so it must already be a valid Lua
        /// expression, such as a number.
        /// </summary>
        protected override string SpellRef => SpellIdText;
    }

    [ArgumentKind("В радиусе")]
    public sealed class IsSpellInRangeArg : Argument
    {
        public string Unit { get; set; } = "target";
        public int SpellId { get; set; }

        public override bool IsBoolean => true;

        public override string GetCode(GenContext ctx)
        {
            string e = "MyIsSpellInRange(" + SpellId + ", " + ctx.Unit(Unit) + ")";
            // The range result counts as in range if it is either true or 1; anything else,
            // including nil or 0, gives 0.
            return "((" + e + " == true or " + e + " == 1) and 1 or 0)";
        }
    }

    [ArgumentKind("В радиусе по ID")]
    public sealed class IsSpellIdInRangeArg : Argument
    {
        public string Unit { get; set; } = "target";
        public string SpellIdText { get; set; } = "0";

        public override bool IsBoolean => true;

        public override string GetCode(GenContext ctx)
        {
            string e = "MyIsSpellInRange(" + SpellIdText + ", " + ctx.Unit(Unit) + ")";
            return "((" + e + " == true or " + e + " == 1) and 1 or 0)";
        }
    }

    [ArgumentKind("Заклинание подменено")]
    public sealed class SpellOverrideArg : Argument
    {
        public int SpellId { get; set; }
        public int OverrideSpellId { get; set; }

        public override bool IsBoolean => true;

        public override string GetCode(GenContext ctx)
        {
            // Both ids are written as invariant integers, and the test holds only when the
            // override id equals OverrideSpellId exactly.
            return "((C_Spell.GetOverrideSpell(" + SpellId.ToString(CultureInfo.InvariantCulture) + ") == " + OverrideSpellId.ToString(CultureInfo.InvariantCulture) + ") and 1 or 0)";
        }
    }

    [ArgumentKind("Текущее произносимое заклинание")]
    public sealed class CurrentCastingSpellArg : Argument
    {
        public string Unit { get; set; } = "target";
        public string SpellName { get; set; } = "";

        public override bool IsBoolean => true;

        public override string GetCode(GenContext ctx)
        {
            // The first value returned by UnitCastingInfo is compared with the quoted name; when
            // nothing is being cast (nil), the result is 0.
            return "((UnitCastingInfo(" + ctx.Unit(Unit) + ") == " + LuaText.Quote(SpellName) + ") and 1 or 0)";
        }
    }

    [ArgumentKind("Произношение")]
    public sealed class CastingArg : Argument
    {
        public string Unit { get; set; } = "target";
        public int CastType { get; set; } = 2;
        public bool Interruptible { get; set; }
        public bool Remain { get; set; } = true;
        public string SpellNames { get; set; } = "";

        private string One(GenContext ctx, string spell)
        {
            // CastType and the two flags become literal arguments; with the defaults and spell
            // 'X', this gives "(MyCastRemain(U, 2, 'X', false, true))", where U is the resolved
            // unit.
            return "(MyCastRemain(" + ctx.Unit(Unit) + ", " + CastType + ", " + spell + ", " + (Interruptible ? "true" : "false") + ", " + (Remain ? "true" : "false") + "))";
        }

        public override string GetCode(GenContext ctx)
        {
            string[] names = ArgumentCode.Lines(SpellNames);
            if (names.Length == 0)
            {
                // With no names, the spell argument is Lua nil rather than an empty list passed to
                // Max.
                return One(ctx, "nil");
            }
            // Each name is wrapped in single quotes, with any apostrophe backslash-escaped, so a'b
            // becomes 'a\'b'.
            return ArgumentCode.Max(from p in names
                                    select One(ctx, "'" + p.Replace("'", "\\'") + "'"));
        }
    }

    [ArgumentKind("Количество целей по заклинанию (АОЕ)")]
    public sealed class UnitsCountBySpellArg : Argument
    {
        public string SpellName { get; set; } = "";
        public double SpellTime { get; set; } = 3.0;
        public int CheckType { get; set; }

        public override string GetCode(GenContext ctx)
        {
            // CheckType 1 counts friends for a heal, and any other value counts enemies for
            // damage; SpellTime is formatted invariantly, so 3.0 becomes "3".
            string fn = CheckType == 1 ? "b_getFriendCountSpellHeal" : "b_getEnemyCountSpellDamage";
            return "(" + fn + "(" + LuaText.Quote(SpellName) + ", " + Convert.ToString(SpellTime, CultureInfo.InvariantCulture) + "))";
        }
    }
}
