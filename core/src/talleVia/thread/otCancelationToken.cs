using System.Threading;
using core.talleVia.prideDexs;

namespace core.talleVia.thread
{
    /// <summary>
    ///     Used to indicate that a thread has been asked to stop executing.
    ///     This thread should stop as soon as it can, but should not hang around indefinitely
    ///     afterwards.
    ///     
    ///     In order to avoid the risk of a thread not noticing the request to stop,
    ///     cancellation requests should be shared by composing token and source objects.
    ///     A task stops itself by calling CancelationTokenSource::RequestCancel(), and
    ///     the task itself periodically checks CancelationToken::CancelRequested() and
    ///     stops if it is true. The canceler and the cancelee never share the same object
    ///     in order to avoid accidentally giving cancel permission to the cancelee.
    /// </summary>
    internal class otCancelationToken :  otObject
    {
        #region ### functions ###
        /// <summary>
        /// Each token owns its own CancellationTokenSource, so cancelling one token never affects
        /// another.
        /// </summary>
        public otCancelationToken()
        {
            mCancelRequested = false;
        }

        public virtual bool CancelRequested()
        {
            return mCancelRequested;
        }


        /// <summary>
        /// The flag is set before the source is cancelled, so code that sees Token cancelled will
        /// also see CancelRequested() return true. Calling this twice is harmless because the flag
        /// stays true and cancelling an already-cancelled source does nothing.
        /// </summary>
        public virtual void RequestCancel()
        {
            mCancelRequested = true;
            tokenSource.Cancel();
        }
    #endregion

        #region ### properties ####
        /// <summary>
        /// Pass this to Task Parallel Library calls so that RequestCancel() also stops work that
        /// observes the standard token.
        /// </summary>
        public System.Threading.CancellationToken Token
        {
            get { return tokenSource.Token; }
        }
        #endregion

        readonly CancellationTokenSource tokenSource = new CancellationTokenSource();

        private bool mCancelRequested;
    }
}
