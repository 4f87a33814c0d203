/*
 * Holds one observable string Key, starting empty, with change notification.
 */
namespace Recap.Observables
{
    public class DisplayLayoutObservable : ObservableObject
    {
        private string _key = "";
        public string Key { get { return _key; } set { Set(ref _key, value).RaiseIfChanged(); } }
    }
}
