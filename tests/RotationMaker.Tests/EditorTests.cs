/*
 * Drives MainForm in-process, opening a saved profile to check its tree and the Lua shown for the
 * selection. It also builds a profile through the form's buttons and checks what is saved and
 * loaded back. Controls are found by type, and buttons by caption, through the recursive All
 * helper.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DalviDex.Core.Conditions;
using DalviDex.Core.Model;
using DalviDex.Core.Serialization;
using DalviDex.Editor;
using Xunit;

namespace RotationMaker.Tests
{
    public class EditorTests
    {
        /// <summary>The controls of a form, nested ones included.</summary>
        private static T[] All<T>(Control c) where T : Control =>
            c.Controls.Cast<Control>().SelectMany(x => All<T>(x).Concat(x is T t ? new[] { t } : new T[0])).ToArray();

        [Fact]
        public void OpensAProfileAndShowsItsBlocksAndTheSelectedBlocksLua()
        {
            var root = new RootNode();
            var block = new ContainerNode();
            var broken = new ContainerNode();
            root.Children.Add(block);
            root.Children.Add(broken);
            block.Condition.Items.Add(new Comparison { Left = new ComboPointsArg(), Operator = ">=", Right = new ConstantArg { Value = 5 } });
            broken.Condition.Items.Add(new Comparison { Left = new UiErrorsArg { ErrorId = 9 } });
            string path = Path.GetTempFileName();
            ProfileSerializer.Save(root, path);

            using (var form = new MainForm())
            {
                form.Show();
                form.OpenFile(path);
                TreeView tree = All<TreeView>(form).Single();
                // The code box is the only TextBox placed directly on the form, which tells it
                // apart from any nested text boxes.
                TextBox code = All<TextBox>(form).Single(t => t.Parent == form);
                TreeNode top = tree.Nodes[0];
                Assert.Equal("Профиль", top.Text);
                Assert.Equal(new[] { "Блок", "Блок" }, top.Nodes.Cast<TreeNode>().Select(n => n.Text));
                // A comparison appears as a tree node whose children are its arguments. Nodes[1]
                // under the first condition is therefore the right-hand constant.
                Assert.Equal(new[] { "Серия приемов >=", "Константа" }, new[] { top.Nodes[0].Nodes[0].Text, top.Nodes[0].Nodes[0].Nodes[1].Text });

                tree.SelectedNode = top.Nodes[0].Nodes[0].Nodes[1];
                // Selecting a node inside a block shows that block's condition Lua.
                Assert.Equal("((GetComboPoints(\"player\", \"target\")>=5))", code.Text);
                tree.SelectedNode = top.Nodes[1];
                // The second block holds an unknown UI error id, so generation fails and the code
                // box shows the error message instead of Lua.
                Assert.Equal("Неизвестная ошибка интерфейса: 9", code.Text);
            }
            File.Delete(path);
        }

        [Fact]
        public void BlocksAndConditionsAddedThroughTheFormAreSavedAndLoadBack()
        {
            string path = Path.GetTempFileName();
            using (var form = new MainForm())
            {
                form.Show();
                Func<string, Button> button = text => All<Button>(form).Single(b => b.Text == text);
                ComboBox kinds = All<ComboBox>(form).Single();
                TreeView tree = All<TreeView>(form).Single();

                // The saved result requires each new block to become the selection: the second
                // "Блок" lands inside the first, and both conditions go into that inner block,
                // where "Удалить" removes one of them. After the root is reselected, the third
                // block is added at the top level and deleted again. This leaves one outer block
                // with an empty condition, holding one inner block with a single IsCombatArg
                // condition.
                button("Блок").PerformClick();
                button("Блок").PerformClick();
                kinds.SelectedItem = ArgumentCatalog.All.Single(k => k.Type == typeof(IsCombatArg));
                button("Условие").PerformClick();
                button("Условие").PerformClick();
                button("Удалить").PerformClick();
                tree.SelectedNode = tree.Nodes[0];
                button("Блок").PerformClick();
                button("Удалить").PerformClick();
                form.SaveFile(path);
            }

            RootNode back = ProfileSerializer.Load(path);
            File.Delete(path);
            var outer = (ContainerNode)Assert.Single(back.Children);
            Node inner = Assert.Single(outer.Children);
            Assert.Empty(outer.Condition.Items);
            Assert.IsType<IsCombatArg>(((Comparison)Assert.Single(inner.Condition.Items)).Left);
        }
    }
}
