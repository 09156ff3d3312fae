/*
 * Base for view models: each instance gets its own error log, and derived classes raise
 * PropertyChanged through OnPropertyChanged so that bound views refresh.
 */
using System.ComponentModel;
using System.Windows;

namespace LogViewer.Models
{
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        protected Lansano.Library.Component.ErrorLog.IErrorLog ErrorLog { get; private set; }

        //constructor
        public ViewModelBase()
        {
            this.ErrorLog = new Lansano.Library.Component.ErrorLog.ErrorLog();
        }

        //event handler
        public event PropertyChangedEventHandler PropertyChanged;

        //property changed
        protected void OnPropertyChanged(string propertyName)
        {
            // The local copy keeps the null check and the call on the same delegate.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
