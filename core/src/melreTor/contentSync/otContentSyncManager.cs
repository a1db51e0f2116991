/*
 * Process-wide registry of sync groups keyed by group id, created on demand under one static
 * mutex. It bridges a window-layer listener interface onto core groups. MoveListenerIntoGroup and
 * GetCurrentSyncGroup map SyncGroup values onto group ids, and AllWindows never has a group.
 * Listeners passed from the window layer must also implement the core listener interface, or the
 * call throws. BridgedSyncListener wraps a window-layer listener so that core groups can call it.
 */
using System;
using core.melreTor.contentSync;
using core.talleVia.thread;
using core.talleVia.logging;
using core.talleVia.prideDexs;
using core.talleVia.util;
using System.Linq;
using core.melreTor.webTextView;
using core.melreTor.contentSync.windows;
using System.Threading.Tasks;
using core.sybeTor.location;

namespace core.melreTor.contentSync {
internal class otContentSyncManager : otObject, IContentSyncManager {
    internal static int SYNC_WINDOWS_WIN1_AND_WIN2_LEAD = 0;
    internal static int SYNC_WINDOWS_WIN1_LEAD = 1;
    internal static int SYNC_WINDOWS_WIN2_LEAD = 2;
    internal static int SYNC_SPLIT_WINDOWS = 139;
    internal static int WINDOW_SYNC_OPTIONS = 157;

	private static otContentSyncManager mInstance = null;
	/// <summary>
	/// Guards singleton creation and the dictionary in GetOrCreateSyncGroupForId,
	/// GetContainingGroupForListener and UnregisterFromAllGroups.
	/// </summary>
	private static otThreadMutex mLock = new otThreadMutex();

	protected otDictionary mSyncGroups;

	/// <summary>
	/// AllWindows yields null. Any other value's number is used as the group id, and the group is
	/// created if it is absent.
	/// </summary>
	private otContentSyncGroup GetSyncGroup(SyncGroup group) {
		if (group == SyncGroup.AllWindows)
			return null;
		return GetOrCreateSyncGroupForId((long)group);
	}

	public void MoveListenerIntoGroup(core.melreTor.contentSync.windows.IContentSyncListener listener, SyncGroup toGroup) {
		var coreListener = listener as IContentSyncListener;

		if (coreListener == null)
		{
			throw new InvalidOperationException($"Listener of type {listener.GetType().Name} does not implement required core interface.");
		}

		var coreWebTextView = coreListener as otWebTextView;

		// The listener is first removed from every existing group keyed by a SyncGroup value;
		// missing groups are not created. This keeps it out of its old group before it is added to
		// the new one.
		foreach (var group in Enum.GetValues(typeof(SyncGroup)).Cast<SyncGroup>().Where(@enum => @enum != SyncGroup.AllWindows)
			.Select(@enum => new { @enum, group = mSyncGroups.GetValueForKey((long)@enum) as otContentSyncGroup })
			.Where(a => a.group != null).Select(a => a.group))
		{
			if (coreWebTextView != null)
				group.UnregisterLeader(coreWebTextView);
			group.UnregisterFollower(coreListener);
		}

		var toGroupSafe = GetSyncGroup(toGroup);

		// Moving to AllWindows leaves the listener in no enum-backed group.
		if (toGroupSafe != null)
		{
			switch (toGroup)
			{
				case SyncGroup.Main:
					// In Main, only a view whose window type is Main becomes a leader; other
					// listeners there only follow.
					if (coreWebTextView != null && coreWebTextView.GetWindowType() == (int)core.melreTor.webTextView.WindowType.Main)
					{
						toGroupSafe.RegisterLeader(coreWebTextView);
					}
					// Every moved listener also follows, so a leader gets updates posted by other
					// leaders of its group.
					toGroupSafe.RegisterFollower(coreListener);
					break;
				case SyncGroup.Split:
				case SyncGroup.Popup:
				case SyncGroup.Floating:
					if (coreWebTextView != null)
					{
						// In these groups, any web text view leads.
						toGroupSafe.RegisterLeader(coreWebTextView);
					}
					toGroupSafe.RegisterFollower(coreListener);
					break;
			}
		}
	}

	public core.melreTor.contentSync.windows.IContentSyncListener WrapListener(core.melreTor.contentSync.windows.IContentSyncListener listener) {
		// The bridge holds the listener weakly, so wrapping does not keep it alive.
		return new BridgedSyncListener(listener);
	}
	
	public SyncGroup GetCurrentSyncGroup(core.melreTor.contentSync.windows.IContentSyncListener listener) {
		var coreListener = listener as IContentSyncListener;

		if (coreListener == null)
		{
			throw new InvalidOperationException($"Listener of type {listener.GetType().Name} does not implement required core interface.");
		}

		// Returns the first SyncGroup value, in declaration order, whose existing group contains
		// the listener. If none matches, FirstOrDefault yields the SyncGroup value numbered zero.
		return Enum.GetValues(typeof(SyncGroup)).Cast<SyncGroup>().Where(@enum =>
			@enum != SyncGroup.AllWindows)
				.Select(@enum => new {@enum, group = mSyncGroups.GetValueForKey((long)@enum) as otContentSyncGroup})
				.Where(a => a.group != null && a.group.ContainsListener(coreListener))
				.Select(a => a.@enum).FirstOrDefault();
	}

	private void convHelper() {
	}

	public static otContentSyncManager Instance() {
		// The lock is taken on every call, not only while the instance is created.
		lock (mLock) {
			if (mInstance == null)
				mInstance = new otContentSyncManager();
		}
		return mInstance;
	}

	public otContentSyncManager() {
		mSyncGroups = new otDictionary();
	}

	public virtual otContentSyncGroup GetOrCreateSyncGroupForId(long groupId) {
		otContentSyncGroup group = null;
		lock (mLock) {
			group = mSyncGroups.GetValueForKey(groupId) as otContentSyncGroup;
			if (group == null) {
				group = new otContentSyncGroup(groupId);
				mSyncGroups.SetValueForKey(groupId, group);
			}
		}
		return group;
	}

	/// <summary>
	/// Scans groups in dictionary value order and returns the first match, or null.
	/// </summary>
	public virtual otContentSyncGroup GetContainingGroupForListener(IContentSyncListener leadOrFolllow) {
		otContentSyncGroup containingGroup = null;
		lock (mLock) {
			otArray<otObject> groups = mSyncGroups.GetValues();
			for (int x = 0; x < groups.Length(); x++) {
				otContentSyncGroup group = groups.GetAt(x) as otContentSyncGroup;
				if (group != null && group.Contains(leadOrFolllow)) {
					containingGroup = group;
					break;
				}
			}
		}
		return containingGroup;
	}

	public virtual void UnregisterFromAllGroups(IContentSyncListener leadOrFollow) {
		otWebTextView leader = leadOrFollow as otWebTextView;
		lock (mLock) {
			// Scans every group in the dictionary, including ids that match no SyncGroup value.
			otArray<otObject> groups = mSyncGroups.GetValues();
			for (int x = 0; x < groups.Length(); x++) {
				otContentSyncGroup group = groups.GetAt(x) as otContentSyncGroup;
				if (group != null) {
					group.UnregisterFollower(leadOrFollow);
					if (leader != null)
						group.UnregisterLeader(leader);
				}
			}
		}
	}

	public sealed class BridgedSyncListener : otObject, IContentSyncListener, core.melreTor.contentSync.windows.IContentSyncListener
	{
		/// <summary>
		/// Once the handler is collected, forwarded updates are dropped silently.
		/// </summary>
		private readonly WeakReference<core.melreTor.contentSync.windows.IContentSyncListener> _handler;

		internal BridgedSyncListener(core.melreTor.contentSync.windows.IContentSyncListener handler)
		{
			if (handler == null) throw new ArgumentNullException(nameof(handler));
			_handler = new WeakReference<core.melreTor.contentSync.windows.IContentSyncListener>(handler);
		}

		/// <summary>
		/// Core groups call this synchronously. As async void, it returns to the group at the first
		/// await without waiting for the handler.
		/// </summary>
		async void IContentSyncListener.LocationChanged(otVerseLocation start, otVerseLocation end)
		{
			await LocationChangedAsync(start, end);
		}

		public async Task LocationChangedAsync(IVerseLocation start, IVerseLocation end)
		{
			core.melreTor.contentSync.windows.IContentSyncListener target;
			// With no live target, the task completes without doing anything.
			if (_handler.TryGetTarget(out target))
				await target.LocationChangedAsync(start, end);
		}
	}
}
}
