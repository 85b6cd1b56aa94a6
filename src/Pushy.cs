using System;
using Newtonsoft.Json;
using UnityEngine;

[Serializable]
public class PushMessage<T>
{
    // Target individual or topic
    public string to;

    // Used for custom and built-in notification types
    public Notification notification;

    // Used only for custom notifications
    public T data;

    public string ToJson()
    {
        return JsonConvert.SerializeObject(this);
    }
}

[Serializable]
public class MatchRequest
{
    public string body; // push notification
    public string title; // push notification
    public string type; // notification
    public uint friendlySecret; // match

    public string userid;
    public string displayname;

    public string board;
}

[Serializable]
public class Notification
{
    /// Notification body
    public string body;

    /// Notification title (Android only, defaults to app name if omitted)
    public string title;
}
