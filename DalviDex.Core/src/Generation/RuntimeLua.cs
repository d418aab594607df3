/*
 * Produces the final runtime Lua from generated rotation pieces in one of three ways. RenderNative
 * fills the embedded runtime's $Name$ markers in one regex pass, using a config table from
 * BuildConfig and an optional 3.3.5a compatibility layer. Render takes a supplied base: if it
 * holds $SpellSelector$ it is filled marker by marker in RenderTemplate; otherwise PatchRegions
 * finds the old snippet's SpellSelector body, binding tables and scalar settings by regex and
 * rewrites them in place. Only Render passes its output through RuntimePostProcess.Apply.
 * ExtractUserCode reads back the same user-code region PatchRegions writes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Globalization;
using DalviDex.Core.Protocol;

namespace DalviDex.Core.Generation
{
    // Шаблон рантайма (встроенного Lua или TellMeWhen.lua) – это тот самый сниппет после
    // улучшений vs. У встроенного рантайма собственные маркеры ($SpellSelector$ …),
    // у TellMeWhen.lua – якоря областей SpellSelector / BindingSpells / BindingMacroses.
    public static class RuntimeLua
    {
        /// <summary>
        /// Prepended to BindingMacroses on every PatchRegions call, ahead of the generated entries;
        /// each line ends with a comma so the generated list can follow directly.
        /// </summary>
        const string FixedMacros =
            "    [\"Собиратель трофеев\"] = \"/use Собиратель трофеев\",\n" +
            "    [\"Автоатака\"] = \"/startattack\",\n" +
            "    [\"Прошлая цель\"] = \"/targetlasttarget\",\n";

        // Пользовательский код старого сниппета: строки между OnUpdate-хендлером и SpellSelector.
        public static string ExtractUserCode(string baseLua)
        {
            // Line endings are normalized first so the "\n" in the pattern also matches CRLF
            // files. The lazy Singleline group captures everything up to the first following
            // "function SpellSelector()". Surrounding newlines are trimmed, and no match gives "".
            var m = Regex.Match((baseLua ?? "").Replace("\r\n", "\n"),
                @"cmdbtn0:SetScript\(""OnUpdate"", bdps_OnUpdate\)\s*\n(.*?)\nfunction SpellSelector\(\)",
                RegexOptions.Singleline);
            return m.Success ? m.Groups[1].Value.Trim('\n') : "";
        }

        // ------------------------------------------------------- встроенный рантайм
        public static string LoadBuiltIn()
        {
            // A missing resource throws instead of returning empty text; the content has its line
            // endings normalized before LuaStrip removes comments.
            using (var stream = typeof(RuntimeLua).Assembly.GetManifestResourceStream("DalviDex.Runtime.lua"))
            {
                if (stream == null)
                    throw new InvalidOperationException("В сборке нет встроенного рантайма Rotation Maker.");
                using (var reader = new StreamReader(stream, Encoding.UTF8))
                    return LuaStrip.Comments(reader.ReadToEnd().Replace("\r\n", "\n"));
            }
        }

        /// <summary>
        /// Loaded the same way as LoadBuiltIn; only RenderNative asks for it, and only when
        /// client335 is set.
        /// </summary>
        public static string LoadCompat335()
        {
            using (var stream = typeof(RuntimeLua).Assembly.GetManifestResourceStream("DalviDex.Compat335.lua"))
            {
                if (stream == null)
                    throw new InvalidOperationException("В сборке нет слоя совместимости с клиентом 3.3.5a.");
                using (var reader = new StreamReader(stream, Encoding.UTF8))
                    return LuaStrip.Comments(reader.ReadToEnd().Replace("\r\n", "\n"));
            }
        }

        public static string RenderNative(GenerationResult r, RuntimeSettings s = null, bool client335 = false)
        {
            s = s ?? new RuntimeSettings();
            // Every key here must also appear in the alternation below, because the replacement
            // indexes the dictionary directly and an absent key throws KeyNotFoundException.
            // Compat is "" for other clients, so its marker simply disappears.
            var parts = new Dictionary<string, string>
            {
                ["Compat"] = client335 ? LoadCompat335() : "",
                ["Config"] = BuildConfig(s),
                ["UserCode"] = r.UserCode ?? "",
                ["SpellSelector"] = r.SpellSelectorBody,
                ["FocusUnits"] = r.FocusUnitsLua,
                ["BindingPairs"] = r.BindingPairsLua,
                ["BindingMacros"] = r.BindingMacroListLua
            };
            // One pass only: inserted values are not scanned again, so a "$Config$" inside user
            // code stays literal.
            return Regex.Replace(LoadBuiltIn(),
                @"\$(Compat|Config|UserCode|SpellSelector|FocusUnits|BindingPairs|BindingMacros)\$",
                m => parts[m.Groups[1].Value]);
        }

        // Таблица настроек встроенного рантайма.
        public static string BuildConfig(RuntimeSettings s)
        {
            // Local helpers: q quotes a Lua string, N formats numbers with invariant culture, B
            // writes Lua booleans.
            Func<string, string> q = LuaText.Quote;
            string N(IFormattable v) => v.ToString(null, CultureInfo.InvariantCulture);
            string B(bool v) => v ? "true" : "false";

            string slash = Slash(s);
            // Only TopLeft maps to "TopLeft"; every other parsed value becomes "TopRight".
            string corner = PixelLayout.Parse(s.PixelCorner) == PixelCorner.TopLeft ? "TopLeft" : "TopRight";
            // Same key list, from the same HotkeyMap call, that ApplyKeyTable writes into
            // dalvidex_keys.
            var keys = HotkeyMap.Keys(s.LetterBinds, s.NumpadBinds, s.UseBaseKeys).Select(k => q(k.Value));
            // Any GuiMode other than "keys" in any letter case, null included, becomes "window";
            // GuiLayout below is compared case-sensitively, so "Compact" becomes "full".
            string guiMode = string.Equals(s.GuiMode, "keys", StringComparison.OrdinalIgnoreCase) ? "keys" : "window";
            string guiLayout = s.GuiLayout == "compact" || s.GuiLayout == "minimal" ? s.GuiLayout : "full";

            var sb = new StringBuilder();
            sb.Append("{\n");
            // slashKey is derived from the same trimmed command as slash, matching the key Isolate
            // uses for the slash registration.
            sb.Append("    updateInterval = ").Append(Inv(s.UpdateInterval))
              .Append(", messageMode = ").Append(N(s.MessageMode))
              .Append(", slash = ").Append(q(slash))
              .Append(", slashKey = ").Append(q(RuntimePostProcess.SlashKey(slash)))
              .Append(", prefix = \"Bnew\", pixelCorner = ").Append(q(corner))
              .Append(", holdWhileCasting = ").Append(B(s.HoldWhileCasting))
              .Append(", showIds = ").Append(B(s.ShowIds))
              .Append(", trophyItem = ").Append(q(s.TrophyItem ?? ""))
              .Append(",\n");
            // Values are clamped: step at least 8, font at least 6, scale 50–200, opacity 10–100,
            // window font 8–24; e.g. GuiScale 300 becomes 200. HexColor falls back to the given
            // hex for each color.
            sb.Append("    guiMode = ").Append(q(guiMode))
              .Append(", guiX = ").Append(N(s.GuiX))
              .Append(", guiY = ").Append(N(s.GuiY))
              .Append(", guiStep = ").Append(N(Math.Max(8, s.GuiStep)))
              .Append(", guiFontSize = ").Append(N(Math.Max(6, s.GuiFontSize)))
              .Append(", guiShowStatus = ").Append(B(s.GuiShowStatus))
              .Append(", guiColored = ").Append(B(s.GuiColored))
              .Append(", guiLayout = ").Append(q(guiLayout))
              .Append(", guiScale = ").Append(N(Math.Max(50, Math.Min(200, s.GuiScale))))
              .Append(", guiOpacity = ").Append(N(Math.Max(10, Math.Min(100, s.GuiOpacity))))
              .Append(", guiBorder = ").Append(B(s.GuiBorder))
              .Append(", guiWinFont = ").Append(N(Math.Max(8, Math.Min(24, s.GuiWinFont))))
              .Append(", guiOutline = ").Append(B(s.GuiOutline))
              .Append(", guiOnColor = ").Append(q(RuntimeSettings.HexColor(s.GuiOnColor, "00FF00")))
              .Append(", guiOffColor = ").Append(q(RuntimeSettings.HexColor(s.GuiOffColor, "808080")))
              .Append(", guiPauseColor = ").Append(q(RuntimeSettings.HexColor(s.GuiPauseColor, "990000")))
              .Append(", guiBgColor = ").Append(q(RuntimeSettings.HexColor(s.GuiBgColor, "000000")))
              .Append(", guiBorderColor = ").Append(q(RuntimeSettings.HexColor(s.GuiBorderColor, "FFFFFF")))
              .Append(",\n");
            sb.Append("    keys = { ").Append(string.Join(", ", keys)).Append(" },\n");
            sb.Append("    toggles = { F1 = ").Append(q(s.KeyF1))
              .Append(", F2 = ").Append(q(s.KeyF2))
              .Append(", F3 = ").Append(q(s.KeyF3))
              .Append(", F4 = ").Append(q(s.KeyF4))
              .Append(", M = ").Append(q(s.KeyAutoMount))
              .Append(", F = ").Append(q(s.KeyFindlya))
              .Append(", A = ").Append(q(s.KeyAutoAttack))
              .Append(", Main = ").Append(q(s.KeyMain))
              .Append(", Reload = ").Append(q(s.KeyReload))
              .Append(" },\n");
            sb.Append("}");
            return sb.ToString();
        }

        /// <summary>
        /// Presence of this one marker alone decides between template filling and region patching.
        /// </summary>
        public static bool IsTemplate(string baseLua) =>
            baseLua.Contains("$SpellSelector$");

        public static string Render(string baseLua, GenerationResult r, RuntimeSettings s = null)
        {
            // Checked before IsTemplate, which would otherwise fail on a null string with a less
            // useful exception.
            if (baseLua == null) throw new ArgumentNullException(nameof(baseLua));
            s = s ?? new RuntimeSettings();
            string lua = IsTemplate(baseLua) ? RenderTemplate(baseLua, r, s) : PatchRegions(baseLua, r, s);
            return RuntimePostProcess.Apply(lua, s);   // выбор углового пиксела, клавиши, изоляция окружения
        }

        static string Inv(double d) => d.ToString(CultureInfo.InvariantCulture);

        /// <summary>
        /// Blank gives "rm"; otherwise trims and drops every leading slash, so " /bd " gives "bd".
        /// </summary>
        static string Slash(RuntimeSettings s) =>
            string.IsNullOrWhiteSpace(s.SlashCommand) ? "rm" : s.SlashCommand.Trim().TrimStart('/');

        // ------------------------------------------------------------------ шаблон
        static string RenderTemplate(string t, GenerationResult r, RuntimeSettings s)
        {
            // Each call replaces every occurrence in the whole text, so markers inside values
            // inserted earlier, such as UserCode, are also replaced by later calls.
            string R(string src, string key, string val) => src.Replace("$" + key + "$", val);

            t = R(t, "kcF1", s.KeyF1); t = R(t, "kcF2", s.KeyF2); t = R(t, "kcF3", s.KeyF3);
            t = R(t, "kcF4", s.KeyF4); t = R(t, "kcM", s.KeyAutoMount); t = R(t, "kcF", s.KeyFindlya);
            t = R(t, "kcA", s.KeyAutoAttack); t = R(t, "kcMain", s.KeyMain); t = R(t, "kcReload", s.KeyReload);
            t = R(t, "MessageMode", s.MessageMode.ToString(CultureInfo.InvariantCulture));
            t = R(t, "SLASH", Slash(s));
            t = R(t, "SpellSelector", r.SpellSelectorBody);
            t = R(t, "UserCode", r.UserCode);
            t = R(t, "BindingSpells", r.BindingSpellsLua);
            t = R(t, "BindingMacroses", r.BindingMacrosesLua);
            // "--" turns the template line holding the marker into a Lua comment, disabling that
            // bind set; "" leaves it active.
            t = R(t, "LetterBinds", s.LetterBinds ? "" : "--");
            t = R(t, "NumpadBinds", s.NumpadBinds ? "" : "--");
            t = R(t, "UpdateInterval", Inv(s.UpdateInterval));
            t = R(t, "CheckCurrentSpell", s.CheckCurrentSpell ? "true" : "false");
            t = R(t, "ScreenHeigth", s.ScreenHeight.ToString(CultureInfo.InvariantCulture));
            return t;
        }

        // ---------------------------------------------------- TellMeWhen.lua (якоря)
        static string PatchRegions(string lua, GenerationResult r, RuntimeSettings s)
        {
            lua = lua.Replace("\r\n", "\n");
            const RegexOptions o = RegexOptions.Singleline;

            // SpellSelector: ровно тело до закрывающего "end".
            var fn = new Regex(@"function SpellSelector\(\)(.*?)\nend\s*\n\s*if \(true\) then SlashCmdList", o);
            // The SpellSelector body is required. The lazy group stops at the first "\nend"
            // followed by the "if (true) then SlashCmdList" line, so inner "end"s of nested blocks
            // do not end it.
            if (!fn.IsMatch(lua))
                throw new InvalidOperationException(
                    "В Lua рантайма не найден блок SpellSelector. Нужен Lua-код DalviDex: либо отдельный файл с ним, " +
                    "либо TellMeWhen.lua со сниппетом старого DalviDex (имя задаётся в настройках).");
            // The count of 1 replaces only the first match, and a lambda is used so "$" in the
            // body is not read as a substitution. "end" follows the body directly, so the body is
            // expected to end with a newline.
            lua = fn.Replace(lua,
                m => "function SpellSelector()\n" + r.SpellSelectorBody + "end\n\nif (true) then SlashCmdList", 1);

            // Пользовательский код: строки между OnUpdate-хендлером и SpellSelector.
            var usr = new Regex(@"(cmdbtn0:SetScript\(""OnUpdate"", bdps_OnUpdate\)\s*\n)(.*?)(\nfunction SpellSelector\(\))", o);
            // Replaced only when the region exists and new code is non-blank; otherwise the
            // snippet's existing code stays. Groups 1 and 3 are written back so ExtractUserCode
            // can still find the region.
            if (usr.IsMatch(lua) && !string.IsNullOrWhiteSpace(r.UserCode))
                lua = usr.Replace(lua, m => m.Groups[1].Value + "\n" + r.UserCode + "\n" + m.Groups[3].Value, 1);

            // Lazy match: the table ends at the first "};" after its opening brace.
            var bs = new Regex(@"local BindingSpells\s*=\s*\{.*?\};", o);
            if (!bs.IsMatch(lua)) throw new InvalidOperationException("В Lua не найден BindingSpells.");
            lua = bs.Replace(lua, m => "local BindingSpells = \n{\n    " + r.BindingSpellsLua + "\n};", 1);

            // Here the closing "};" must start a line (after optional spaces or tabs), so nested
            // tables closed mid-line do not end the match.
            var bm = new Regex(@"local BindingMacroses\s*=\s*\{.*?\n[ \t]*\};", o);
            if (!bm.IsMatch(lua)) throw new InvalidOperationException("В Lua не найден BindingMacroses.");
            lua = bm.Replace(lua,
                m => "local BindingMacroses = \n{\n" + FixedMacros + r.BindingMacrosesLua + "};",
                1);

            // Скалярные настройки шаблона.
            lua = Regex.Replace(lua, @"b_MessageMode\s*=\s*\d+;",
                m => "b_MessageMode = " + s.MessageMode.ToString(CultureInfo.InvariantCulture) + ";");
            // Each scalar pattern is replaced wherever it occurs, and a pattern that finds nothing
            // leaves the text unchanged without error. UpdateCacheInterval is matched only at line
            // start and gets the same value as UpdateInterval.
            lua = Regex.Replace(lua, @"SLASH_BDD1\s*=\s*'[^']*';",
                m => "SLASH_BDD1 = '/" + Slash(s) + "';");
            lua = Regex.Replace(lua, @"local UpdateInterval\s*=\s*[\d.]+;",
                m => "local UpdateInterval = " + Inv(s.UpdateInterval) + ";");
            lua = Regex.Replace(lua, @"(?m)^UpdateCacheInterval\s*=\s*[\d.]+;",
                m => "UpdateCacheInterval = " + Inv(s.UpdateInterval) + ";");

            return lua;
        }
    }
}
