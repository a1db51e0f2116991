/*
 * Writes log messages at or above the configured level to System.Diagnostics trace output. The
 * trace message is the timestamp and text, and the trace category is the level name plus an
 * optional category. All three IObject members throw NotSupportedException.
 */
using System;
using System.Diagnostics;
using core.pelmeTia;
using core.talleVia.logging;
using core.talleVia.prideDexs;
using core.talleVia.types;

namespace core.talleVia.util
{
    internal class TraceLogListener : ILogListener
    {
        public void LogMessage(otLogMessage message)
        {
            var logLevel = message.GetVerbosity();
            // Levels run from 1 (DEBUG) to 5 (FATAL), as mapped below. For example, a setting of 3
            // lets only WARNING, ERROR and FATAL through.
            if (logLevel < Properties.Settings.Default.LoggingLevel)
            {
                return;
            }

            string categoryString = message.GetCategory();
            // Example: category "net" becomes " [net]", so the trace category reads "INFO [net]".
            // A blank category adds nothing.
            categoryString = string.IsNullOrWhiteSpace(categoryString) ? string.Empty : $@" [{categoryString}]";

            DateTime timestamp = message.GetTimestamp().GetDateTimeForUTCTimestamp();
            string logMessage = message.GetMessage();
            string logLevelString = GetLogLevelString(logLevel);

            Trace.WriteLine($"{timestamp}\n{logMessage}", $"{logLevelString}{categoryString}");
        }

        private static string GetLogLevelString(int logLevel)
        {
            switch (logLevel)
            {
                case 1: return @"DEBUG";
                case 4: return @"ERROR";
                case 5: return @"FATAL";
                case 2: return @"INFO";
                case 3: return @"WARNING";
                // Levels outside 1 to 5 are still written, labelled for example "UNKNOWN(7)".
                default: return $@"UNKNOWN({logLevel})";
            }
        }

        #region IObject
        public long CompareToObject(IObject obj) => throw new NotSupportedException();

        public bool IsEqual(IObject obj) => throw new NotSupportedException();

        public otString ToOTString() => throw new NotSupportedException();
        #endregion
    }
}
