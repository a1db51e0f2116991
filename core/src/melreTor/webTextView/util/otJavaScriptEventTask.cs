/*
 * Unpacks a JSON message sent by the page script and hands each event in it to the web text view.
 * doTask parses the stored text once. An object is one event, and an array is handled element by
 * element in order. Anything else, including text that fails to parse, is dropped. HandleEvent
 * passes each event's name, its data and the cancellation token to the view.
 */
using core.talleVia.application;
using core.talleVia.json;
using core.talleVia.thread;
using core.talleVia.types;
using core.talleVia.util;
using core.talleVia.prideDexs;

namespace core.melreTor.webTextView.util
{
    internal class otJavaScriptEventTask : otObject, ITask
    {
        private otWebTextView mContext;
        private otString mData;

        public otJavaScriptEventTask(otWebTextView context, otString eventData)
        {
            mContext = context;
            mData = eventData;
        }
        
        public virtual void doTask(otCancelationToken token)
        {
            IJsonValue value = otJsonUtility.Parse(mData.ToPlatformString());
            IJsonObject notification = value as IJsonObject;
            
            if (notification != null) {
                HandleEvent(notification, token);
                return;
            }
            
            IJsonArray notificationArray = value as IJsonArray;
            
            if (notificationArray != null) {
                int length = notificationArray.Length();
                
                // The loop itself never checks the token, so every element is handed on even after
                // cancellation is requested.
                for (int i = 0; i < length; ++i) {
                    HandleEvent(notificationArray.GetObject(i), token);
                }
                
                return;
            }
        }

        /// <summary>
        /// An element that is null or has no string "mName" is skipped. "mData" is passed on as
        /// found, so it may be null.
        /// </summary>
        private void HandleEvent(IJsonObject notification, otCancelationToken token)
        {
            if (notification == null) {
                return;
            }
            
            string eventName = notification.GetAsString("mName");
            
            if (eventName == null) {
                return;
            }
            
            IJsonValue dataJson = notification.GetValue("mData");
            
            mContext.HandleJavascriptEvent(eventName, dataJson, token);
        }

        public virtual string TaskName()
        {
            return "com.ralvolia.biblestudy.webTextView.javaScriptEvent";
        }
    }
}
