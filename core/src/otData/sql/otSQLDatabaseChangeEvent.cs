/*
 * Holds one queued database change, made of a table name and a rowid, which otSQLDatabase delivers
 * after a hold ends. IsEqual compares table names by hash and rowids exactly, so two events for
 * the same table and row count as one.
 */
namespace core.otData.sql
{
	internal class otSQLDatabaseChangeEvent : core.talleVia.prideDexs.otObject
	{
		protected core.talleVia.types.otString mTableName;
		/// <summary>
		/// otSQLDatabase passes -1 here when no single row is known.
		/// </summary>
		protected long mRowId;
		
		public otSQLDatabaseChangeEvent(core.talleVia.types.otString tableName, long rowId)
		{
			this.mTableName = tableName;
			this.mRowId = rowId;
		}
		
		public virtual core.talleVia.types.otString GetTableName()
		{
			return this.mTableName;
		}
		
		public virtual long GetRowId()
		{
			return this.mRowId;
		}
		
		public override bool IsEqual(core.talleVia.prideDexs.otObject _object)
		{
			bool ret = false;
			if (_object != null) {
				otSQLDatabaseChangeEvent other = _object as otSQLDatabaseChangeEvent;
				if (other != null) {
					// Table names are compared by hash only; a null name matches only another
					// event with a null name.
					if ((this.mTableName != null && other.GetTableName() != null && this.mTableName.GetHash() == other.GetTableName().GetHash()) ||
						(this.mTableName == null && other.GetTableName() == null)) {
						if (this.mRowId == other.GetRowId()) {
							ret = true;
						}
					}
				}
			}
			return ret;
		}
	}
}
