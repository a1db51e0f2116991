/*
 * Records the file position of every anchored element in a SQL table: CreateBuilder creates the
 * anchor_index table and its indexes in one transaction, then AddAnchorDataFromDom walks a
 * document's body and inserts one row per anchored element with its spine file index and file
 * offset.
 */
using core.sybeTor.ePub.util;
using core.sybeTor.location;
using core.evdaTix.builder.util;
using core.talleVia.prideDexs;
using core.talleVia.util;
using core.talleVia.types;
using core.otData.sql;
using core.talleVia.xml.sax2.nodes;
namespace core.evdaTix.builder.workers
{
	class otPubAnchorBuilder : otObject
	{
		private otSQLDatabase mDb;

		public static otPubAnchorBuilder CreateBuilder(otSQLDatabase database)
		{
			database.SetAllowDatabaseChangeEvents(false);
			database.BeginTransaction();
			database.ExecuteSchemaChange("CREATE TABLE anchor_index(file_index INTEGER, file_offset INTEGER, anchor_id VARCHAR)");
			database.ExecuteSchemaChange("CREATE INDEX location_index ON anchor_index (file_index)");
			database.ExecuteSchemaChange("CREATE INDEX anchor_id_index ON anchor_index (anchor_id)");
			database.EndTransaction();
			return new otPubAnchorBuilder(database);
		}

		private otPubAnchorBuilder(otSQLDatabase database)
		{
			mDb = database;
		}

		public virtual otSQLDatabase GetDatabase()
		{
			return mDb;
		}

		public virtual void CloseDatabase()
		{
			if (mDb != null) {
				// Puts the journal back into delete mode before closing; afterwards GetDatabase
				// returns null and the add methods must not be called.
				mDb.Execute("PRAGMA journal_mode=DELETE");
				mDb.Close();
				mDb = null;
			}
		}

		public virtual void AddAnchorDataFromDom(otPubDomNode node, string spineId)
		{
			this._addAnchorData(otPubDomNode.GetFirstChildWithName(node, "body"), spineId);
		}

		private void _addAnchorData(otPubDomNode node, string spineId)
		{
			if (((node.GetNode() is otXmlElement))) {
				otXmlElement element = (otXmlElement)(node.GetNode());
				string anchor = element.GetAttr("id");
				// The name attribute is a fallback for elements without an id, but a meta
				// element's name is never taken as an anchor.
				if (anchor == null && !element.IsTagNamed("meta"))
					anchor = element.GetAttr("name");
				if (anchor != null) {
					// Needs a location already set on the node, as WriteToFile in the DOM writer
					// does; the offset is where the element's start tag begins.
					otEPubLocation location = node.GetLocation().GetPhysicalLocationAsEPubLocation();
					otSQLArgs args = new otSQLArgs();
					args.AddInt64(location.GetFileIndexInSpine());
					args.AddInt64(location.GetFileOffset());
					args.AddString(anchor);
					mDb.ExecuteWithBindArgs("INSERT INTO anchor_index (file_index, file_offset, anchor_id) VALUES(?, ?, ?)", args);
				}
				otArray<otPubDomNode> children = node.GetChildren();
				int count = children != null ? children.Length() : 0;
				for (int i = 0; i < count; i++)
					this._addAnchorData(children.GetAt(i), spineId);
			}
		}
	}
}
