/*
 * Runs a background loop that asks the sync server for its status and per-data-set update counts,
 * then posts the parsed result as a SyncServerStatusUpdate notification. Callers register data set
 * names together with the sequence number they already hold, and each poll sends these in the
 * query so the server can report how many updates exist beyond them. The loop wakes when the sync
 * interval runs out, or when registration, pause or resume pulses mServiceLoopBeginCondition. The
 * server's reply can change that interval. mLock guards the registered sets, while mPaused and
 * mRefreshNeeded decide when the loop proceeds.
 */
namespace core.otData.syncservice {
	using System;
	using System.Threading;
	using talleVia.prideDexs;
	using talleVia.types;
	using talleVia.util;
	using talleVia.thread;
	using talleVia.network;
	using talleVia.settings;
	using talleVia.application;
	using talleVia.@file;
	using talleVia.xml.dom2;
	using talleVia.xml.sax2.nodes;
	using melreTor.util;
	using deprecated.dortaRia.common;

	class otSyncServerStatusService : otServiceTask	{
		private static int		SYNC_STATUS_SLEEP_INTERVAL = 150;
		private static int		DEFAULT_STATUS_INTERVAL = 4800; // milliseconds

		protected otHTTPConnection			mConnection;
		protected otDictionary				mManagedDataSets;		// This is a dictionary of otStrings => otInt64 which pair up dataset names with the query client seq num (for seeing how many updates are available)
		protected bool						mRefreshNeeded;
		protected int						mSyncInterval;

		public otSyncServerStatusService() {
			mConnection = null;
			mPaused = false;
			mSyncInterval = DEFAULT_STATUS_INTERVAL;
			mManagedDataSets = new otDictionary();
			setServiceSyncronizerPriority(1);
		}
		/// <summary>
		/// Reads the current credentials from the password manager on every poll and adds them as
		/// basic authentication. Nothing happens if either the connection or the manager is
		/// missing.
		/// </summary>
		protected virtual void setConnectionsCredentials() {
			otPasswordManager pm = otPasswordManager.Instance();
			if (mConnection != null && pm != null) {
				otString username = pm.GetRalvoLiaUserName();
				otString password = pm.GetRalvoLiaPassword();

				mConnection.AddBasicAuthentication(username,password);
			}
		}
		/// <summary>
		/// Stores or overwrites the set's cached sequence number, flags a refresh and wakes the
		/// loop, so the next poll runs now instead of after the interval.
		/// mServiceLoopBeginCondition is taken while mLock is held, and any code that nests the two
		/// should keep this order.
		/// </summary>
		public virtual void RegisterDataSetForQuery(otString dataSetName,long cachedSeqNum) {
			lock (mLock) {
				if (mManagedDataSets != null) {
					otString dname = otString.CreateString(dataSetName);
					otInt64 num = new otInt64(cachedSeqNum);
					
					mManagedDataSets.SetValueForKey(dname,num);
					dname = null;
					num = null;
					
					mRefreshNeeded = true;
					lock (mServiceLoopBeginCondition) {
						Monitor.PulseAll(mServiceLoopBeginCondition);
					}
				}
			}
		}
		/// <summary>
		/// Builds the query URL, performs a blocking HTTP request, parses the XML reply into a new
		/// status message and posts it. When the open fails, the message carries only the
		/// connection error. The message is posted in both cases.
		/// </summary>
		protected virtual void getSyncServerStatus() {
			otSyncServerStatusMessage retVal = new otSyncServerStatusMessage();

			if (mConnection == null) {
				mConnection = otHTTPConnection.CreateInstance();
			}

			setConnectionsCredentials();

			otMutableString fullUrl = otMutableString.CreateMutableString(otRalvoLiaUrlManager.GetServerSyncGetUserInfoUrlAsString());
			otInputStream stream;
			
			lock (mLock) {
				otArray<otObject> keys = mManagedDataSets.GetKeys();
				int total = keys.Length();
				int appendedValues = 0;
				int i;
				
				for (i=0;i<total;++i) {
					otString key = keys.GetAt(i) as otString;
					if (key != null) {
						otInt64 val = mManagedDataSets.GetValueForKey(key) as otInt64;
						// Sets registered with INVALID_SEQ_NUM are left out of the query. For
						// example, set a at 5 and set b at 9 give &update_count=a:5,b:9.
						if (val != null && val.GetValue() != otSQLStatements.INVALID_SEQ_NUM) {
							if (appendedValues == 0) {
								fullUrl.Append("&update_count=",-1);
							} else {
								fullUrl.Append(",",-1);
							}
							fullUrl.Append((string)key,-1);
							fullUrl.Append(":",-1);
							fullUrl.AppendInt64(val.GetValue());
							++appendedValues;
						}
					}
				}
				mRefreshNeeded = false;
			}
			
			fullUrl.Append("&do_not_lock=true&sync_client_protocol_version=",-1);
			fullUrl.AppendInt32(otGenericSyncServer.SYNC_CLIENT_PROTOCOL_VERSION);
			stream = mConnection.Open(fullUrl.ToPlatformString(), (otArray<otObject>)null, (otArray<otObject>)null);
			fullUrl = null;

			if (stream != null) {
				stream.setEncoding(1);
				
				otDomTree tree = otDomParser.CreateDOMFromStream(stream);
				otXmlElement root = (tree != null) ? tree.GetRootElement() : null;
				
				if (root != null && root.IsTagNamed("customer")) {
					otArray<otXmlNode> childNodes = root.GetChildren();
					int total = childNodes.Length();
					int i;
					
					for (i=0;i<total;++i) {
						otXmlElement child = childNodes.GetAt(i) as otXmlElement;
						if (child != null) {
							otString name = otString.StringWithWChars(child.GetName());
							if (name.EndsWith("-sequence-number",true)) {
								// The text before the suffix becomes the data set name, with
								// dashes turned into underscores. So an element named
								// my-set-sequence-number reports data set my_set, and the
								// update-count branch splits names the same way.
								otMutableString dataSet = name.Substring(0,name.IndexOfSubstring(0,"-sequence-number",false)).ToOTMutableString();
								dataSet.Replace('-','_');
								otString value = otString.StringWithWChars(child.GetText());
								retVal.SetManagedDataSetMasterSeqNum(dataSet.ToOTString(),value.ToINT64());
							} else if (name.Equals("system-status",true)) {
								otString value = otString.StringWithWChars(child.GetText());									
								// Any other text leaves the status at the message's constructor
								// default.
								if (value.Equals("online",true)) {
									retVal.SetServerStatus(otConstValues.OT_SYNC_SERVER_STATUS_ONLINE);
								} else if (value.Equals("offline",true)) {
									retVal.SetServerStatus(otConstValues.OT_SYNC_SERVER_STATUS_OFFLINE);
								}
							} else if (name.Equals("min-sync-version",true)) {
								otString value = otString.StringWithWChars(child.GetText());
								retVal.SetServerProtocol(value.ToInt32());
							} else if (name.Equals("sync-client-push-update-wait",true)) {
								otString value = otString.StringWithWChars(child.GetText());
								// The server sends seconds and the value is stored as
								// milliseconds, so 5 becomes 5000.
								retVal.SetClientPushUpdateWait(value.ToInt32() * 1000);
							} else if (name.Equals("sync-client-query-timeout",true)) {
								// This value is also in seconds. A reply of 30 sets the wait
								// between polls to 30000 ms, and 0 restores
								// DEFAULT_STATUS_INTERVAL.
								int sleepStatusInterval = otString.StringWithWChars(child.GetText()).ToInt32() * 1000;
								if (sleepStatusInterval == 0)
									mSyncInterval = DEFAULT_STATUS_INTERVAL;
								else
									mSyncInterval = sleepStatusInterval;
							} else if (name.EndsWith("-update-count",true)) {
								otMutableString dataSet = name.Substring(0,name.IndexOfSubstring(0,"-update-count",false)).ToOTMutableString();
								dataSet.Replace('-','_');
								otString value = otString.StringWithWChars(child.GetText());
								retVal.SetManagedDataSetUpdateCount(dataSet.ToOTString(),value.ToINT64());
							}
						}
					}
				}
			} else {
				retVal.SetLastError(mConnection.GetLastError());
			}

			// The result is delivered through the notification center rather than returned, so
			// listeners receive the message object.
			otNotificationCenter.Instance().PostNotificationDelayed(null,"SyncServerStatusUpdate",retVal);
		}

		public virtual void UnregisterDataSetForQuery(otString dataSetName) {
			lock (mLock) {
				mManagedDataSets.RemoveValueForKey(dataSetName);
			}
		}
		/// <summary>
		/// The loop may proceed only when the base check passes, the service is not paused, and
		/// either a refresh is pending or cancellation was requested.
		/// </summary>
		protected override bool canContinue() {
			return base.canContinue() && 
				((mRefreshNeeded || mCancelationToken.CancelRequested()) && mPaused == false);
		}
		protected override void _doServiceLoop() {
			while (mCancelationToken.CancelRequested() == false) {
				try {
					lock (mServiceLoopBeginCondition)
					{
						bool waitTimeElapsed = false;

						 while (canContinue() == false && waitTimeElapsed == false) {
							// Monitor.Wait returns false on timeout, which ends the wait even
							// though canContinue is still false; this is what makes polling
							// periodic. A pulse only makes the loop recheck canContinue.
							waitTimeElapsed = Monitor.Wait(mServiceLoopBeginCondition, mSyncInterval) == false;
						}
					}
				} catch (Exception) {}
				
				// An exception thrown while waiting is swallowed, and the loop goes straight on to
				// servicing.
				beginServicing();
				
				// A paused or cancelled service, or one where background sync is not allowed,
				// still passes through beginServicing and endServicing but makes no request.
				if (mCancelationToken.CancelRequested() == false && mPaused == false) {					
					if (otSyncManager.Instance().IsBackgroundSyncAllowed()) {
						getSyncServerStatus();
					}
				}
				
				 mRefreshNeeded = false;
				endServicing();
				 // Wakes any thread that waits for a pass of the loop to finish.
				 lock (mServiceLoopDoneCondition) {
				 	 Monitor.PulseAll(mServiceLoopDoneCondition);
				  }
			}
		}
		public override string TaskName() {
			return "com.ralvolia.biblestudy.syncManager.statusThread";
		}
		/// <summary>
		/// Pulses so a waiting loop rechecks at once. While paused, canContinue is false and each
		/// timed-out wait skips the request.
		/// </summary>
		public virtual void PauseStatusUpdates() {
			 lock (mServiceLoopBeginCondition) {
				 mPaused = true;
				 Monitor.PulseAll(mServiceLoopBeginCondition);
			}
		}
		public virtual void ResumeStatusUpdates() {
			 lock (mServiceLoopBeginCondition) {
				 mPaused = false;
				 Monitor.PulseAll(mServiceLoopBeginCondition);
			}
		}

	}

}
