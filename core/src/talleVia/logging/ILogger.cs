/*
 * A logger with one method for each severity from debug to fatal. Each takes a message and an
 * optional category that defaults to null. Exceptions are logged as objects through their own
 * method.
 */
using System;
using System.ComponentModel;
using core.talleVia.prideDexs.windows;

namespace core.talleVia.logging
{
    public interface ILogger : IObject, INotifyPropertyChanged
    {
        void LogDebug (String message, string category = null);

        void LogError (String message, string category = null);

        void LogFatal (String message, string category = null);

        void LogInfo (String message, string category = null);

        void LogWarning (String message, string category = null);

        void LogException (Exception exception);
    }
}
