using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DalviDex.Core.Model
{
    /// <summary>Основа объектов, которые сообщают об изменении своих свойств.</summary>
    public abstract class ObservableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Stores the value and raises the change only when it differs; returns whether it did.
        /// </summary>
        protected bool Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }
            field = value;
            Raise(name);
            return true;
        }

        protected void Raise(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
