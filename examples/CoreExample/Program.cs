using System;
using System.IO;
using DalviDex.Core.Conditions;
using DalviDex.Core.Generation;
using DalviDex.Core.Model;
using DalviDex.Core.Protocol;
using DalviDex.Core.Serialization;
using DalviDex.Core.Spells;

namespace CoreExample
{
    /// <summary>Пример вызова библиотеки DalviDex.Core: условия, профиль, заклинания, рантайм, протокол.</summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            // args[0] is the spell XML file used by both ReadClients and Load.
            if (args.Length < 1)
            {
                Console.WriteLine("Использование: CoreExample.exe <файл заклинаний.xml>");
                return 1;
            }

            // Профиль: блок с условием «в бою и здоровье цели ниже 35% или комбо-очков не меньше 5».
            var root = new RootNode();
            var block = new ContainerNode();
            root.Children.Add(block);
            var or = new ConditionGroup { Operator = "or" };
            or.Items.Add(new Comparison { Left = new UnitPowerArg { Unit = "target" }, Operator = "<", Right = new ConstantArg { Value = 35 } });
            or.Items.Add(new Comparison { Left = new ComboPointsArg(), Operator = ">=", Right = new ConstantArg { Value = 5 } });
            // IsCombatArg is boolean, so this comparison needs only Left.
            block.Condition.Items.Add(new Comparison { Left = new IsCombatArg() });
            block.Condition.Items.Add(or);
            string lua = block.Condition.GetCode(new GenContext());
            Console.WriteLine("Lua условия блока: " + lua);

            // A fixed name in the temp folder, overwritten on every run.
            string path = Path.Combine(Path.GetTempPath(), "rotation-maker-example.json");
            ProfileSerializer.Save(root, path);
            RootNode loaded = ProfileSerializer.Load(path);
            // Both strings come from a fresh GenContext, so an equal result means the save and
            // load round trip kept the condition.
            Console.WriteLine("Профиль сохранён и загружен: " + path + ", блоков " + loaded.Children.Count
                + ", Lua совпадает: " + (loaded.Children[0].Condition.GetCode(new GenContext()) == lua));

            foreach (ClientInfo c in SpellDatabase.ReadClients(args[0]))
                Console.WriteLine("Клиент " + c.Id + " (" + c.Name + ")" + (c.Inherits != null ? ", наследует " + c.Inherits : ""));
            SpellDatabase db = SpellDatabase.Load(args[0], "wotlk");
            Console.WriteLine("Заклинаний для wotlk: " + db.Count);
            foreach (SpellInfo s in db.Search("стрел"))
                Console.WriteLine("  поиск «стрел»: " + s.Id + " " + s.Name);
            // GetById can return null; the ?. then makes the check print False instead of
            // throwing.
            Console.WriteLine("  133 с иконкой: " + !string.IsNullOrEmpty(db.GetById(133)?.ImageBase64));

            // Hand-written fragments: the selector returns 133 when the block condition holds,
            // otherwise 0.
            string runtime = RuntimeLua.RenderNative(new GenerationResult
            {
                SpellSelectorBody = "    if " + lua + " then return 133 end\n    return 0\n",
                UserCode = "-- код пользователя",
                FocusUnitsLua = "\"focus\",",
                BindingPairsLua = "[133] = 1,",
                BindingMacroListLua = "\"/startattack\",",
            }, new RuntimeSettings { SlashCommand = "/rm" }, client335: true);
            Console.WriteLine("Рантайм (" + runtime.Length + " символов):");
            Console.WriteLine(runtime);

            Hotkey key = HotkeyMap.Resolve(21);
            Console.WriteLine("Код 21 -> " + key.WowName);
            byte[] rgb = PixelProtocol.Encode(new PixelFrame { Counter = 1, TargetCode = 2, SpellCode = 21, SpecialCode = 0 });
            PixelFrame back;
            FrameStatus status = PixelProtocol.TryDecode(rgb, out back);
            Console.WriteLine("Кадр " + BitConverter.ToString(rgb) + " -> " + status + ", заклинание " + back.SpellCode);
            // Flips the low bit of byte 4 so the second decode sees a damaged frame. This needs
            // Encode to return at least five bytes.
            rgb[4] ^= 1;
            Console.WriteLine("Испорченный кадр -> " + PixelProtocol.TryDecode(rgb, out back));
            return 0;
        }
    }
}
