// Stand-in for Xam.Plugins.Messaging (package Xam.Plugins.Messaging, not served): an SMS is handed to
// the device stand-in through Sms, which by default prints the number and the text.
using System;

namespace Plugin.Messaging
{
    public interface IMessaging
    {
        ISmsTask SmsMessenger { get; }
    }

    public interface ISmsTask
    {
        bool CanSendSms { get; }

        bool CanSendSmsInBackground { get; }

        /// <summary>Opens the phone's SMS app with the message filled in.</summary>
        void SendSms(string recipient = null, string message = null);

        /// <summary>Sends the message without showing the SMS app.</summary>
        void SendSmsInBackground(string recipient, string message = null);
    }

    public static class CrossMessaging
    {
        /// <summary>The phone's SMS sender: gets the recipient and the text of each message.</summary>
        public static Action<string, string> Sms { get; set; } = (recipient, message) => Console.WriteLine($"[sms] to {recipient}: {message}");

        public static IMessaging Current { get; } = new Messaging();

        private class Messaging : IMessaging, ISmsTask
        {
            public ISmsTask SmsMessenger => this;

            public bool CanSendSms => Sms != null;

            public bool CanSendSmsInBackground => Sms != null;

            public void SendSms(string recipient = null, string message = null)
            {
                Sms(recipient, message);
            }

            public void SendSmsInBackground(string recipient, string message = null)
            {
                Sms(recipient, message);
            }
        }
    }
}
