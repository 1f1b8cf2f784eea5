/*
 * In-process publish/subscribe between the tool's views and view models. Subscribers are kept per
 * topic; Publish calls the subscribers of the topic at the time of the call, in the order they
 * subscribed, on the caller's thread. PublishAsync does the same on a pool thread.
 */
namespace CALTETIX.ProgramUpdate.Tool.Model.Message
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    public static class Messenger
    {
        private static readonly Dictionary<string, List<Action<IMessage>>> _subscribers = new Dictionary<string, List<Action<IMessage>>>();
        private static readonly object _subscribersLock = new object();

        public static void Subscribe(string topic, Action<IMessage> action)
        {
            lock (_subscribersLock)
            {
                if (!_subscribers.TryGetValue(topic, out var actions))
                {
                    actions = new List<Action<IMessage>>();
                    _subscribers[topic] = actions;
                }
                actions.Add(action);
            }
        }

        /// <summary>
        /// Removes one subscription of the action; a delegate made from the same method of the
        /// same object matches.
        /// </summary>
        public static void Unsubscribe(string topic, Action<IMessage> action)
        {
            lock (_subscribersLock)
            {
                if (_subscribers.TryGetValue(topic, out var actions))
                {
                    actions.Remove(action);
                }
            }
        }

        public static void Publish(string topic, IMessage message)
        {
            Action<IMessage>[] actions;
            lock (_subscribersLock)
            {
                if (!_subscribers.TryGetValue(topic, out var list))
                {
                    return;
                }
                // A copy, so a subscriber may subscribe or unsubscribe while being called.
                actions = list.ToArray();
            }
            foreach (var action in actions)
            {
                action(message);
            }
        }

        /// <summary>
        /// Completes with true when every subscriber has been called within the timeout, and with
        /// false when the timeout passed first.
        /// </summary>
        public static async Task<bool> PublishAsync(string topic, IMessage message, int millisecondsTimeout)
        {
            var publish = Task.Run(() => Publish(topic, message));
            return await Task.WhenAny(publish, Task.Delay(millisecondsTimeout)) == publish;
        }
    }
}
