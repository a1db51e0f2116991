/*
 * Exposes per-book chapter counts. The EPub variant also lists a book's chapter numbers and checks
 * whether a verse location is valid.
 */
using System.Collections.Generic;

namespace core.sybeTor.bibleInfo
{
	public interface IBibleInfo : core.talleVia.prideDexs.windows.IObject, System.ComponentModel.INotifyPropertyChanged
	{
		int NumberOfChaptersInBook (int book);

	}

	public interface IEPubBibleInfo : IBibleInfo
	{
		IEnumerable<long> GetChapterNumbersForBook(int bookNum);
		bool IsValid(core.sybeTor.location.IVerseLocation verseLoc);
	}
}
