/*
 * Holds the server connection settings, reached through the shared singleton instance.
 */
using UnityEngine;

public class NakamaConfig : Singleton<NakamaConfig>
{
    public string host = "203.0.113.10";
    public string scheme = "http";
    public int port = 7350;
    public string serverKey = "YOUR_SERVER_KEY";
}
