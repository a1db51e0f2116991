/*
 * Pairs a table version with the statement that creates or migrates the table at that version, and
 * orders such pairs by version.
 */
namespace core.otData.syncservice {
	using talleVia.prideDexs;
	using talleVia.types;
	class otTableSchemaOrMigration : otObject	{
		protected int		mTableVersion;
		protected otString	mSchemaOrMigrationStatement;

		public otTableSchemaOrMigration(int tableVersion,otString schemaOrMigrationStatement) {
			mTableVersion = tableVersion;
			mSchemaOrMigrationStatement = schemaOrMigrationStatement;
		}
		public virtual int GetTableVersion() {
			return mTableVersion;
		}
		public virtual otString GetTableSchemaOrMigrationStatement() {
			return mSchemaOrMigrationStatement;
		}
		/// <summary>
		/// Orders by version, ascending: version 2 against version 3 gives -1. A null argument
		/// compares as equal.
		/// </summary>
		public override int Compare(object obj) {
			int retVal = 0;
			if (obj != null)
			{
				otTableSchemaOrMigration other = (otTableSchemaOrMigration)obj;

				  if (mTableVersion < other.GetTableVersion()) {
					   retVal = -1;
				  } else if (mTableVersion > other.GetTableVersion()) {
					  retVal = 1;
				  } else {
					  retVal = 0;
				  }
			}
			return retVal;
		}
	};
}
