using System;
using System.ComponentModel;

namespace SolmeRex
{
    /// <summary>
    /// One receiver of a notification. The host is held weakly, so a subscription doesn't keep
    /// it alive; a host that is an ISynchronizeInvoke (a Form) gets its notifications on its own
    /// thread.
    /// </summary>
    public class NotificationSubscriber
    {
        private readonly WeakReference _hostObject;
        private readonly NotificationReceiver _receiver;

        public NotificationSubscriber(object hostObject, NotificationReceiver receiver)
        {
            _hostObject = new WeakReference(hostObject);
            _receiver = receiver;
        }

        public object HostObject
        {
            get { return _hostObject.Target; }
        }

        public bool Exists
        {
            get { return _hostObject.IsAlive; }
        }

        public bool RequiresCertainThread
        {
            get { return HostObject is ISynchronizeInvoke; }
        }

        public void InvokeNotification(Notification notification)
        {
            var host = HostObject as ISynchronizeInvoke;
            if (host == null || !host.InvokeRequired)
            {
                _receiver(notification);
                return;
            }

            // As in Action.RaiseEventOnUIThread, a host that can no longer take it is skipped.
            try
            {
                host.BeginInvoke(_receiver, new object[] { notification });
            }
            catch
            {
            }
        }
    }
}
