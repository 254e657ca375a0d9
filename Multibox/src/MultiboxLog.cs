/*
 * Keeps the newest 300 timestamped lines in memory, appends each line to multibox.log under the
 * logs directory, and raises LineAdded. Bind stores one instance in Global so that Diagnostic can
 * reach it. Until Bind is called, Diagnostic drops messages. A static lock serializes file writes
 * across instances. When the file passes 5 MiB it moves to a ".1" backup, so at most two log files
 * exist.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Multibox;

/// <summary>
/// Optional human-readable life-cycle trace.
/// Call <see cref="Bind"/> from each app at startup.
/// </summary>
public sealed class MultiboxLog
{
    private const int MaxLines = 300;
    private const long MaxLogFileBytes = 5L * 1024 * 1024;

    public static MultiboxLog? Global { get; private set; }

    public static void Bind(MultiboxLog log)
    {
        Global = log;
    }

    /// <summary>No-op until <see cref="Bind"/> is called.</summary>
    public static void Diagnostic(string message)
    {
        Global?.Info(message);
    }

    private static readonly object FileGate = new();
    private readonly object _gate = new();
    private readonly List<string> _lines = [];

    public event Action<string>? LineAdded;

    public IReadOnlyList<string> Snapshot()
    {
        lock (_gate)
        {
            return _lines.ToList();
        }
    }

    public void Info(string message)
    {
        Add(message);
    }

    public void Error(string message)
    {
        Add("ERROR: " + message);
    }

    private void Add(string message)
    {
        // The timestamp uses local time, not UTC.
        var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss}  {message}";
        lock (_gate)
        {
            _lines.Add(line);
            // At the 301st line the oldest is dropped, keeping exactly 300.
            if (_lines.Count > MaxLines)
            {
                _lines.RemoveAt(0);
            }
        }

        try
        {
            // The directories are recreated on every line in case they were deleted. If this or
            // the write fails, the line still stays in memory and the event still fires.
            MultiboxPaths.EnsureDirectories();
            AppendToFile(line);
        }
        catch
        {
            // Do not let logging failures block UI.
        }

        // Raised after the lock is released and the file write finishes, on the caller's thread.
        LineAdded?.Invoke(line);
    }

    private static void AppendToFile(string line)
    {
        var path = Path.Combine(MultiboxPaths.LogsDirectory, "multibox.log");
        lock (FileGate)
        {
            // Size is checked before the append, so the file can exceed 5 MiB by one line;
            // 5,242,881 bytes triggers rotation.
            if (File.Exists(path) && new FileInfo(path).Length > MaxLogFileBytes)
            {
                RotateLog(path);
            }

            File.AppendAllText(path, line + Environment.NewLine);
        }
    }

    private static void RotateLog(string path)
    {
        var old = path + ".1";
        // The existing backup is deleted first because File.Move without overwrite throws when the
        // destination exists.
        if (File.Exists(old))
        {
            File.Delete(old);
        }

        File.Move(path, old);
    }
}
