/*
 * Rewrites a rendered runtime in a fixed order: normalize line endings, move pixel frames to the
 * top-right corner if chosen, set toggle key bindings, replace the dalvidex_keys table, then
 * optionally isolate. Isolation comes last because it matches the frame names and slash assignment
 * left by the earlier steps, renames them and prepends the environment prologue. Each step is a
 * regex rewrite, so text not matching a pattern passes through unchanged. SlashKey is shared with
 * RuntimeLua.BuildConfig so both produce the same command key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using DalviDex.Core.Protocol;

namespace DalviDex.Core.Generation
{
    // Преобразования поверх отрисованного рантайма: изоляция фреймов и окружения,
    // а также выбор углового пиксела и клавиш (ключи протокола совпадают с именами
    // переключателей рантайма F1..F4 / M / F / A).
    internal static class RuntimePostProcess
    {
        const string FramePrefix = "Bnew";

        /// <summary>
        /// Put before the runtime by Isolate. setfenv(1, …) gives the chunk a fresh table as its
        /// environment: globals assigned afterwards land there, reads fall back to the real globals
        /// through __index, and _G inside still names the real global table. Its first line is the
        /// marker RuntimeSource looks for.
        /// </summary>
        const string Prologue =
@"-- BnewDps: изолированное окружение. Все глобальные переменные и функции рантайма живут в
-- собственной таблице, а чтение системных (WoW API) идёт через _G. Так сниппет не пересекается
-- с другими сниппетами и аддонами (например, со старым DalviDex).
local __G = _G
setfenv(1, setmetatable({ _G = __G }, { __index = __G }))

";

        public static string Apply(string lua, RuntimeSettings s)
        {
            lua = lua.Replace("\r\n", "\n");
            lua = ApplyPixelCorner(lua, PixelLayout.Parse(s.PixelCorner));
            lua = ApplyToggleKeys(lua, s);
            lua = ApplyKeyTable(lua, s);
            if (s.IsolateEnvironment) lua = Isolate(lua, s);
            return lua;
        }

        // ------------------------------------------------------------ угловой пиксел
        static string ApplyPixelCorner(string lua, PixelCorner corner)
        {
            // Any corner other than TopRight leaves the text untouched.
            if (corner != PixelCorner.TopRight) return lua;     // шаблон по умолчанию – левый
            // Макросы пикселов: cmdbtn0 и следующий кадр (start = макросов кадра) –
            // теперь вплотную к правому краю.
            lua = Regex.Replace(lua, @"cmdbtn0:SetPoint\(""TOPLEFT"",\s*0,\s*0\)",
                m => @"cmdbtn0:SetPoint(""TOPRIGHT"", UIParent, ""TOPRIGHT"", -1, 0)");
            // cmdbtn1 is anchored at the right edge with cmdbtn0 one pixel to its left; the s1
            // form below first calls ClearAllPoints so earlier anchors do not conflict with the
            // new right-side ones.
            lua = Regex.Replace(lua, @"cmdbtn1:SetPoint\(""TOPLEFT"",\s*1,\s*0\)",
                m => @"cmdbtn1:SetPoint(""TOPRIGHT"", UIParent, ""TOPRIGHT"", 0, 0)");
            // Следующие за ними макросы начинают идти справа налево (start..size-1).
            lua = Regex.Replace(lua, @"cmdbtn1:SetPoint\(""TOPLEFT"",\s*s1,\s*0\)",
                m => @"cmdbtn0:ClearAllPoints() cmdbtn0:SetPoint(""TOPRIGHT"", UIParent, ""TOPRIGHT"", -s1, 0) " +
                     @"cmdbtn1:ClearAllPoints() cmdbtn1:SetPoint(""TOPRIGHT"", UIParent, ""TOPRIGHT"", 0, 0)");
            return lua;
        }

        // ------------------------------------------------ клавиши F1-F4 / M / F / A / основная
        static string ApplyToggleKeys(string lua, RuntimeSettings s)
        {
            // Keys are the frame names before Isolate adds its prefix, which is why Apply runs
            // this step first.
            var map = new Dictionary<string, string>
            {
                ["ButtonF1Tumbler"] = s.KeyF1, ["ButtonF2Tumbler"] = s.KeyF2,
                ["ButtonF3Tumbler"] = s.KeyF3, ["ButtonF4Tumbler"] = s.KeyF4,
                ["ButtonAutoMountTumbler"] = s.KeyAutoMount, ["ButtonFindlyaTumbler"] = s.KeyFindlya,
                ["ButtonAutoAttackTumbler"] = s.KeyAutoAttack, ["ButtonTumbler"] = s.KeyMain,
                ["ButtonReloadUI"] = s.KeyReload
            };
            // Group 1 is the call up to the key, 2 the comma and opening quote, 3 the button name,
            // 4 the closing part; only the quoted key is rebuilt.
            return Regex.Replace(lua,
                @"(SetOverrideBindingClick\(UIParent,\s*true,\s*)""[^""]*""(,\s*"")(Button\w+)(""\))",
                m =>
                {
                    var btn = m.Groups[3].Value;
                    // Unknown buttons and blank keys keep the original call; a key such as " F5 "
                    // is written as "F5".
                    if (!map.TryGetValue(btn, out string key) || string.IsNullOrWhiteSpace(key)) return m.Value;
                    return m.Groups[1].Value + "\"" + key.Trim() + "\"" + m.Groups[2].Value + btn + m.Groups[4].Value;
                });
        }

        // ------------------------------------------------------------ клавиши руны
        static string ApplyKeyTable(string lua, RuntimeSettings s)
        {
            var keys = HotkeyMap.Keys(s.LetterBinds, s.NumpadBinds, s.UseBaseKeys);
            var table = "dalvidex_keys = {\n    " + string.Join(", ", keys.Select(k => "\"" + k.Value + "\"")) + "\n}";
            // [^{}]* requires a table without nested braces; every such assignment is replaced,
            // and the key values are inserted inside double quotes without escaping.
            return Regex.Replace(lua, @"dalvidex_keys\s*=\s*\{[^{}]*\}", m => table);
        }

        // ------------------------------------------------------------- изоляция
        public static string SlashKey(string command)
        {
            // Keeps letters and digits and upper-cases them, so "/my-rot" gives "MYROT"; with none
            // left it gives "BNEWDPS". char.IsLetterOrDigit also accepts Cyrillic letters.
            var alnum = new string((command ?? "").Where(char.IsLetterOrDigit).ToArray()).ToUpperInvariant();
            return alnum.Length == 0 ? "BNEWDPS" : alnum;
        }

        static string Isolate(string lua, RuntimeSettings s)
        {
            // Only quoted names are renamed below, e.g. "ButtonF1Tumbler" in quotes becomes
            // "BnewButtonF1Tumbler", while bare Lua identifiers keep their names.
            string key = SlashKey(s.SlashCommand);

            // Собственные кадры рантайма: "ButtonF1Tumbler" -> "BnewButtonF1Tumbler" и т. д.
            lua = Regex.Replace(lua,
                "\"(ButtonF1Tumbler|ButtonF2Tumbler|ButtonF3Tumbler|ButtonF4Tumbler|ButtonAutoMountTumbler|" +
                "ButtonFindlyaTumbler|ButtonAutoAttackTumbler|ButtonTumbler|ButtonReloadUI|EventsFrame|AnimorHistoryFrame)\"",
                m => "\"" + FramePrefix + m.Groups[1].Value + "\"");

            // Макросные кадры пикселов рисования (родом из старого DalviDexBcc) – тоже в свой префикс.
            lua = Regex.Replace(lua, "\"DalviDex(Bcc|Macro)\"",
                m => "\"BnewDps" + m.Groups[1].Value + "\"");

            // Слеш-команда: "<ключ>=" переезжает в таблицу сниппета.
            lua = Regex.Replace(lua, @"SLASH_BDD1\s*=\s*'([^']*)';",
                m => "__G[\"SLASH_" + key + "1\"] = '" + m.Groups[1].Value + "';");
            // The SLASH_ global is assigned through __G because, under the prologue, a plain
            // assignment would land in the private table; the handler stays reachable since
            // SlashCmdList is read from the real globals. The command text itself, e.g. '/rm', is
            // kept.
            lua = lua.Replace("SlashCmdList[\"BDD\"]", "SlashCmdList[\"" + key + "\"]");

            // The prologue goes first so the new environment applies before any runtime statement
            // runs.
            return Prologue + lua;
        }
    }
}
