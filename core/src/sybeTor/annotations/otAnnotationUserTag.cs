/*
 * Represents one row of the user_tags table, a user tag with a name, a sort index, a parent id and
 * an optional link to an entity by identifier, and exposes it through IAnnotationUserTag. The
 * Title and EntityID properties convert between plain strings and the otString column accessors.
 * Title also saves the row and raises a change notification. Linked entities are resolved through
 * the RCRelatedContent entity database, either on a background task in GetEntityAsync or
 * synchronously in GetLinkedEntity, and the two methods test for an empty link in different ways.
 * The schema is built on first use by TableModel and cached for all instances.
 */
using System;
using System.Threading.Tasks;
using core.otData.managedData;
using core.otData.sql;
using core.talleVia.types;
using core.pelteTo.entity;
using core.pelteTo;

namespace core.sybeTor.annotations
{
    /// <summary>
    /// Defines a managed data object for unique user tags
    /// <list>
    /// <para>name:					 Title of the user tag</para>
    /// <para>entity_identifier:		 Identifier of the linked entity</para>
    /// </list>
    /// </summary>
    internal class otAnnotationUserTag : otManagedData, IAnnotationUserTag
    {
        #region Public Properties

        /// <summary>
        /// Get or set the display title for the user tag entity
        /// </summary>
        public string Title
        {
            get
            {
                // Returns the otString from the name column, converted to string for the property.
                return GetName();
            }
            set
            {
                // Writes the column, then saves the row, then notifies listeners. Because of this
                // order, handlers that read Title see the value that was just stored.
                SetName(value);
                Save();
                RaisePropertyChanged(() => Title);
            }
        }

        /// <summary>
        /// Get or set the entity identifier for the linked entity
        /// </summary>
        public string EntityID
        {
            get
            {
                return GetEntityId();
            }
            set
            {
                // Unlike the Title setter, this only writes the column; it neither saves the row
                // nor raises a change notification, so any save is left to the caller.
                SetEntityId(value);
            }
        }

        Task<IRCEntity> IAnnotationUserTag.GetEntityAsync()
        {
            // The lookup runs on a thread-pool task through Task.Run, so the entity database is
            // queried off the calling thread. The result is null for an empty link or an
            // unresolved entity.
            return Task.Run<IRCEntity>(() =>
            {
                otString entityId = GetEntityId();
                // A null, empty or whitespace-only identifier means there is no linked entity, so
                // no lookup is made.
                if(string.IsNullOrWhiteSpace(entityId))
                {
                    return null;
                }

                RCEntity entity = RCRelatedContent.Instance().GetEntityDatabase().GetEntityFromIdentifier(entityId);
                // An entity whose identifier is "unknown" is treated as not found and reported as
                // null, as is a null result from the database.
                if((entity != null) && (entity.GetIdentifier() == "unknown"))
                {
                    return null;
                }

                return entity;
            });
        }
        #endregion Public Properties
		
        #region Other Methods
        void convHelper()
        {}

		/// <summary>
		/// Gets the name.
		/// </summary>
		/// <returns>The name.</returns>
		internal virtual otString GetName()
		{
			return getStringAtColumnNamed(USER_TAG_NAME_COL_WCHAR);
		}

		/// <summary>
		/// Sets the name.
		/// </summary>
		/// <param name="Name">Name.</param>
		internal virtual void SetName(otString Name)
		{ 
			putStringAtColumnNamed(USER_TAG_NAME_COL_WCHAR, Name);
		}

		/// <summary>
		/// Sets the name.
		/// </summary>
		/// <param name="Name">Name.</param>
		internal virtual void SetName(string Name)
		{ 
			// Wraps the plain string in an otString and delegates, so both overloads write the
			// same column.
			otString name = otString.CreateString(Name);
			SetName(name);
			name = null;
		}

		/// <summary>
		/// Gets the entity identifier.
		/// </summary>
		/// <returns>The entity identifier.</returns>
		internal virtual otString GetEntityId()
		{
			return getStringAtColumnNamed(USER_TAG_USER_ENTITY_ID_COL_WCHAR);
		}

		/// <summary>
		/// Sets the entity identifier.
		/// </summary>
		/// <param name="EntityId">Entity identifier.</param>
		internal virtual void SetEntityId(otString EntityId)
		{ 
			// Stores the identifier as text; GetEntityAsync and GetLinkedEntity later pass it to
			// the entity database to find the linked entity.
			putStringAtColumnNamed(USER_TAG_USER_ENTITY_ID_COL_WCHAR, EntityId);
		}

		/// <summary>
		/// Sets the entity identifier.
		/// </summary>
		/// <param name="EntityId">Entity identifier.</param>
		internal virtual void SetEntityId(string EntityId)
		{ 
			otString en_id = otString.CreateString(EntityId);
			SetEntityId(en_id);
			en_id = null;
		}

		/// <summary>
		/// Gets the user sort index.
		/// </summary>
		/// <returns>The user sort index.</returns>
		internal virtual long GetUserSortIndex()
		{
			// TableModel gives this optional column a default of 99999 for rows created without a
			// sort index.
			return getInt64AtColumnNamed(USER_TAG_USER_SORT_INDEX_COL_WCHAR);
		}

		/// <summary>
		/// Sets the user sort index.
		/// </summary>
		/// <param name="UserSortIndex">User sort index.</param>
		internal virtual void SetUserSortIndex(long UserSortIndex)
		{ 
			putInt64AtColumnNamed(USER_TAG_USER_SORT_INDEX_COL_WCHAR, UserSortIndex);
		}

        #endregion Other Methods
        #region Static Variables Declarations
	        internal static string USER_TAG_TABLE_NAME_WCHAR 						= "user_tags";
			/// <summary>
			/// The COL_ID values follow the order in which TableModel adds the attributes: name 1,
			/// sort index 2, parent id 3 and entity identifier 4.
			/// </summary>
			internal static long USER_TAG_NAME_COL_ID 								= 1;
			internal static string USER_TAG_NAME_COL_WCHAR 							= "name";
			internal static long USER_TAG_USER_SORT_INDEX_COL_ID 					= 2;
			internal static string USER_TAG_USER_SORT_INDEX_COL_WCHAR 				= "user_sort_index";
			internal static long USER_TAG_USER_PARENT_ID_COL_ID 					= 3;
			internal static string USER_TAG_USER_PARENT_ID_COL_WCHAR 				= "parent_id";
			internal static long USER_TAG_USER_ENTITY_ID_COL_ID 					= 4;
			internal static string USER_TAG_USER_ENTITY_ID_COL_WCHAR 				= "entity_identifier";
        #endregion Static Variables Declarations

        #region Instance Variables Declarations
        #endregion Instance Variables Declarations


        #region Constructors
		/// <summary>
		/// Evaluating TableName() in the base call builds the cached model if needed. A null
		/// manager passes a null data context to the base.
		/// </summary>
		public otAnnotationUserTag(long iuid, otAnnotationManager manager) : 
			base(iuid, TableName(),  manager != null ? manager.GetManagedDataContext() : null)
		{}
        #endregion Constructors

        #region Static Model Initialization Methods
		/// <summary>
		/// Table model cache
		/// </summary>
			internal static otTableModel mTableModel = null;

		public override otString GetTableName()
		{
			// Reads the cached model directly; the constructor has already built it through
			// TableName().
			return mTableModel.GetTableName();
		}

		public static otString TableName()
		{
			return TableModel().GetTableName();
		}

		public static otTableModel TableModel()
		{
			if(mTableModel == null)
			{
				mTableModel = new otTableModel(USER_TAG_TABLE_NAME_WCHAR);

				otTableModelAttribute nameAttribute = new otTableModelAttribute();
				nameAttribute.SetName(USER_TAG_NAME_COL_WCHAR);
				nameAttribute.SetType(otDataModel.MODEL_TYPE_STRING);
				// Name is the only required column. The others are optional, with defaults of
				// 99999 for the sort index and -1 for the parent id, and no default for the entity
				// identifier.
				nameAttribute.SetOptional(false);
				nameAttribute.SetUnique(false);
				mTableModel.AddAttribute(nameAttribute);
				nameAttribute = null;

				otTableModelAttribute sortIndexAttribute = new otTableModelAttribute();
				sortIndexAttribute.SetName(USER_TAG_USER_SORT_INDEX_COL_WCHAR);
				sortIndexAttribute.SetType(otDataModel.MODEL_TYPE_INT64);
				sortIndexAttribute.SetOptional(true);
				sortIndexAttribute.SetDefaultValue(99999L);
				sortIndexAttribute.SetUnique(false);
				mTableModel.AddAttribute(sortIndexAttribute);
				sortIndexAttribute = null;

				otTableModelAttribute parentIdAttribute = new otTableModelAttribute();
				parentIdAttribute.SetName(USER_TAG_USER_PARENT_ID_COL_WCHAR);
				parentIdAttribute.SetType(otDataModel.MODEL_TYPE_INT64);
				parentIdAttribute.SetOptional(true);
				parentIdAttribute.SetDefaultValue(-1L);
				parentIdAttribute.SetUnique(false);
				mTableModel.AddAttribute(parentIdAttribute);
				parentIdAttribute = null;

				otTableModelAttribute entityIdAttribute = new otTableModelAttribute();
				entityIdAttribute.SetName(USER_TAG_USER_ENTITY_ID_COL_WCHAR);
				entityIdAttribute.SetType(otDataModel.MODEL_TYPE_STRING);
				entityIdAttribute.SetOptional(true);
				entityIdAttribute.SetUnique(false);
				mTableModel.AddAttribute(entityIdAttribute);
				entityIdAttribute = null;
			}
			return mTableModel;
		}

        #endregion Static Model Initialization Methods

        #region Static Management Methods
        #endregion Static Management Methods

        #region Instance Management Methods
		/// <summary>
		/// Gets the entity linked to this user tag.
		/// </summary>
		/// <returns>The linked entity, or null.</returns>
		public virtual RCEntity GetLinkedEntity()
		{
			RCEntity linkedEntity = null;
			otString entityId = GetEntityId();
			// Skips the lookup when the column is null or holds the text NULL. Unlike
			// GetEntityAsync, this path does not test for whitespace and does not filter out the
			// "unknown" identifier, so it returns whatever entity the database gives back.
			if((entityId != null) && !entityId.Equals("NULL", false))
			{
				// Converts the identifier to a platform string before the lookup; the result is
				// whatever the entity database returns for it, possibly null.
				linkedEntity = RCRelatedContent.Instance().GetEntityDatabase().GetEntityFromIdentifier(entityId.ToPlatformString());
			}
			return linkedEntity;
		}
        #endregion Instance Management Methods
    }
}
