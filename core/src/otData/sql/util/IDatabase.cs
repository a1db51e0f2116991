/*
 * Low-level database handle, opened on a storage file with an integer open mode. It creates
 * statements from SQL text and reports the last inserted row id, the total number of changes and
 * the last error message.
 */
using core.talleVia.prideDexs;
using TextEncodingType = core.deprecated.dortaRia.common.otEnum.TextEncodingType;
using core.talleVia.storage;

namespace core.otData.sql.util
{
	internal interface IDatabase : IObject
	{
		/// <summary>
		/// Write-only: the encoding can be set here but not read back through this interface.
		/// </summary>
		TextEncodingType Encoding { set; }

		bool Open (IStorageFile databaseFile, int openMode);

		void Close ();

		IStatement CreateStatement (string sqlString);

		long LastInsertedRowId ();

		long TotalChanges ();

		string LastErrorMessage ();

		bool IsDatabaseEncodingValid ();

		bool MigrateToProperEncoding ();
	}
}
