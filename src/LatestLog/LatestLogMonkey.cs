using MonkeyLoader.Configuration;
using MonkeyLoader.Patching;
using MonkeyLoader.Resonite;
using MonkeyLoader.Resonite.Features;
using MonkeyLoader.Resonite.Features.FrooxEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace LatestLog
{
    /// <summary>
    /// A monkey that provides a link to the latest log of both the Resonite logs and MonkeyLoader logs.
    /// </summary>
    internal sealed class LatestLogMonkey : ConfiguredResoniteMonkey<LatestLogMonkey, LatestLogConfig>
    {
        /// <summary>
        /// The name of the link that always points at the newest log.
        /// </summary>
        private const string LatestLogName = "Latest.log";

        /// <summary>
        /// The name of the log directory inside the game directory.
        /// </summary>
        private const string GameLogDirectory = "Logs";

        /// <summary>
        /// The name of the log directory inside the game directory for MonkeyLoader.
        /// </summary>
        private const string MonkeyLoaderLogDirectory = "MonkeyLoader/Logs";

#pragma warning disable CA5392 // Suppress CA5392: Use DefaultDllImportSearchPaths attribute for P/Invokes
        /// <summary>
        /// Creates a symbolic link on Unix.
        /// </summary>
        /// <param name="source">The file to link to.</param>
        /// <param name="name">Where to place the link.</param>
        /// <returns><c>0</c> on success and <c>-1</c> on failure.</returns>
        [DllImport("libc", SetLastError = true)]
        private static extern int symlink(string source, string name);

        /// <summary>
        /// Creates a symbolic link.
        /// </summary>
        /// <param name="lpSymlinkFileName">Where to place the link.</param>
        /// <param name="lpTargetFileName">The file to link to.</param>
        /// <param name="dwFlags">Flags. Use <c>2</c> to create the link as a file.</param>
        /// <returns><c>true</c> on success and <c>false</c> on failure.</returns>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool CreateSymbolicLink
        (
            string lpSymlinkFileName,
            string lpTargetFileName,
            uint dwFlags
        );
#pragma warning restore CA5392

        /// <inheritdoc/>
        protected override bool OnEngineInit()
        {
            var linkCreated = true;

            foreach (var (logDirectory, enabled) in LogDirectories())
            {
                if (!enabled)
                {
                    continue;
                }

                // A failure in one directory doesn't stop the other from being linked.
                if (!LinkLatestLog(logDirectory))
                {
                    linkCreated = false;
                }
            }

            // Old logs are pruned whether or not linking is enabled. This happens after linking
            // and doesn't affect the result.
            DeleteOldLogs(GameLogDirectory);
            DeleteOldLogs(MonkeyLoaderLogDirectory);

            // This is false if any enabled link could not be created.
            return linkCreated;
        }

        /// <inheritdoc/>
        protected override bool OnEngineReady()
        {
            ConfigSection.LinkGameLog.Changed += OnLinkGameLogChanged;
            ConfigSection.LinkMonkeyLoaderLog.Changed += OnLinkMonkeyLoaderLogChanged;
            ConfigSection.LogsToKeep.Changed += OnLogsToKeepChanged;

            return base.OnEngineReady();
        }

        /// <inheritdoc/>
        protected override bool OnShutdown(bool applicationExiting)
        {
            // Handlers are detached only when the monkey shuts down without the application
            // exiting.
            if (!applicationExiting)
            {
                ConfigSection.LinkGameLog.Changed -= OnLinkGameLogChanged;
                ConfigSection.LinkMonkeyLoaderLog.Changed -= OnLinkMonkeyLoaderLogChanged;
                ConfigSection.LogsToKeep.Changed -= OnLogsToKeepChanged;
            }

            return base.OnShutdown(applicationExiting);
        }

        /// <inheritdoc/>
        protected override IEnumerable<IFeaturePatch> GetFeaturePatches()
        {
            yield return new FeaturePatch<EngineInitialization>(PatchCompatibility.HookOnly);
        }

        private void OnLogsToKeepChanged(object? sender, ConfigKeyChangedEventArgs<int> args)
        {
            // With no value there is nothing to apply.
            if (!args.HasValue)
            {
                return;
            }

            // Values set by loading are skipped, because OnEngineInit has already acted on them at
            // startup.
            if (args.Label == "Load")
            {
                return;
            }

            DeleteOldLogs(GameLogDirectory);
            DeleteOldLogs(MonkeyLoaderLogDirectory);
        }

        private void OnLinkGameLogChanged(object? sender, ConfigKeyChangedEventArgs<bool> args)
        {
            ApplyLinkSetting(args, GameLogDirectory);
        }

        private void OnLinkMonkeyLoaderLogChanged(object? sender, ConfigKeyChangedEventArgs<bool> args)
        {
            ApplyLinkSetting(args, MonkeyLoaderLogDirectory);
        }

        private void ApplyLinkSetting(ConfigKeyChangedEventArgs<bool> args, string logDirectory)
        {
            // With no value there is nothing to apply.
            if (!args.HasValue)
            {
                return;
            }

            // Values set by loading are skipped, because OnEngineInit has already acted on them at
            // startup.
            if (args.Label == "Load")
            {
                return;
            }

            if (args.NewValue)
            {
                // Turning the setting on relinks to whichever log is newest at that moment.
                LinkLatestLog(logDirectory);
                return;
            }

            RemoveLink(logDirectory);
        }

        /// <summary>
        /// Gets every log directory paired with whether its link is enabled.
        /// </summary>
        /// <returns>Each log directory and whether its link has been configured.</returns>
        private static IEnumerable<(string LogDirectory, bool Enabled)> LogDirectories()
        {
            // The setting is read when the sequence is enumerated, not when this method is called.
            yield return (GameLogDirectory, ConfigSection.LinkGameLog.GetValue());
            yield return (MonkeyLoaderLogDirectory, ConfigSection.LinkMonkeyLoaderLog.GetValue());
        }

        /// <summary>
        /// Creates a <c>Latest.log</c> link that points at the newest log in a log directory.
        /// </summary>
        /// <param name="logDirectory">The log directory to link into.</param>
        /// <returns><c>true</c> if the link was created, otherwise <c>false</c>.</returns>
        private bool LinkLatestLog(string logDirectory)
        {
            var logPath = FindNewestLog(logDirectory);

            if (logPath is null)
            {
                Logger.Error(() => $"Couldn't find a log in {logDirectory} to link to.");
                return false;
            }

            var linkPath = Path.Combine(Path.GetDirectoryName(logPath)!, LatestLogName);

            Logger.Info(() => $"Linking `{linkPath}` to `{logPath}`");

            try
            {
                // symlink and CreateSymbolicLink both fail when the link path already exists, so
                // the old entry is removed first. Deleting a link removes the link, not its
                // target.
                if (File.Exists(linkPath) || Directory.Exists(linkPath))
                {
                    File.Delete(linkPath);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(() => $"Couldn't replace the existing link at {linkPath}:\n{ex}");
                return false;
            }

            if (!CreateLink(logPath, linkPath))
            {
                return false;
            }

            Logger.Debug(() => $"Latest log link created for {logDirectory}.");
            return true;
        }

        /// <summary>
        /// Removes the <c>Latest.log</c> link from a log directory.
        /// </summary>
        /// <param name="logDirectory">The log directory whose link should be removed.</param>
        private void RemoveLink(string logDirectory)
        {
            // This builds the same path LinkLatestLog uses, because FindNewestLog also resolves
            // against AppContext.BaseDirectory.
            var linkPath = Path.Combine(AppContext.BaseDirectory, logDirectory, LatestLogName);

            try
            {
                if (!File.Exists(linkPath) && !Directory.Exists(linkPath))
                {
                    return;
                }

                File.Delete(linkPath);
                Logger.Debug(() => $"Latest log link removed for {logDirectory}.");
            }
            catch (Exception ex)
            {
                Logger.Error(() => $"Couldn't remove the link at {linkPath}:\n{ex}");
            }
        }

        /// <summary>
        /// Finds the most recently written log file inside a log directory.
        /// </summary>
        /// <param name="logDirectory">The log directory to search.</param>
        /// <returns>The full path of the newest log file, or <c>null</c>.</returns>
        private static string? FindNewestLog(string logDirectory)
        {
            // Log directories resolve against the application base directory, not the current
            // directory.
            var directory = Path.Combine(AppContext.BaseDirectory, logDirectory);

            if (!Directory.Exists(directory))
            {
                return null;
            }

            string? newestLog = null;
            var newestWriteTime = DateTime.MinValue;

            // Latest.log is excluded, so the link can never point at itself.
            foreach (var log in Directory.EnumerateFiles(directory, "*.log").Where(file => !Path.GetFileName(file).Equals(LatestLogName, StringComparison.OrdinalIgnoreCase)))
            {
                var writeTime = File.GetLastWriteTimeUtc(log);

                // Only a strictly newer time replaces the pick, so on a tie the first file
                // enumerated wins.
                if (writeTime <= newestWriteTime)
                {
                    continue;
                }

                newestWriteTime = writeTime;
                newestLog = log;
            }

            return newestLog;
        }

        /// <summary>
        /// Deletes every log in a log directory other than the configured number of newest log files.
        /// </summary>
        /// <param name="logDirectory">The log directory to delete old logs in.</param>
        private void DeleteOldLogs(string logDirectory)
        {
            var keep = ConfigSection.LogsToKeep.GetValue();

            // 0 means keep everything. The validator rejects negative values, but they are treated
            // the same way.
            if (keep <= 0)
            {
                Logger.Trace(() => $"Not deleting old logs in {logDirectory}, as LogsToKeep is {keep}.");
                return;
            }

            var directory = Path.Combine(AppContext.BaseDirectory, logDirectory);

            if (!Directory.Exists(directory))
            {
                return;
            }

            var latestLog = FindNewestLog(logDirectory);

            if (latestLog is null)
            {
                return;
            }

            var logs = NewestFirst(directory);
            var deleted = 0;

            // The first keep entries are left alone. With keep 3 and 10 logs, at most 7 are
            // deleted.
            foreach (var log in logs.Skip(keep))
            {
                // The log picked by write time is never deleted, even when it falls past the kept
                // count. The name-based order above can rank it lower, because a timestamped name
                // sorts ahead of any file without one.
                if (string.Equals(log, latestLog, StringComparison.Ordinal))
                {
                    continue;
                }

                try
                {
                    File.Delete(log);
                    deleted++;
                    Logger.Debug(() => $"Deleted old log {log}.");
                }
                catch (Exception ex)
                {
                    Logger.Warn(() => $"Couldn't delete the old log {log}: {ex.Message}");
                }
            }

            // Failed deletions and the skipped newest log count as kept. With 10 logs, keep 3 and
            // one failure, this reports 4 kept and 6 deleted.
            Logger.Info(() => $"Kept the newest {logs.Length - deleted} of {logs.Length} log(s) in {logDirectory}; deleted {deleted}.");
        }

        /// <summary>
        /// Matches a log name starting with a <c>yyyy-MM-ddTHH-mm-ss</c> timestamp.
        /// </summary>
        private static readonly Regex TimestampedName = new(
            @"^\d{4}-\d{2}-\d{2}T\d{2}-\d{2}-\d{2}");

        /// <summary>
        /// Gets the part of a log name after its last underscore.
        /// </summary>
        /// <param name="name">The name of the log.</param>
        /// <returns>The part after the last underscore, or the whole name if there is none.</returns>
        internal static string GetNameSuffix(string name)
        {
            var separator = name.LastIndexOf('_');

            // For "host_1.log" this gives "1.log". The regex is anchored only at the start, so the
            // extension after the stamp doesn't stop a match. A trailing underscore gives an empty
            // suffix.
            return separator < 0 ? name : name[(separator + 1)..];
        }

        /// <summary>
        /// Gets every log in a directory, newest first.
        /// </summary>
        /// <param name="directory">The directory to sort.</param>
        /// <returns>The path of every log in the directory, newest first.</returns>
        private static string[] NewestFirst(string directory)
        {
            // Latest.log is left out here too, so the link is never counted or deleted.
            return Directory.EnumerateFiles(directory, "*.log")
                .Where(file => !Path.GetFileName(file).Equals(LatestLogName, StringComparison.OrdinalIgnoreCase))
                .Select(file => (Name: Path.GetFileName(file), Path: file, WriteTime: File.GetLastWriteTimeUtc(file)))
                .OrderByDescending(log => TimestampedName.IsMatch(GetNameSuffix(log.Name)))
                .ThenByDescending(log => TimestampedName.IsMatch(GetNameSuffix(log.Name)) ? GetNameSuffix(log.Name) : string.Empty, StringComparer.Ordinal)
                .ThenByDescending(log => log.WriteTime)
                .Select(log => log.Path)
                .ToArray();
        }

        /// <summary>
        /// Creates a link at the given link path that points back at the source.
        /// </summary>
        /// <param name="source">The path of the file or directory to link to.</param>
        /// <param name="linkPath">Where to place the link.</param>
        /// <returns><c>true</c> if the link was created, otherwise <c>false</c>.</returns>
        private bool CreateLink(string source, string linkPath)
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                // The argument order here is link then target, the reverse of symlink below. Flag
                // 2 creates the link as a file.
                if (CreateSymbolicLink(linkPath, source, 2))
                {
                    Logger.Debug(() => "Windows symlink created.");
                    return true;
                }

                // SetLastError on the import makes this report the call's error code. On Unix the
                // same method reports errno.
                Logger.Error(() => $"Windows symlink creation failed: {Marshal.GetLastWin32Error()}");
                return false;
            }

            // Every platform other than Windows takes the libc path.
            if (symlink(source, linkPath) == 0)
            {
                Logger.Debug(() => "Symlink created.");
                return true;
            }

            Logger.Error(() => $"Symlink creation failed: {Marshal.GetLastWin32Error()}");
            return false;
        }
    }
}
