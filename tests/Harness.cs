// The tests' player: a fresh start of the host's scenes against a server stand-in, frames run until
// what a player would see holds.
using System.Diagnostics;
using System.Net.Sockets;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A server stand-in process on a free port of this machine.</summary>
public sealed class Server : IDisposable
{
    readonly Process process;
    public string Url { get; }

    public Server(params string[] options)
    {
        var listener = new TcpListener(System.Net.IPAddress.Loopback, 0);
        listener.Start();
        var port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        Url = "http://127.0.0.1:" + port;
        var dll = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../stubs/NakamaServer/bin", Configuration, "net10.0/NakamaServer.dll"));
        var info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = Path.GetDirectoryName(dll) };
        foreach (var a in new[] { dll, "--urls", Url }.Concat(options)) info.ArgumentList.Add(a);
        process = Process.Start(info);
        process.OutputDataReceived += (_, _) => { };
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        var client = new HttpClient();
        for (var i = 0; i < 200; i++)
        {
            try { client.GetAsync(Url + "/healthcheck").Wait(); return; }
            catch (AggregateException) { Thread.Sleep(100); }
        }
        throw new Exception("server stand-in did not start");
    }

    /// <summary>A copy of the server stand-in's data with its config changed by <paramref name="edit"/>.</summary>
    public static string Data(string name, Action<System.Text.Json.Nodes.JsonNode> edit)
    {
        var data = Path.Combine(Path.GetTempPath(), "pool-tests", name);
        var source = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../stubs/NakamaServer/data"));
        foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
        {
            var copy = Path.Combine(data, Path.GetRelativePath(source, file));
            Directory.CreateDirectory(Path.GetDirectoryName(copy));
            File.Copy(file, copy, true);
        }
        var config = System.Text.Json.Nodes.JsonNode.Parse(File.ReadAllText(Path.Combine(source, "config.json")));
        edit(config);
        File.WriteAllText(Path.Combine(data, "config.json"), config.ToJsonString());
        return data;
    }

    static string Configuration => AppContext.BaseDirectory.Contains("/Release/") ? "Release" : "Debug";

    public void Dispose() { try { process.Kill(true); } catch (InvalidOperationException) { } }
}

/// <summary>One server for the tests that need no special server options.</summary>
public sealed class ServerFixture : IDisposable
{
    public Server Server { get; } = new Server();
    public void Dispose() => Server.Dispose();
}

[CollectionDefinition("server")]
public class ServerCollection : ICollectionFixture<ServerFixture> { }

public static class Play
{
    /// <summary>Starts <paramref name="scene"/> as the host does, on a new device with no stored prefs.</summary>
    public static void Start(string scene, string serverUrl, params (string key, string value)[] options)
    {
        Engine.Reset();
        foreach (var f in typeof(GameData).GetFields(BindingFlags.Static | BindingFlags.Public)) f.SetValue(null, null);
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "pool-tests", Guid.NewGuid().ToString("N"));
        PlayerPrefs.Reload();
        SystemInfo.deviceUniqueIdentifier = Guid.NewGuid().ToString("N");
        Scenes.Options = options.ToDictionary(o => o.key, o => o.value);
        Scenes.Options["server"] = serverUrl;
        Scenes.Register();
        Engine.Install();
        Engine.StartScene(scene);
    }

    /// <summary>Runs frames of 20 ms game time until the condition holds; fails once <paramref name="seconds"/> of both real and game time have passed.</summary>
    public static void Until(Func<bool> condition, float seconds = 20, string what = null)
    {
        var clock = Stopwatch.StartNew();
        for (var frames = 0; !Safe(condition); frames++)
        {
            if (clock.Elapsed.TotalSeconds > seconds && frames * 0.02f > seconds) Assert.Fail("timed out waiting for " + (what ?? "the condition"));
            Engine.Frame(0.02f);
            Thread.Sleep(1);
        }
    }

    static bool Safe(Func<bool> condition)
    {
        try { return condition(); }
        catch (NullReferenceException) { return false; }
    }

    /// <summary>Runs <paramref name="seconds"/> of game time.</summary>
    public static void Run(float seconds)
    {
        for (var t = 0f; t < seconds; t += 0.02f) { Engine.Frame(0.02f); Thread.Sleep(1); }
    }

    public static GameObject Find(string path) => Commands.Find(path);
    public static T Get<T>(string path) where T : Component => Find(path)?.GetComponent<T>();
    public static string Text(string path) => Get<TMPro.TMP_Text>(path)?.text;
    public static bool Active(string path) => Find(path)?.activeInHierarchy == true;
    public static void Call(string line) => Commands.Run("call " + line);
    public static void Click(string path) => Commands.Run("click " + path);
    public static string Screen(string path = null) => Commands.Show(path == null ? null : Find(path));
}
