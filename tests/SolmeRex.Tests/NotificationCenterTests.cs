/*
 * Checks that NotificationCenter hands the sender and payload of a fired name to a subscriber's
 * callback, and that unsubscribing by host and name stops delivery.
 */
using System.Collections.Generic;
using SolmeRex;
using Xunit;

namespace SolmeRex.Tests
{
    public class NotificationCenterTests
    {
        [Fact]
        public void SubscriberGetsSenderAndPayloadUntilItUnsubscribes()
        {
            var host = new object();
            var sender = new object();
            var received = new List<Notification>();
            // The host object is the handle later used to unsubscribe; received.Add serves as the
            // callback.
            NotificationCenter.Instance.SubscribeToNotification("tests.fired", host, received.Add);

            NotificationCenter.Instance.FireNotification(sender, "tests.fired", "payload");

            var notification = Assert.Single(received);
            Assert.Same(sender, notification.sender);
            Assert.Equal("payload", notification.payload);

            NotificationCenter.Instance.UnsubscribeFromNotification(host, "tests.fired");
            NotificationCenter.Instance.FireNotification(sender, "tests.fired", "again");

            Assert.Single(received);
        }
    }
}
