using System.Runtime.CompilerServices;
using core.talleVia.logging;
using core.talleVia.prideDexs;

namespace core.talleVia.thread
{
    /// <summary>
    ///		When an iOS app goes into the background, it only has a short period of time until execution is
    ///		suspended.  You can request more time from the OS by using something called a Background
    ///		Task Identifier, or BackgroundTaskId.  This will explicitly mean that iOS cannot suspend this task
    ///		instantly and will give you time until either this task completes, or the OS is about to forcibly
    ///		suspend it.
    ///		
    ///		Unlike an iOS Extended Task ID, a token can be reused multiple times.
    /// </summary>
    internal class otExtendedTaskToken : otObject
    {
    

        /// <summary>
        /// Every member has an empty body, so starting or ending an extension request does nothing
        /// on this platform.
        /// </summary>
        public otExtendedTaskToken()
        {
        }

        void _performExpirationHandler()
        {
       
        }

        public virtual void StartExtensionRequest()
        {
            
        }


        public virtual void EndExtensionRequest()
        {
        
        }
    }
}
