/// <summary>
/// Holds the server connection details and the version, maintenance and locale settings as public
/// fields.
/// </summary>
public class Configs {
    public string serverKey;
    public string scheme;
    public string host;
    public int port;

    public int untilMaintain;
    public int forceVersion, noticeVersion;
    public string timezone, location;
}
