using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq.Expressions;
using System.Reflection;

namespace MvvmFoundation.Wpf
{
    /// <summary>
    /// The base class for "ViewModels".  I.e classes that can provide
    /// data and commands specifically formatted for data binding.  
    /// 
    /// ObservableObject provides support for property change
    /// notifications.   
    /// 
    /// This class is abstract to prevent premature specialization.
    /// This class is deliberately simple.  There are other more specialized
    /// versions of ObservableObject that also implement other common
    /// interfaces.  Please see GalaSoft.MVVMLight.ViewModelBase.
    /// </summary>
    public abstract class ObservableObject : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised when a property on this object has a new value.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises this object's PropertyChanged event.
        /// </summary>
        /// <param name="propertyName">The property that has a new value.</param>
        protected void RaisePropertyChanged(string propertyName)
        {
            // Only runs in DEBUG builds because of the Conditional attribute. A mistyped name
            // fails here instead of silently never updating the binding.
            this.VerifyPropertyName(propertyName);

            // Copying the delegate to a local first means a handler removed on another thread
            // between the null check and the call cannot cause a NullReferenceException.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                var e = new PropertyChangedEventArgs(propertyName);
                handler(this, e);
            }
        }

        /// <summary>
        /// Warns developers if this object does not have
        /// a public property with the specified name. Calls to this 
        /// method are removed in a Release build.
        /// </summary>
        [Conditional("DEBUG")]
        [DebuggerStepThrough]
        public void VerifyPropertyName(string propertyName)
        {
            // Verify that the property name matches a real,  
            // public, instance property on this object.
            if (string.IsNullOrEmpty(propertyName))
                return;
           
            // Null or empty names return early above, because an empty name is the standard way to
            // signal that all properties changed.
            if (TypeDescriptor.GetProperties(this)[propertyName] == null)
            {
                string msg = "Invalid property name: " + propertyName;

                // The default is false, so a bad name shows a Debug.Fail dialog; subclasses return
                // true to get an exception, for example in unit tests.
                if (this.ThrowOnInvalidPropertyName)
                    throw new ArgumentException(msg);
                else
                    Debug.Fail(msg);
            }
        }

        /// <summary>
        /// Returns whether an exception is thrown, or if a Debug.Fail() is used
        /// when an invalid property name is passed to the VerifyPropertyName method.
        /// The default value is false, but subclasses used by unit tests might
        /// override this property's getter to return true.
        /// </summary>
        protected virtual bool ThrowOnInvalidPropertyName { get; private set; }
    }
}
