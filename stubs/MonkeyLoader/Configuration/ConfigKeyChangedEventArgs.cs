// A stand-in for MonkeyLoader, written from what LatestLog calls.
using System;

namespace MonkeyLoader.Configuration
{
    /// <summary>
    /// Tells what a config key has changed to.
    /// </summary>
    /// <typeparam name="T">The type of the key's value.</typeparam>
    public sealed class ConfigKeyChangedEventArgs<T> : EventArgs
    {
        /// <summary>
        /// Creates the event data of a change to <paramref name="newValue"/>.
        /// </summary>
        /// <param name="newValue">The new value of the key.</param>
        /// <param name="label">The label of the change.</param>
        public ConfigKeyChangedEventArgs(T newValue, string label)
        {
            NewValue = newValue;
            Label = label;
        }

        /// <summary>
        /// Gets whether the key has a value after the change; the stand-in's keys always have one.
        /// </summary>
        public bool HasValue => true;

        /// <summary>
        /// Gets the label of the change, such as <c>"Load"</c> when the saved settings are loaded.
        /// </summary>
        public string Label { get; }

        /// <summary>
        /// Gets the new value of the key.
        /// </summary>
        public T NewValue { get; }
    }
}
