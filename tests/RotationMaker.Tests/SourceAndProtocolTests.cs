/*
 * Checks how snippet source is loaded from a plain file or a TellMeWhen SavedVariables file, and
 * how the pixel protocol encodes and decodes frames, places its sampling columns and maps numeric
 * codes to hotkeys. The loader tests write temporary files through Write, pass them to
 * RuntimeSource.Load and delete them afterwards. The protocol and hotkey tests are pure calls with
 * hand-worked expected values.
 */
using System;
using System.IO;
using DalviDex.Core.Generation;
using DalviDex.Core.Protocol;
using Xunit;

namespace RotationMaker.Tests
{
    public class RuntimeSourceTests
    {
        /// <summary>A TellMeWhen SavedVariables file with one global and two profile snippets.</summary>
        private const string Tmw = @"
TellMeWhenDB = {
	[""global""] = {
		[""CodeSnippets""] = {
			{
				[""Name""] = ""bdps"",
				[""Code""] = ""function SpellSelector()\n  return 'a\\b'\nend -- \""x\"""",
			}, -- [1]
			[""n""] = 1,
		},
	},
	[""profiles""] = {
		[""Main - Realm""] = {
			[""CodeSnippets""] = {
				{ [""Name""] = ""done"", [""Code""] = ""-- BnewDps: изолированное окружение\nfunction SpellSelector() end"" };
				{ [""Name""] = ""other"", [""Code""] = 'print(1)', [""Enabled""] = true, [""Order""] = -1.5e1 },
				[""n""] = 2;
			},
		},
	},
}
TellMeWhenDB_Version = 3
";

        private static string Write(string text)
        {
            // GetTempFileName already creates an empty file, and WriteAllText then overwrites it
            // with the given text.
            string path = Path.GetTempFileName();
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void LoadsAPlainFileOrASnippetOfTellMeWhen()
        {
            string plain = Write("function SpellSelector() end");
            string tmw = Write(Tmw);
            string origin;

            // A file that is not a TellMeWhen table comes back unchanged, and the origin stays
            // null even though no snippet name was given.
            Assert.Equal("function SpellSelector() end", RuntimeSource.Load(plain, null, out origin));
            Assert.Null(origin);
            // A blank name still yields bdps, the only snippet that the next test does not reject
            // as processed or as lacking SpellSelector. The escaped \n, \\ and \" in the Lua
            // string come back as a newline, a backslash and a quote.
            Assert.Equal("function SpellSelector()\n  return 'a\\b'\nend -- \"x\"", RuntimeSource.Load(tmw, " ", out origin));
            Assert.Equal("сниппет «bdps» из " + tmw, origin);
            File.Delete(plain);
            File.Delete(tmw);
        }

        [Fact]
        public void RefusesMissingProcessedAndForeignSnippets()
        {
            string tmw = Write(Tmw);
            string origin;
            var missing = Assert.Throws<InvalidDataException>(() => RuntimeSource.Load(tmw, "nope", out origin));
            // The error for an unknown name lists every snippet found, global and profile alike,
            // in file order.
            Assert.Contains("Найдены: «bdps», «done», «other».", missing.Message);
            Assert.Contains("уже обработан", Assert.Throws<InvalidDataException>(() => RuntimeSource.Load(tmw, "done", out origin)).Message);
            Assert.Contains("нет функции SpellSelector", Assert.Throws<InvalidDataException>(() => RuntimeSource.Load(tmw, "other", out origin)).Message);
            File.Delete(tmw);

            string empty = Write("TellMeWhenDB = { }");
            Assert.Contains("Сниппетов в файле нет.", Assert.Throws<InvalidDataException>(() => RuntimeSource.Load(empty, "bdps", out origin)).Message);
            // The missing separator between 1 and 2 makes parsing fail, and the error must cite
            // the line where it happened.
            File.WriteAllText(empty, "TellMeWhenDB = { [\"global\"] = { 1 2 } }");
            Assert.Contains("строка 1", Assert.Throws<InvalidDataException>(() => RuntimeSource.Load(empty, "bdps", out origin)).Message);
            File.Delete(empty);
        }
    }

    public class ProtocolTests
    {
        [Fact]
        public void FrameRoundTripsAndABrokenByteIsReported()
        {
            var f = new PixelFrame { Counter = 1, TargetCode = 200, SpellCode = 5, SpecialCode = 9 };
            byte[] rgb = PixelProtocol.Encode(f);
            // For these fields the second byte works out to 42 ^ 200 ^ 9 = 235. The remaining four
            // bytes carry Counter, TargetCode, SpellCode and SpecialCode in that order.
            Assert.Equal(new byte[] { 46, 42 ^ 200 ^ 9, 1, 200, 5, 9 }, rgb);

            PixelFrame back;
            Assert.Equal(FrameStatus.Ok, PixelProtocol.TryDecode(rgb, out back));
            Assert.Equal(f, back);
            // Flipping bit 0x10 in each of the six bytes, including the counter and spell bytes,
            // must be reported as CrcError.
            for (int i = 0; i < 6; i++)
            {
                byte[] bad = (byte[])rgb.Clone();
                bad[i] ^= 0x10;
                Assert.Equal(FrameStatus.CrcError, PixelProtocol.TryDecode(bad, out back));
            }
            // A buffer whose length is not six bytes is rejected with an exception rather than a
            // status.
            Assert.Throws<ArgumentException>(() => PixelProtocol.TryDecode(new byte[5], out back));
        }

        [Fact]
        public void CornerIsParsedAndSampledAtItsEdge()
        {
            int x0, x1;
            PixelLayout.SampleX(PixelLayout.Parse("topleft"), 1920, out x0, out x1);
            // On a 1920-pixel-wide screen, the topleft corner samples columns 1 to 4.
            Assert.Equal(new[] { 1, 4 }, new[] { x0, x1 });
            PixelLayout.SampleX(PixelLayout.Parse(null), 1920, out x0, out x1);
            // A null name parses to a corner sampled at 1915 to 1918, which is 1920 − 5 to 1920 −
            // 2.
            Assert.Equal(new[] { 1915, 1918 }, new[] { x0, x1 });
        }

        [Fact]
        public void HotkeysWalkKeysThenModifiersAndRefuseCodesOutOfRange()
        {
            Assert.Equal("CTRL-F2", HotkeyMap.Resolve(1).WowName);
            // Codes 1 to 20 walk through the 20 keys under CTRL, and code 21 starts the same keys
            // again under SHIFT.
            Assert.Equal("CTRL-0", HotkeyMap.Resolve(20).WowName);
            Assert.Equal("SHIFT-F2", HotkeyMap.Resolve(21).WowName);
            Hotkey last = HotkeyMap.Resolve(120);
            Assert.Equal(KeyModifiers.Shift | KeyModifiers.Alt, last.Modifiers);
            Assert.Equal("ALT-SHIFT-0", last.WowName);

            Hotkey num = HotkeyMap.Resolve(15 + 18 + 20 + 1, letters: true, numpad: true);
            Assert.Equal("NUM0", num.Key);
            Assert.Equal("SHIFT-NUMPAD0", num.WowName);
            // 318 = 6 × 53 and 120 = 6 × 20, so each setting repeats one key list across six
            // modifier groups.
            Assert.Equal(318, HotkeyMap.Capacity(true, true));
            Assert.Equal(120, HotkeyMap.Capacity(false, false, false));

            // Codes are 1-based, so 0 and anything above the default capacity of 120 throw.
            Assert.Throws<ArgumentOutOfRangeException>(() => HotkeyMap.Resolve(0));
            Assert.Throws<ArgumentOutOfRangeException>(() => HotkeyMap.Resolve(121));
        }
    }
}
