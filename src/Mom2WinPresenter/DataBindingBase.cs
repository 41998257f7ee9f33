using System.ComponentModel;

namespace Mom2WinPresenter
{
    /// <summary>
    /// Base of all data classes that the views bind to: tells the bindings when a property has changed.
    /// </summary>
    public class DataBindingBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            // The local copy keeps a handler removed on another thread between the check and the
            // call from causing a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
