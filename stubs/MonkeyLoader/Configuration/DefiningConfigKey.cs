// A stand-in for MonkeyLoader, written from what LatestLog calls.
using System;
using System.Collections.Generic;

namespace MonkeyLoader.Configuration
{
    /// <summary>
    /// A config key that defines a setting, its default value and which values it accepts.
    /// </summary>
    /// <typeparam name="T">The type of the setting's value.</typeparam>
    public sealed class DefiningConfigKey<T>
    {
        private readonly Predicate<T>? _valueValidator;
        private T _value;

        /// <summary>
        /// Creates a config key with the value that <paramref name="computeDefault"/> gives.
        /// </summary>
        /// <param name="id">The id of the key.</param>
        /// <param name="description">What the setting does.</param>
        /// <param name="computeDefault">Gives the default value.</param>
        /// <param name="valueValidator">Tells whether a value is accepted, or <c>null</c> to accept every value.</param>
        public DefiningConfigKey(string id, string description, Func<T> computeDefault, Predicate<T>? valueValidator = null)
        {
            Id = id;
            _value = computeDefault();
            _valueValidator = valueValidator;
        }

        /// <summary>
        /// Raised when the value of this key has changed.
        /// </summary>
        public event EventHandler<ConfigKeyChangedEventArgs<T>>? Changed;

        /// <summary>
        /// Gets the id of this key.
        /// </summary>
        public string Id { get; }

        /// <summary>
        /// Gets the current value of this key.
        /// </summary>
        /// <returns>The current value.</returns>
        public T GetValue()
        {
            return _value;
        }

        /// <summary>
        /// Sets the value of this key, raising <see cref="Changed"/> when it really changes.
        /// </summary>
        /// <param name="value">The new value.</param>
        /// <param name="eventLabel">The label that the <see cref="Changed"/> event carries.</param>
        /// <returns><c>true</c> if the value was accepted, <c>false</c> if the validator refused it.</returns>
        public bool TrySetValue(T value, string eventLabel)
        {
            if (_valueValidator is not null && !_valueValidator(value))
            {
                return false;
            }

            if (EqualityComparer<T>.Default.Equals(_value, value))
            {
                return true;
            }

            _value = value;
            Changed?.Invoke(this, new ConfigKeyChangedEventArgs<T>(value, eventLabel));

            return true;
        }
    }
}
