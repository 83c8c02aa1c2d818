/*
 * Process-wide publish/subscribe hub keyed by notification name. Subscribers register a host
 * object and a NotificationReceiver. Firing a notification first prunes entries whose Exists is
 * false, then splits the rest by RequiresCertainThread and runs each group on a new thread. The
 * caller waits only for the group that doesn't require a certain thread. A lock on the subscriber
 * dictionary guards subscribing, unsubscribing and the pruning step.
 */
using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace SolmeRex
{
    public class NotificationCenter
    {
        private static NotificationCenter _instance;

        /// <summary>
        /// Created on first read and reused afterwards.
        /// </summary>
        public static NotificationCenter Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new NotificationCenter();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Maps a notification name to its subscribers in subscription order; the lists are changed
        /// only under a lock on this dictionary.
        /// </summary>
        private Dictionary<string, List<NotificationSubscriber>> _subscribers = new Dictionary<string, List<NotificationSubscriber>>();

        private Dictionary<string, object> _hijackers = new Dictionary<string, object>();

        /// <summary>
        /// Nothing filters duplicates: the same host subscribing twice to one name adds two
        /// entries, and both are invoked.
        /// </summary>
        public void SubscribeToNotification(string notificationName, object subscribingClass, NotificationReceiver method)
        {
            var subscriber = new NotificationSubscriber(subscribingClass, method);

            lock (_subscribers)
            {
                if (_subscribers.ContainsKey(notificationName))
                {
                    _subscribers[notificationName].Add(subscriber);
                }
                else
                {
                    _subscribers.Add(notificationName, new List<NotificationSubscriber>() { subscriber });
                }
            }
        }

        /// <summary>
        /// Removes every entry under the name whose HostObject == the given host; an unknown name
        /// does nothing.
        /// </summary>
        public void UnsubscribeFromNotification(object subscribingClass, string notificationName)
        {
            lock (_subscribers)
            {
                if (_subscribers.ContainsKey(notificationName))
                {
                    _subscribers[notificationName].RemoveAll(x => x.HostObject == subscribingClass);
                }
            }
        }

        /// <summary>
        /// Dictionary.Add throws when the name already has a hijacker, so each name holds at most
        /// one.
        /// </summary>
        public void HijackNotifications(object subscribingClass, string notificationName)
        {
            _hijackers.Add(notificationName, subscribingClass);
        }

        /// <summary>
        /// Removes only the first name found for this host. Returning right after Remove also keeps
        /// the foreach from going on over a changed key collection, which would throw.
        /// </summary>
        public void RemoveHijack(object subscribingClass)
        {
            foreach (var key in _hijackers.Keys)
            {
                if (_hijackers[key] == subscribingClass)
                {
                    _hijackers.Remove(key);

                    return;
                }
            }
        }

        public void FireNotification(object sender, string notificationName, object payload = null)
        {
            // A name with no list returns without building a notification; a name whose list is
            // empty still starts both threads, each with nothing to invoke.
            if (_subscribers.ContainsKey(notificationName))
            {
                var notification = new Notification(notificationName, sender, payload);

                List<NotificationSubscriber> subscribersOnMainThread, subscribersOnThreadPool;
                lock (_subscribers)
                {
                    // Remove children that have been GC'd
                    var deadChildren = _subscribers[notificationName].Where(x => !x.Exists).ToList();

                    foreach (var child in deadChildren)
                    {
                        // Lock required as it will remove children while iterating through at times;
                        // especially if an event is being added while an event is being fired or vice-versa.
                        lock (_subscribers)
                        {
                            _subscribers[notificationName].Remove(child);
                        }
                    }

                    // Select those that must be invoked from the GUI thread.
                    subscribersOnMainThread = _subscribers[notificationName].Where(x => x.RequiresCertainThread).ToList();

                    // And select those that don't
                    subscribersOnThreadPool = _subscribers[notificationName].Except(subscribersOnMainThread).ToList();
                }

                // A fresh pair of threads for each notification. Each thread gets a copy of its
                // list made under the lock, so subscription changes after this point don't affect
                // this dispatch.
                var mainThreadInvoker = new Thread(InvokeThread);
                var otherThreadInvoker = new Thread(InvokeThread);

                otherThreadInvoker.Start(new Tuple<Notification, List<NotificationSubscriber>>(notification, subscribersOnThreadPool));
                mainThreadInvoker.Start(new Tuple<Notification, List<NotificationSubscriber>>(notification, subscribersOnMainThread));

                // Only the group that doesn't require a certain thread is joined, so
                // FireNotification can return while the other group's handlers are still running.
                otherThreadInvoker.Join();
            }
        }

        /// <summary>
        /// Thread entry point: unpacks the notification and its subscriber list and invokes each
        /// subscriber in order; any other argument type is ignored.
        /// </summary>
        public void InvokeThread(object subscriberListAndNotification)
        {
            if (subscriberListAndNotification is Tuple<Notification, List<NotificationSubscriber>>)
            {
                var args = subscriberListAndNotification as Tuple<Notification, List<NotificationSubscriber>>;

                foreach (var target in args.Item2)
                {
                    target.InvokeNotification(args.Item1);
                }
            }
        }

    }
}
