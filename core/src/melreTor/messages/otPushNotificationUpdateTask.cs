/*
 * Runs as a one-shot task that makes a single call on the device singleton; the cancelation token
 * is not consulted, and neither the task nor the call reports whether registration changed.
 */
using core.melreTor.util;
using core.talleVia.util;
using core.talleVia.prideDexs;
using core.talleVia.thread;
using core.talleVia.device;
using core.talleVia.logging;
using core.talleVia.network;
using core.talleVia.file;
using core.talleVia.json;
using core.talleVia.types;

namespace core.melreTor.messages
{
	/// <summary>
	/// Turns platform push registration on or off, depending on the flag fixed at construction.
	/// </summary>
	class otPushNotificationUpdateTask : otObject, ITask
	{
		/// <summary>
		/// Set only by the constructor and read only by doTask: true registers, false unregisters.
		/// </summary>
		protected bool mSubscribe;
		
		#region Constructors
		public otPushNotificationUpdateTask(bool subscribe) : base()
		{
			mSubscribe = subscribe;
		}
		#endregion
		
		#region ITask functions
		public virtual void doTask(otCancelationToken token)
		{
			if (mSubscribe) {
				otDevice.Instance().RegisterForPushNotifications();
			}
			else {
				otDevice.Instance().UnregisterForPushNotifications();
			}
		}
		
		public virtual string TaskName()
		{
			// Shares the messages prefix used by the channel and message update task names.
			return "com.ralvolia.biblestudy.messages.pushNotificationUpdateTask";
		}
		#endregion
	}
}
