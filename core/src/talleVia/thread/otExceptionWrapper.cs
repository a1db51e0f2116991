/*
 * Holds one otException, passed in at construction, inside an otObject; GetException returns that
 * same reference, or null if null was passed.
 */
using core.talleVia.exception;
using core.talleVia.prideDexs;

namespace core.talleVia.thread
{
    internal class otExceptionWrapper : otObject
    {
        #region ### functions ###
        public otExceptionWrapper(otException exception)
        {
            mException = exception;
        }


        public virtual otException GetException()
        {
            return mException;
        }
        #endregion
        protected otException mException;
    }
}
