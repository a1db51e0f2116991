using core.talleVia.prideDexs;

namespace core.talleVia.storage
{
	/// <summary>
	/// Interface between clients and storage items (folders, files, etc), and
	/// between storage file managers (File, Databases, Network, etc) </summary>
	internal interface IStorageItem : IObject
	{
		/// <summary>
		/// Returns false when the item could not be deleted.
		/// </summary>
		bool Delete ();

		bool Rename (string newName);

		/// <summary>
		/// replaceExisting overwrites an item that already has the new name.
		/// </summary>
		bool Rename (string newName, bool replaceExisting);

		string GetName ();

		string GetPath ();

		/// <summary>
		/// Folder that holds this item.
		/// </summary>
		IStorageFolder GetParent ();
	}
}
