using System.Collections.Concurrent;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace NR1.Core.ViewModels
{
    /// <summary>
    /// Base for bindable classes: property values are kept by property name, and setting a new
    /// value raises PropertyChanged for that name.
    /// </summary>
    public abstract class PropertyChangedNotification : INotifyPropertyChanged
    {
        // Values are set from the game's background task as well as the UI thread.
        private readonly ConcurrentDictionary<string, object> _values = new ConcurrentDictionary<string, object>();

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// A property that was never set reads as default(T).
        /// </summary>
        protected T GetValue<T>([CallerMemberName] string propertyName = null)
        {
            return _values.TryGetValue(propertyName, out var value) ? (T)value : default(T);
        }

        protected void SetValue<T>(T value, [CallerMemberName] string propertyName = null)
        {
            if (_values.TryGetValue(propertyName, out var old) && Equals(old, value))
            {
                return;
            }

            _values[propertyName] = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
