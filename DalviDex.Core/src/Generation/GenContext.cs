namespace DalviDex.Core.Generation
{
    /// <summary>Контекст генерации Lua-кода условий.</summary>
    public sealed class GenContext
    {
        /// <summary>
        /// The unit token as a quoted Lua string, e.g. "target" gives "\"target\"".
        /// </summary>
        public string Unit(string unit) => LuaText.Quote(unit);
    }

    /// <summary>Сгенерированные части рантайма; их заполняет вызывающий.</summary>
    public sealed class GenerationResult
    {
        public string SpellSelectorBody { get; set; }
        public string UserCode { get; set; }
        public string BindingSpellsLua { get; set; }
        public string BindingMacrosesLua { get; set; }
        public string FocusUnitsLua { get; set; }
        public string BindingPairsLua { get; set; }
        public string BindingMacroListLua { get; set; }
    }
}
