// Stand-in for LORVIVIO.Editor's NotifyPropertyChangedBase, which cannot be had.
using System.Collections.Generic;
using System.ComponentModel;

namespace LORVIVIO.Editor
{
    public abstract class NotifyPropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Stores the value in the field and raises PropertyChanged when it differs.
        /// </summary>
        protected void SetProperty<T>(ref T field, T value, string name)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return;
            }

            field = value;
            NotifyPropertyChanged(name);
        }

        /// <summary>
        /// Raises PropertyChanged for each of the specified property names.
        /// </summary>
        protected void NotifyPropertyChanged(params string[] names)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler == null)
            {
                return;
            }

            foreach (string name in names)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
