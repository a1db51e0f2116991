/*
 * Holds one log entry: message text, category, UTC timestamp and verbosity level. All four are set
 * once by the constructor and read back through getters.
 */
using core.talleVia.prideDexs;

namespace core.talleVia.logging
{
    internal class otLogMessage : otObject
    {
        private string mMessage;
        private string mCategory;
        private long mTimestamp;
        private int mVerbosity;
        private void convHelper()
        {
        }


        /// <summary>
        /// otLogger passes a null category from its uncategorized overloads and an otLogLevel
        /// constant as verbosity.
        /// </summary>
        public otLogMessage(string message, long timestamp, string category, int verbosity)
        {
            mMessage = message;
            mCategory = category;
            mTimestamp = timestamp;
            mVerbosity = verbosity;
        }

        public virtual string GetCategory()
        {
            return mCategory;
        }

        public virtual string GetMessage()
        {
            return mMessage;
        }

        public virtual long GetTimestamp()
        {
            return mTimestamp;
        }

        public virtual int GetVerbosity()
        {
            return mVerbosity;
        }
    }
}
