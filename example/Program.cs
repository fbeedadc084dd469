// A stand-in for Resonite and MonkeyLoader: does their part for the LatestLog monkey and no more.
using LatestLog;
using MonkeyLoader.Configuration;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

// As the game and the loader do at start, each writes a new log named from the start time.
var start = DateTime.Now.ToString("yyyy-MM-ddTHH-mm-ss", CultureInfo.InvariantCulture);

foreach (var logDirectory in new[] { "Logs", "MonkeyLoader/Logs" })
{
    // CreateDirectory also makes the parent MonkeyLoader folder and returns an existing folder
    // without error, so each run only adds a log.
    var directory = Directory.CreateDirectory(Path.Combine(AppContext.BaseDirectory, logDirectory));
    // Names carry seconds, as in "2026-01-02T03-04-05.log", so two runs in the same second write
    // the same file.
    File.WriteAllText(Path.Combine(directory.FullName, $"{start}.log"), $"Started at {start}.\n");
}

var config = LatestLogMonkey.ConfigSection;
var keys = new Dictionary<string, Func<string, string, bool>>
{
    [config.LinkGameLog.Id] = (value, label) => TrySet(config.LinkGameLog, value, label),
    [config.LinkMonkeyLoaderLog.Id] = (value, label) => TrySet(config.LinkMonkeyLoaderLog, value, label),
    [config.LogsToKeep.Id] = (value, label) => TrySet(config.LogsToKeep, value, label),
};

// The loader loads the saved settings before any hook runs.
foreach (var setting in args)
{
    // The tests show that the monkey does not act at once on a change labelled "Load".
    Apply(setting, "Load");
}

var monkey = new LatestLogMonkey();
Console.WriteLine($"Engine init: {monkey.RunEngineInit()}");
Console.WriteLine($"Engine ready: {monkey.RunEngineReady()}");

// Each line is a change made in the game's settings.
while (Console.ReadLine() is { } line)
{
    // The tests show that after engine ready and until shutdown, "Settings" changes take effect at
    // once.
    Apply(line, "Settings");
}

Console.WriteLine($"Shutdown: {monkey.RunShutdown(true)}");

void Apply(string setting, string label)
{
    // This splits only at the first '=', so "LogsToKeep = 3" gives key "LogsToKeep" and value "3".
    // A line without '=' has one part and is refused.
    var parts = setting.Split('=', 2);

    if (!keys.TryGetValue(parts[0].Trim(), out var trySet))
    {
        Console.WriteLine($"Unknown key: {parts[0]}");
    }
    else if (parts.Length < 2 || !trySet(parts[1].Trim(), label))
    {
        Console.WriteLine($"Refused: {setting}");
    }
}

static bool TrySet<T>(DefiningConfigKey<T> key, string value, string label)
    where T : IParsable<T>
{
    // Invariant parsing keeps numbers the same in every locale. Setting an unchanged value still
    // counts as accepted.
    return T.TryParse(value, CultureInfo.InvariantCulture, out var parsed) && key.TrySetValue(parsed, label);
}
