using System;
using core.talleVia.file;
using core.talleVia.exception;

using core.talleVia.types;
using core.talleVia.util;
using core.talleVia.application;
using core.talleVia.prideDexs;
using core.talleVia.storage;

namespace core.talleVia.datasource {
	/// <summary>
	/// This is the base class for all otDataSourceIterator objects designed to find datasources.
	///
	/// This class is not useful on its own, and must be subclassed with the
	/// methods that are of interest implemented.  You can subclass in order
	/// to create your own iterators.
	///
	/// Subclasses processing of FireSearchPathEvent() should also call the superclass's implementation.
	///
	/// @sa otFileIterator
	/// </summary>
	class otIDataSourceIterator : otObject {
		/// <summary>
		/// Listeners are held weakly, so collected listeners simply drop out of notifications.
		/// </summary>
		protected otWeakReferenceArray mListeners;

		private void convHelper()
		{
		}
		public otIDataSourceIterator() : base() {
			mListeners = new otWeakReferenceArray();
		}

		public static otIDataSourceIterator CreateInstance() {
			return IoC.Get<otIDataSourceIterator>();
		}
		
		public virtual void AddListener(otIDataSourceIteratorListener listener) {
			// Adding the same listener twice registers it only once.
			mListeners.AddUniqueInstance(listener);
		}
		
		public virtual void RemoveListener(otIDataSourceIteratorListener listener) {
			mListeners.Remove(listener);
		}
		
		public virtual void FindFilesInKnownPaths() {
			return;
		}
		
		/// <summary>
		/// Finds all relevant files that might not otherwise be handled by the other FindFileX Methods
		/// </summary>
		/// <param name="folder">
		/// The folder to enumerate
		/// </param>
		public virtual void FindFilesInPath(IStorageFolder folder, bool includeSubPaths) {
			return;
		}
		
		public virtual void FindFilesInAllPaths() {
			return;
		}

		/// <summary>
		/// Finds all relevant files to enumerate in the builder application package
		/// </summary>
		public virtual void FindFilesInApplication() {
			// Unlike the other Find methods, which do nothing by default, this one throws unless a
			// subclass overrides it.
			throw new otException("Needs to be imlemented in derived classes!");
		}
		
		
		public virtual void FindFileByName(otMutableString filename) {
			return;
		}
		
		public virtual bool FireSearchPathEvent(otMutableString path) {
			bool result = false;
			
			// Works on a snapshot of the live listeners, so listeners added or removed during the
			// loop do not affect this pass.
			otArray<IObject> array = mListeners.GetAliveObjects();
			Int32 length = array.Length();
			for (Int32 i = 0; i < length; i++) {
				otIDataSourceIteratorListener listener = array.GetAt(i) as otIDataSourceIteratorListener;
				// Because of the short-circuit OR, once one listener returns true the rest are not
				// asked. A dead or mistyped entry gives null here, which is not checked.
				result = (result || listener.SearchPath(path));
			}
			
			return result;
		}

		/// <summary>
		/// Notifies listeners about a file
		///
		/// @param url The url file found
		///
		/// @param force enumerate the file even if there was an existing entry
		///
		/// This method notifies listeners about all weak references of type otIDataSourceIteratorListener
		/// that the iterator class maintains.
		///
		/// This method just notifies listeners that a datasource has been found -
		/// it does not actually transfer any data.
		/// </summary>
		public virtual void FireFileFoundEvent(IStorageItem url, bool forceReplace) {
			otArray<IObject> array = mListeners.GetAliveObjects();
			Int32 length = array.Length();
			for (Int32 i = 0; i < length; i++) {
				otIDataSourceIteratorListener listener = array.GetAt(i) as otIDataSourceIteratorListener;
				// Entries that are not otIDataSourceIteratorListener are skipped.
				if (listener != null) {
					listener.FileFound(url, forceReplace);
				}
			}
		}
	}
}
