/*
 * Builds tests of how units relate: whether two unit tokens refer to the same unit, and whether a
 * unit lies within a chosen distance. Both are boolean arguments.
 */
using DalviDex.Core.Generation;

namespace DalviDex.Core.Conditions
{
    [ArgumentKind("Равенство целей")]
    public sealed class UnitsComparedArg : Argument
    {
        public override bool IsBoolean => true;

        public string Unit { get; set; } = "target";
        public string Unit2 { get; set; } = "player";

        public override string GetCode(GenContext ctx)
        {
            return "(MyUnitsCompared(" + ctx.Unit(Unit) + ", " + ctx.Unit(Unit2) + "))";
        }
    }


    [ArgumentKind("Цель в радиусе")]
    public sealed class UnitInRangeArg : Argument
    {
        public static readonly int[] Yards = { 5, 8, 10, 15, 20, 25, 30, 35, 40, 45, 60 };
        public static readonly string[] Names = { "до 5 ярдов (ближний бой)", "до 8 ярдов", "до 10 ярдов", "до 15 ярдов", "до 20 ярдов",
           "до 25 ярдов", "до 30 ярдов", "до 35 ярдов", "до 40 ярдов", "до 45 ярдов", "до 60 ярдов" };

        private string _unit = "target";
        public string Unit { get => _unit; set => Set(ref _unit, value); }

        private int _rangeIndex;
        public int RangeIndex { get => _rangeIndex; set => Set(ref _rangeIndex, value); }

        public override bool IsBoolean => true;

        public override string GetCode(GenContext ctx)
        {
            // An out-of-range RangeIndex falls back to index 0 (5 yards) rather than clamping to
            // the nearest end; index 3 gives "<= 15".
            int ri = RangeIndex < 0 || RangeIndex >= Yards.Length ? 0 : RangeIndex;
            return "((MyUnitDistance(" + ctx.Unit(Unit) + ") <= " + Yards[ri] + ") and 1 or 0)";
        }
    }
}
