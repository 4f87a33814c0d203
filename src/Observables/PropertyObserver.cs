using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;

namespace Recap.Observables
{
    /// <summary>
    /// Calls a handler with the source each time the source raises PropertyChanged for the
    /// property it was registered for. Registering does not call the handler.
    /// </summary>
    public class PropertyObserver<T> where T : INotifyPropertyChanged
    {
        private readonly T _source;
        private readonly Dictionary<string, Action<T>> _handlers = new Dictionary<string, Action<T>>();

        public PropertyObserver(T source)
        {
            _source = source;
            _source.PropertyChanged += Source_PropertyChanged;
        }

        /// <summary>
        /// A bool or enum property reaches here wrapped in a Convert to object, which is unwrapped
        /// to find the member.
        /// </summary>
        public PropertyObserver<T> RegisterHandler(Expression<Func<T, object>> property, Action<T> handler)
        {
            var body = property.Body is UnaryExpression unary ? unary.Operand : property.Body;
            var name = ((MemberExpression) body).Member.Name;
            lock (_handlers)
            {
                _handlers.TryGetValue(name, out var existing);
                _handlers[name] = existing + handler;
            }
            return this;
        }

        public void UnregisterAllHandlers()
        {
            _source.PropertyChanged -= Source_PropertyChanged;
            lock (_handlers)
            {
                _handlers.Clear();
            }
        }

        private void Source_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Action<T> handler;
            lock (_handlers)
            {
                _handlers.TryGetValue(e.PropertyName, out handler);
            }
            handler?.Invoke(_source);
        }
    }
}
