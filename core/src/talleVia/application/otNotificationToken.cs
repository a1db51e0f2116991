/*
 * Links a notification to one target held weakly, optionally filtered to a single sender that is
 * also held weakly. PostNotification delivers only when the target is alive and the sender filter
 * is absent or matches by reference. Its return value, like IsAlive, reports whether the token can
 * still deliver at all.
 */
using core.talleVia.logging;
using core.talleVia.prideDexs;
using core.talleVia.thread;
using core.talleVia.types;

namespace core.talleVia.application
{
	class otNotificationToken : otObject
	{
		private otWeakReference<otObject> mRefObject;
		private otWeakReference<otObject> mSenderObject;
		private otThreadMutex mLock;

		public otNotificationToken(otObject refObject)
		{
			mRefObject = new otWeakReference<otObject>(refObject);
			mSenderObject = null;
			mLock = new otThreadMutex();
		}

		virtual public bool PostNotification(otObject sender, string name, otObject data)
		{
			var target = mRefObject.Get();
			if (target == null)
			{
				return false;
			}

			otWeakReference<otObject> senderObject = null;

			lock (mLock)
			{
				senderObject = mSenderObject;
			}

			if (senderObject != null)
			{
				otObject senderRecipient = senderObject.Get();
				if (senderRecipient == null)
				{
					return false;
				}

				// A living but different sender is skipped, yet true is returned because the token
				// remains usable.
				if (senderRecipient != sender)
				{
					return true;
				}
			}

			target.HandleNotification(sender, name, data);
			return true;
		}

		virtual public bool IsAlive()
		{
			var target = mRefObject.Get();
			if (target == null)
			{
				return false;
			}

			otWeakReference<otObject> senderObject = null;

			lock (mLock)
			{
				senderObject = mSenderObject;
			}

			if (senderObject != null && senderObject.Get() == null)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Returns this so the filter can be set while creating the token; a later call replaces
		/// the earlier sender.
		/// </summary>
		virtual public otNotificationToken FromSender(otObject sender)
		{
			lock (mLock)
			{
				mSenderObject = null;
				mSenderObject = new otWeakReference<otObject>(sender);
			}

			return this;
		}

		/// <summary>
		/// Tokens are equal when they point to the same living target; the sender filter is
		/// ignored, and a token whose target is gone equals only itself.
		/// </summary>
		public override bool IsEqual(otObject _object)
		{
			if (_object == null)
			{
				return false;
			}

			if (_object == this)
			{
				return true;
			}

			var thisObj = mRefObject.Get();
			if (thisObj == null)
			{
				return false;
			}

            var other = _object as otNotificationToken;
			if (other == null)
			{
				return false;
			}

			var otherObj = other.mRefObject.Get();
			if (otherObj == null)
			{
				return false;
			}

			return thisObj == otherObj;
		}
	}
}
