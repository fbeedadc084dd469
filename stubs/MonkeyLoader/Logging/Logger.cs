// A stand-in for MonkeyLoader, written from what LatestLog calls.
using System;

namespace MonkeyLoader.Logging
{
    /// <summary>
    /// Writes a monkey's log messages with their level to the console.
    /// </summary>
    public sealed class Logger
    {
        /// <summary>
        /// Logs a trace message.
        /// </summary>
        /// <param name="messageProducer">Gives the message.</param>
        public void Trace(Func<string> messageProducer)
        {
            Write("TRACE", messageProducer);
        }

        /// <summary>
        /// Logs a debug message.
        /// </summary>
        /// <param name="messageProducer">Gives the message.</param>
        public void Debug(Func<string> messageProducer)
        {
            Write("DEBUG", messageProducer);
        }

        /// <summary>
        /// Logs an info message.
        /// </summary>
        /// <param name="messageProducer">Gives the message.</param>
        public void Info(Func<string> messageProducer)
        {
            Write("INFO", messageProducer);
        }

        /// <summary>
        /// Logs a warning.
        /// </summary>
        /// <param name="messageProducer">Gives the message.</param>
        public void Warn(Func<string> messageProducer)
        {
            Write("WARN", messageProducer);
        }

        /// <summary>
        /// Logs an error.
        /// </summary>
        /// <param name="messageProducer">Gives the message.</param>
        public void Error(Func<string> messageProducer)
        {
            Write("ERROR", messageProducer);
        }

        private static void Write(string level, Func<string> messageProducer)
        {
            Console.WriteLine($"[{level}] {messageProducer()}");
        }
    }
}
