/*
 * Wraps one ConversationItem for the request list. TimeStamp is read straight from the item, and
 * RememberChoice is kept only in this wrapper, with bindings told when it changes.
 */
using System;
using ZALLAFEN.PrivacyFence.Models;

namespace ZALLAFEN.PrivacyFence.TrayIcon.ViewModels
{
    /// <summary>
    /// A pending request in the window's list, with the user's "remember my choice".
    /// </summary>
    public class ConversationItemViewModel : NotifyPropertyChangedBase
    {
        private bool _RememberChoice;

        public ConversationItemViewModel(ConversationItem item)
        {
            Item = item;
        }

        public ConversationItem Item { get; private set; }

        public DateTime TimeStamp
        {
            get { return Item.TimeStamp; }
        }

        public bool RememberChoice
        {
            get
            {
                return _RememberChoice;
            }
            set
            {
                // PropertyChanged is raised only on a real change, so setting the same value again
                // raises nothing.
                if (_RememberChoice != value)
                {
                    _RememberChoice = value;
                    RaisePropertyChanged("RememberChoice");
                }
            }
        }
    }
}
