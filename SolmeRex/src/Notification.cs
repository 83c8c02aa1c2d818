#region


#endregion

namespace SolmeRex
{
    public class Notification
    {
        /// <summary>
        /// Name of the notification.
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// The object that fires the notification.
        /// </summary>
        public object sender { get; set; }

        /// <summary>
        /// Payload of the notification. (A string or an object.)
        /// </summary>
        public object payload { get; set; }

        public Notification(string name, object sender, object payload)
        {
            this.name = name;
            this.sender = sender;
            this.payload = payload;
        }
    }
}
