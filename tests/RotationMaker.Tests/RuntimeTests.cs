/*
 * Checks the Lua runtime builder: rendering the built-in runtime, clamping config values,
 * replacing template markers, and patching an older script in place. It also checks refusal of
 * scripts lacking the expected regions and comment stripping. Result supplies one fixed generation
 * output, and OldScript carries the anchors that patching needs.
 */
using System;
using DalviDex.Core.Generation;
using Xunit;

namespace RotationMaker.Tests
{
    public class RuntimeTests
    {
        private static GenerationResult Result() => new GenerationResult
        {
            SpellSelectorBody = "    return 133\n",
            UserCode = "local x = \"$Config$\" -- мой код",
            BindingSpellsLua = "[133] = \"F2\",",
            BindingMacrosesLua = "    [\"m\"] = \"/cast X\",\n",
            FocusUnitsLua = "\"focus\",",
            BindingPairsLua = "[133] = 1,",
            BindingMacroListLua = "\"/startattack\",",
        };

        /// <summary>An old runtime script with the anchors that PatchRegions and the post-processing look for.</summary>
        private const string OldScript =
            "b_MessageMode = 1;\nSLASH_BDD1 = '/bdd';\nlocal UpdateInterval = 0.2;\nUpdateCacheInterval = 0.2;\n" +
            "cmdbtn0:SetPoint(\"TOPLEFT\", 0, 0)\n" +
            "SetOverrideBindingClick(UIParent, true, \"F1\", \"ButtonF1Tumbler\")\n" +
            "SetOverrideBindingClick(UIParent, true, \"F9\", \"ButtonOther\")\n" +
            "dalvidex_keys = { \"A\" }\n" +
            "local BindingSpells = { [1] = \"Q\" };\n" +
            "local BindingMacroses = {\n    [\"x\"] = \"y\";\n};\n" +
            "cmdbtn0:SetScript(\"OnUpdate\", bdps_OnUpdate)\nold_user_code()\n" +
            "function SpellSelector()\n    return 1\nend\n\nif (true) then SlashCmdList[\"BDD\"] = f end\n";

        [Fact]
        public void BuiltInRuntimeRendersWithAndWithoutTheCompatLayer()
        {
            string plain = RuntimeLua.RenderNative(Result());
            string compat = RuntimeLua.RenderNative(Result(), new RuntimeSettings { SlashCommand = " /bd " }, client335: true);

            // Every template marker is replaced; the only "$" left is inside the user code, which
            // is inserted as is and not treated as a marker.
            Assert.DoesNotContain("$", plain.Replace("\"$Config$\"", ""));
            Assert.DoesNotContain("C_Spell", plain);
            Assert.DoesNotContain("Встроенный рантайм", plain);
            Assert.Contains("local x = \"$Config$\" -- мой код", plain);
            // The generated SpellSelector body is inserted ahead of a blank line before "end".
            Assert.Contains("function SpellSelector()\n    return 133\n\nend", plain);
            Assert.Contains("\"focus\",", plain);
            // Without settings the slash command defaults to "rm" with the key "RM"; with " /bd "
            // the spaces and slash are dropped and the key is upper-cased.
            Assert.Contains("slash = \"rm\", slashKey = \"RM\"", plain);
            Assert.Contains("function C_Spell.GetOverrideSpell(spellID)", compat);
            // The client335 compatibility layer must precede the config table in the output.
            Assert.True(compat.IndexOf("C_Spell", StringComparison.Ordinal) < compat.IndexOf("local Config", StringComparison.Ordinal));
            Assert.Contains("slash = \"bd\", slashKey = \"BD\"", compat);
        }

        [Fact]
        public void ConfigClampsNumbersAndFallsBackOnBadValues()
        {
            // Each value here is out of range or malformed. The expected config shows the results:
            // 0.1 is kept, GuiStep 2 rises to 8, GuiScale 300 drops to 200, GuiOpacity 5 rises to
            // 10, and GuiWinFont 30 drops to 24. Unknown corner and layout names fall back to
            // TopRight and full, and the mode is lower-cased. A valid color is upper-cased without
            // "#", while each invalid color takes its own default: 808080 for the off color and
            // 000000 for the background. The key name is escaped as a Lua string.
            string cfg = RuntimeLua.BuildConfig(new RuntimeSettings
            {
                UpdateInterval = 0.1, PixelCorner = "bottom", GuiMode = "KEYS", GuiLayout = "Compact",
                GuiStep = 2, GuiScale = 300, GuiOpacity = 5, GuiWinFont = 30,
                GuiOnColor = "#ff00aa", GuiOffColor = "12345", GuiBgColor = "#GGGGGG",
                UseBaseKeys = false, KeyF1 = "a\"b",
            });
            Assert.Contains("updateInterval = 0.1,", cfg);
            Assert.Contains("pixelCorner = \"TopRight\"", cfg);
            Assert.Contains("guiMode = \"keys\"", cfg);
            Assert.Contains("guiLayout = \"full\"", cfg);
            Assert.Contains("guiStep = 8,", cfg);
            Assert.Contains("guiScale = 200, guiOpacity = 10,", cfg);
            Assert.Contains("guiWinFont = 24,", cfg);
            Assert.Contains("guiOnColor = \"FF00AA\", guiOffColor = \"808080\"", cfg);
            Assert.Contains("guiBgColor = \"000000\"", cfg);
            Assert.Contains("keys = { \"F2\", \"F3\",", cfg);
            Assert.Contains("F1 = \"a\\\"b\"", cfg);
        }

        [Fact]
        public void TemplateMarkersAreReplacedAndPostProcessed()
        {
            const string template = "SetOverrideBindingClick(UIParent, true, \"$kcF1$\", \"ButtonF1Tumbler\")\n" +
                "$LetterBinds$letters()\n$NumpadBinds$numpad()\nh = $ScreenHeigth$ c = $CheckCurrentSpell$\n" +
                "function SpellSelector()\n$SpellSelector$end\n$UserCode$\nSLASH_BDD1 = '/$SLASH$';";
            string lua = RuntimeLua.Render(template, Result(), new RuntimeSettings
            {
                KeyF1 = "CTRL-1", SlashCommand = "/bd", LetterBinds = true, ScreenHeight = 1080, CheckCurrentSpell = true, IsolateEnvironment = true,
            });

            // With IsolateEnvironment the output starts with the isolation header comment.
            Assert.StartsWith("-- BnewDps: изолированное окружение", lua);
            // Isolation renames the button to carry the Bnew prefix, and $kcF1$ takes the
            // configured F1 key.
            Assert.Contains("\"CTRL-1\", \"BnewButtonF1Tumbler\")", lua);
            // An enabled marker is removed so its line runs; a disabled one becomes "--" so its
            // line is commented out. The height marker is matched with its spelling as written,
            // $ScreenHeigth$.
            Assert.Contains("\nletters()\n--numpad()\nh = 1080 c = true\n", lua);
            Assert.Contains("function SpellSelector()\n    return 133\nend", lua);
            // Under isolation the slash global is set through __G, and its name is built from the
            // upper-cased command.
            Assert.Contains("__G[\"SLASH_BD1\"] = '/bd';", lua);
        }

        [Fact]
        public void OldScriptIsPatchedThenPostProcessed()
        {
            string lua = RuntimeLua.Render(OldScript, Result(), new RuntimeSettings
            {
                SlashCommand = "rm2", MessageMode = 3, UpdateInterval = 0.5, PixelCorner = "TopRight",
                KeyF1 = " F5 ", IsolateEnvironment = true,
            });

            // Values are patched at their anchors: the message mode, both interval lines, and the
            // corner anchor, which becomes a TOPRIGHT SetPoint on UIParent.
            Assert.Contains("b_MessageMode = 3;", lua);
            Assert.Contains("local UpdateInterval = 0.5;\nUpdateCacheInterval = 0.5;", lua);
            Assert.Contains("cmdbtn0:SetPoint(\"TOPRIGHT\", UIParent, \"TOPRIGHT\", -1, 0)", lua);
            // Only the F1 tumbler binding takes the trimmed key; the F9 binding to another button
            // is left alone.
            Assert.Contains("\"F5\", \"BnewButtonF1Tumbler\")", lua);
            Assert.Contains("\"F9\", \"ButtonOther\")", lua);
            Assert.Contains("dalvidex_keys = {\n    \"F2\", \"F3\"", lua);
            // The BindingSpells and key tables are replaced whole by generated content. The macro
            // table keeps a built-in entry ahead of the generated macros.
            Assert.Contains("local BindingSpells = \n{\n    [133] = \"F2\",\n};", lua);
            Assert.Contains("[\"Прошлая цель\"] = \"/targetlasttarget\",\n    [\"m\"] = \"/cast X\",\n};", lua);
            // The old user code between the OnUpdate line and SpellSelector is replaced by the new
            // user code.
            Assert.Contains("bdps_OnUpdate)\n\nlocal x = \"$Config$\" -- мой код\n\nfunction SpellSelector()\n    return 133\nend", lua);
            Assert.DoesNotContain("old_user_code", lua);
            Assert.Contains("__G[\"SLASH_RM21\"] = '/rm2';", lua);
            Assert.Contains("SlashCmdList[\"RM2\"]", lua);
            // Without isolation the SLASH_BDD1 name stays and only its value changes. A blank
            // command falls back to "rm".
            Assert.Contains("SLASH_BDD1 = '/bd';", RuntimeLua.Render(OldScript, Result(), new RuntimeSettings { SlashCommand = " /bd " }));
            Assert.Contains("SLASH_BDD1 = '/rm';", RuntimeLua.Render(OldScript, Result(), new RuntimeSettings { SlashCommand = "" }));
        }

        [Fact]
        public void AScriptWithoutItsRegionsIsRefusedAndBlankUserCodeKeepsTheOld()
        {
            // Patching needs all its regions: a script with none of them, or with only the
            // BindingSpells anchor missing, throws instead of being half-patched.
            Assert.Throws<InvalidOperationException>(() => RuntimeLua.Render("print(1)", Result()));
            Assert.Throws<InvalidOperationException>(() => RuntimeLua.Render(OldScript.Replace("local BindingSpells", "BS"), Result()));

            GenerationResult r = Result();
            // Blank user code keeps the script's existing code. Because isolation is off, no
            // BnewDps header is added.
            r.UserCode = " ";
            string lua = RuntimeLua.Render(OldScript, r);
            Assert.Contains("old_user_code()", lua);
            Assert.DoesNotContain("BnewDps", lua);
            // Extraction also works with CRLF line endings and returns "" for null.
            Assert.Equal("old_user_code()", RuntimeLua.ExtractUserCode(OldScript.Replace("\n", "\r\n")));
            Assert.Equal("", RuntimeLua.ExtractUserCode(null));
        }

        [Fact]
        public void CommentsAreStrippedOutsideStrings()
        {
            // Traced: '--x' and "q\"--" are strings and stay, while the line comment after them is
            // cut before the newline. The long comment --[[ ... ]] is removed, but its line break
            // is kept. [[--not]] is a long string and stays. The level-2 comment --[==[ is not
            // closed by ]], so it runs to ]==]. The [=[ ]] --]=] string is not closed by ]], so
            // its "--" stays.
            string lua = "a = '--x' -- c1\nb = \"q\\\"--\" --[[ long\ncomment ]] c = 1\n" +
                         "d = [[--not]] --[==[ ]] still\n]==]e = [=[ ]] --]=]";
            Assert.Equal("a = '--x' \nb = \"q\\\"--\" \n c = 1\nd = [[--not]] \ne = [=[ ]] --]=]", LuaStrip.Comments(lua));
        }
    }
}
