/*
 * Exercises condition-to-Lua generation for the argument catalog, groups, comparisons, resource
 * and list arguments, and string quoting. Every case renders through one shared default GenContext
 * and compares the exact Lua text expected.
 */
using System;
using DalviDex.Core.Conditions;
using DalviDex.Core.Generation;
using Xunit;

namespace RotationMaker.Tests
{
    public class ConditionTests
    {
        private static readonly GenContext Ctx = new GenContext();

        [Fact]
        public void CatalogCreatesEveryKindAndComparisonsCombineTheirLua()
        {
            // Each catalog kind must create an argument whose DisplayName matches the kind's name
            // and whose type maps back to the same kind. Each argument must also produce non-blank
            // Lua even with default settings.
            Assert.True(ArgumentCatalog.All.Count > 40);
            foreach (ArgumentCatalog.Kind k in ArgumentCatalog.All)
            {
                Argument a = k.Create();
                Assert.Equal(k.Name, a.DisplayName);
                Assert.Same(k, ArgumentCatalog.Find(a.GetType()));
                Assert.False(string.IsNullOrWhiteSpace(a.GetCode(Ctx)), k.Name);
            }

            var g = new ConditionGroup { Operator = "or" };
            g.Items.Add(new Comparison { Left = new IsCombatArg { Unit = "focus" }, BoolOperator = "FALSE" });
            g.Items.Add(new Comparison { Left = new ComboPointsArg(), Operator = ">=", Right = new ConstantArg { Value = 4.5 } });
            g.Items.Add(new Comparison { Left = new ConstantArg { Value = 2 }, Operator = "range", RangeBracket1 = "(", RangeValue2 = "5" });
            // Items of an "or" group are joined by " or " inside one pair of parentheses. The
            // boolean IsCombatArg with BoolOperator FALSE becomes a 1/0 value compared with 0. The
            // range comparison's unset second bracket and lower bound appear as ']' and 0, so the
            // call reads MyRangeCheck(2, '(', ']', 0, 5).
            Assert.Equal("(((UnitAffectingCombat(\"focus\") and 1 or 0) == 0) or (GetComboPoints(\"player\", \"target\")>=4.5)"
                + " or (MyRangeCheck(2, '(', ']', 0, 5)))", g.GetCode(Ctx));
        }

        [Fact]
        public void GroupsKeepParentsAndPositionsAndAnEmptyGroupIsTrue()
        {
            var root = new ConditionGroup();
            var inner = new ConditionGroup();
            var a = new Comparison();
            var b = new Comparison();
            root.Items.Add(a);
            root.Items.Add(inner);
            inner.Items.Add(b);
            // An empty group generates "(true)", so a block without conditions always passes.
            Assert.Equal("(true)", new ConditionGroup().GetCode(Ctx));
            Assert.Same(root, inner.Parent);
            // Depth counts the groups above an item: b sits in inner, which sits in root, giving
            // 2.
            Assert.Equal(2, b.Depth);
            Assert.True(a.IsFirst && !a.IsLast && inner.IsLast && root.HasOperator);

            root.Items.Remove(a);
            Assert.Null(a.Parent);
            Assert.True(inner.IsFirst);
            // Removing a clears its Parent and makes inner the first item. The default Comparison
            // renders as (0==0), wrapped once for inner and once for root.
            Assert.Equal("(((0==0)))", root.GetCode(Ctx));
        }

        [Fact]
        public void BooleanLeftIsWatchedForChanges()
        {
            var user = new UserCodeArg { Value = "x > 1" };
            var c = new Comparison { Left = user, Operator = "<", Right = new ConstantArg { Value = 3 } };
            int raised = 0;
            c.PropertyChanged += (s, e) => raised += e.PropertyName == nameof(Comparison.IsBooleanLeft) ? 1 : 0;
            // While the left argument is boolean, the "<" operator and the right-hand constant are
            // ignored and the left is tested as a 1/0 value against 1.
            Assert.Equal("(((x > 1) and 1 or 0) == 1)", c.GetCode(Ctx));

            user.AsBool = false;
            user.AsBool = false;
            // Setting the same AsBool value twice raises only one IsBooleanLeft notification, so a
            // repeated assignment does not notify again.
            Assert.Equal(1, raised);
            Assert.False(c.IsBooleanLeft);
            Assert.Equal("((x > 1)<3)", c.GetCode(Ctx));
        }

        [Fact]
        public void ResourcesGiveTheirApiCallsAndRefuseUnknownKeys()
        {
            Assert.Equal("UnitHealthMax(\"target\")", new UnitPowerArg { Unit = "target", Mode = 1 }.GetCode(Ctx));
            // With Mode 0 the power key selects a type number passed to UnitPower; this test
            // expects 19 for ESSENCE.
            Assert.Equal("UnitPower(\"player\", 19)", new UnitPowerArg { PowerKey = "ESSENCE", Mode = 0 }.GetCode(Ctx));
            // Without a Mode the percentage form is expected, guarded so that a zero maximum
            // yields 0 instead of dividing by zero.
            Assert.Equal("((UnitPowerMax(\"player\", 11) > 0) and (UnitPower(\"player\", 11) * 100 / UnitPowerMax(\"player\", 11)) or 0)",
                new UnitPowerArg { PowerKey = "MAELSTROM" }.GetCode(Ctx));
            // An unknown power key aborts generation with an exception instead of emitting a
            // guess.
            Assert.Throws<InvalidOperationException>(() => new UnitPowerArg { PowerKey = "GOLD" }.GetCode(Ctx));
        }

        [Fact]
        public void UnknownChoicesAbortGenerationAndIndexesAreClamped()
        {
            Assert.Throws<InvalidOperationException>(() => new UiErrorsArg { ErrorId = 8 }.GetCode(Ctx));
            Assert.Throws<InvalidOperationException>(() => new SpellStateArg { CheckType = -1 }.GetCode(Ctx));
            // The out-of-range RoleKey 7 and RangeIndex 11 do not throw: the expected text shows
            // them held to DAMAGER and a distance of 5. Buff Mode 9 likewise falls back to the
            // GetBuffPassedTime form.
            Assert.Equal("((MyRaidRole(\"target\") == \"DAMAGER\") and 1 or 0)", new RaidRoleArg { RoleKey = 7 }.GetCode(Ctx));
            Assert.Equal("((MyUnitDistance(\"target\") <= 5) and 1 or 0)", new UnitInRangeArg { RangeIndex = 11 }.GetCode(Ctx));
            Assert.Equal("max(GetBuffPassedTime(\"target\", \"A\",0))", new BuffArg { Names = "A", Mode = 9 }.GetCode(Ctx));
        }

        [Fact]
        public void NameListsBecomeMaxCallsWithQuotedNames()
        {
            // The names are split on line breaks and the blank lines between them are skipped.
            // Each name is double-quoted with its quote and backslash escaped, and the calls are
            // wrapped in max().
            Assert.Equal("max(GetDebuffRemainTime(\"player\", \"Яд\",1), GetDebuffRemainTime(\"player\", \"a\\\"b\\\\\",1))",
                new DebuffArg { Unit = "player", Names = "Яд\r\n\r\na\"b\\", CasterCheck = 1 }.GetCode(Ctx));
            Assert.Equal("0", new TotemByNameArg().GetCode(Ctx));
            // With Mode 1 the per-name counts are added together instead of taking their max.
            Assert.Equal("(b_getenemieswithdotscount(\"A\") + b_getenemieswithdotscount(\"B\"))",
                new EnemiesWithDotsArg { BuffName = "A\nB", Mode = 1 }.GetCode(Ctx));
            // CastingArg puts spell names in single quotes, so the apostrophe is escaped with a
            // backslash.
            Assert.Equal("max((MyCastRemain(\"target\", 2, 'O\\'Neil', false, true)))", new CastingArg { SpellNames = "O'Neil" }.GetCode(Ctx));
        }

        [Fact]
        public void QuoteEscapesControlCharacters()
        {
            Assert.Equal("\"\"", LuaText.Quote(null));
            // Newline, carriage return and tab get their named escapes, while ESC becomes the
            // three-digit decimal \027. Three digits are needed so the following '5' is not read
            // as part of the escape.
            Assert.Equal("\"a\\nb\\r\\t\\0275\"", LuaText.Quote("a\nb\r\t\u001b5"));
        }
    }
}
