/*
 * Keeps one group of synchronised views: leaders (web text views) and followers (listeners), both
 * held in weak reference arrays, plus one active leader held weakly. The constructor subscribes to
 * user-focus notifications, so focusing a registered leader makes it active. SetActiveLeader moves
 * the location-update subscription so it listens to that leader only. When the leader posts an
 * update, HandleNotification turns the range into start and end verse locations and passes them to
 * every live follower except the sender.
 */
using core.sybeTor.bibleInfo;
using core.sybeTor.ePub;
using core.sybeTor.library;
using core.sybeTor.location;
using core.sybeTor.util;
using core.talleVia.application;
using core.talleVia.logging;
using core.talleVia.prideDexs;
using core.talleVia.types;
using core.talleVia.util;
using core.melreTor.webTextView;

namespace core.melreTor.contentSync {
internal class otContentSyncGroup : otObject {


	public bool ContainsListener(IContentSyncListener listener) {
		return mLeaders.ContainsInstance(listener) 
			|| mFollowers.ContainsInstance(listener);
	}
	
	
	private void convHelper() {
	}

	public otContentSyncGroup(long groupID) {
		mLeaders = new otWeakReferenceArray();
		mActiveLeader = null;
		mFollowers = new otWeakReferenceArray();
		mGroupID = groupID;
		
		// Focus comes from any sender; SetActiveLeader ignores views that are not registered
		// leaders.
		otNotificationCenter.Instance().RegisterObjectForNotification(this, "WEB_TEXT_VIEW_USER_FOCUS");
	}

	override public void HandleNotification(otObject sender, string notificationName, otObject notificationData) {
		if(notificationName == "WINDOW_LOCATION_UPDATE") {
			
			otLocationRange locationRange = notificationData as otLocationRange;
			if(locationRange == null) {
				otLogger.Instance().LogWarning("Null location range...".PrintF());
				return;
			}
			
			otVerseLocation myStart = null, myEnd = null;
			otDocumentLocation locationStart = locationRange.GetStartLocation();
			if(locationStart != null) {
				// The start is widened to its whole verse through the verse data of the product's
				// main ePub. If the resource or its verse data is missing, or no verse is found,
				// it falls back to a plain verse location.
				otEPubWordLocation wordLocationStart = locationStart.CreateWordLocation();
				long productIdStart = wordLocationStart.GetProductId();
				otEPubResource resourceStart = otLibrary.Instance().GetMainEPubFromProductId(productIdStart);
				if(resourceStart != null) {
					otEPubBibleInfo resourceStartInfo = resourceStart.GetVerseData();
					if(resourceStartInfo != null) {
						myStart = resourceStartInfo.GetWholeVerseFromWordLocation(wordLocationStart);
					}
				}
				
				if(myStart == null)
					myStart = locationStart.CreateVerseLocation();
				
				wordLocationStart = null;
			}
			
			
			otDocumentLocation locationEnd = locationRange.GetEndLocation();
			if(locationEnd != null) {
				// The end is not widened; it keeps its exact word location.
				myEnd = locationEnd.CreateVerseLocation();
				if(myEnd != null)
					myEnd.SetWordLocation(locationEnd.GetWordLocation());
			}
			
			// Empty locations become null, so a follower can receive null for either end.
			if(myStart != null && myStart.IsEmpty())
				myStart = null;
			if(myEnd != null && myEnd.IsEmpty())
				myEnd = null;
			
			otArray<IObject> followerObjArr = mFollowers.GetAliveObjects();

			int followerCount = followerObjArr.Length();
			for(int x = 0; x < followerCount; x++) {
				IContentSyncListener listener = followerObjArr.GetAt(x) as IContentSyncListener;
				// Skipping the sender keeps a leader that is also a follower from being sent its
				// own update.
				if(listener != null && (!listener.IsEqual(sender))) {
					listener.LocationChanged(myStart, myEnd);
				}
			}
			myEnd = null;
			
		}
		else if(notificationName == "WEB_TEXT_VIEW_USER_FOCUS") {
			SetActiveLeader((otWebTextView)sender);
		}
	}
	
	private otWebTextView GetActiveLeader() {
		otWeakReference<otWebTextView> leaderRef = mActiveLeader;
		if(leaderRef == null)
			return null;
		return leaderRef.Get();
	}
	
	public virtual void SetActiveLeader(otWebTextView webView) {
		otWebTextView currentLeader = GetActiveLeader();
		// The leader changes only when the new value differs and is either null (clearing) or
		// already in mLeaders. For example, focusing a view that was never registered as a leader
		// leaves the current leader in place.
		if(webView != currentLeader && (webView == null || mLeaders.ContainsInstance(webView))) {
			
			// Unsubscribing before subscribing again keeps exactly one location-update
			// subscription, bound to one sender.
			if(currentLeader != null) {
				otNotificationCenter.Instance().UnregisterObjectForNotification(this, "WINDOW_LOCATION_UPDATE");
			}
			
			currentLeader = webView;
			
			if(currentLeader != null) {
				// FromSender limits the subscription to updates posted by this leader.
				otNotificationCenter.Instance().RegisterObjectForNotification(this, "WINDOW_LOCATION_UPDATE").FromSender(currentLeader);
			}
			
			mActiveLeader = null;
			mActiveLeader = (currentLeader != null)? new otWeakReference<otWebTextView>(currentLeader): null;
		}
	}
	
	/// <summary>
	/// Returns null when there is no leader or its view has been collected.
	/// </summary>
	public virtual otLocationRange GetCurrentLocation() {
		otWebTextView currentLeader = GetActiveLeader();
		if(currentLeader == null)
			return null;
		return currentLeader.GetCurrentLocationRange();
	}
	
	public virtual long GetGroupID() {
		return mGroupID;
	}
	
	public virtual void RegisterLeader(otWebTextView webView) {
		mLeaders.AddUniqueInstance(webView);
		// This checks the reference field, not whether its target is still alive.
		if(mActiveLeader == null)
			SetActiveLeader(webView);
	}
	
	public virtual void UnregisterLeader(otWebTextView webView) {
		// Clearing the active leader first drops the location-update subscription before the view
		// leaves the group.
		if(GetActiveLeader() == webView)
			SetActiveLeader(null);
		mLeaders.Remove(webView);
	}
	
	public virtual void RegisterFollower(IContentSyncListener follower) {
		mFollowers.AddUniqueInstance(follower);
	}
	
	public virtual void UnregisterFollower(IContentSyncListener follower) {
		mFollowers.Remove(follower);
	}
	
	public virtual bool ContainsAsFollower(IContentSyncListener follower) {
		return mFollowers.ContainsInstance(follower);
	}
	
	public virtual bool ContainsAsLeader(otWebTextView leader) {
		return mLeaders.ContainsInstance(leader);
	}

	/// <summary>
	/// Leader membership is tested only when the listener is also a web text view.
	/// </summary>
	public virtual bool Contains(IContentSyncListener leadOrFollow) {
		otWebTextView leader = leadOrFollow as otWebTextView;
		return (leader != null && ContainsAsLeader(leader)) 
			|| ContainsAsFollower(leadOrFollow);
	}
	
	private otWeakReference<otWebTextView> mActiveLeader;
	private otWeakReferenceArray mLeaders;
	private otWeakReferenceArray mFollowers;
	private long mGroupID;
}
}
