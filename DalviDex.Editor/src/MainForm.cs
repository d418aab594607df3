using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DalviDex.Core.Conditions;
using DalviDex.Core.Generation;
using DalviDex.Core.Model;
using DalviDex.Core.Serialization;

namespace DalviDex.Editor
{
    /// <summary>Редактор профиля: дерево блоков и условий, свойства выбранного и его Lua.</summary>
    public sealed class MainForm : Form
    {
        private const string Filter = "Профиль Rotation Maker (*.json)|*.json";

        /// <summary>
        /// Keeps the selected node highlighted while the property grid has focus.
        /// </summary>
        private readonly TreeView _tree = new TreeView { Dock = DockStyle.Left, Width = 320, HideSelection = false };
        private readonly PropertyGrid _grid = new PropertyGrid { Dock = DockStyle.Fill };
        private readonly TextBox _code = new TextBox
        {
            Dock = DockStyle.Bottom, Height = 160, Multiline = true, ReadOnly = true,
            ScrollBars = ScrollBars.Both, WordWrap = false, Font = new Font(FontFamily.GenericMonospace, 9f)
        };
        private readonly ComboBox _kinds = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 260 };
        private RootNode _root = new RootNode();

        public MainForm()
        {
            Text = "Rotation Maker";
            Size = new Size(1000, 680);
            StartPosition = FormStartPosition.CenterScreen;

            foreach (ArgumentCatalog.Kind k in ArgumentCatalog.All)
            {
                _kinds.Items.Add(k);
            }
            // Index 0 assumes the catalog is not empty; the tests require more than 40 kinds.
            _kinds.SelectedIndex = 0;

            var bar = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            bar.Controls.Add(MakeButton("Открыть…", OnOpen));
            bar.Controls.Add(MakeButton("Сохранить…", OnSave));
            bar.Controls.Add(MakeButton("Блок", OnAddBlock));
            bar.Controls.Add(_kinds);
            bar.Controls.Add(MakeButton("Условие", OnAddCondition));
            bar.Controls.Add(MakeButton("Удалить", OnDelete));

            // Fill first: docking is laid out from the last control added to the first.
            Controls.Add(_grid);
            Controls.Add(_code);
            Controls.Add(_tree);
            Controls.Add(bar);

            _tree.AfterSelect += (s, e) => ShowSelected();
            // Any edit rebuilds the whole tree, because node text such as a title or an operator
            // may change. The edited object stays selected.
            _grid.PropertyValueChanged += (s, e) => Rebuild(_grid.SelectedObject);
            Rebuild(null);
        }

        private static Button MakeButton(string text, EventHandler click)
        {
            var b = new Button { Text = text, AutoSize = true };
            b.Click += click;
            return b;
        }

        /// <summary>Открывает профиль; предупреждения загрузки показываются пользователю.</summary>
        public void OpenFile(string path)
        {
            // If Load throws, _root keeps the old profile and OnOpen reports the message.
            // LastWarnings is static, so it is read straight after this Load.
            _root = ProfileSerializer.Load(path);
            Rebuild(null);
            if (ProfileSerializer.LastWarnings.Count > 0)
            {
                MessageBox.Show(this, string.Join("\n", ProfileSerializer.LastWarnings), "Rotation Maker");
            }
        }

        public void SaveFile(string path) => ProfileSerializer.Save(_root, path);

        private void OnOpen(object sender, EventArgs e)
        {
            using (var d = new OpenFileDialog { Filter = Filter })
            {
                if (d.ShowDialog(this) != DialogResult.OK) return;
                try
                {
                    OpenFile(d.FileName);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, "Не удалось открыть профиль: " + ex.Message, "Rotation Maker");
                }
            }
        }

        private void OnSave(object sender, EventArgs e)
        {
            using (var d = new SaveFileDialog { Filter = Filter })
            {
                if (d.ShowDialog(this) == DialogResult.OK) SaveFile(d.FileName);
            }
        }

        private void OnAddBlock(object sender, EventArgs e)
        {
            // The block goes into the nearest container at or above the selection, or into the
            // root when none is found.
            var block = new ContainerNode();
            (Selected<ContainerNode>() ?? _root).Children.Add(block);
            Rebuild(block);
        }

        private void OnAddCondition(object sender, EventArgs e)
        {
            // The nearest group or block above the selection takes the new comparison.
            ConditionGroup group = null;
            for (TreeNode t = _tree.SelectedNode; t != null && group == null; t = t.Parent)
            {
                // Climbing from an argument reaches its comparison, then the group holding it. A
                // block node gives its own Condition.
                group = t.Tag as ConditionGroup ?? (t.Tag as Node)?.Condition;
            }
            // Nothing selected, or no group above the selection: no-op.
            if (group == null) return;
            // Only Left comes from the chosen kind; Right keeps the Comparison's own default.
            var c = new Comparison { Left = ((ArgumentCatalog.Kind)_kinds.SelectedItem).Create() };
            group.Items.Add(c);
            Rebuild(c);
        }

        private void OnDelete(object sender, EventArgs e)
        {
            // The root cannot be removed, nor an argument apart from its comparison.
            TreeNode sel = _tree.SelectedNode;
            // Only the root has no Parent.
            if (sel?.Tag is Node n && n.Parent != null)
            {
                n.Parent.Children.Remove(n);
            }
            else if (sel?.Tag is ConditionItem item)
            {
                item.Parent.Items.Remove(item);
            }
            else
            {
                return;
            }
            // sel.Parent exists here because the root was refused above. The parent's object is
            // selected next.
            Rebuild(sel.Parent.Tag);
        }

        /// <summary>The nearest object of type T at or above the selected tree node.</summary>
        private T Selected<T>() where T : class
        {
            for (TreeNode t = _tree.SelectedNode; t != null; t = t.Parent)
            {
                if (t.Tag is T x) return x;
            }
            return null;
        }

        private void ShowSelected()
        {
            // The grid edits whatever the node holds: a block, a group, a comparison or an
            // argument.
            _grid.SelectedObject = _tree.SelectedNode?.Tag;
            Node block = Selected<Node>();
            try
            {
                // Shows the Lua for the whole enclosing block, not only the selected item. GetCode
                // can throw on an unknown choice, and the message is shown in its place.
                _code.Text = block == null ? "" : block.Condition.GetCode(new GenContext());
            }
            catch (Exception ex)
            {
                _code.Text = ex.Message;
            }
        }

        /// <summary>Перестраивает дерево и выбирает узел объекта select (иначе корень).</summary>
        private void Rebuild(object select)
        {
            _tree.BeginUpdate();
            _tree.Nodes.Clear();
            _tree.Nodes.Add(BlockNode(_root));
            _tree.ExpandAll();
            _tree.EndUpdate();
            // Find matches by reference, so an object that is no longer in the tree falls back to
            // the root.
            _tree.SelectedNode = Find(_tree.Nodes[0], select) ?? _tree.Nodes[0];
            ShowSelected();
        }

        private static TreeNode Find(TreeNode t, object tag)
        {
            if (t.Tag == tag) return t;
            foreach (TreeNode c in t.Nodes)
            {
                TreeNode f = Find(c, tag);
                if (f != null) return f;
            }
            return null;
        }

        private static TreeNode BlockNode(Node n)
        {
            // A block's conditions are listed before its child blocks.
            var t = new TreeNode(n.Title) { Tag = n };
            AddItems(t, n.Condition.Items);
            if (n is ContainerNode c)
            {
                foreach (Node child in c.Children)
                {
                    t.Nodes.Add(BlockNode(child));
                }
            }
            return t;
        }

        private static void AddItems(TreeNode t, IEnumerable<ConditionItem> items)
        {
            foreach (ConditionItem item in items)
            {
                if (item is ConditionGroup g)
                {
                    var gn = new TreeNode(g.Operator) { Tag = g };
                    AddItems(gn, g.Items);
                    t.Nodes.Add(gn);
                }
                else if (item is Comparison c)
                {
                    // A boolean Left is tested against TRUE/FALSE, so that is its operator.
                    var cn = new TreeNode(c.Left.DisplayName + " " + (c.IsBooleanLeft ? c.BoolOperator : c.Operator)) { Tag = c };
                    // Both arguments get their own child node so each can be selected and edited
                    // in the grid. Right is listed even for a boolean Left.
                    cn.Nodes.Add(new TreeNode(c.Left.DisplayName) { Tag = c.Left });
                    cn.Nodes.Add(new TreeNode(c.Right.DisplayName) { Tag = c.Right });
                    t.Nodes.Add(cn);
                }
            }
        }
    }
}
