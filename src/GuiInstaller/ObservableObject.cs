/*
 * Base for bindable view models: a setter calls RaisePropertyChangedEvent, and CallerMemberName
 * supplies the property name when none is passed.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace GuiInstaller
{
    public abstract class ObservableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        protected void RaisePropertyChangedEvent([CallerMemberName]string caller = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(caller));
        }
    }
}
