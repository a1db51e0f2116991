/*
 * Maps rows of the "authors" table to objects whose string columns hold first name, last name,
 * misc, pdb value and website. Static factories either insert a row and wrap it, or look up an
 * existing row and wrap it; each returns null when the library, its data context or the row is
 * unavailable. A lazily built static table model supplies the table name. GetName assembles a
 * display name with fallbacks. GetDocuments caches the author's visible, sorted documents, and
 * that cache is dropped when certain library-changed notifications arrive; every instance
 * registers for those notifications when it is built.
 */
using System;
using core.melreTor;
using core.talleVia.prideDexs;
using core.otData.managedData;
using core.otData.sql;
using core.talleVia.types;
using core.talleVia.util;
using core.talleVia.application;
using core.melreTor.util;

namespace core.sybeTor.library
{
	internal class otAuthor : otManagedData
	{
		/// <summary>
		/// GetTableName reads this field directly, so it relies on TableModel having run first; the
		/// id-taking constructor ensures that through its TableName() call.
		/// </summary>
		internal static otTableModel mTableModel = null;
		private otLibrary mLibrary;
		/// <summary>
		/// A null value means "not loaded yet". GetDocuments fills it, and ClearCachedData resets
		/// it under mLock.
		/// </summary>
		private otMutableArray<otDocument> mDocuments;
		internal static string TABLE_NAME_WCHAR = "authors";
		internal static string FIRST_NAME_COL_WCHAR = "first_name";
		internal static string LAST_NAME_COL_WCHAR = "last_name";
		internal static string MISC_COL_WCHAR = "misc";
		internal static string PDB_VALUE_COL_WCHAR = "pdb_value";
		internal static string WEBSITE_COL_WCHAR = "website";

		internal virtual otString GetFirstName()
		{
			return getStringAtColumnNamed(FIRST_NAME_COL_WCHAR);
		}

		internal virtual void SetFirstName(otString FirstName)
		{
			putStringAtColumnNamed(FIRST_NAME_COL_WCHAR, FirstName);
		}

		/// <summary>
		/// Each string overload wraps the value in an otString and delegates to the otString setter
		/// for the same column.
		/// </summary>
		internal virtual void SetFirstName(string FirstName)
		{
			otString FirstNameStringObj = otString.CreateString(FirstName);
			SetFirstName(FirstNameStringObj);
			FirstNameStringObj = null;
		}

		internal virtual otString GetLastName()
		{
			return getStringAtColumnNamed(LAST_NAME_COL_WCHAR);
		}

		internal virtual void SetLastName(otString LastName)
		{
			putStringAtColumnNamed(LAST_NAME_COL_WCHAR, LastName);
		}

		internal virtual void SetLastName(string LastName)
		{
			otString LastNameStringObj = otString.CreateString(LastName);
			SetLastName(LastNameStringObj);
			LastNameStringObj = null;
		}

		internal virtual otString GetMisc()
		{
			return getStringAtColumnNamed(MISC_COL_WCHAR);
		}

		internal virtual void SetMisc(otString Misc)
		{
			putStringAtColumnNamed(MISC_COL_WCHAR, Misc);
		}

		internal virtual void SetMisc(string Misc)
		{
			otString MiscStringObj = otString.CreateString(Misc);
			SetMisc(MiscStringObj);
			MiscStringObj = null;
		}

		internal virtual otString GetPdbValue()
		{
			return getStringAtColumnNamed(PDB_VALUE_COL_WCHAR);
		}

		internal virtual void SetPdbValue(otString PdbValue)
		{
			putStringAtColumnNamed(PDB_VALUE_COL_WCHAR, PdbValue);
		}

		internal virtual void SetPdbValue(string PdbValue)
		{
			otString PdbValueStringObj = otString.CreateString(PdbValue);
			SetPdbValue(PdbValueStringObj);
			PdbValueStringObj = null;
		}

		internal virtual otString GetWebsite()
		{
			return getStringAtColumnNamed(WEBSITE_COL_WCHAR);
		}

		internal virtual void SetWebsite(otString Website)
		{
			putStringAtColumnNamed(WEBSITE_COL_WCHAR, Website);
		}

		internal virtual void SetWebsite(string Website)
		{
			otString WebsiteStringObj = otString.CreateString(Website);
			SetWebsite(WebsiteStringObj);
			WebsiteStringObj = null;
		}

		public static otAuthor GetNewAuthorWithNameFromDocument(otString pdbValue)
		{
			return otAuthor.GetNewAuthorWithNameFromDocumentWithManager(otLibrary.Instance(), pdbValue);
		}

		/// <summary>
		/// Inserts a row holding only the pdb value and takes the generated id, treating an id of
		/// zero or less as failure. The name columns stay unset, so GetName falls back to the pdb
		/// value for such an author.
		/// </summary>
		public static otAuthor GetNewAuthorWithNameFromDocumentWithManager(otLibrary library, otString pdbValue)
		{
			otAuthor author = null;
			if (library != null)
			{
				otManagedDataContext context = library.GetManagedDataContext();
				if (context != null)
				{
					otSQLContentValues sqlContentValues = new otSQLContentValues();
					sqlContentValues.AppendStringValue(PDB_VALUE_COL_WCHAR, pdbValue);
					long iuid = context.CreateNewManagedDataWithGeneratedIdInTableWithValues(TableName(), sqlContentValues);
					if (iuid > 0)
					{
						author = new otAuthor(iuid, library);
					}
					sqlContentValues = null;
				}
			}
			return author;
		}

		public static otAuthor GetExistingAuthorWithNameFromDocument(otString pdbValue)
		{
			return otAuthor.GetExistingAuthorWithNameFromDocumentWithManager(otLibrary.Instance(), pdbValue);
		}

		/// <summary>
		/// Fetches rows whose pdb_value equals the argument and wraps only the first returned id.
		/// It returns null when nothing matches or the first id is null.
		/// </summary>
		public static otAuthor GetExistingAuthorWithNameFromDocumentWithManager(otLibrary library, otString pdbValue)
		{
			otAuthor author = null;
			if (library != null)
			{
				otFetchRequest fetchRequest = new otFetchRequest(TableName());
				otFetchPredicate predicate = new otFetchPredicate();
				predicate.AndColumnConstraint(PDB_VALUE_COL_WCHAR, pdbValue);
				fetchRequest.SetPredicate(predicate);
				otArray<otInt64> ids = library.GetManagedDataContext()
						.PerformFetchRequest(fetchRequest);
				if (ids != null && ids.Length() > 0)
				{
					otInt64 iuid = ids.GetAt(0);
					if (iuid != null)
					{
						author = new otAuthor(iuid.GetValue(), library);
					}
				}
				fetchRequest = null;
				predicate = null;
			}
			return author;
		}

		public static otAuthor GetNewAuthorWithIdAndName(long authorId, otString firstName, otString lastName)
		{
			return otAuthor.GetNewAuthorWithIdAndNameWithManager(otLibrary.Instance(), authorId, firstName, lastName);
		}

		/// <summary>
		/// Inserts a row under the caller's id. A null name is left out of the values, so that
		/// column is not written. The method returns null when the context reports the insert
		/// failed.
		/// </summary>
		public static otAuthor GetNewAuthorWithIdAndNameWithManager(otLibrary library, long authorId, otString firstName, otString lastName)
		{
			otAuthor author = null;
			if (library != null)
			{
				otManagedDataContext context = library.GetManagedDataContext();
				if (context != null)
				{
					otSQLContentValues sqlContentValues = new otSQLContentValues();
					if (firstName != null)
					{
						sqlContentValues.AppendStringValue(FIRST_NAME_COL_WCHAR, firstName);
					}
					if (lastName != null)
					{
						sqlContentValues.AppendStringValue(LAST_NAME_COL_WCHAR, lastName);
					}
					bool result = context.CreateNewManagedDataWithIdInTableWithValues(authorId, TableName(), sqlContentValues);
					if (result)
					{
						author = new otAuthor(authorId, library);
					} 
					sqlContentValues = null;
				}
			}
			return author;
		}

		public static otAuthor GetExistingAuthor(long rowId)
		{
			return otAuthor.GetExistingAuthorWithManager(otLibrary.Instance(), rowId);
		}

		/// <summary>
		/// Wraps an id only after confirming the row exists, so a missing row yields null instead
		/// of an object with no data behind it.
		/// </summary>
		public static otAuthor GetExistingAuthorWithManager(otLibrary library, long rowId)
		{
			otAuthor author = null;
			if (library != null)
			{
				otManagedDataContext context = library.GetManagedDataContext();
				if (context != null && context.ObjectExistsWithIdInTable(rowId, TableName()))
				{
					author = new otAuthor(rowId, library);
				}
			}
			return author;
		}

		public otAuthor() : base()
		{
			init(null);
		}

		public otAuthor(long iuid, otLibrary library) : base(iuid, otAuthor.TableName(), library != null ? library.GetManagedDataContext() : null)
		{
			init(library);
		}

		public virtual otAuthorDocumentsCollection GetDocumentsAsCollection()
		{
			return new otAuthorDocumentsCollection(this);
		}
		
		/// <summary>
		/// Registration happens for every instance, including ones made by the parameterless
		/// constructor, so each one receives Core_LibraryChangedEvent.
		/// </summary>
		private void init(otLibrary library)
		{
			mLibrary = library;
			mDocuments = null;
			otNotificationCenter.Instance().RegisterObjectForNotification(this, "Core_LibraryChangedEvent");
		}
		
		/// <summary>
		/// Uses first and last name when both are non-empty and not the literal text "null". For
		/// first "John" and last "Smith", properFormat gives "Smith, John", and otherwise "John
		/// Smith". It then falls back to the last name alone, the first name alone, and finally the
		/// pdb value, which is not filtered for "null". With nothing usable it returns an empty
		/// string.
		/// </summary>
		public virtual otString GetName(bool properFormat)
		{
			otMutableString name = otMutableString.CreateMutableString();
			otString firstName = GetFirstName();
			otString lastName = GetLastName();
			otString pdbValue = GetPdbValue();
			if (firstName != null && firstName.Length() > 0 && lastName != null && lastName.Length() > 0 && !firstName.Equals("null") && !lastName.Equals("null"))
			{
				if (properFormat)
				{
					name.Append(lastName);
					name.Append(", ");
					name.Append(firstName);
				}
				else
				{
					name.Append(firstName);
					name.Append(" ");
					name.Append(lastName);
				}
			}
			else if (lastName != null && lastName.Length() > 0 && !lastName.Equals("null"))
			{
				name.Append(lastName);
			}
			else if (firstName != null && firstName.Length() > 0 && !firstName.Equals("null"))
			{
				name.Append(firstName);
			}
			else if (pdbValue != null && pdbValue.Length() > 0)
			{
				name.Append(pdbValue);
			}
			return name.ToOTString();
		}
		
		public override otString GetTableName()
		{
			return mTableModel.GetTableName();
		}

		public static otString TableName()
		{
			return TableModel().GetTableName();
		}

		/// <summary>
		/// Builds the model on the first call and reuses it afterwards. It holds five string
		/// columns, each optional and not unique.
		/// </summary>
		public static otTableModel TableModel()
		{
			if (mTableModel == null)
			{
				mTableModel = new otTableModel(TABLE_NAME_WCHAR, false);

				otTableModelAttribute firstNameAttribute = new otTableModelAttribute();
				firstNameAttribute.SetName(FIRST_NAME_COL_WCHAR);
				firstNameAttribute.SetType(otDataModel.MODEL_TYPE_STRING);
				firstNameAttribute.SetOptional(true);
				firstNameAttribute.SetUnique(false);
				mTableModel.AddAttribute(firstNameAttribute);
				firstNameAttribute = null;

				otTableModelAttribute lastNameAttribute = new otTableModelAttribute();
				lastNameAttribute.SetName(LAST_NAME_COL_WCHAR);
				lastNameAttribute.SetType(otDataModel.MODEL_TYPE_STRING);
				lastNameAttribute.SetOptional(true);
				lastNameAttribute.SetUnique(false);
				mTableModel.AddAttribute(lastNameAttribute);
				lastNameAttribute = null;

				otTableModelAttribute miscAttribute = new otTableModelAttribute();
				miscAttribute.SetName(MISC_COL_WCHAR);
				miscAttribute.SetType(otDataModel.MODEL_TYPE_STRING);
				miscAttribute.SetOptional(true);
				miscAttribute.SetUnique(false);
				mTableModel.AddAttribute(miscAttribute);
				miscAttribute = null;

				otTableModelAttribute pdbValueAttribute = new otTableModelAttribute();
				pdbValueAttribute.SetName(PDB_VALUE_COL_WCHAR);
				pdbValueAttribute.SetType(otDataModel.MODEL_TYPE_STRING);
				pdbValueAttribute.SetOptional(true);
				pdbValueAttribute.SetUnique(false);
				mTableModel.AddAttribute(pdbValueAttribute);
				pdbValueAttribute = null;

				otTableModelAttribute websiteAttribute = new otTableModelAttribute();
				websiteAttribute.SetName(WEBSITE_COL_WCHAR);
				websiteAttribute.SetType(otDataModel.MODEL_TYPE_STRING);
				websiteAttribute.SetOptional(true);
				websiteAttribute.SetUnique(false);
				mTableModel.AddAttribute(websiteAttribute);
				websiteAttribute = null;
			}
			return mTableModel;
		}

		/// <summary>
		/// The cache is read outside the lock. On a miss, the method asks the library for document
		/// ids associated with this author, resolves each one, and keeps those not hidden on this
		/// device. If no ids come back, it returns null and caches nothing, so the next call
		/// queries again. If every document is hidden, an empty array is cached.
		/// </summary>
		public virtual otArray<otDocument> GetDocuments()
		{
			otMutableArray<otDocument> returnValue = this.mDocuments;
			if (returnValue == null) {
				otArray<otInt64> results = mLibrary.GetAssociatedObjectIds(this, otDocument.TableName(), otManagedDataManager.MANAGED_DATA_IGNORE_SORT);
				if (results != null && results.Length() > 0)
				{
					returnValue = new otMutableArray<otDocument>();
					for (int i = 0, len = results.Length(); i < len; ++i)
					{
						otInt64 tmp = results.GetAt(i);
						if (tmp != null)
						{
							otDocument document = mLibrary.GetDocumentFromProductId(tmp.GetValue());
							if (!document.IsHiddenOnThisDevice())
							{
								returnValue.Append(document);
							}
						}
					}
				}
				if (returnValue != null)
				{
					// Sorting happens before the list is published, so the cached list is always
					// sorted.
					returnValue.Sort();
					// If another thread stored a list first, that list is returned and this one is
					// discarded, so callers share a single cached instance.
					lock (mLock) {
						if (this.mDocuments == null) {
							this.mDocuments = returnValue;
						} else {
							returnValue = this.mDocuments;
						}
					}
				}
			}
			
			return returnValue;
		}
		
		/// <summary>
		/// Clearing forces the next GetDocuments call to reload the list from the library.
		/// </summary>
		public virtual void ClearCachedData()
		{
			lock (mLock) {
				mDocuments = null;
			}
		}
		
		public override void HandleNotification(otObject sender, string notificationName, otObject notificationData)
		{
			// check for updates to library content
			//
			// this object registers for notifications in init()
			if (notificationName == "Core_LibraryChangedEvent")
			{
					core.sybeTor.library.util.otLibraryChangedEventArgs libraryEventArgs = notificationData as core.sybeTor.library.util.otLibraryChangedEventArgs;
					if (libraryEventArgs != null)
					{
						string updateType = libraryEventArgs.GetUpdateType();
						if (updateType != null)
						{
							// Only these four update types invalidate the cache; any other library
							// change leaves it as it is.
							if (updateType == "LibraryChangeMigrateOldData" || 
							    updateType == "LibraryChangeInitialize" ||
							    updateType == "LibraryChangeDocumentAddAuthor" ||
							    updateType == "LibraryChangeDocumentRemoveAuthor")
							{
								ClearCachedData();
							}
						}
					}
			}
		}
		
		private void convHelper() {}
	}
}
