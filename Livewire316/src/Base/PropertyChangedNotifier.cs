/*
 * Base class giving view models INotifyPropertyChanged; RaisePropertyChanged notifies subscribers
 * by property name and does nothing when nobody has subscribed.
 */
using System.ComponentModel;

namespace Livewire316.Base {
    public abstract class PropertyChangedNotifier : INotifyPropertyChanged {
        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(string propertyName) {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
