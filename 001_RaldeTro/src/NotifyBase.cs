/*
 * Raises PropertyChanged for a property name, taking the caller's member name when none is passed
 * and doing nothing when no handler is attached.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace RaldeTro
{
    public class NotifyBase : System.ComponentModel.INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public void DoNotify([CallerMemberName]string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
