using core.talleVia.util;
using core.talleVia.prideDexs;

namespace core.talleVia.storage
{
	internal interface IStorageFile : IStorageItem
	{
		/// <summary>
		/// Copy the this storage file to the specified folder</summary>
		/// <param name="toFolder">Location to create copy of this file</param>
		bool Copy (IStorageFolder toFolder);

		/// <summary>
		/// Copy this storage file</summary>
		/// <param name="toFolder">Location to create copy of this file</param>
		/// <param name="newName">Name of copy that will be created</param>
		bool Copy (IStorageFolder toFolder, string newName);

		/// <summary>
		/// Copy this storage file</summary>
		/// <param name="toFolder">Location to create copy of this file</param>
		/// <param name="newName">Name of copy that will be created</param>
		/// <param name="replaceExisting">Whether to replace an existing item with the same name (if true) or generate unique name (if false)</param>
		bool Copy (IStorageFolder toFolder, string newName, bool replaceExisting);

		/// <summary>
		/// Move this storage file</summary>
		/// <param name="toFolder">Location to create copy of this file</param>
		bool Move (IStorageFolder toFolder);

		/// <summary>
		/// Move this storage file</summary>
		/// <param name="toFolder">Location to create copy of this file</param>
		/// <param name="newName">Name of copy that will be created</param>
		bool Move (IStorageFolder toFolder, string newName);

		/// <summary>
		/// Move this storage file</summary>
		/// <param name="toFolder">Location to create copy of this file</param>
		/// <param name="newName">Name of copy that will be created</param>
		/// <param name="replaceExisting">Whether to replace an existing item with the same name (if true) or generate unique name (if false)</param>
		bool Move (IStorageFolder toFolder, string newName, bool replaceExisting);
	}
}
