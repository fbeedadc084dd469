using System;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LatestLog.Tests
{
    /// <summary>
    /// Runs <see cref="LatestLogMonkey"/> through the stand-in's host calls on logs written under the base directory.
    /// </summary>
    public sealed class LatestLogMonkeyTests : IDisposable
    {
        private static readonly string GameLogs = Path.Combine(AppContext.BaseDirectory, "Logs");
        private static readonly string MonkeyLoaderLogs = Path.Combine(AppContext.BaseDirectory, "MonkeyLoader", "Logs");
        private static readonly LatestLogConfig Config = LatestLogMonkey.ConfigSection;

        /// <summary>
        /// xUnit builds a new class instance per test, so each test hooks its own monkey.
        /// </summary>
        private readonly LatestLogMonkey _monkey = new();

        /// <summary>
        /// Starts each test with two empty log folders.
        /// </summary>
        public LatestLogMonkeyTests()
        {
            foreach (var directory in new[] { GameLogs, MonkeyLoaderLogs })
            {
                if (Directory.Exists(directory))
                {
                    // The recursive delete also clears Latest.log and any logs a failed earlier
                    // test left behind.
                    Directory.Delete(directory, true);
                }

                Directory.CreateDirectory(directory);
            }
        }

        /// <summary>
        /// Unhooks the monkey and puts every setting back to its default.
        /// </summary>
        public void Dispose()
        {
            // Shutdown comes first so that, as the third test checks, the resets below no longer
            // touch the folders.
            _monkey.RunShutdown(false);
            Config.LinkGameLog.TrySetValue(true, "Load");
            Config.LinkMonkeyLoaderLog.TrySetValue(true, "Load");
            // 0 is the default and, as the second test's first init shows, deletes nothing.
            Config.LogsToKeep.TrySetValue(0, "Load");
        }

        [Fact]
        public void EngineInitLinksNewestLogOfEachEnabledFolder()
        {
            WriteLogs(GameLogs, "2026-01-01T00-00-00.log", "2026-01-02T00-00-00.log");
            WriteLogs(MonkeyLoaderLogs, "2026-01-03T00-00-00.log", "2026-01-04T00-00-00.log");
            // With game linking off, init must leave Logs without Latest.log while still linking
            // the loader's newest log.
            Config.LinkGameLog.TrySetValue(false, "Load");

            Assert.True(_monkey.RunEngineInit());
            Assert.False(File.Exists(Path.Combine(GameLogs, "Latest.log")));
            AssertLinked(MonkeyLoaderLogs, "2026-01-04T00-00-00.log");

            Config.LinkGameLog.TrySetValue(true, "Load");

            Assert.True(_monkey.RunEngineInit());
            AssertLinked(GameLogs, "2026-01-02T00-00-00.log");
        }

        [Fact]
        public void EngineInitKeepsNewestLogsByNameAndDeletesTheRest()
        {
            // NewestFirst puts names with a timestamp after their last underscore first, newest name first, whatever the write times;
            // the rest follow, newest written first.
            WriteLogs(GameLogs, "PC - 2026-01-01 00_00_59.log", "PC - 2026-01-02 00_00_00.log", "PC - 2026-01-03 00_00_30.log");
            WriteLogs(MonkeyLoaderLogs, "2026-01-01T00-00-00.log", "PC_2026-01-02T00-00-00.log", "notes.log", "2026-01-03T00-00-00.log");

            Assert.True(_monkey.RunEngineInit());
            // All four loader logs survive while LogsToKeep is 0.
            Assert.Equal(4, LogNames(MonkeyLoaderLogs).Length);

            Config.LogsToKeep.TrySetValue(2, "Load");

            Assert.True(_monkey.RunEngineInit());
            Assert.Equal(["PC - 2026-01-02 00_00_00.log", "PC - 2026-01-03 00_00_30.log"], LogNames(GameLogs));
            // By the order in the comment above, PC_2026-01-02T00-00-00.log is the only loader
            // name with a timestamp after an underscore and goes first; 2026-01-03T00-00-00.log,
            // written last, leads the rest, so notes.log and the oldest log are deleted. LogNames
            // returns ordinal order, not keep order.
            Assert.Equal(["2026-01-03T00-00-00.log", "PC_2026-01-02T00-00-00.log"], LogNames(MonkeyLoaderLogs));
        }

        [Fact]
        public void SettingChangesAfterEngineReadyApplyAtOnceUntilShutdown()
        {
            WriteLogs(GameLogs, "2026-01-01T00-00-00.log", "2026-01-02T00-00-00.log", "2026-01-03T00-00-00.log");
            WriteLogs(MonkeyLoaderLogs, "2026-01-01T00-00-00.log", "2026-01-02T00-00-00.log", "2026-01-03T00-00-00.log");
            var gameLink = Path.Combine(GameLogs, "Latest.log");
            Assert.True(_monkey.RunEngineInit());
            Assert.True(_monkey.RunEngineReady());

            Config.LinkGameLog.TrySetValue(false, "Settings");
            Assert.False(File.Exists(gameLink));

            Config.LinkGameLog.TrySetValue(true, "Settings");
            AssertLinked(GameLogs, "2026-01-03T00-00-00.log");

            // Changes labelled "Load" after engine ready are expected to do nothing: the loader
            // link stays and no game log is deleted.
            Config.LinkMonkeyLoaderLog.TrySetValue(false, "Load");
            Config.LogsToKeep.TrySetValue(1, "Load");
            Assert.True(File.Exists(Path.Combine(MonkeyLoaderLogs, "Latest.log")));
            Assert.Equal(3, LogNames(GameLogs).Length);

            // A "Settings" change trims both folders from three logs to two, the loader folder too
            // although its linking is off.
            Config.LogsToKeep.TrySetValue(2, "Settings");
            Assert.Equal(2, LogNames(GameLogs).Length);
            Assert.Equal(2, LogNames(MonkeyLoaderLogs).Length);

            Assert.True(_monkey.RunShutdown(false));
            Config.LinkGameLog.TrySetValue(false, "Settings");
            Assert.True(File.Exists(gameLink));
        }

        [Fact]
        public void EngineInitFailsOnEmptyLogFolderAndLogsToKeepRefusesNegative()
        {
            // The game folder stays empty while its linking is on, which is what makes init return
            // false.
            WriteLogs(MonkeyLoaderLogs, "2026-01-01T00-00-00.log");

            Assert.False(_monkey.RunEngineInit());
            Assert.False(Config.LogsToKeep.TrySetValue(-1, "Settings"));
            // The refused value leaves the key at its default.
            Assert.Equal(0, Config.LogsToKeep.GetValue());
        }

        [Fact]
        public void SecondEngineInitWithNoNewLogKeepsLinkOnNewestLog()
        {
            WriteLogs(GameLogs, "2026-01-01T00-00-00.log", "2026-01-02T00-00-00.log");

            // Return values go unchecked; only the link target after the repeat matters.
            _monkey.RunEngineInit();
            _monkey.RunEngineInit();
            AssertLinked(GameLogs, "2026-01-02T00-00-00.log");
        }

        /// <summary>
        /// Writes logs whose write times follow the order of <paramref name="names"/>, the last one newest.
        /// </summary>
        private static void WriteLogs(string directory, params string[] names)
        {
            for (var i = 0; i < names.Length; i++)
            {
                var path = Path.Combine(directory, names[i]);
                File.WriteAllText(path, names[i]);
                // The i-th name gets midnight plus i hours, so with three names the last is
                // written at 02:00 UTC and counts as newest.
                File.SetLastWriteTimeUtc(path, new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddHours(i));
            }
        }

        /// <summary>
        /// Gets the names of the logs in a folder, the <c>Latest.log</c> link left out, in ordinal order.
        /// </summary>
        private static string[] LogNames(string directory)
        {
            // The null-forgiving operator covers GetFileName's nullable result; the ordinal sort
            // makes array comparisons independent of enumeration order.
            return Directory.EnumerateFiles(directory, "*.log")
                .Select(Path.GetFileName)
                .Where(name => name != "Latest.log")
                .Order(StringComparer.Ordinal)
                .ToArray()!;
        }

        /// <summary>
        /// Asserts that the <c>Latest.log</c> link of a folder points at one of its logs.
        /// </summary>
        private static void AssertLinked(string directory, string log)
        {
            // LinkTarget is null for a plain file, so this fails unless Latest.log is a link whose
            // stored target is exactly the combined full path.
            Assert.Equal(Path.Combine(directory, log), new FileInfo(Path.Combine(directory, "Latest.log")).LinkTarget);
        }
    }
}
