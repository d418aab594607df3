/*
 * Reads the runtime source from disk: a plain Lua file is returned as is, while an addon
 * saved-variables file, recognized by its top-level database assignment, has a named snippet
 * extracted from it. The snippet is rejected if it is missing, already carries the isolation
 * prologue, or has no SpellSelector function. origin describes the snippet source for callers and
 * stays null for plain files.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace DalviDex.Core.Generation
{
    // Откуда берётся рантайм. Помимо Lua-исходников (разработка) и TOC.lua можно указать
    // файл TellMeWhen.lua: аддоны тоже его читают и пишут туда свои SavedVariables.
    // Рантайм в нём – сниппет старого DalviDex (по умолчанию «bdps»).
    public static class RuntimeSource
    {
        public const string DefaultSnippet = "bdps";
        const string ProcessedMarker = "-- BnewDps: изолированное окружение";

        /// <summary>
        /// (?m) lets ^ match at any line start, with leading whitespace allowed; null is treated as
        /// empty text.
        /// </summary>
        public static bool IsSavedVariables(string text) =>
            Regex.IsMatch(text ?? "", @"(?m)^\s*TellMeWhenDB\s*=");

        // Прочитать рантайм: обычный файл (как раньше) либо сниппет из TellMeWhen.lua.
        public static string Load(string path, string snippetName, out string origin)
        {
            origin = null;
            string raw = File.ReadAllText(path);
            // Plain files get no content checks here.
            if (!IsSavedVariables(raw)) return raw;

            // A blank name falls back to DefaultSnippet; a given name is trimmed.
            string name = string.IsNullOrWhiteSpace(snippetName) ? DefaultSnippet : snippetName.Trim();
            var vars = Wow.LuaSavedVars.ReadFile(path);
            string code = Wow.TmwInjector.FindSnippetCode(vars, name);
            // On a miss the message lists every snippet found, so the user can pick the right
            // name.
            if (code == null)
            {
                var names = Wow.TmwInjector.ListSnippets(vars);
                throw new InvalidDataException(
                    "В файле TellMeWhen нет сниппета «" + name + "». " +
                    (names.Count == 0 ? "Сниппетов в файле нет."
                                      : "Найдены: " + string.Join(", ", names.Select(n => "«" + n + "»")) + "."));
            }
            // The marker is the first line of RuntimePostProcess's prologue, so output that was
            // already isolated is caught here.
            if (code.Contains(ProcessedMarker))
                throw new InvalidDataException(
                    "Сниппет «" + name + "» уже обработан BnewDps. В качестве исходного рантайма нужен " +
                    "оригинальный сниппет старого DalviDex (обычно «bdps»).");
            // Only the function name is checked; the other anchors PatchRegions needs are verified
            // later, when it runs.
            if (!code.Contains("function SpellSelector"))
                throw new InvalidDataException(
                    "В сниппете «" + name + "» нет функции SpellSelector — это не рантайм DalviDex.");

            origin = "сниппет «" + name + "» из " + path;
            return code;
        }
    }
}
