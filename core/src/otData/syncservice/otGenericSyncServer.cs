/*
 * Talks to a remote sync server over one shared HTTP connection, exchanging XML documents for a
 * single managed data set whose name comes from the database name. QueryServerForStatus caches the
 * master sequence number, server status, minimum protocol version and update count.
 * BeginUpdateRequest needs that cached sequence number to download a syncables document, which
 * UpdateGetNextItem walks one element at a time until EndUpdateRequest drops it and closes the
 * connection. Local changes go up one row at a time through SyncItem as a POSTed syncable
 * document, and the last row asks the server to release its lock. The customer id is fetched
 * lazily, is cleared on every login change, and requests add the password manager's user name and
 * password as basic authentication.
 */
using System;
using core.talleVia.application;
using core.talleVia.device;
using core.talleVia.file;
using core.talleVia.network;
using core.talleVia.prideDexs;
using core.talleVia.settings;
using core.talleVia.types;
using core.talleVia.util;
using core.talleVia.xml.dom2;
using core.talleVia.xml.sax2.nodes;
using core.melreTor.buildIdDiviner;
using core.melreTor.util;
using core.deprecated.dortaRia.common;

namespace core.otData.syncservice
{
	internal class otGenericSyncServer : otObject, IGenericSyncServer, IPasswordManagerLoginChangeListener
	{
		private void convHelper ()
		{
			return;
		}

		/// <summary>
		/// Protocol version sent in every item body and in the query strings of the status, update,
		/// release-lock and item requests; the server's own minimum arrives separately as
		/// min-sync-version.
		/// </summary>
		internal static int SYNC_CLIENT_PROTOCOL_VERSION = 4;

		/// <summary>
		/// Shared by every request except the schema fetch, which opens its own connection;
		/// EndUpdateRequest closes it.
		/// </summary>
		private otHTTPConnection mConnection;

		/// <summary>
		/// Root "syncables" element from the last successful BeginUpdateRequest, and the cursor
		/// into its children that UpdateGetNextItem advances.
		/// </summary>
		private otXmlElement mUpdateRequestContent;

		private int mUpdateRequestIndex;

		/// <summary>
		/// Cached customer id; null or "0" makes GetCustomerId ask the server again, and a login
		/// change resets it to null.
		/// </summary>
		private otString mCustomerId;

		/// <summary>
		/// Parallel header arrays kept index-aligned (Content-Type with text/xml, Accept with
		/// text/xml); SyncItem builds them lazily and sets both back to null after each call.
		/// </summary>
		private otMutableArray<otObject> mPostHeaderFields;

		private otMutableArray<otObject> mPostHeaderValues;

		private int mServerStatus;

		/// <summary>
		/// Zero means no error; set from the connection's error on a failed request, or to 4099 or
		/// 4106 by SyncItem and item parsing.
		/// </summary>
		private int mLastError;

		private int mServerMinProtocolVersion;

		/// <summary>
		/// Holds INVALID_SEQ_NUM until a status query finds the sequence-number tag;
		/// BeginUpdateRequest refuses to run while it is invalid.
		/// </summary>
		private long mLastCachedMasterSequenceNumber;

		private long mUpdatesAvailable;

		private otString mManagedDataSetName;

		private otString mReaderVersionString;

		public otGenericSyncServer (otString databaseName)
		{
			this.mUpdateRequestContent = null;
			this.mConnection = otHTTPConnection.CreateInstance ();
			// With a database named "books" this gives "managed_books", which is sent in URLs,
			// item bodies and schema paths and also names the response tags.
			this.mManagedDataSetName = otString.StringWithFormat ("managed_%1$@", new object[] {
				databaseName.ToPlatformString ()
			});
			this.mLastCachedMasterSequenceNumber = otSQLStatements.INVALID_SEQ_NUM;
			this.mCustomerId = null;
			this.mPostHeaderFields = null;
			this.mPostHeaderValues = null;
			this.mLastError = 0;
			this.mServerStatus = otConstValues.OT_SYNC_SERVER_STATUS_UNKNOWN;
			this.mServerMinProtocolVersion = 0;
			this.mReaderVersionString = null;
			// Registering lets RalvoLiaLoginHasChanged drop the cached customer id; without a
			// password manager no listener is added.
			otPasswordManager passwordManager = otPasswordManager.Instance ();
			if (passwordManager != null) {
				passwordManager.AddLoginChangeListener (this);
				return;
			}
		}

		/// <summary>
		/// Clearing the id makes the next GetCustomerId refetch it, so items are not sent under the
		/// previous account's id.
		/// </summary>
		public virtual void RalvoLiaLoginHasChanged (long fromId, long toId)
		{
			this.mCustomerId = null;
		}

		/// <summary>
		/// Builds a syncable XML document from one local row, POSTs it and parses the reply into a
		/// row or an otSyncServerError. Returns null with error 4099 when no customer id can be
		/// obtained, and null with the connection's error when the request fails. Passing lastItem
		/// adds release_lock=true to the URL.
		/// </summary>
		public virtual otObject SyncItem (otSyncRow itemPayload, bool lastItem)
		{
			otObject result = null;
			otMutableString body = otMutableString.CreateMutableString (4096);
			this.mLastError = 0;
			otString customerId = this.GetCustomerId ();
			// A customer id of "0" is treated the same as none, so nothing is sent.
			if (customerId == null || customerId.Equals ("0", true)) {
				this.mLastError = 4099;
				return result;
			}
			otMutableString syncUniqueId = otMutableString.CreateMutableString ();
			syncUniqueId.AppendInt64 (itemPayload.GetSyncUniqueId ());
			otMutableString sequenceNumber = otMutableString.CreateMutableString ();
			sequenceNumber.AppendInt64 (itemPayload.GetSequenceNumber ());
			string deviceId = otDevice.Instance ().GetDeviceId ();
			otString deviceModel = otDevice.Instance ().GetDeviceModel ();
			otString deviceOSVersionNumber = otDevice.Instance ().GetDeviceOSVersionNumber ();
			if (itemPayload != null) {
				body.Append ("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n", -1);
				body.Append ("  <syncable>\n", -1);
				body.Append ("    <device-id>", -1);
				// The device id is escaped twice, first for XML entities and then for non-ASCII
				// characters, before going into the body.
				if (deviceId != null && deviceId [0] != '\0') {
					otString escapedDeviceId = otStringUtilities.CreateStringByEscapingNonAscii (otStringUtilities.CreateStringByEscapingEntitiesForXML (otMutableString.CreateMutableString (deviceId)));
					body.Append (escapedDeviceId, -1);
				}
				body.Append ("</device-id>\n", -1);
				body.Append ("    <device-model>", -1);
				if (deviceModel != null && deviceModel.Length () > 0) {
					body.Append (deviceModel, -1);
				}
				body.Append ("</device-model>\n", -1);
				body.Append ("    <device-os>", -1);
				if (deviceOSVersionNumber != null && deviceOSVersionNumber.Length () > 0) {
					body.Append (deviceOSVersionNumber, -1);
				}
				body.Append ("</device-os>\n", -1);
				body.Append ("    <sync-client-protocol-version>", -1);
				body.AppendInt32 (otGenericSyncServer.SYNC_CLIENT_PROTOCOL_VERSION);
				body.Append ("</sync-client-protocol-version>\n", -1);
				body.Append ("    <managed-data-set>", -1);
				body.Append (this.mManagedDataSetName, -1);
				body.Append ("</managed-data-set>\n", -1);
				body.Append ("    <table-name>", -1);
				body.Append (itemPayload.GetTableName (), -1);
				body.Append ("</table-name>\n", -1);
				body.Append ("    <deleted>", -1);
				body.AppendInt64 (itemPayload.GetDeletedFlag ());
				body.Append ("</deleted>\n", -1);
				body.Append ("    <id>", -1);
				body.Append (syncUniqueId, -1);
				body.Append ("</id>\n", -1);
				body.Append ("    <customer-id>", -1);
				body.Append (customerId, -1);
				body.Append ("</customer-id>\n", -1);
				body.Append ("    <sequence-number>", -1);
				body.Append (sequenceNumber, -1);
				body.Append ("</sequence-number>\n", -1);
				// Each non-null column becomes a child of datum; for example a column
				// "author_name" becomes <author-name>, while "id" becomes <client-id> and
				// "syncable_item_id" is left out because it is already sent as the id element.
				body.Append ("    <datum>\n", -1);
				otMutableString tagName = otMutableString.CreateMutableString ();
				int columnCount = itemPayload.GetColumnCount ();
				for (int i = 0; i < columnCount; i++) {
					otSyncAttribute column = itemPayload.GetColumnAt (i);
					if (column != null && !column.IsNull () && !column.GetName ().Equals ("syncable_item_id", true)) {
						// Values are escaped the same way as the device id so that markup
						// characters and non-ASCII text survive inside the element.
						otString escapedValue = otStringUtilities.CreateStringByEscapingNonAscii (otStringUtilities.CreateStringByEscapingEntitiesForXML (column.GetValueAsString ()));
						body.Append ("      <", -1);
						if (column.GetName ().Equals ("id", true)) {
							tagName.Strcpy ("client-id");
						} else {
							tagName.Strcpy (column.GetName ());
							tagName.Replace ("_", "-", false);
						}
						body.Append (tagName, -1);
						body.Append (">\n        ", -1);
						body.Append (escapedValue, -1);
						body.Append ("\n      </", -1);
						body.Append (tagName, -1);
						body.Append (">\n", -1);
					}
				}
				body.Append ("    </datum>\n", -1);
				body.Append ("  </syncable>\n", -1);
			}
			if (this.mPostHeaderFields == null) {
				this.mPostHeaderFields = new otMutableArray<otObject> ();
				otMutableString contentTypeField = otMutableString.CreateMutableString ("Content-Type");
				otMutableString acceptField = otMutableString.CreateMutableString ("Accept");
				this.mPostHeaderFields.Append (contentTypeField);
				this.mPostHeaderFields.Append (acceptField);
			}
			if (this.mPostHeaderValues == null) {
				this.mPostHeaderValues = new otMutableArray<otObject> ();
				otMutableString contentTypeValue = otMutableString.CreateMutableString ("text/xml");
				otMutableString acceptValue = otMutableString.CreateMutableString ("text/xml");
				this.mPostHeaderValues.Append (contentTypeValue);
				this.mPostHeaderValues.Append (acceptValue);
			}
			this.setConnectionsCredentials ();
			otMutableString url = otMutableString.CreateMutableString (otRalvoLiaUrlManager.GetServerSyncPostItemUrlAsString ());
			// Only the final item of a batch carries release_lock=true, so the server keeps its
			// lock between earlier items.
			if (lastItem) {
				url.Append ("?release_lock=true", -1);
			}
			otInputStream stream = this.mConnection.Open (url.ToPlatformString (), (otArray<otObject>)this.mPostHeaderFields, (otArray<otObject>)this.mPostHeaderValues, "POST", body.ToOTString ());
			if (stream != null) {
				stream.setEncoding (1);
				otDomTree domTree = otDomParser.CreateDOMFromStream (stream);
				otXmlElement root = (domTree != null) ? domTree.GetRootElement () : null;
				this.mLastError = 0;
				// The reply root decides the result type through parseItem: a syncable becomes an
				// otSyncRow, an exception becomes an otSyncServerError, and anything else gives
				// null.
				result = (root != null) ? this.parseItem (root) : null;
				if (result != null && result is otSyncRow) {
					otSyncRow row = result as otSyncRow;
					// When the server's row has no item unique id, the local row's id is added as
					// an "id" column so the result still carries it.
					if (row != null && row.GetItemUniqueId () == otSQLStatements.INVALID_IUID) {
						row.AddIntegerColumn ("id", itemPayload.GetItemUniqueId ());
					}
				}
			} else {
				this.mLastError = this.mConnection.GetLastError ();
			}
			// Both header arrays are dropped after each call, so the next SyncItem builds them
			// again from scratch.
			this.mPostHeaderFields = null;
			this.mPostHeaderValues = null;
			return result;
		}

		/// <summary>
		/// Sends a DELETE to the release-lock URL for this data set; success needs both a stream
		/// back and a zero connection error. Unlike the other requests it does not write
		/// mLastError.
		/// </summary>
		public virtual bool ReleaseDeviceLock ()
		{
			otMutableString url = otMutableString.CreateMutableString (otRalvoLiaUrlManager.GetServerSyncReleaseLockUrlAsString ());
			url.Append ("&managed_data_set=", -1);
			url.Append (this.mManagedDataSetName, -1);
			url.Append ("&sync_client_protocol_version=", -1);
			url.AppendInt32 (otGenericSyncServer.SYNC_CLIENT_PROTOCOL_VERSION);
			otInputStream stream = this.mConnection.Open (url.ToPlatformString (), (otArray<otObject>)null, (otArray<otObject>)null, "DELETE", (otString)null);
			return stream != null && this.mConnection.GetLastError () == 0;
		}

		private void setConnectionsCredentials ()
		{
			this.setConnectionsCredentials (this.mConnection);
		}

		/// <summary>
		/// Reads the user name and password from the password manager on every call, so a changed
		/// login takes effect on the next request.
		/// </summary>
		private void setConnectionsCredentials (otHTTPConnection connection)
		{
			otPasswordManager passwordManager = otPasswordManager.Instance ();
			if (connection != null && passwordManager != null) {
				otString ralvoLiaUserName = passwordManager.GetRalvoLiaUserName ();
				otString ralvoLiaPassword = passwordManager.GetRalvoLiaPassword ();
				connection.AddBasicAuthentication (ralvoLiaUserName, ralvoLiaPassword);
			}
		}

		public virtual long GetMasterSequenceNumber ()
		{
			return this.mLastCachedMasterSequenceNumber;
		}

		/// <summary>
		/// Builds "&lt;build identifier&gt;_&lt;full build id&gt;_OS_&lt;OS version&gt;" once and
		/// caches it for the reader_version parameter.
		/// </summary>
		private otString getReaderVersionString ()
		{
			if (this.mReaderVersionString == null) {
				otMutableString versionString = otMutableString.CreateMutableString ();
				otDevice device = otDevice.Instance ();
				otApplication application = otApplication.Instance ();
				BuildId buildId = application.GetBuildId ();
				versionString.Append (application.GetBuildIdentifier (), -1);
				versionString.Append ("_", -1);
				versionString.Append (buildId.GetFullBuildIdString (), -1);
				versionString.Append ("_OS_", -1);
				versionString.Append (device.GetDeviceOSVersionNumber (), -1);
				this.mReaderVersionString = versionString.ToOTString ();
			}
			return this.mReaderVersionString;
		}

		/// <summary>
		/// Asks the user-info URL for the account's state and caches what it finds. All cached
		/// values are reset first, so after a failed request the sequence number is invalid, the
		/// status unknown and the update count zero. Returns true only when the data set's
		/// sequence-number tag was present.
		/// </summary>
		public virtual bool QueryServerForStatus (long aboveCutoff, bool doNotLock)
		{
			this.mLastCachedMasterSequenceNumber = otSQLStatements.INVALID_SEQ_NUM;
			this.mServerStatus = otConstValues.OT_SYNC_SERVER_STATUS_UNKNOWN;
			this.mUpdatesAvailable = 0L;
			if (this.mConnection != null) {
				this.setConnectionsCredentials ();
				otMutableString url = otMutableString.CreateMutableString (otRalvoLiaUrlManager.GetServerSyncGetUserInfoUrlAsString ());
				// doNotLock adds do_not_lock=true to the query; without it the request carries no
				// such flag.
				if (doNotLock) {
					url.Append ("&do_not_lock=true", -1);
				}
				url.Append ("&managed_data_set=", -1);
				url.Append (this.mManagedDataSetName, -1);
				// For example, with a cutoff of 42 this adds "&update_count=managed_books:42",
				// which the server answers in the update-count tag.
				if (aboveCutoff != otSQLStatements.INVALID_SEQ_NUM) {
					url.Append ("&update_count=", -1);
					url.Append (this.mManagedDataSetName, -1);
					url.Append (":", -1);
					url.AppendInt64 (aboveCutoff);
				}
				url.Append ("&sync_client_protocol_version=", -1);
				url.AppendInt32 (otGenericSyncServer.SYNC_CLIENT_PROTOCOL_VERSION);
				url.Append ("&reader_version=", -1);
				url.Append (this.getReaderVersionString (), -1);
				otInputStream stream = this.mConnection.Open (url.ToPlatformString (), (otArray<otObject>)null, (otArray<otObject>)null);
				if (stream != null) {
					// Response tags are the data set name with underscores turned into hyphens,
					// e.g. "managed-books-sequence-number" and "managed-books-update-count".
					otMutableString sequenceTag = otMutableString.CreateMutableString (this.mManagedDataSetName);
					sequenceTag.Append ("-sequence-number", -1);
					sequenceTag.Replace ('_', '-');
					string sequenceTagName = sequenceTag.ToPlatformString ();
					otMutableString updateCountTag = otMutableString.CreateMutableString (this.mManagedDataSetName);
					updateCountTag.Append ("-update-count", -1);
					updateCountTag.Replace ('_', '-');
					string updateCountTagName = updateCountTag.ToPlatformString ();
					stream.setEncoding (1);
					otDomTree domTree = otDomParser.CreateDOMFromStream (stream);
					otXmlElement root = (domTree != null) ? domTree.GetRootElement () : null;
					if (root != null && root.IsTagNamed ("customer")) {
						otArray<otXmlNode> children = root.GetChildren ();
						int count = children.Length ();
						for (int i = 0; i < count; i++) {
							otXmlElement child = children.GetAt (i) as otXmlElement;
							if (child != null) {
								if (child.IsTagNamed (sequenceTagName)) {
									otString fromElementTextNode = otString.CreateString (child.GetText ());
									this.mLastCachedMasterSequenceNumber = fromElementTextNode.ToINT64 ();
								} else {
									// Only "online", "offline" and "customer-locked" change the
									// status; any other text leaves it unknown.
									if (child.IsTagNamed ("system-status")) {
										otString text = otString.CreateString (child.GetText ());
										if (text.Equals ("online", true)) {
											this.mServerStatus = otConstValues.OT_SYNC_SERVER_STATUS_ONLINE;
										} else {
											if (text.Equals ("offline", true)) {
												this.mServerStatus = otConstValues.OT_SYNC_SERVER_STATUS_OFFLINE;
											} else {
												if (text.Equals ("customer-locked", true)) {
													this.mServerStatus = otConstValues.OT_SYNC_SERVER_STATUS_CUSTOMER_LOCKED;
												}
											}
										}
									} else {
										if (child.IsTagNamed ("min-sync-version")) {
											otString minVersionText = otString.CreateString (child.GetText ());
											this.mServerMinProtocolVersion = minVersionText.ToInt32 ();
										} else {
											if (child.IsTagNamed (updateCountTagName)) {
												otString fromElementTextNode = otString.CreateString (child.GetText ());
												this.mUpdatesAvailable = fromElementTextNode.ToINT64 ();
											}
										}
									}
								}
							}
						}
					}
				} else {
					this.mLastError = this.mConnection.GetLastError ();
				}
			}
			return this.mLastCachedMasterSequenceNumber != otSQLStatements.INVALID_SEQ_NUM;
		}

		public virtual int GetMinProtocolVersion ()
		{
			return this.mServerMinProtocolVersion;
		}

		public virtual long GetNumUpdatesAvailable ()
		{
			return this.mUpdatesAvailable;
		}

		/// <summary>
		/// Returns the cached id, or when it is null or "0" fetches the user-info document with
		/// do_not_lock=true and takes the text of the first user-id child of the customer root. An
		/// empty user-id, a failed request or an unexpected root leaves the cached value as it was,
		/// so the caller may still get null or "0".
		/// </summary>
		public virtual otString GetCustomerId ()
		{
			if (this.mCustomerId == null || this.mCustomerId.Equals ("0", true)) {
				if (this.mConnection != null) {
					this.setConnectionsCredentials ();
					otMutableString url = otMutableString.CreateMutableString (otRalvoLiaUrlManager.GetServerSyncGetUserInfoUrlAsString ());
					url.Append ("&do_not_lock=true", -1);
					otInputStream stream = this.mConnection.Open (url.ToPlatformString (), (otArray<otObject>)null, (otArray<otObject>)null);
					if (stream != null) {
						stream.setEncoding (1);
						otDomTree domTree = otDomParser.CreateDOMFromStream (stream);
						otXmlElement root = (domTree != null) ? domTree.GetRootElement () : null;
						if (root != null && root.IsTagNamed ("customer")) {
							otArray<otXmlNode> children = root.GetChildren ();
							int count = children.Length ();
							for (int i = 0; i < count; i++) {
								otXmlElement child = children.GetAt (i) as otXmlElement;
								if (child != null && child.IsTagNamed ("user-id")) {
									string text = child.GetText ();
									if (text.Length <= 0) {
										break;
									}
									this.mCustomerId = null;
									this.mCustomerId = otString.CreateString (text);
									break;
								}
							}
						}
						domTree = null;
					} else {
						this.mLastError = this.mConnection.GetLastError ();
					}
				}
			}
			return this.mCustomerId;
		}

		public virtual int GetServerStatusMessage ()
		{
			return this.mServerStatus;
		}

		/// <summary>
		/// Needs a valid cached master sequence number, so a successful QueryServerForStatus must
		/// come first and ClearLastCachedMasterSequenceNumber blocks it again. Requests updates
		/// after seqNum and keeps the "syncables" root with its cursor reset to zero; any other
		/// root, or a failed request, returns false.
		/// </summary>
		public virtual bool BeginUpdateRequest (long seqNum)
		{
			bool result = false;
			if (this.mConnection != null && this.mLastCachedMasterSequenceNumber != otSQLStatements.INVALID_SEQ_NUM) {
				this.mLastError = 0;
				// seqNum is appended directly after the request-update URL, so the URL string must
				// end where that value belongs.
				otMutableString url = otMutableString.CreateMutableString (otRalvoLiaUrlManager.GetServerSyncRequestUpdateUrlAsString ().ToPlatformString ());
				url.AppendInt64 (seqNum);
				url.Append ("&managed_data_set=", -1);
				url.Append (this.mManagedDataSetName, -1);
				url.Append ("&sync_client_protocol_version=", -1);
				url.AppendInt32 (otGenericSyncServer.SYNC_CLIENT_PROTOCOL_VERSION);
				url.Append ("&reader_version=", -1);
				url.Append (this.getReaderVersionString (), -1);
				this.setConnectionsCredentials ();
				otInputStream stream = this.mConnection.Open (url.ToPlatformString (), (otArray<otObject>)null, (otArray<otObject>)null);
				url = null;
				if (stream == null) {
					this.mLastError = this.mConnection.GetLastError ();
				} else {
					stream.setEncoding (1);
					// Any earlier document is dropped before parsing, so a reply with the wrong
					// root leaves no content to iterate.
					this.mUpdateRequestContent = null;
					otDomTree domTree = otDomParser.CreateDOMFromStream (stream);
					otXmlElement root = (domTree != null) ? domTree.GetRootElement () : null;
					if (root != null && root.IsTagNamed ("syncables")) {
						this.mUpdateRequestContent = root;
						this.mUpdateRequestIndex = 0;
						result = true;
					}
					domTree = null;
				}
			}
			return result;
		}

		/// <summary>
		/// Turns a syncable element into an otSyncRow. It needs table-name, table-version,
		/// sequence-number and an id, taken from the top-level id or from datum's syncable-item-id.
		/// If any is missing the row is dropped with error 4106, and an id equal to INVALID_SUID is
		/// dropped with 4099.
		/// </summary>
		public virtual otObject parseSyncableItem (otXmlElement tag)
		{
			otSyncRow row = new otSyncRow ();
			bool hasClientId = false;
			bool hasSyncUniqueId = false;
			bool hasTableName = false;
			bool hasTableVersion = false;
			bool hasSequenceNumber = false;
			otArray<otXmlNode> children = tag.GetChildren ();
			int count = children.Length ();
			for (int i = 0; i < count; i++) {
				tag = (children.GetAt (i) as otXmlElement);
				if (tag != null) {
					if (tag.IsTagNamed ("deleted")) {
						long iInt = otString.CreateString (tag.GetText ()).ToINT64 ();
						row.SetDeletedFlag (iInt);
					} else {
						if (tag.IsTagNamed ("id")) {
							long suidInt = otString.CreateString (tag.GetText ()).ToINT64 ();
							row.SetSyncUniqueId (suidInt);
							hasSyncUniqueId = true;
						} else {
							if (tag.IsTagNamed ("table-name")) {
								otString value = otString.CreateString (tag.GetText ());
								row.SetTableName (value);
								hasTableName = true;
							} else {
								if (tag.IsTagNamed ("table-version")) {
									otString fromElementTextNode = otString.CreateString (tag.GetText ());
									row.setTableVersion (fromElementTextNode.ToInt32 ());
									hasTableVersion = true;
								} else {
									if (tag.IsTagNamed ("sequence-number")) {
										long sequenceInt = otString.CreateString (tag.GetText ()).ToINT64 ();
										row.SetSequenceNumber (sequenceInt);
										hasSequenceNumber = true;
									} else {
										if (tag.IsTagNamed ("datum")) {
											otMutableString columnName = otMutableString.CreateMutableString ();
											otArray<otXmlNode> datumChildren = tag.GetChildren ();
											int datumCount = datumChildren.Length ();
											for (int j = 0; j < datumCount; j++) {
												tag = (datumChildren.GetAt (j) as otXmlElement);
												if (tag != null) {
													// Only the first client-id is kept, stored as the
													// "id" column; a later one falls through and is
													// skipped by the exclusion test below.
													if (!hasClientId && tag.IsTagNamed ("client-id")) {
														otString value = otString.CreateString (tag.GetText ());
														row.AddStringColumn ("id", value);
														hasClientId = true;
													} else {
														// syncable-item-id is used only when no top-level id
														// has been read yet; a top-level id that comes after
														// datum still overwrites it.
														if (!hasSyncUniqueId && tag.IsTagNamed ("syncable-item-id")) {
															long itemSuidInt = otString.CreateString (tag.GetText ()).ToINT64 ();
															row.SetSyncUniqueId (itemSuidInt);
															hasSyncUniqueId = true;
														} else {
															if (!tag.IsTagNamed ("client-id") && !tag.IsTagNamed ("syncable-item-id") && !tag.IsTagNamed ("customer-id") && !tag.IsTagNamed ("id")) {
																otMutableString columnValue = otMutableString.CreateMutableString (tag.GetText ());
																columnName.Strcpy (tag.GetName ());
																// Tag names map back to column names, e.g.
																// <author-name> becomes column "author_name".
																columnName.Replace ("-", "_", false);
																// An empty name column gets the placeholder
																// "name_cannot_be_empty"; other empty values become
																// null columns.
																if (columnValue.Length () == 0 && columnName.Equals ("name", false)) {
																	columnValue.Append ("name_cannot_be_empty", -1);
																}
																if (columnValue.Length () > 0) {
																	row.AddStringColumn (columnName.ToOTString (), columnValue.ToOTString ());
																} else {
																	row.AddNullColumn (columnName.ToOTString ());
																}
															}
														}
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
			if (!hasTableName || !hasTableVersion || !hasSequenceNumber || !hasSyncUniqueId) {
				this.mLastError = 4106;
				row = null;
			} else {
				if (row == null || row.GetSyncUniqueId () == otSQLStatements.INVALID_SUID) {
					this.mLastError = 4099;
					row = null;
				}
			}
			return row;
		}

		/// <summary>
		/// Copies the type and message children into an otSyncServerError; missing children leave
		/// those fields unset, and an exception element always yields an error object.
		/// </summary>
		private otObject parseExceptionItem (otXmlElement tag)
		{
			otSyncServerError error = new otSyncServerError ();
			otArray<otXmlNode> children = tag.GetChildren ();
			int count = children.Length ();
			for (int i = 0; i < count; i++) {
				tag = (children.GetAt (i) as otXmlElement);
				if (tag != null) {
					if (tag.IsTagNamed ("type")) {
						otString value = otString.CreateString (tag.GetText ());
						error.SetType (value);
					}
					if (tag.IsTagNamed ("message")) {
						otString message = otString.CreateString (tag.GetText ());
						error.SetMessage (message);
					}
				}
			}
			return error;
		}

		/// <summary>
		/// Returns null for any element that is neither syncable nor exception, and callers see
		/// that null the same way as a failed parse.
		/// </summary>
		private otObject parseItem (otXmlElement tag)
		{
			if (tag.IsTagNamed ("syncable")) {
				return this.parseSyncableItem (tag);
			}
			if (tag.IsTagNamed ("exception")) {
				return this.parseExceptionItem (tag);
			}
			return null;
		}

		/// <summary>
		/// Fetches the schema and migration list from a URL such as
		/// ".../managed_books/orders/3.xml" for table "orders" from version 3. Each
		/// managed-data-schema element becomes one otTableSchemaOrMigration of its table-version
		/// and sqlite3-schema. The list is sorted before it is returned, and a failed request or a
		/// wrong root gives an empty list without setting mLastError.
		/// </summary>
		public virtual otArray<otObject> GetTableSchemaAndOrMigrations (otString tableName, int fromVersion)
		{
			otMutableArray<otObject> result = new otMutableArray<otObject> ();
			// A fresh connection is used here, so this call leaves the shared connection and its
			// update document as they are.
			otHTTPConnection connection = otHTTPConnection.CreateInstance ();
			if (connection != null) {
				this.setConnectionsCredentials (connection);
				otMutableString url = otMutableString.CreateMutableString (otRalvoLiaUrlManager.GetServerSyncGetTableSchemaUrlAsString ());
				url.Append ("/", -1);
				url.Append (this.mManagedDataSetName, -1);
				url.Append ("/", -1);
				url.Append (tableName, -1);
				url.Append ("/", -1);
				url.AppendInt32 (fromVersion);
				url.Append (".xml", -1);
				otInputStream stream = connection.Open (url.ToPlatformString (), (otArray<otObject>)null, (otArray<otObject>)null);
				if (stream != null) {
					stream.setEncoding (1);
					otDomTree domTree = otDomParser.CreateDOMFromStream (stream);
					otXmlElement root = (domTree != null) ? domTree.GetRootElement () : null;
					if (root != null && root.IsTagNamed ("managed-data-schemas")) {
						otArray<otXmlNode> children = root.GetChildren ();
						int count = children.Length ();
						for (int i = 0; i < count; i++) {
							otXmlElement child = children.GetAt (i) as otXmlElement;
							if (child != null && child.IsTagNamed ("managed-data-schema")) {
								otString schema = null;
								otString tableVersion = null;
								otArray<otXmlNode> schemaChildren = child.GetChildren ();
								int schemaCount = schemaChildren.Length ();
								for (int j = 0; j < schemaCount; j++) {
									child = (schemaChildren.GetAt (j) as otXmlElement);
									if (child != null) {
										if (child.IsTagNamed ("sqlite3-schema")) {
											schema = otString.StringWithWChars (child.GetText ());
										}
										if (child.IsTagNamed ("table-version")) {
											tableVersion = otString.StringWithWChars (child.GetText ());
										}
									}
								}
								otTableSchemaOrMigration value = new otTableSchemaOrMigration (tableVersion.ToInt32 (), schema);
								result.Append (value);
							}
						}
					}
				}
			}
			result.Sort ();
			return result;
		}

		public virtual otString GetManagedDataSetName ()
		{
			return this.mManagedDataSetName;
		}

		public virtual void ClearLastError ()
		{
			this.mLastError = 0;
		}

		public virtual int GetLastError ()
		{
			return this.mLastError;
		}

		/// <summary>
		/// Moves the cursor past non-element children such as whitespace text and parses the next
		/// element; returns null once the children run out. It needs the content from a successful
		/// BeginUpdateRequest, and a null can also come from an element parseItem does not know.
		/// </summary>
		public virtual otObject UpdateGetNextItem ()
		{
			this.mLastError = 0;
			otXmlElement item = null;
			otArray<otXmlNode> children = this.mUpdateRequestContent.GetChildren ();
			while (item == null && this.mUpdateRequestIndex < children.Length ()) {
				item = (children.GetAt (this.mUpdateRequestIndex++) as otXmlElement);
			}
			if (item == null) {
				return null;
			}
			return this.parseItem (item);
		}

		/// <summary>
		/// Drops the downloaded document and closes the shared connection; the result is false on
		/// every path.
		/// </summary>
		public virtual bool EndUpdateRequest ()
		{
			bool result = false;
			this.mUpdateRequestContent = null;
			this.mUpdateRequestContent = null;
			this.mConnection.Close ();
			return result;
		}

		/// <summary>
		/// Invalidating the cached number makes BeginUpdateRequest refuse until
		/// QueryServerForStatus runs again.
		/// </summary>
		public virtual void ClearLastCachedMasterSequenceNumber ()
		{
			this.mLastCachedMasterSequenceNumber = otSQLStatements.INVALID_SEQ_NUM;
		}
	}
}
