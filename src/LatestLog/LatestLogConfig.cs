using MonkeyLoader.Configuration;
using MonkeyLoader.Resonite;
using System;
using System.Reflection;

namespace LatestLog
{
    /// <summary>
    /// The configuration section for the LatestLog monkey.
    /// </summary>
    public sealed class LatestLogConfig : ConfigSection
    {
        /// <inheritdoc/>
        public override string Description => Assembly.GetExecutingAssembly().GetName().FullName;

        /// <inheritdoc/>
        public override Version Version => Assembly.GetExecutingAssembly().GetName().Version;

        /// <inheritdoc/>
        public override string Id => GetType().Name;

        /// <summary>
        /// Whether to create a `Latest.log` link beside the game's own logs.
        /// </summary>
        public readonly DefiningConfigKey<bool> LinkGameLog = new
        (
            "LinkGameLog",
            "Whether to create a Latest.log link beside the game's own logs, pointing at the newest one.",
            () => true
        );

        /// <summary>
        /// Whether to create a `Latest.log` link beside MonkeyLoader's logs.
        /// </summary>
        public readonly DefiningConfigKey<bool> LinkMonkeyLoaderLog = new
        (
            "LinkMonkeyLoaderLog",
            "Whether to create a Latest.log link beside MonkeyLoader's logs, pointing at the newest one.",
            () => true
        );

        /// <summary>
        /// How many log files to keep in each log directory, counting the current one.
        /// </summary>
        /// <remarks>
        /// <c>0</c> keeps everything and deletes nothing.
        /// </remarks>
        public readonly DefiningConfigKey<int> LogsToKeep = new
        (
            "LogsToKeep",
            "How many log files to keep in each log directory. 0 keeps every log, 1 keeps only the current one, and other positive numbers keep that many, counting the current one.",
            () => 0,
            valueValidator: count => count >= 0
        );
    }
}
