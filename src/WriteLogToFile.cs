using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Collects every log line of the run: it writes each one to log.txt under the persistent data path
/// (started afresh each run) and keeps the last ones in memory for the support mail. It is placed on
/// an object of the first scene and kept across scenes; _instance is the one that records.
/// </summary>
public class WriteLogToFile : MonoBehaviour
{
    public static WriteLogToFile _instance;

    [SerializeField] private int keptLines = 50;
    private readonly Queue<string> lines = new Queue<string>();
    private string path;

    private void Awake()
    {
        if (_instance != null && _instance != this)
        {
            Destroy(this);
            return;
        }
        _instance = this;
        DontDestroyOnLoad(gameObject);
        path = Path.Combine(Application.persistentDataPath, "log.txt");
        Directory.CreateDirectory(Application.persistentDataPath);
        File.WriteAllText(path, "");
        Application.logMessageReceived += OnLogMessage;
    }

    private void OnDestroy()
    {
        if (_instance != this) return;
        Application.logMessageReceived -= OnLogMessage;
        _instance = null;
    }

    private void OnLogMessage(string condition, string stackTrace, LogType type)
    {
        var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} [{type}] {condition}";
        lock (lines)
        {
            lines.Enqueue(line);
            while (lines.Count > keptLines) lines.Dequeue();
            File.AppendAllText(path, line + "\n");
        }
    }

    /// <summary>The last log lines, one a line, escaped to go into a mailto link's body.</summary>
    public string LastLogs()
    {
        lock (lines)
            return Uri.EscapeDataString(string.Join("\n", lines));
    }
}
