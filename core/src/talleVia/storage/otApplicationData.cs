using core.talleVia.prideDexs;
using core.talleVia.thread;
using core.talleVia.types;

using static core.deprecated.dortaRia.common.otEnum;

namespace core.talleVia.storage
{
	/// <summary>
	/// brief A wrapper around the platform specific application data.
	///
	///
	///
	///  This needs to be shared across all C# PCL apps because
	///
	/// there's no way to find out what the running app's name is,
	///
	/// hence it can't resolve it's ApplicationData to the relevant one.
	///
	/// This class is a C# wrapper to make sure it is resolved at networking time,
	///
	/// rather than when WINRT boots.
	/// </summary>
	class otApplicationData : otObject {
		private void convHelper()
		{
		}

		/// <summary>
		/// A single platform depending instance. Each platform must implement IApplicationData
		/// </summary>
		private static IApplicationData mInstance = null;
		/// <summary>
		/// Guards the lazy creation in Instance() so concurrent first callers all receive the same
		/// resolved instance.
		/// </summary>
		private static core.talleVia.thread.otThreadMutex mLock = new core.talleVia.thread.otThreadMutex();

		public static IApplicationData Instance()
		{
			IApplicationData result = null;

			lock (mLock)
			{
				// Resolved from the IoC container on first use rather than at type load, so the
				// platform registration only has to exist before the first call.
				result = mInstance ?? (mInstance = IoC.Get<IApplicationData>());
			}

			return result;
		}

		public otApplicationData()
		{
		}

		/// <summary>
		/// Each folder accessor opens the folder if it exists and creates it otherwise, so callers
		/// never need to check for existence first.
		/// </summary>
		public static IStorageFolder LibrariesFolder() {
			return Instance().GetLocalFolder().CreateFolder("libraries", CreationOptions.CreationOptionOpenIfExists);
		}

		public static IStorageFolder DownloadsFolder() {
			// Downloads live inside the libraries folder, so this call also creates "libraries"
			// when it is missing.
			return LibrariesFolder().CreateFolder("common", CreationOptions.CreationOptionOpenIfExists);
		}

		public static IStorageFolder ManagedDataFolder() {
			return Instance().GetLocalFolder().CreateFolder("managed_data", CreationOptions.CreationOptionOpenIfExists);
		}

		public static IStorageFolder ReadingPlansFolder() {
			return Instance().GetLocalFolder().CreateFolder("readingplans", CreationOptions.CreationOptionOpenIfExists);
		}

		public static IStorageFolder ConfigFolder() {
			return Instance().GetLocalFolder().CreateFolder("config", CreationOptions.CreationOptionOpenIfExists);
		}

		/// <summary>
		/// Logs go under the temporary folder, not the local one, so the platform may discard them.
		/// </summary>
		public static IStorageFolder LogsFolder() {
			return Instance().GetTemporaryFolder().CreateFolder("Logs", CreationOptions.CreationOptionOpenIfExists);
		}

		public static string GenerateRandomFileName() {
			var str = otMutableString.CreateMutableString();
			// The name is the hex text of a generated unique id, with no extension added.
			str.AppendInt64InHex(otInt64.GenerateUniqueId(), false);

			return str.ToPlatformString();
		}
	}
}
