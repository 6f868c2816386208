/*
 * Base class for view models that raise notifications before and after a property changes;
 * subclasses call the protected helpers with the property's name.
 */
namespace Elvatec.Deploy.ViewModels
{
    using System.ComponentModel;

    /// <summary>
    /// Raises the change notifications that the bindings listen to.
    /// </summary>
    public class BaseViewModel : INotifyPropertyChanged, INotifyPropertyChanging
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public event PropertyChangingEventHandler PropertyChanging;

        /// <summary>
        /// propertyName must match the property's name exactly for a binding to update. WPF treats
        /// a null or empty name as meaning that every property changed.
        /// </summary>
        protected void NotifyPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        protected void NotifyPropertyChanging(string propertyName)
        {
            if (this.PropertyChanging != null)
            {
                this.PropertyChanging(this, new PropertyChangingEventArgs(propertyName));
            }
        }
    }
}
