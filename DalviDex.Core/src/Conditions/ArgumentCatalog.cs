/*
 * Defines condition arguments, each turning its own settings into a Lua expression through
 * GetCode, plus a catalog that finds them by reflection. ArgumentCatalog scans the assembly
 * holding Argument for concrete subclasses that carry ArgumentKind, sorts them by that name, and
 * creates instances on demand. A subclass without the attribute never appears in the catalog.
 * Boolean-like arguments wrap their expression as "(x and 1 or 0)", so those arguments yield a
 * number in Lua, and IsBoolean reports which ones do so.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DalviDex.Core.Generation;
using DalviDex.Core.Model;
using Newtonsoft.Json;

namespace DalviDex.Core.Conditions
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ArgumentKindAttribute : Attribute
    {
        public string Name { get; }
        public ArgumentKindAttribute(string name) => Name = name;
    }

    // Аргумент условия. Все врождённые возможности DalviDex – те же классы; новый
    // аргумент = один файл: класс с атрибутом ArgumentKind, остальное находится рефлексией.
    public abstract class Argument : ObservableObject
    {
        /// <summary>
        /// The returned text is pasted into generated Lua; subclasses whose IsBoolean is true map
        /// true/false to 1/0 themselves rather than leaving that to the caller.
        /// </summary>
        public abstract string GetCode(GenContext ctx);

        /// <summary>
        /// Computed from the type, so JsonIgnore keeps it out of the serialized settings;
        /// DisplayName below is excluded the same way.
        /// </summary>
        [JsonIgnore]
        public virtual bool IsBoolean => false;

        [JsonIgnore]
        public string DisplayName
        {
            get
            {
                // Falls back to the type name when the attribute is absent, e.g. an unregistered
                // subclass would show as its plain class name.
                var a = GetType().GetCustomAttribute<ArgumentKindAttribute>();
                return a != null ? a.Name : GetType().Name;
            }
        }
    }

    public static class ArgumentCatalog
    {
        public sealed class Kind
        {
            public string Name { get; set; }
            public Type Type { get; set; }
            /// <summary>
            /// Needs a public parameterless constructor on Type; the argument classes here declare
            /// no constructor and rely on the implicit one.
            /// </summary>
            public Argument Create() => (Argument)Activator.CreateInstance(Type);
            public override string ToString() => Name;
        }

        /// <summary>
        /// Built once, when the class is first used. It keeps only non-abstract Argument subclasses
        /// in Argument's own assembly that carry the attribute, ordered by name case-insensitively
        /// under the current culture.
        /// </summary>
        public static IReadOnlyList<Kind> All { get; } = typeof(Argument).Assembly.GetTypes()
            .Where(t => !t.IsAbstract && typeof(Argument).IsAssignableFrom(t))
            .Select(t => new { t, a = t.GetCustomAttribute<ArgumentKindAttribute>() })
            .Where(x => x.a != null)
            .Select(x => new Kind { Name = x.a.Name, Type = x.t })
            .OrderBy(k => k.Name, StringComparer.CurrentCultureIgnoreCase)
            .ToList();

        /// <summary>
        /// Exact type match; returns null for a type not in All, such as a subclass without the
        /// attribute.
        /// </summary>
        public static Kind Find(Type t) => All.FirstOrDefault(k => k.Type == t);
    }

    static class ArgumentCode
    {
        /// <summary>
        /// Splits on CR and LF separately and drops empty entries, so "a\r\n\r\nb" gives ["a",
        /// "b"]. Lines holding only spaces are kept, and null yields an empty array.
        /// </summary>
        public static string[] Lines(string text) =>
            (text ?? "").Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

        /// <summary>
        /// Lua idiom turning a truthy value into 1 and false or nil into 0, e.g. Bool("x &gt; 3")
        /// gives "(x &gt; 3 and 1 or 0)".
        /// </summary>
        public static string Bool(string expr) => "(" + expr + " and 1 or 0)";

        public static string Max(IEnumerable<string> calls)
        {
            var arr = calls.ToArray();
            // An empty sequence gives the literal "0" instead of a call to max with no arguments;
            // ["a()", "b()"] gives "max(a(), b())".
            return arr.Length == 0 ? "0" : "max(" + string.Join(", ", arr) + ")";
        }
    }

    // ------------------------------------------------------------------ Константа
    [ArgumentKind("Константа")]
    public sealed class ConstantArg : Argument
    {
        public double Value { get; set; }
        /// <summary>
        /// Invariant culture keeps a dot as the decimal separator, so 1.5 becomes "1.5" and not
        /// "1,5" under a Russian locale, which Lua would read as two values.
        /// </summary>
        public override string GetCode(GenContext ctx) =>
            Convert.ToString(Value, System.Globalization.CultureInfo.InvariantCulture);
    }

    // ------------------------------------------------------------ Пользовательский код
    [ArgumentKind("Пользовательский код")]
    public sealed class UserCodeArg : Argument
    {
        string _value = "";
        bool _asBool = true;
        public string Value { get => _value; set => Set(ref _value, value); }
        // true – пользовательский код вернёт логическое значение, false – число
        public bool AsBool { get => _asBool; set { if (Set(ref _asBool, value)) Raise("IsBoolean"); } }

        public override bool IsBoolean => _asBool;

        public override string GetCode(GenContext ctx)
        {
            // Blank or whitespace-only code becomes the constant 0, so the surrounding condition
            // still has an operand.
            if (string.IsNullOrWhiteSpace(Value)) return "0";
            // The code is inserted verbatim; the inner parentheses keep its own operators from
            // binding with "and 1 or 0", e.g. "a or b" becomes "((a or b) and 1 or 0)".
            return _asBool ? "((" + Value + ") and 1 or 0)" : "(" + Value + ")";
        }
    }

    // ------------------------------------------------- Состояние переключателя Fn / M / F / A
    [ArgumentKind("Состояние переключателя")]
    public sealed class TumblerArg : Argument
    {
        public static readonly string[] Names = { "F1", "F2", "F3", "F4", "AutoMount", "Findlya", "AutoAttack" };
        public string Tumbler { get; set; } = "F1";

        public override bool IsBoolean => true;

        /// <summary>
        /// Tumbler is pasted as is with "Tumbler" appended, so "AutoMount" gives "(AutoMountTumbler
        /// and 1 or 0)"; the value must name a variable that exists in the runtime.
        /// </summary>
        public override string GetCode(GenContext ctx) => "(" + Tumbler + "Tumbler and 1 or 0)";
    }

    // -------------------------------------------------------------- Макрос: команда
    [ArgumentKind("Макрос команда")]
    public sealed class MacroCommandArg : Argument
    {
        public string Cmd { get; set; } = "";   // внутреннее имя команды DalviDex

        public override bool IsBoolean => true;

        /// <summary>
        /// True while the runtime's Timers table holds the key "CMD_" plus the upper-cased name,
        /// e.g. "cast" reads Timers['CMD_CAST']; a null Cmd is treated as "".
        /// </summary>
        public override string GetCode(GenContext ctx) =>
            "((Timers['CMD_" + (Cmd ?? "").ToUpperInvariant() + "'] ~= nil) and 1 or 0)";
    }

    // -------------------------------------------------------------------- Макрос: руны
    [ArgumentKind("Руны")]
    public sealed class RunesArg : Argument
    {
        public static readonly string[] CheckTypes = { "Любых рун", "Крови", "Льда", "Нечестивости", "Смерти" };
        public static readonly string[] CdTypes = { "Полных", "Исчерпанных", "Заряжающихся", "Исчерпанных+Заряжающихся" };
        public int CheckTypeID { get; set; }
        public int CDTypeID { get; set; }

        /// <summary>
        /// Passes the two indices into CheckTypes and CdTypes as plain numbers, e.g. 1 and 0 give
        /// "MyRunesCheck(1, 0)"; no range check is made here.
        /// </summary>
        public override string GetCode(GenContext ctx) =>
            "MyRunesCheck(" + CheckTypeID + ", " + CDTypeID + ")";
    }

    // -------------------------------------------------------------- Макрос: ресурсы
    [ArgumentKind("Ресурс")]
    public sealed class UnitPowerArg : Argument
    {
        public string PowerKey { get; set; } = "HEALTH";
        public int Mode { get; set; } = 2;   // 0 – текущее, 1 – максимум, 2 – текущее/максимум, %
        public string Unit { get; set; } = "player";
        public override string GetCode(GenContext ctx)
        {
            var t = PowerType.Find(PowerKey);
            string u = ctx.Unit(Unit);
            // Any Mode other than 0 or 1, negative values included, falls to the percentage form.
            switch (Mode)
            {
                case 0: return t.Current(u);
                case 1: return t.Max(u);
                default: return t.Percent(u);
            }
        }
    }

    // -------------------------------------------------------------------- Макрос: в бою
    [ArgumentKind("В бою")]
    public sealed class IsCombatArg : Argument
    {
        public string Unit { get; set; } = "player";

        public override bool IsBoolean => true;

        /// <summary>
        /// ctx.Unit turns the configured unit name into the Lua unit expression passed to the call.
        /// </summary>
        public override string GetCode(GenContext ctx) => "(UnitAffectingCombat(" + ctx.Unit(Unit) + ") and 1 or 0)";
    }
}
