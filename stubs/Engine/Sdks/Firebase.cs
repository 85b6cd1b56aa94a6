// Stand-in for Firebase (Firebase.Analytics, Firebase.Messaging). Analytics events are printed and kept
// in FirebaseAnalytics.Events. Messaging raises MessageReceived when the host delivers a push
// (FirebaseMessaging.Deliver) and TokenReceived when it delivers a registration token (DeliverToken).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Firebase.Analytics
{
    public class Parameter
    {
        public string Name { get; }
        public string Value { get; }
        public Parameter(string parameterName, string parameterValue) { Name = parameterName; Value = parameterValue; }
    }

    public static class FirebaseAnalytics
    {
        public static readonly List<string> Events = new List<string>();
        public static void LogEvent(string name, params Parameter[] parameters) =>
            SdkLog.Record(Events, "Firebase", $"Event: {name} {SdkLog.Fields(parameters.Select(p => new KeyValuePair<string, string>(p.Name, p.Value)))}");
    }
}

namespace Firebase.Messaging
{
    public class FirebaseNotification
    {
        public string Title { get; internal set; }
        public string Body { get; internal set; }
    }

    public class FirebaseMessage
    {
        public IDictionary<string, string> Data { get; internal set; }
        public FirebaseNotification Notification { get; internal set; }
    }

    public class MessageReceivedEventArgs : EventArgs
    {
        public FirebaseMessage Message { get; }
        public MessageReceivedEventArgs(FirebaseMessage message) { Message = message; }
    }

    public class TokenReceivedEventArgs : EventArgs
    {
        public string Token { get; }
        public TokenReceivedEventArgs(string token) { Token = token; }
    }

    public static class FirebaseMessaging
    {
        public static event EventHandler<MessageReceivedEventArgs> MessageReceived;
        public static event EventHandler<TokenReceivedEventArgs> TokenReceived;

        /// <summary>The device receives a push: its data, and the notification shown with it (by default the data's title and body).</summary>
        public static void Deliver(IDictionary<string, string> data, string title = null, string body = null)
        {
            data = new Dictionary<string, string>(data);
            var notification = new FirebaseNotification
            {
                Title = title ?? (data.TryGetValue("title", out var t) ? t : null),
                Body = body ?? (data.TryGetValue("body", out var b) ? b : null),
            };
            Console.WriteLine("[Firebase] Push received: " + SdkLog.Fields(data));
            MessageReceived?.Invoke(null, new MessageReceivedEventArgs(new FirebaseMessage { Data = data, Notification = notification }));
        }

        /// <summary>The device is given a registration token.</summary>
        public static void DeliverToken(string token) => TokenReceived?.Invoke(null, new TokenReceivedEventArgs(token));
    }
}
