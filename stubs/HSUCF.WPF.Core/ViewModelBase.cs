// Stand-in for the client's HSUCF.WPF.Core.ViewModelBase: a property store keyed by the
// property name taken from the selector expression, raising PropertyChanged on each set.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;

namespace HSUCF.WPF.Core
{
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public event PropertyChangedEventHandler PropertyChanged;

        protected T GetValue<T>(Expression<Func<T>> selector)
        {
            string name = NameOf(selector);
            lock (values)
            {
                return values.TryGetValue(name, out object value) ? (T)value : default(T);
            }
        }

        protected void SetValue<T>(Expression<Func<T>> selector, T value)
        {
            string name = NameOf(selector);
            lock (values)
            {
                values[name] = value;
            }
            OnPropertyChanged(name);
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private static string NameOf(LambdaExpression selector)
        {
            Expression body = selector.Body;
            if (body is UnaryExpression unary)
            {
                body = unary.Operand;
            }
            return ((MemberExpression)body).Member.Name;
        }
    }
}
