using core.sybeTor.annotations;
using core.otData.managedData;
using core.otData.sql;
using core.talleVia.image;
using core.talleVia.prideDexs;
using core.talleVia.types;
using core.talleVia.util;
using core.pelteTo.displayable;
using core.pelteTo.location;
using System.Collections.Generic;
using core.pelmeTia;
using System;
using System.Threading.Tasks;
namespace core.pelteTo.entity
{
	/// <summary>
    /// RC entity obj ref
	/// </summary>
	class RCEntity : RCDisplayable, IRCEntity
	{
		public RCEntityTypes TypeIdentifier 
		{
			get
			{
				// GetType here is this class's own method returning RCEntityType, not
				// object.GetType. This throws when no type has been set.
				return (RCEntityTypes)this.GetType().GetIntIdentifier();
			}
		}
		public string Name 
		{
			get
			{
				return Title;
			}
		}
		IList<IRCDisplayableGroup> IRCEntity.GetContentLocations()
		{
  			return GetContentLocations(true).SafeToList<RCDisplayableGroup, IRCDisplayableGroup>(false);
		}
		Task<IList<IAnnotationUserTag>> IRCEntity.GetUserTagsForEntityAsync()
		{
  			// Runs the lookup on the thread pool, because it queries the annotation store.
  			return Task.Run<IList<IAnnotationUserTag>>(()  => { return (GetUserTagsForEntity()).SafeToList<otAnnotationUserTag, IAnnotationUserTag>(false); });
		}
		Task<IAnnotationUserTag> IRCEntity.GetLinkedUserTagForEntityAsync(bool createTagIfNeeded)
		{
  			return Task.Run<IAnnotationUserTag>(()  => { return GetLinkedUserTagForEntity(createTagIfNeeded); });
		}
		protected int mCUID;
		protected otString mIdentifier;
		protected RCEntityType mType;
		/// <summary>
		/// A pool shared by all entities, keyed by database CUID. It is created lazily with
		/// capacity 50 by either lookup method.
		/// </summary>
		protected static otDictionaryCache mEntityPool;
		private void convHelper()
		{
		}
		
		/// <summary>
		/// Clears the entity pool.
		/// </summary>
		public static void ClearCache()
		{
			if (mEntityPool != null)
			{
            	mEntityPool.Clear();
			}
		}

		/// <summary>
		/// Entities the for database cuid.
		/// </summary>
		/// <returns>The for database cuid.</returns>
		/// <param name="cuid">Cuid.</param>
		public static RCEntity EntityForDatabaseCUID(int cuid)
		{
			if (mEntityPool == null)
			{
				mEntityPool = new otDictionaryCache(((int)(50)));
			}
			// Checking the pool first makes repeated lookups return the same instance.
			RCEntity cachedItem = (mEntityPool.GetValueForKey((long)cuid) as RCEntity);
			if (cachedItem != null)
			{
				return cachedItem;
			}
			RCEntity e = RCRelatedContent.Instance().GetEntityDatabase().GetEntityFromCUID(cuid);
			(mEntityPool).SetValueForKey(((long)(cuid)), (otObject)e);
			return e;
		}

		/// <summary>
		/// Entities the for identifier.
		/// </summary>
		/// <returns>The for identifier.</returns>
		/// <param name="identifier">Identifier.</param>
		public static RCEntity EntityForIdentifier(string identifier)
		{
			if (mEntityPool == null)
			{
				mEntityPool = new otDictionaryCache(((int)(50)));
			}
			// Identifier lookup scans every cached value, since the pool is keyed by CUID only.
			otArray<otObject> cachedItems = mEntityPool.GetValues();
			int count = cachedItems.Length();
			for (int i = 0; i < count; i++)
			{
				RCEntity cachedItem = (cachedItems.GetAt(i) as RCEntity);
				if ((cachedItem.GetIdentifier()).Equals(identifier, true))
				{
					return cachedItem;
				}
			}
			RCEntity e = RCRelatedContent.Instance().GetEntityDatabase().GetEntityFromIdentifier(identifier);
			(mEntityPool).SetValueForKey(((long)((e.GetDatabaseCUID()))), (otObject)e);
			return e;
		}
		public RCEntity() : base()
		{
			mIdentifier = otString.CreateString("");
			mType = null;
			// A CUID of -1 means it has not been resolved yet; see GetDatabaseCUID.
			mCUID = ((int)(-1));
		}

		/// <summary>
		/// Gets the identifier.
		/// </summary>
		/// <returns>The identifier.</returns>
		public virtual otString GetIdentifier()
		{
			return mIdentifier;
		}
		
		/// <summary>
		/// Sets the identifier.
		/// </summary>
		/// <param name="id">Identifier.</param>
		public virtual void SetIdentifier(string id)
		{
			mIdentifier = null;
			mIdentifier = otString.CreateString(id);
		}
		
		/// <summary>
		/// Gets the database CUID.
		/// </summary>
		/// <returns>The database CUID.</returns>
		public virtual int GetDatabaseCUID()
		{
			// Any negative CUID is resolved from the identifier once and then kept.
			if (mCUID < 0)
			{
				mCUID = RCRelatedContent.Instance().GetEntityDatabase().GetCUIDFromEntityIdentifier((GetIdentifier().ToPlatformString()));
			}
			return mCUID;
		}
		
		/// <summary>
		/// Sets the database CUID.
		/// </summary>
		/// <param name="cuid">Cuid.</param>
		public virtual void SetDatabaseCUID(int cuid)
		{
			mCUID = cuid;
		}
		
		/// <summary>
		/// Gets the icon.
		/// </summary>
		/// <returns>The icon.</returns>
		public override otImage GetIcon()
		{
			if (mType != null)
			{
				return mType.GetIcon();
			}
			return null;
		}
		
		/// <summary>
		/// Gets the type.
		/// </summary>
		/// <returns>The type.</returns>
		public virtual RCEntityType GetType()
		{
			return mType;
		}
		
		/// <summary>
		/// Sets the type.
		/// </summary>
		/// <param name="typeIdentifier">Type identifier.</param>
		public virtual void SetType(int typeIdentifier)
		{
			if (mType != null)
			{
				mType = null;
			}
			mType = RCEntityType.TypeForIdentifier(typeIdentifier);
		}
		
		/// <summary>
		/// Gets the priority.
		/// </summary>
		/// <returns>The priority.</returns>
		public virtual int GetPriority()
		{
			return ((int)(0));
		}
		
		/// <summary>
		/// Gets the common names.
		/// </summary>
		/// <returns>The common names.</returns>
		public virtual otArray<otObject> GetCommonNames()
		{
			return null;
		}
		
		/// <summary>
		/// Gets the verse locations for entity.
		/// </summary>
		/// <returns>The verse locations for entity.</returns>
		public virtual otArray<RCCrossReferencesGroup> GetVerseLocationsForEntity()
		{
			return RCRelatedContent.Instance().GetEntityDatabase().GetVersesFromEntityGrouped(this);
		}
		
		/// <summary>
		/// Gets the content locations.
		/// </summary>
		/// <returns>The content locations.</returns>
		/// <param name="showStoreLinks">If set to <c>true</c> show store links.</param>
		public virtual otArray<RCDisplayableGroup> GetContentLocations(bool showStoreLinks)
		{
			return RCRelatedContent.Instance().GetContentLocationDatabase().GetContentLocationsFromEntity(this, showStoreLinks);
		}
		
		/// <summary>
		/// Invalidates the caches.
		/// </summary>
		public virtual void InvalidateCaches()
		{
		}
		
		/// <summary>
		/// Gets the content locations filter by.
		/// </summary>
		/// <returns>The content locations filter by.</returns>
		/// <param name="contentTypeIdFilter">Content type identifier filter.</param>
		public virtual otArray<RCDisplayable> GetContentLocationsFilterBy(otString contentTypeIdFilter)
		{
			return null;
		}
		
		/// <summary>
		/// Gets the related entities.
		/// </summary>
		/// <returns>The related entities.</returns>
		public virtual otArray<RCEntity> GetRelatedEntities()
		{
			return RCRelatedContent.Instance().GetEntityDatabase().GetRelatedEntities(this);
		}

		private static string EscapeSqlText(string value)
		{
			// Doubles the quote marks, because the value is placed inside a double-quoted SQL
			// literal.
			return value == null ? null : value.Replace("\"", "\"\"");
		}
		
		/// <summary>
		/// Gets the user tags for entity.
		/// </summary>
		/// <returns>The user tags for entity.</returns>
		public virtual otArray<otAnnotationUserTag> GetUserTagsForEntity()
		{
			otMutableArray<otAnnotationUserTag> retVal = null;
			// The tag linked to this entity comes first, followed by unlinked tags whose name
			// matches the title. The result is null when nothing is found.
			otAnnotationUserTag couldBeTag = GetLinkedUserTagForEntity(false);
			if (couldBeTag != null)
			{
				retVal = new otMutableArray<otAnnotationUserTag>();
				(retVal).Append(couldBeTag);
			}
			otFetchRequest fetch = new otFetchRequest();
			otString tableName = otString.CreateString(otAnnotationUserTag.USER_TAG_TABLE_NAME_WCHAR);
			fetch.SetTableName(tableName);
			otMutableString clause = otMutableString.CreateMutableString(otAnnotationUserTag.USER_TAG_USER_ENTITY_ID_COL_WCHAR);
			// Builds a clause of the form entity-id IS NULL AND lower(name) LIKE lower("title").
			// Because LIKE is used, any % or _ in the title acts as a wildcard.
			clause.Append(" IS NULL AND lower(", ((int)(-1)));
			clause.Append(otAnnotationUserTag.USER_TAG_NAME_COL_WCHAR, ((int)(-1)));
			clause.Append(") LIKE lower(\"", ((int)(-1)));
			clause.Append(EscapeSqlText((string)GetTitle()), ((int)(-1)));
			clause.Append("\")", ((int)(-1)));
			otFetchPredicate predicate = new otFetchPredicate(clause, (otSQLArgs)null);
			fetch.SetPredicate(predicate);
			predicate = null;
			otAnnotationManager manager = otAnnotationManager.Instance();
			otManagedDataContext moc = manager.GetManagedDataContext();
			if (moc != null)
			{
				otArray<otInt64> idsFound = moc.PerformFetchRequest(fetch);
				if (idsFound != null)
				{
					int count = idsFound.Length();
					for (int i = 0; i < count; i++)
					{
						otInt64 fid = (idsFound).GetAt(i);
						// Only ids that still exist in the tag table become tags.
						if (fid != null && moc.ObjectExistsWithIdInTable(fid.GetValue(), tableName))
						{
							otAnnotationUserTag tag = new otAnnotationUserTag(fid.GetValue(), manager);
							if (retVal == null)
							{
								retVal = new otMutableArray<otAnnotationUserTag>();
							}
							(retVal).Append(tag);
							tag = null;
						}
					}
				}
			}
			tableName = null;
			fetch = null;
			return retVal;
		}
		
		/// <summary>
		/// Gets the linked user tag for entity.
		/// </summary>
		/// <returns>The linked user tag for entity.</returns>
		/// <param name="createTagIfNeeded">If set to <c>true</c> create tag if needed.</param>
		public virtual otAnnotationUserTag GetLinkedUserTagForEntity(bool createTagIfNeeded)
		{
			otFetchRequest fetch = new otFetchRequest();
			otString tableName = otString.CreateString(otAnnotationUserTag.USER_TAG_TABLE_NAME_WCHAR);
			fetch.SetTableName(tableName);
			otMutableString clause = otMutableString.CreateMutableString(otAnnotationUserTag.USER_TAG_USER_ENTITY_ID_COL_WCHAR);
			// Builds a clause of the form entity-id = "identifier", which matches only tags linked
			// to this entity.
			clause.Append(" = \"", ((int)(-1)));
			clause.Append(EscapeSqlText((string)GetIdentifier()), ((int)(-1)));
			clause.Append("\"", ((int)(-1)));
			otFetchPredicate predicate = new otFetchPredicate(clause, (otSQLArgs)null);
			fetch.SetPredicate(predicate);
			predicate = null;
			otAnnotationManager manager = otAnnotationManager.Instance();
			otManagedDataContext moc = manager.GetManagedDataContext();
			otAnnotationUserTag retVal = null;
			if (moc != null)
			{
				otArray<otInt64> idsFound = moc.PerformFetchRequest(fetch);
				if (idsFound != null)
				{
					int count = idsFound.Length();
					// Stops at the first existing tag; any further matches are ignored.
					for (int i = 0; retVal == null && i < count; i++)
					{
						otInt64 fid = (idsFound).GetAt(i);
						if (fid != null && moc.ObjectExistsWithIdInTable(fid.GetValue(), tableName))
						{
							retVal = new otAnnotationUserTag(fid.GetValue(), manager);
						}
					}
				}
			}
			fetch = null;
			tableName = null;
			// A new tag is created only on request. It is named after the title, linked by
			// identifier and saved straight away.
			if (retVal == null & createTagIfNeeded)
			{
				retVal = manager.CreateNewManagedUserTagHavingName(GetTitle());
				retVal.SetEntityId(GetIdentifier());
				retVal.Save();
			}
			return retVal;
		}

		/// <summary>
		/// Gets the data string for content tab.
		/// </summary>
		/// <returns>The data string for content tab.</returns>
		public override otMutableString GetDataStringForContentTab()
		{
			// For example, identifier "abc" gives "entityId:abc".
			otMutableString desc = otMutableString.CreateMutableString("entityId:");
			desc.Append((string)GetIdentifier(), ((int)(-1)));
			return desc;
		}
		
		/// <summary>
		/// Inits from data dictionary.
		/// </summary>
		/// <param name="dict">Dict.</param>
		public override void InitFromDataDictionary(otDictionary dict)
		{
		}
	}
}
