using System.Collections.ObjectModel;
using System.Collections.Specialized;
using DalviDex.Core.Conditions;

namespace DalviDex.Core.Model
{
    /// <summary>Блок профиля со своим условием.</summary>
    public abstract class Node
    {
        public ConditionGroup Condition { get; set; } = new ConditionGroup();

        /// <summary>
        /// Neither is saved: the serializer skips both by name, and FixParents rebuilds Parent.
        /// </summary>
        public ContainerNode Parent { get; internal set; }
        public abstract string Title { get; }
    }

    /// <summary>Блок с вложенными блоками.</summary>
    public class ContainerNode : Node
    {
        public ObservableCollection<Node> Children { get; } = new ObservableCollection<Node>();

        public override string Title => "Блок";

        public ContainerNode()
        {
            Children.CollectionChanged += OnChildrenChanged;
        }

        private void OnChildrenChanged(object s, NotifyCollectionChangedEventArgs e)
        {
            // As in ConditionGroup: only a link that still points here is cleared.
            if (e.OldItems != null)
            {
                foreach (Node x in e.OldItems)
                {
                    if (x.Parent == this)
                    {
                        x.Parent = null;
                    }
                }
            }
            if (e.NewItems != null)
            {
                foreach (Node x in e.NewItems)
                {
                    x.Parent = this;
                }
            }
        }

        /// <summary>Восстанавливает ссылки на родителей у всех блоков и условий дерева.</summary>
        internal void FixParents()
        {
            Condition.FixParents();
            foreach (Node x in Children)
            {
                x.Parent = this;
                ContainerNode c = x as ContainerNode;
                if (c != null)
                {
                    c.FixParents();
                }
            }
        }
    }

    /// <summary>Корень профиля.</summary>
    public sealed class RootNode : ContainerNode
    {
        public override string Title => "Профиль";
    }
}
