/*
 * Base of the view models: property change notification for bindings, and messages to the rest of
 * the tool through the in-process Messenger. SendMessage delivers before it returns; PostMessage
 * delivers on a pool thread and returns at once.
 */
namespace CALTETIX.ProgramUpdate.Tool.ViewModel
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using Model.Message;

    public abstract class BaseViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// How long a posted message may take to reach its subscribers, in milliseconds.
        /// </summary>
        private const int POST_MESSAGE_TIMEOUT = 10000;

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Stores the value and raises a change notification only when it differs.
        /// </summary>
        protected bool Set<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }
            field = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        public void RaisePropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void SendMessage(string topic, IMessage message)
        {
            Messenger.Publish(topic, message);
        }

        public void PostMessage(string topic, IMessage message)
        {
            _ = Messenger.PublishAsync(topic, message, POST_MESSAGE_TIMEOUT);
        }
    }
}
