// Stand-in for Plugin.Messaging (Xam.Plugins.Messaging; the phone's SMS sender): the stand-in
// phone records each message it sends (Sent) and each message it opens in the SMS app (Composed).
using System;
using System.Collections.Generic;

namespace Plugin.Messaging
{
    public interface ISmsTask
    {
        bool CanSendSms { get; }

        bool CanSendSmsInBackground { get; }

        void SendSms(string recipient = null, string message = null);

        void SendSmsInBackground(string recipient, string message = null);
    }

    public interface IMessaging
    {
        ISmsTask SmsMessenger { get; }
    }

    public static class CrossMessaging
    {
        public static IMessaging Current { get; } = new Messaging();

        class Messaging : IMessaging
        {
            public ISmsTask SmsMessenger { get; } = new SmsTask();
        }
    }

    public class SmsTask : ISmsTask
    {
        // Messages the phone sent, in order.
        public static List<(string recipient, string message)> Sent { get; } = new List<(string, string)>();

        // Messages the phone's SMS app was opened with, for the user to send.
        public static List<(string recipient, string message)> Composed { get; } = new List<(string, string)>();

        public bool CanSendSms => true;

        public bool CanSendSmsInBackground => true;

        public void SendSms(string recipient = null, string message = null)
        {
            lock (Composed)
                Composed.Add((recipient, message));
        }

        public void SendSmsInBackground(string recipient, string message = null)
        {
            // The phone's SMS manager refuses a message without a destination address.
            if (string.IsNullOrWhiteSpace(recipient))
                throw new ArgumentException("Invalid destinationAddress", nameof(recipient));
            lock (Sent)
                Sent.Add((recipient, message ?? string.Empty));
        }
    }
}
