/*
 * Moves the web text view to a new document location in two stages and blocks the task thread
 * between them. doTask asks the page script to begin the change. It then waits on
 * mChangeCompleteCondition until HandleNotification stores the location the page reports and wakes
 * it. HandleNotification runs for the stage-two notification registered in the constructor. The
 * view performs the full change only when an answer arrived and the token is not cancelled.
 */
using System;

using core.talleVia.application;
using core.talleVia.types;
using core.talleVia.util;
using core.talleVia.json;
using core.sybeTor.location;
using System.Threading;
using core.talleVia.thread;
using core.talleVia.prideDexs;

namespace core.melreTor.webTextView.util
{
    internal class otChangeLocationTask : otObject, ITask
    {
        private otWebTextView mContext;
        private otDocumentLocation mLocation;
        private otDocumentLocation mResultLocation;
        private bool mConditionShouldWait;
        private otThreadCondition mChangeCompleteCondition;

        public otChangeLocationTask(otWebTextView context, otDocumentLocation location)
        {
            mContext = context;
            mResultLocation = null;
            mLocation = location;
            mChangeCompleteCondition = new otThreadCondition("ChangeCompleteCondition");
            // Registering here means each stage-two notification reaches this task, so
            // HandleNotification has to filter answers by sender.
            otNotificationCenter.Instance().RegisterObjectForNotification(this, "WEB_TEXT_VIEW_STAGE_TWO_LOCATION_CHANGE");
        }
        
        public virtual void doTask(otCancelationToken token)
        {
            lock (mChangeCompleteCondition) {
                // An answer that came before this change began was for an earlier change.
                mResultLocation = null;
            }
            mContext.RunJavascriptOnPage(otJavascriptManager.BeginChangeLocation(mLocation));
            
            try {
                // The null check runs under the same lock that HandleNotification takes, so an
                // answer that arrives between the script call and this point is not lost.
                // Monitor.Wait releases the lock while it waits and takes it back before
                // returning.
                lock (mChangeCompleteCondition) {
                    // Waits at most 60 seconds, unless the page has already answered.
                    if (mResultLocation == null) {
                        System.Threading.Monitor.Wait(mChangeCompleteCondition, 60000);
                    }
                }
            } catch (Exception) {
            }
            
            // A timeout, an exception from the wait or an answer that failed to parse each leaves
            // the result null, so no change is made.
            if (!token.CancelRequested() && mResultLocation != null) {
                mContext._doFullLocationChange(mResultLocation, token);
            }
        }

        /// <summary>
        /// Notifications from other views are ignored, as is data that does not convert to a JSON
        /// object. The parsed location is stored and every waiter is woken; if parsing fails, null
        /// is stored.
        /// </summary>
        public override void HandleNotification(otObject sender, string name, otObject data)
        {
            if (sender != mContext) {
                return;
            }
            
            otDictionary dict = data as otDictionary;
            
            if (dict == null) {
                return;
            }
            
            IJsonObject jsonLocation = dict.ToJsonValue() as IJsonObject;
            
            if (jsonLocation == null) {
                return;
            }
            
            lock (mChangeCompleteCondition) {
                mResultLocation = otDocumentLocation.TryCreateFromJson(jsonLocation);
                System.Threading.Monitor.PulseAll(mChangeCompleteCondition);
            }
        }
        
        public virtual string TaskName()
        {
            return "com.ralvolia.biblestudy.webTextView.changeLocationEvent";
        }
    }
}
