using System;
using System.Diagnostics;
using System.ComponentModel;

namespace ZALLAFEN.PrivacyFence.Models
{
    public abstract class NotifyPropertyChangedBase : INotifyPropertyChanged
    {
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copying the delegate first means a handler that unsubscribes between the null check and
        /// the call cannot cause a null call. An exception from any handler is discarded, and
        /// handlers after it in the invocation list are not called for that change.
        /// </summary>
        protected virtual void RaisePropertyChanged(string propertyName)
        {
            // copy delegate
            var lPropertyChanged = PropertyChanged;

            // if not null, call back
            if (lPropertyChanged != null)
            {
                try
                {
                    // fire event
                    lPropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
                catch (Exception) { } // cover background threads
            }
        }

        /// <summary>
        /// make sure property name exists
        /// </summary>
        /// <param name="propertyName"></param>
        [Conditional("DEBUG")]
        [DebuggerStepThrough]
        public void VerifyPropertyName(string propertyName)
        {
            // Verify that the property name matches a real,  
            // public, instance property on this object.
            var typInfo = this.GetType();
            // Compiled in only when DEBUG is defined, so calls disappear from release builds. The
            // name match is case-sensitive.
            if (typInfo.GetProperty(propertyName) == null)
            {
                // we have a bug if we fall into this.
                throw new ArgumentException("Property not found", propertyName);
            }
        }

        #endregion
    }
}
