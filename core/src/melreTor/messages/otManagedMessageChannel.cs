/*
 * Maps one row of the message_channels table to an object with a parent id, a name and a priority,
 * read and written by column name through the otManagedData base. Static lookups first check that
 * a row id exists in the manager's data context and only then wrap it, and the create variants add
 * a missing row first; overloads without a manager use otMessageDataManager.Instance(). Channels
 * loaded from JSON are keyed by their remote id, which becomes the local row id. The table model
 * is built lazily on first use and shared by every instance, and a channel's object id also links
 * it to its subscription record and to the messages that name it.
 */
using System;
using core.talleVia.types;
using core.talleVia.util;
using core.otData.managedData;
using core.talleVia.json;
using core.otData.sql;
using core.melreTor.messages;

namespace core.melreTor.messages
{
	class otManagedMessageChannel : otManagedData
	{
		/// <summary>
		/// Built once by TableModel() and reused afterwards; instances read it through
		/// GetTableName().
		/// </summary>
		internal static otTableModel mTableModel = null;

		internal static String TABLE_NAME_WCHAR="message_channels";
		internal static String MESSAGE_CHANNEL_PARENTID_COL_WCHAR = "parent_id";
		internal static String MESSAGE_CHANNEL_NAME_COL_WCHAR = "channel_name";
		internal static String MESSAGE_CHANNEL_PRIORITY_COL_WCHAR = "channel_priority";	

	    private void convHelper(){}

		internal virtual	long GetParentID()
		{
			return getInt64AtColumnNamed(MESSAGE_CHANNEL_PARENTID_COL_WCHAR);
		}
			
		internal virtual	void SetParentID(long ParentID)
		{
			putInt64AtColumnNamed(MESSAGE_CHANNEL_PARENTID_COL_WCHAR, ParentID);
		}
			
		internal virtual	otString GetChannelName()
		{
			return getStringAtColumnNamed(MESSAGE_CHANNEL_NAME_COL_WCHAR);
		}
			
		internal virtual	void SetChannelName(otString ChannelName)
		{
			putStringAtColumnNamed(MESSAGE_CHANNEL_NAME_COL_WCHAR, ChannelName);
		}
			
		/// <summary>
		/// Wraps the platform string in an otString and forwards to the otString overload, so both
		/// overloads write the same column.
		/// </summary>
		internal virtual void SetChannelName(String ChannelName)
		{
			otString ChannelName_otString = otString.CreateString(ChannelName);
			SetChannelName(ChannelName_otString);
			ChannelName_otString=null;
		}
			
		internal virtual	long GetPriority()
		{
			return getInt64AtColumnNamed(MESSAGE_CHANNEL_PRIORITY_COL_WCHAR);
		}
			
		internal virtual	void SetPriority(long Priority)
		{
			putInt64AtColumnNamed(MESSAGE_CHANNEL_PRIORITY_COL_WCHAR, Priority);
		}


		/// <summary>
		/// A null manager passes a null data context to the base. Calling TableName() here also
		/// forces the static table model to be built, and GetTableName() relies on that.
		/// </summary>
		public otManagedMessageChannel(long iuid, otMessageDataManager manager)
			: base(iuid, TableName(), manager != null ? manager.GetManagedDataContext() : null)
		{
		}


		internal static otManagedMessageChannel GetExistingMessageChannelWithId(long objectId)
		{
			return GetExistingMessageChannelWithIdWithManager(otMessageDataManager.Instance(), objectId);		
		}


		/// <summary>
		/// Returns null when the manager or its context is null, or when no row with objectId
		/// exists; it never creates a row.
		/// </summary>
		internal static otManagedMessageChannel GetExistingMessageChannelWithIdWithManager(otMessageDataManager manager, long objectId)
		{
			otManagedMessageChannel output = null;
			if(manager != null)
			{
				otManagedDataContext pContext = manager.GetManagedDataContext();
				if(pContext != null && pContext.ObjectExistsWithIdInTable(objectId, TableName(), false))
				{
					output = new otManagedMessageChannel(objectId, manager);
				}
			}
			return output;
		}


		internal static otArray<otManagedMessageChannel> GetExistingMessageChannelsWithIds(otArray<otInt64> objectIds)
		{
			return GetExistingMessageChannelsWithIdsWithManager(otMessageDataManager.Instance(), objectIds);
		}


		/// <summary>
		/// Looks up each id in order and keeps only the ones found, so the result can be shorter
		/// than the input. The array is allocated on the first hit, so null comes back for null,
		/// empty or all-missing input. For ids {3, 7, 9} where only 7 exists, the result holds one
		/// channel.
		/// </summary>
		internal static otArray<otManagedMessageChannel> GetExistingMessageChannelsWithIdsWithManager(otMessageDataManager manager, otArray<otInt64> objectIds)
		{
			if(objectIds == null || objectIds.Length() == 0)
			{
				return null;
			}

			otMutableArray<otManagedMessageChannel> output = null;
			int c = (int)objectIds.Length();
			int i =0;
			for(i =0; i < c; i++)
			{
				otInt64 curr = objectIds.GetAt(i);
				otManagedMessageChannel object_New = GetExistingMessageChannelWithIdWithManager(manager, curr.GetValue());
				if(object_New != null)
				{
					if(output == null)
					{
						output = new otMutableArray<otManagedMessageChannel>((int)objectIds.Length(), 10); 
					}
					output.Append(object_New);
				}
			}

			return output;
		}


		internal static otManagedMessageChannel GetExistingOrCreateNewMessageChannelWithId(long objectId)
		{
			return GetExistingOrCreateNewMessageChannelWithIdWithManager(otMessageDataManager.Instance(), objectId);		
		}


		/// <summary>
		/// Tries a plain lookup first and creates a row only when that finds nothing. The result is
		/// null when the manager or context is null or when the create call reports failure.
		/// </summary>
		internal static otManagedMessageChannel GetExistingOrCreateNewMessageChannelWithIdWithManager(otMessageDataManager manager, long objectId)
		{
			otManagedMessageChannel output = GetExistingMessageChannelWithIdWithManager(manager, objectId);	
			if(output == null && manager != null)
			{
				otManagedDataContext pContext = manager.GetManagedDataContext();
				if(pContext != null && pContext.CreateNewManagedDataWithIdInTable(objectId, TableName()))
				{
					output = new otManagedMessageChannel(objectId, manager);
				}
			}
			return output;
		}


		/// <summary>
		/// Unlike the lookup-only variant, every input position yields one entry. A failed create
		/// leaves a null at that index, so the result length always equals the input length.
		/// </summary>
		internal static otArray<otManagedMessageChannel> GetExistingOrCreateNewMessageChannelsWithIdsWithManager(otMessageDataManager manager, otArray<otInt64> objectIds)
		{
			otMutableArray<otManagedMessageChannel> output = null;
			if(objectIds == null || objectIds.Length() == 0)
			{
				return output;
			}

			int c = (int)objectIds.Length();
			output = new otMutableArray<otManagedMessageChannel>(c, 10); 
			int i=0;
			for(i=0; i < c; i++)
			{
				otInt64 curr = objectIds.GetAt(i);
				otManagedMessageChannel object_New = GetExistingOrCreateNewMessageChannelWithIdWithManager(manager, curr.GetValue());
				output.Append(object_New);
			}
			return output;
		}


        internal static otArray<otManagedMessageChannel> GetAllMessageChannels()
		{
			return GetAllMessageChannelsWithManager(otMessageDataManager.Instance());
		}


		internal static otArray<otManagedMessageChannel> GetAllMessageChannelsWithManager(otMessageDataManager manager)
		{
			otArray<otInt64> ids = GetAllMessageChannelIdsWithManager(manager);
			return GetExistingMessageChannelsWithIdsWithManager(manager, ids);
		}


		internal static otArray<otInt64> GetAllMessageChannelIds()
		{
			return GetAllMessageChannelIdsWithManager(otMessageDataManager.Instance());
		}


		/// <summary>
		/// Fetches every row id of the table. An empty result is turned into null so that callers
		/// test only for null when there are no rows.
		/// </summary>
		internal static otArray<otInt64> GetAllMessageChannelIdsWithManager(otMessageDataManager manager)
		{
			otFetchRequest request = new otFetchRequest(TableName());
			otArray<otInt64> output = manager.GetManagedDataContext().PerformFetchRequest(request);
			request=null;

			if(output != null && output.Length() == 0){
				 output = null;
			}
			return output;
		}


		/// <summary>
		/// Upserts a channel from a JSON object with id, priority and name fields, and reports
		/// through createdNew whether any row existed beforehand. The parent id is always reset to
		/// -1, which is the table default. The row is saved only when a channel object was
		/// obtained.
		/// </summary>
		public static otManagedMessageChannel loadFromJsonObjectAndInsertIfNecessary(IJsonObject json, otInt64 createdNew)
		{
			long remoteId = json.GetAsInt64("id");
			otManagedMessageChannel sar = otManagedMessageChannel.GetExistingMessageChannelWithId(remoteId);
			if (sar == null)
			{
				createdNew.SetValueAsBool(true);
				sar = otManagedMessageChannel.GetExistingOrCreateNewMessageChannelWithIdWithManager(otMessageDataManager.Instance(), remoteId);
			}
			else
			{
				createdNew.SetValueAsBool(false);
			}
			if (sar != null)
			{
				sar.SetParentID(-1);
				sar.SetPriority(json.GetAsInt64("priority"));
				sar.SetChannelName(json.GetAsString("name"));
				
				sar.Save();
			}
			return sar;
		}
		 
		/// <summary>
		/// Subscription state is kept by otMessageCenter and keyed by this channel's object id.
		/// </summary>
		public virtual void Subscribe()
		{
	    	otMessageCenter.Instance().SubscribeToChannel(GetObjectId());
		}
		 
		public virtual void Unsubscribe()
	    {
	    	otMessageCenter.Instance().UnsubscribeFromChannel(GetObjectId());
		}
		 
		/// <summary>
		/// A channel counts as subscribed when a subscription record exists whose id equals this
		/// channel's id; the record's contents are not checked.
		/// </summary>
		public virtual bool IsSubscribed()
		{
			otManagedMessageChannelSubscription sub = otManagedMessageChannelSubscription.GetExistingMessageChannelSubscriptionWithId(GetObjectId());
			return (sub != null) ? true : false;
		}
		 
		/// <summary>
		/// Returns this channel's messages whose pull-flag column is 0, newest start date first,
		/// keeping only those that IsValidInTime accepts. Messages that fail the time check are
		/// deleted through the data manager, so calling this also prunes expired messages.
		/// </summary>
		public virtual otArray<otManagedMessage> GetValidMessages()
	    {
	    	otFetchController controller = new otFetchController((otManagedDataManager)otMessageDataManager.Instance(), otManagedMessage.TABLE_NAME_WCHAR);
	    	otFetchPredicate predicate = new otFetchPredicate();
	    	predicate.AndColumnConstraint(otManagedMessage.MESSAGES_IS_PULL_COL_WCHAR, 0);
	    	predicate.AndColumnConstraint(otManagedMessage.MESSAGES_CHANNEL_ID_COL_WCHAR, GetObjectId());
	    	controller.SetPredicate(predicate);		

			// Produces the start-date column name followed by DESC, which gives newest-first
			// order.
			otString string_MESSAGES_START_DATE_COL_WCHAR_1 = otString.StringWithFormat("%1$@ DESC", otManagedMessage.MESSAGES_START_DATE_COL_WCHAR);
			otMutableArray<otString> descriptors = new otMutableArray<otString>();
			descriptors.Append(string_MESSAGES_START_DATE_COL_WCHAR_1);
	    	controller.SetSortDescriptors(descriptors);
			descriptors = null;
			predicate = null;

			otMutableArray<otManagedMessage> output = new otMutableArray<otManagedMessage>();
			otMutableArray<otManagedMessage> deleteMsgs = new otMutableArray<otManagedMessage>();
			// All matching rows sit in section 0 of the controller.
			long length = controller.GetTotalRowsInSection(0);
			int i=0;
			for(i=0; i < length; i++)
			{
				otManagedMessage pObj = new otManagedMessage(controller.GetManagedDataIDAt(0, i).GetValue(), otMessageDataManager.Instance());
				if(pObj.IsValidInTime())
				{
					output.Append(pObj);
				}
				else
				{
					deleteMsgs.Append(pObj);
				}
				pObj = null;
			}

			// Deletion waits until every row has been read, so no row is removed while the
			// controller is still being read by index.
			for(i=0;i<deleteMsgs.Length(); i++)
			{
				otMessageDataManager.Instance().DeleteMessage(deleteMsgs.GetAt(i));
			}
			deleteMsgs = null;
			controller=null;
        	return output;
		}
		
        

        

        /// <summary>
        /// Reads the static model directly; any constructed instance has already built it through
        /// TableName().
        /// </summary>
        public override otString GetTableName() { return mTableModel.GetTableName(); }


    	public static otString TableName(){ return TableModel().GetTableName(); }


		/// <summary>
		/// Builds the model on the first call with three columns, all optional and none unique:
		/// parent id (int64, default -1), channel name (string, default 'New Channel') and priority
		/// (int64, default 0). Later calls return the same object.
		/// </summary>
		public static otTableModel TableModel()
		{
			if(mTableModel == null){
				mTableModel = new otTableModel(TABLE_NAME_WCHAR);
				otTableModelAttribute pAttr = new otTableModelAttribute();
				pAttr.SetName(MESSAGE_CHANNEL_PARENTID_COL_WCHAR);
				pAttr.SetType(otDataModel.MODEL_TYPE_INT64);
				pAttr.SetOptional(true);
				pAttr.SetUnique(false);
				pAttr.SetDefaultValue(-1L);
				mTableModel.AddAttribute(pAttr);
				pAttr=null;
				otTableModelAttribute pAttr2 = new otTableModelAttribute();
				pAttr2.SetName(MESSAGE_CHANNEL_NAME_COL_WCHAR);
				pAttr2.SetType(otDataModel.MODEL_TYPE_STRING);
				pAttr2.SetOptional(true);
				pAttr2.SetUnique(false);
				pAttr2.SetDefaultValue("New Channel");
				mTableModel.AddAttribute(pAttr2);
				pAttr2=null;
				otTableModelAttribute pAttr3 = new otTableModelAttribute();
				pAttr3.SetName(MESSAGE_CHANNEL_PRIORITY_COL_WCHAR);
				pAttr3.SetType(otDataModel.MODEL_TYPE_INT64);
				pAttr3.SetOptional(true);
				pAttr3.SetUnique(false);
				pAttr3.SetDefaultValue(0L);
				mTableModel.AddAttribute(pAttr3);
				pAttr3=null;
			}
			return mTableModel;
		}

	}
}
