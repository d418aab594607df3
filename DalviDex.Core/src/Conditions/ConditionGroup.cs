/*
 * Holds an ordered, nestable list of conditions joined by one "and"/"or" operator and renders them
 * as a single parenthesized Lua expression. Every change to Items sets Parent on added entries and
 * clears it on removed ones. It then recomputes the first/last flags for all entries and raises
 * HasOperator. FixParents walks the tree to restore Parent links, which are not stored in JSON.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using DalviDex.Core.Generation;
using Newtonsoft.Json;

namespace DalviDex.Core.Conditions
{
    /// <summary>Группа условий с логическим оператором между пунктами и скобками.</summary>
    public sealed class ConditionGroup : ConditionItem
    {
        public static readonly string[] Operators = { "and", "or" };

        private string _operator = "and";
        public string Operator { get => _operator; set => Set(ref _operator, value); }
        public ObservableCollection<ConditionItem> Items { get; } = new ObservableCollection<ConditionItem>();

        public ConditionGroup()
        {
            Items.CollectionChanged += OnItemsChanged;
        }

        private void OnItemsChanged(object s, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (ConditionItem x in e.OldItems)
                {
                    // An item is detached only if it still points at this group, so an item
                    // already moved to another group keeps its new parent.
                    if (x.Parent == this)
                    {
                        x.Parent = null;
                    }
                }
            }
            if (e.NewItems != null)
            {
                foreach (ConditionItem x in e.NewItems)
                {
                    x.Parent = this;
                }
            }
            // Adding or removing at either end changes which items are first and last, so every
            // position is recalculated.
            UpdatePositions();
            // Оператор показывается только там, где в группе больше одного пункта:
            Raise("HasOperator");
        }

        /// <summary>Признак, выводится ли оператор между пунктами.</summary>
        [JsonIgnore]
        public bool HasOperator => Items.Count > 1;

        private void UpdatePositions()
        {
            for (int i = 0; i < Items.Count; i++)
            {
                Items[i].SetPosition(i == 0, i == Items.Count - 1);
            }
        }

        /// <summary>Восстанавливает ссылки на родительские группы у всех вложенных условий.</summary>
        internal void FixParents()
        {
            foreach (ConditionItem x in Items)
            {
                x.Parent = this;
                ConditionGroup g = x as ConditionGroup;
                if (g != null)
                {
                    g.FixParents();
                }
            }
        }

        /// <summary>Создаёт lua-код для условия</summary>
        public override string GetCode(GenContext ctx)
        {
            if (Items.Count == 0)
            {
                // An empty group renders as "(true)" rather than "()", which would not be a valid
                // Lua expression.
                return "(true)";
            }
            // Any operator other than "or" is treated as "and"; three items give "(A and B and
            // C)".
            string op = Operator == "or" ? " or " : " and ";
            return "(" + string.Join(op, Items.Select(i => i.GetCode(ctx))) + ")";
        }
    }
}
