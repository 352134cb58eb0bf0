/*
 * Base class for bindable data: property setters call SetProperty, which stores the value and
 * raises PropertyChanged only when it differs from the old one.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Trough.Custom
{
    /// <summary>
    /// 绑定数据基类
    /// </summary>
    public class InfoNotify : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // An equal value returns false and raises no event, so bindings are not refreshed by a
            // set that changes nothing.
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        protected virtual void OnPropertyChanged(string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
