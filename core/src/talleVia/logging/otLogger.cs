/*
 * Queues log messages from any thread and delivers them to registered listeners on a background
 * service loop. Each Log call wraps its text in an otLogMessage with the current UTC time, appends
 * it to the queue under mLock and wakes the loop. The loop waits until the queue is non-empty,
 * then drains it with FlushLog and hands each message to a snapshot of the listeners. Instance
 * creates the shared logger once and starts its loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using core.pelmeTia;
using core.talleVia.device;
using core.talleVia.exception;
using core.talleVia.thread;
using core.talleVia.types;
using core.talleVia.util;

namespace core.talleVia.logging
{
    /**
 * This is the upqeue logging utility.
 * This class dela with the mechanics of managing the logfile upqueue
 */
    internal class otLogger : otServiceTask, ILogger
    {
        private static otLogger mInstance = null;
        private static readonly otThreadMutex mInstanceLock = new otThreadMutex();

        private otMutableArray<ILogListener> mListeners;
        private otMutableArray<otLogMessage> mMessageQueue;

        /// <summary>
        /// The explicit ILogger members forward to the public virtual overloads, so a subclass that
        /// overrides those also changes calls made through the interface.
        /// </summary>
        void ILogger.LogDebug(string message, string category)
        {
            LogDebug(message, category);
        }

        void ILogger.LogFatal(string message, string category)
        {
            LogFatal(message, category);
        }

        void ILogger.LogInfo(string message, string category)
        {
            LogInfo(message, category);
        }



        public void LogException(Exception exception)
        {
            // Logs the exception's full text at error level with no category.
            LogError(exception.ToFullString());
        }
        private void convHelper()
        {
        }

        public static otLogger Instance()
        {
            // The unlocked read handles the common case. The second check under mInstanceLock
            // stops two threads from each creating and starting a logger, and the field is
            // assigned only after StartServiceLoop returns.
            var instance = mInstance;

            if (instance != null) return instance;
            lock (mInstanceLock)
            {
                if (mInstance != null) return mInstance;
                instance = new otLogger();
                instance.StartServiceLoop();
                mInstance = instance;
            }
            return instance;
        }

        public otLogger()
        {
            mListeners = new otMutableArray<ILogListener>();
            mMessageQueue = new otMutableArray<otLogMessage>();
        }

        public virtual void AddListener(ILogListener listener)
        {
            lock (mLock)
            {
                mListeners.Append(listener);
            }
        }

        public virtual void RemoveListener(ILogListener listener)
        {
            lock (mLock)
            {
                mListeners.Remove(listener);
            }
        }

        public virtual void LogDebug(string message)
        {
            LogMessage(message, null, otLogLevel.DEBUGGING);
        }

        public virtual void LogDebug(string message, string category)
        {
            LogMessage(message, category, otLogLevel.DEBUGGING);
        }

        public virtual void LogInfo(string message)
        {
            LogMessage(message, null, otLogLevel.INFO);
        }

        public virtual void LogInfo(string message, string category)
        {
            LogMessage(message, category, otLogLevel.INFO);
        }

        public virtual void LogWarning(string message)
        {
            LogMessage(message, null, otLogLevel.WARNING);
        }

        public virtual void LogWarning(string message, string category)
        {
            LogMessage(message, category, otLogLevel.WARNING);
        }

        public virtual void LogError(string message)
        {
            LogMessage(message, null, otLogLevel.ERROR);
        }

        public virtual void LogError(string message, string category)
        {
            LogMessage(message, category, otLogLevel.ERROR);
        }

        public virtual void LogFatal(string message)
        {
            LogMessage(message, null, otLogLevel.FATAL);
        }

        public virtual void LogFatal(string message, string category)
        {
            LogMessage(message, category, otLogLevel.FATAL);
        }

        public virtual void LogException(string message, otException exception)
        {
            LogException(message, exception, null, otLogLevel.ERROR);
        }

        public virtual void LogException(string message, otException exception, string category, int verbosity)
        {
            // Joins the message and the exception's error message with a newline; a null message
            // becomes empty, so "Load failed" with error "timeout" logs "Load failed", a newline,
            // then "timeout".
            var fullMsg = otString.CreateStringWithFormat("%1$@\n%2$@", message ?? "",
                exception.GetErrorMessage().ToPlatformString());
            LogMessage(fullMsg.ToPlatformString(), category, verbosity);
        }

        public virtual void LogMessage(string message, string category, int verbosity)
        {
            var timestamp = otDevice.Instance().GetUTCTime();
            var msg = new otLogMessage(message, timestamp, category, verbosity);
            lock (mLock)
            {
                mMessageQueue.Append(msg);
            }
            // The queue lock is released before this lock is taken. The loop tests canContinue
            // while it holds this same lock, so it either sees the new message or is already
            // waiting when the pulse comes.
            lock (mServiceLoopBeginCondition)
            {
                Monitor.PulseAll(mServiceLoopBeginCondition);
            }
        }

        protected override bool canContinue()
        {
            bool result;
            lock (mLock)
            {
                result = (mMessageQueue.Length() > 0);
            }
            // Servicing needs a queued message and also the base service task's permission to run.
            return result && base.canContinue();
        }

        protected override void _doServiceLoop()
        {
            while (!mCancelationToken.CancelRequested())
            {
                // Exceptions during the wait, such as a thread interrupt, are swallowed, and the
                // loop goes on to service the queue.
                try
                {
                    lock (mServiceLoopBeginCondition)
                    {
                        while (!canContinue())
                        {
                            Monitor.Wait(mServiceLoopBeginCondition);
                        }
                    }
                }
                catch (Exception) { }

                beginServicing();
                // After a cancel request, pending messages stay queued and are not flushed; the
                // done condition is still pulsed so waiters wake.
                if (!mCancelationToken.CancelRequested()) FlushLog();
                endServicing();

                lock (mServiceLoopDoneCondition)
                {
                    Monitor.PulseAll(mServiceLoopDoneCondition);
                }
            }
        }

        public virtual void FlushLog()
        {
            otArray<otLogMessage> messages;
            lock (mLock)
            {
                // Snapshots and clears the queue under the lock, then delivers outside it, so a
                // listener that logs does not block producers; its messages go out in a later
                // flush. A direct call delivers on the caller's thread.
                messages = mMessageQueue.CopyToArray<otLogMessage>();
                mMessageQueue.Clear();
            }

            var count = messages.Length();
            for (var i = 0; i < count; i++)
            {
                var message = messages.GetAt(i);
                _logMessage(message);
            }
        }

        protected virtual void _logMessage(otLogMessage message)
        {
            otArray<ILogListener> listeners;
            lock (mLock)
            {
                // The listener list is copied for each message, so AddListener and RemoveListener
                // can run during delivery; null entries are skipped.
                listeners = mListeners.CopyToArray<ILogListener>();
            }

            var count = listeners.Length();
            for (var i = 0; i < count; i++)
            {
                var listener = listeners.GetAt(i);
                if (listener != null) listener.LogMessage(message);
            }
        }

        public override string TaskName()
        {
            return "com.ralvolia.biblestudy.otLogger";
        }
    }
}
