/*
 * Persists one content item for a history event as a row of the history_content table, holding the
 * owning event's id, a JSON string and a numeric type tag. The table layout is a static model
 * built lazily on first use; because the constructor asks for the table name, the model exists
 * before any instance touches its columns. SetFromHistoryData serializes a history data object
 * into the row and saves it, and CreateHistoryData reverses this, rebuilding an object only for
 * the parsing type.
 */
using System;
using System.Linq;
using core.otData.managedData;
using core.talleVia.types;
using Int64 = System.Int64;
using core.talleVia.json;
using core.sybeTor.history.windows;
using core.sybeTor.parsingInfo;
namespace core.sybeTor.history
{
	/// <summary>
	/// Each history event contains id's to any number of content items.  Each content item has
	/// a type and some JSON data.  A reference to the content item is stored in the event data.
	/// In this way as the content database schema evolves, the event database will not change.
	/// 
	/// For now, we keep things as simple as possible.  Each history event will have at most
	/// one content item in the form of a parsing history manager state.  We can add more
	/// complexity as our model evolves.
	/// </summary>
	internal class otHistoryContent : otManagedData, IHistoryContent
	{
		// implement the interface
		windows.IHistoryData IHistoryContent.CreateHistoryData()
		{
		    // Forwards to the public virtual method, so a subclass override also serves callers
		    // holding the interface.
		    return CreateHistoryData();
		}
		private void convHelper()
		{
		}
	    /// <summary>
	    /// Type tags kept in the type column; 0 marks content that CreateHistoryData cannot
	    /// rebuild, 1 marks a serialized otParsingHistoryData.
	    /// </summary>
	    static internal long HISTORY_CONTENT_TYPE_UNKNOWN = 0;
		static internal long HISTORY_CONTENT_TYPE_PARSING = 1;
		
		static internal string HISTORY_CONTENT_TABLE_NAME_WCHAR = "history_content";	
		
		static internal long HISTORY_CONTENT_TARGET_EVENT_COL_ID = 1;
		static internal string HISTORY_CONTENT_TARGET_EVENT_COL_WCHAR = "target_event";
		
		static internal long HISTORY_CONTENT_DATA_COL_ID = 2;
		static internal string HISTORY_CONTENT_DATA_COL_WCHAR = "data";
		
		static internal long HISTORY_CONTENT_TYPE_COL_ID = 3;
		static internal string HISTORY_CONTENT_TYPE_COL_WCHAR = "type";
		
		/// <summary>
		/// Shared by all instances and filled once by TableModel; it stays null until the first
		/// constructor call or a TableName/TableModel call.
		/// </summary>
		static internal otTableModel mTableModel = null;
		
		internal virtual long GetTargetEventId()
		{
			// Columns are looked up by name rather than by id through the base class's row
			// accessors; the same holds for every getter and setter below.
			return getInt64AtColumnNamed(HISTORY_CONTENT_TARGET_EVENT_COL_WCHAR);
		}
		internal virtual void SetTargetEventId(long TargetEventId)
		{
			putInt64AtColumnNamed(HISTORY_CONTENT_TARGET_EVENT_COL_WCHAR, TargetEventId);
		}		
		
		internal virtual otString GetContentData()
		{
			return getStringAtColumnNamed(HISTORY_CONTENT_DATA_COL_WCHAR);
		}
		internal virtual void SetContentData(otString ContentData)
		{
			putStringAtColumnNamed(HISTORY_CONTENT_DATA_COL_WCHAR, ContentData);
		}		
		internal virtual void SetContentData(string ContentData)
		{
            otString tmp = otString.CreateString(ContentData);
            SetContentData(tmp);
            tmp = null;
		}		

        internal virtual long GetContentType()
		{
			return getInt64AtColumnNamed(HISTORY_CONTENT_TYPE_COL_WCHAR);
		}
		internal virtual void SetContentType(long ContentType)
		{
			putInt64AtColumnNamed(HISTORY_CONTENT_TYPE_COL_WCHAR, ContentType);
		}
		

		#region constructor
		
		/// <summary>
		/// TableName() runs before the base constructor body, which builds the static table model
		/// on first construction; a null manager passes a null data context to the base.
		/// </summary>
		public otHistoryContent(Int64 iuid, otHistoryManager manager) : base(iuid, TableName(), ((manager != null) ? manager.GetManagedDataContext() : null))
		{
		}
		#endregion //constructor
		
 
		#region parent class overrides

		// inherited from parent class, for convenience
		public override otString GetTableName()
		{
		    return mTableModel.GetTableName();
		}		
		
		#endregion //parent class overrides

		
		#region local methods
        public static otString TableName()
        {
            return TableModel().GetTableName();
        }
		
		public static otTableModel TableModel()
		{
		    // Lazy, one-time build: later calls return the same model with its three columns
		    // unchanged.
		    if (mTableModel == null)
		    {
                mTableModel =  new otTableModel(HISTORY_CONTENT_TABLE_NAME_WCHAR, false);
                
                otTableModelAttribute attribute = new otTableModelAttribute();
                attribute.SetName(HISTORY_CONTENT_TARGET_EVENT_COL_WCHAR);
                attribute.SetType(otDataModel.MODEL_TYPE_INT64);
                attribute.SetOptional(false);
                attribute.SetDefaultValue(0L);
                attribute.SetUnique(false);
                attribute.SetIndexed(true);
                mTableModel.AddAttribute(attribute);
                attribute =null;
                
                attribute = new otTableModelAttribute();
                attribute.SetName(HISTORY_CONTENT_DATA_COL_WCHAR);
                attribute.SetType(otDataModel.MODEL_TYPE_STRING);
                attribute.SetOptional(false);
                attribute.SetDefaultValue((string)null);
                attribute.SetUnique(false);
                mTableModel.AddAttribute(attribute);
                attribute = null;
                
                attribute = new otTableModelAttribute();
                attribute.SetName(HISTORY_CONTENT_TYPE_COL_WCHAR);
                attribute.SetType(otDataModel.MODEL_TYPE_INT64);
                attribute.SetOptional(false);
                // A new row's type defaults to unknown, so CreateHistoryData returns null for it
                // until SetContentType stores another tag.
                attribute.SetDefaultValue(HISTORY_CONTENT_TYPE_UNKNOWN);
                attribute.SetUnique(false);
                mTableModel.AddAttribute(attribute);
                attribute = null;
		    }
			return mTableModel;
		}

        public virtual IHistoryData CreateHistoryData()
        {
            long contentType = GetContentType();
            otString contentData = GetContentData();
            // Missing data, either as a null otString or a null converted string, yields null
            // before any JSON parsing.
            string contentText = (contentData != null) ? contentData.ToPlatformString() : null;
            if (contentText == null)
            {
                return null;
            }
            // The as cast gives null when the parsed value is not an IJsonObject, and that null
            // still reaches TryCreateFromJson for parsing-type rows.
            IJsonObject jsonObj = otJsonUtility.Parse(contentText) as IJsonObject;
            if (contentType == HISTORY_CONTENT_TYPE_PARSING)
            {
                return otParsingHistoryData.TryCreateFromJson(jsonObj);
            }
            // Any other tag, including unknown, yields null.
            return null;
        }

        public virtual void SetFromHistoryData(IHistoryData data)
        {
            if (data == null)
            {
                // A null argument blanks the row with null data and the unknown type, then saves
                // it, so a later CreateHistoryData returns null.
                SetContentData((string)null);
                SetContentType(HISTORY_CONTENT_TYPE_UNKNOWN);
                Save();
                return;
            }
            SetContentData(data.ToJsonObject().Stringify());
            // Only otParsingHistoryData or a subclass gets the parsing tag; any other IHistoryData
            // is stored as unknown and cannot be read back by CreateHistoryData.
            if (data is otParsingHistoryData)
            {
                SetContentType(HISTORY_CONTENT_TYPE_PARSING);
            }
            else
            {
                SetContentType(HISTORY_CONTENT_TYPE_UNKNOWN);
            }
            Save();
        }
		#endregion //local methods
	}
}
