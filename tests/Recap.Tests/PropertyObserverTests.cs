/*
 * Tests PropertyObserver with a minimal INotifyPropertyChanged source whose properties raise
 * nothing themselves; Raise fires the event by hand. A handler must run once for each raise of its
 * own property and never for other names. No handler may run after UnregisterAllHandlers.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Recap.Observables;
using Xunit;

namespace Recap.Tests
{
    public class PropertyObserverTests
    {
        private class Source : INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;
            public bool IsVisible { get; set; }
            public string Key { get; set; }

            public void Raise(string propertyName)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        [Fact]
        public void CallsTheHandlerOfTheRaisedPropertyUntilUnregistered()
        {
            var source = new Source();
            var calls = new List<string>();
            // A bool property comes wrapped in a Convert to object.
            var observer = new PropertyObserver<Source>(source)
                .RegisterHandler(s => s.IsVisible, s => calls.Add("IsVisible"))
                .RegisterHandler(s => s.Key, s => calls.Add("Key"));
            // Registering handlers alone must not call any of them.
            Assert.Empty(calls);

            source.Raise(nameof(Source.IsVisible));
            source.Raise(nameof(Source.Key));
            // A property name with no registered handler reaches no handler.
            source.Raise("Other");
            observer.UnregisterAllHandlers();
            // This raise comes after unregistering, so it must not add a second "Key".
            source.Raise(nameof(Source.Key));

            Assert.Equal(new[] {"IsVisible", "Key"}, calls);
        }
    }
}
