using DalviDex.Core.Generation;
using DalviDex.Core.Model;
using Newtonsoft.Json;

namespace DalviDex.Core.Conditions
{
    /// <summary>Условие, которое можно включить в группу.</summary>
    public abstract class ConditionItem : ObservableObject
    {
        /// <summary>
        /// Kept only through SetPosition, which the parent group calls whenever its item list
        /// changes.
        /// </summary>
        private bool _isFirst, _isLast;

        /// <summary>Группа, элементом которой является условие.</summary>
        [JsonIgnore]
        public ConditionGroup Parent { get; internal set; }
        /// <summary>Признак, является ли этот элемент первым внутри родительской группы.</summary>
        [JsonIgnore]
        public bool IsFirst => _isFirst;
        /// <summary>Признак, является ли этот элемент последним внутри родительской группы.</summary>
        [JsonIgnore]
        public bool IsLast => _isLast;
        /// <summary>Глубина элемента; фактически, текущий уровень вложенности.</summary>
        [JsonIgnore]
        public int Depth
        {
            get
            {
                int d = 0;
                // Counts enclosing groups: the root group has depth 0 and an item placed directly
                // in it has depth 1. The chain is walked on every read and never cached.
                for (ConditionGroup p = Parent; p != null; p = p.Parent)
                {
                    d++;
                }
                return d;
            }
        }

        /// <summary>
        /// Raises a change only for a flag that actually changed, so reindexing a whole group
        /// notifies just the affected items.
        /// </summary>
        internal void SetPosition(bool first, bool last)
        {
            if (_isFirst != first)
            {
                _isFirst = first;
                Raise("IsFirst");
            }
            if (_isLast != last)
            {
                _isLast = last;
                Raise("IsLast");
            }
        }

        /// <summary>Создаёт lua-код для условия</summary>
        public abstract string GetCode(GenContext ctx);
    }
}
