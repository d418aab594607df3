/*
 * Turns one condition row into a parenthesized Lua test whose shape depends on the left argument.
 * A boolean left is compared with 1 or 0, chosen by BoolOperator. The "range" operator delegates
 * to MyRangeCheck with the bracket strings and bounds, and any other operator joins left, operator
 * and right code. Left is watched through PropertyChanged, so IsBooleanLeft is re-raised when the
 * left argument's IsBoolean changes or the argument is replaced.
 */
using System.ComponentModel;
using DalviDex.Core.Generation;
using Newtonsoft.Json;

namespace DalviDex.Core.Conditions
{
    /// <summary>Сравнение двух аргументов с помощью заданного логического оператора. В общем случае: "Левый аргумент равно/неравно правый аргумент"</summary>
    public sealed class Comparison : ConditionItem
    {
        public static readonly string[] Operators = { "==", "~=", "<", "<=", ">", ">=", "range" };
        public static readonly string[] BoolOperators = { "TRUE", "FALSE" };
        public static readonly string[] RangeBrackets1 = { "[", "(", "-∞" };
        public static readonly string[] RangeBrackets2 = { "]", ")", "+∞" };

        private Argument _left = new ConstantArg();
        /// <summary>Левая часть сравнения.</summary>
        [JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Replace)]
        public Argument Left
        {
            get => _left;
            set
            {
                if (_left == value)
                {
                    return;
                }
                // The old argument is unhooked before replacement, so it no longer raises
                // IsBooleanLeft on this comparison.
                if (_left != null)
                {
                    _left.PropertyChanged -= OnLeftChanged;
                }
                _left = value;
                if (_left != null)
                {
                    _left.PropertyChanged += OnLeftChanged;
                }
                Raise(nameof(Left));
                // IsBooleanLeft depends on the new argument, so it is raised alongside Left.
                Raise(nameof(IsBooleanLeft));
            }
        }

        private void OnLeftChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Argument.IsBoolean))
            {
                Raise(nameof(IsBooleanLeft));
            }
        }

        private Argument _right = new ConstantArg();
        /// <summary>Правая часть сравнения</summary>
        [JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Replace)]
        public Argument Right { get => _right; set => Set(ref _right, value); }

        private string _operator = "==";
        /// <summary>Логический оператор между левой и правой частями сравнения. Важно: если левый аргумент ("Left") возвращает Boolean-значение, этот параметр не используется при генерации.</summary>
        public string Operator { get => _operator; set => Set(ref _operator, value); }

        private string _boolOperator = "TRUE";
        /// <summary>Значения TRUE/FALSE, используемое, если левый аргумент вернет Boolean значение.</summary>
        public string BoolOperator { get => _boolOperator; set => Set(ref _boolOperator, value); }

        private string _rb1 = "[", _rb2 = "]", _rv1 = "0", _rv2 = "0";
        public string RangeBracket1 { get => _rb1; set => Set(ref _rb1, value); }
        public string RangeBracket2 { get => _rb2; set => Set(ref _rb2, value); }
        /// <summary>
        /// Empty or whitespace bounds read back as "0", so the emitted MyRangeCheck call never gets
        /// an empty numeric argument; the stored field keeps what was set.
        /// </summary>
        public string RangeValue1 { get => string.IsNullOrWhiteSpace(_rv1) ? "0" : _rv1; set => Set(ref _rv1, value); }
        public string RangeValue2 { get => string.IsNullOrWhiteSpace(_rv2) ? "0" : _rv2; set => Set(ref _rv2, value); }

        /// <summary>Признак, вернёт ли левый аргумент Boolean значение; нужно для подстановки BoolOperator</summary>
        [JsonIgnore]
        public bool IsBooleanLeft => _left != null && _left.IsBoolean;

        /// <summary>Создаёт lua-код для условия</summary>
        public override string GetCode(GenContext ctx)
        {
            string l = Left.GetCode(ctx);
            if (Left.IsBoolean)
            {
                // Operator and Right are ignored here: with BoolOperator "FALSE", a left code L
                // gives "(L == 0)".
                return "(" + l + " == " + (BoolOperator == "TRUE" ? "1" : "0") + ")";
            }
            if (Operator == "range")
            {
                // Bounds are inserted as raw text, not quoted, and Right is not used; brackets "["
                // and ")" with bounds 1 and 5 give "(MyRangeCheck(L, '[', ')', 1, 5))".
                return "(MyRangeCheck(" + l + ", '" + RangeBracket1 + "', '" + RangeBracket2 + "', " + RangeValue1 + ", " + RangeValue2 + "))";
            }
            // No spaces are added around the operator, so "<" with right code 3 yields "(L<3)".
            return "(" + l + Operator + Right.GetCode(ctx) + ")";
        }
    }
}
