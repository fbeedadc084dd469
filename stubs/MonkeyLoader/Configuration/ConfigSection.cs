// A stand-in for MonkeyLoader, written from what LatestLog calls.
using System;

namespace MonkeyLoader.Configuration
{
    /// <summary>
    /// A section of a monkey's configuration, holding its config keys.
    /// </summary>
    public abstract class ConfigSection
    {
        /// <summary>
        /// Gets the description of this section.
        /// </summary>
        public abstract string Description { get; }

        /// <summary>
        /// Gets the version of this section.
        /// </summary>
        public abstract Version Version { get; }

        /// <summary>
        /// Gets the id of this section.
        /// </summary>
        public abstract string Id { get; }
    }
}
