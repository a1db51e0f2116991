using core.sybeTor.location;

namespace core.sybeTor.bibleInfo
{
	/// <summary>
	/// The King James versification: 66 books with their chapter and verse counts. Used to check
	/// and step through references when no document's own verse data applies.
	/// </summary>
	internal class otKJVBibleInfo : otBibleInfo
	{
		private static otKJVBibleInfo mInstance;

		// Verses in each chapter, one array per book (Genesis = book 1).
		private static readonly int[][] VERSES_IN_CHAPTER = new int[][] {
			new int[] {31, 25, 24, 26, 32, 22, 24, 22, 29, 32, 32, 20, 18, 24, 21, 16, 27, 33, 38, 18, 34, 24, 20, 67, 34, 35, 46, 22, 35, 43, 55, 32, 20, 31, 29, 43, 36, 30, 23, 23, 57, 38, 34, 34, 28, 34, 31, 22, 33, 26}, // Genesis
			new int[] {22, 25, 22, 31, 23, 30, 25, 32, 35, 29, 10, 51, 22, 31, 27, 36, 16, 27, 25, 26, 36, 31, 33, 18, 40, 37, 21, 43, 46, 38, 18, 35, 23, 35, 35, 38, 29, 31, 43, 38}, // Exodus
			new int[] {17, 16, 17, 35, 19, 30, 38, 36, 24, 20, 47, 8, 59, 57, 33, 34, 16, 30, 37, 27, 24, 33, 44, 23, 55, 46, 34}, // Leviticus
			new int[] {54, 34, 51, 49, 31, 27, 89, 26, 23, 36, 35, 16, 33, 45, 41, 50, 13, 32, 22, 29, 35, 41, 30, 25, 18, 65, 23, 31, 40, 16, 54, 42, 56, 29, 34, 13}, // Numbers
			new int[] {46, 37, 29, 49, 33, 25, 26, 20, 29, 22, 32, 32, 18, 29, 23, 22, 20, 22, 21, 20, 23, 30, 25, 22, 19, 19, 26, 68, 29, 20, 30, 52, 29, 12}, // Deuteronomy
			new int[] {18, 24, 17, 24, 15, 27, 26, 35, 27, 43, 23, 24, 33, 15, 63, 10, 18, 28, 51, 9, 45, 34, 16, 33}, // Joshua
			new int[] {36, 23, 31, 24, 31, 40, 25, 35, 57, 18, 40, 15, 25, 20, 20, 31, 13, 31, 30, 48, 25}, // Judges
			new int[] {22, 23, 18, 22}, // Ruth
			new int[] {28, 36, 21, 22, 12, 21, 17, 22, 27, 27, 15, 25, 23, 52, 35, 23, 58, 30, 24, 42, 15, 23, 29, 22, 44, 25, 12, 25, 11, 31, 13}, // I Samuel
			new int[] {27, 32, 39, 12, 25, 23, 29, 18, 13, 19, 27, 31, 39, 33, 37, 23, 29, 33, 43, 26, 22, 51, 39, 25}, // II Samuel
			new int[] {53, 46, 28, 34, 18, 38, 51, 66, 28, 29, 43, 33, 34, 31, 34, 34, 24, 46, 21, 43, 29, 53}, // I Kings
			new int[] {18, 25, 27, 44, 27, 33, 20, 29, 37, 36, 21, 21, 25, 29, 38, 20, 41, 37, 37, 21, 26, 20, 37, 20, 30}, // II Kings
			new int[] {54, 55, 24, 43, 26, 81, 40, 40, 44, 14, 47, 40, 14, 17, 29, 43, 27, 17, 19, 8, 30, 19, 32, 31, 31, 32, 34, 21, 30}, // I Chronicles
			new int[] {17, 18, 17, 22, 14, 42, 22, 18, 31, 19, 23, 16, 22, 15, 19, 14, 19, 34, 11, 37, 20, 12, 21, 27, 28, 23, 9, 27, 36, 27, 21, 33, 25, 33, 27, 23}, // II Chronicles
			new int[] {11, 70, 13, 24, 17, 22, 28, 36, 15, 44}, // Ezra
			new int[] {11, 20, 32, 23, 19, 19, 73, 18, 38, 39, 36, 47, 31}, // Nehemiah
			new int[] {22, 23, 15, 17, 14, 14, 10, 17, 32, 3}, // Esther
			new int[] {22, 13, 26, 21, 27, 30, 21, 22, 35, 22, 20, 25, 28, 22, 35, 22, 16, 21, 29, 29, 34, 30, 17, 25, 6, 14, 23, 28, 25, 31, 40, 22, 33, 37, 16, 33, 24, 41, 30, 24, 34, 17}, // Job
			new int[] {6, 12, 8, 8, 12, 10, 17, 9, 20, 18, 7, 8, 6, 7, 5, 11, 15, 50, 14, 9, 13, 31, 6, 10, 22, 12, 14, 9, 11, 12, 24, 11, 22, 22, 28, 12, 40, 22, 13, 17, 13, 11, 5, 26, 17, 11, 9, 14, 20, 23, 19, 9, 6, 7, 23, 13, 11, 11, 17, 12, 8, 12, 11, 10, 13, 20, 7, 35, 36, 5, 24, 20, 28, 23, 10, 12, 20, 72, 13, 19, 16, 8, 18, 12, 13, 17, 7, 18, 52, 17, 16, 15, 5, 23, 11, 13, 12, 9, 9, 5, 8, 28, 22, 35, 45, 48, 43, 13, 31, 7, 10, 10, 9, 8, 18, 19, 2, 29, 176, 7, 8, 9, 4, 8, 5, 6, 5, 6, 8, 8, 3, 18, 3, 3, 21, 26, 9, 8, 24, 13, 10, 7, 12, 15, 21, 10, 20, 14, 9, 6}, // Psalms
			new int[] {33, 22, 35, 27, 23, 35, 27, 36, 18, 32, 31, 28, 25, 35, 33, 33, 28, 24, 29, 30, 31, 29, 35, 34, 28, 28, 27, 28, 27, 33, 31}, // Proverbs
			new int[] {18, 26, 22, 16, 20, 12, 29, 17, 18, 20, 10, 14}, // Ecclesiastes
			new int[] {17, 17, 11, 16, 16, 13, 13, 14}, // Song of Solomon
			new int[] {31, 22, 26, 6, 30, 13, 25, 22, 21, 34, 16, 6, 22, 32, 9, 14, 14, 7, 25, 6, 17, 25, 18, 23, 12, 21, 13, 29, 24, 33, 9, 20, 24, 17, 10, 22, 38, 22, 8, 31, 29, 25, 28, 28, 25, 13, 15, 22, 26, 11, 23, 15, 12, 17, 13, 12, 21, 14, 21, 22, 11, 12, 19, 12, 25, 24}, // Isaiah
			new int[] {19, 37, 25, 31, 31, 30, 34, 22, 26, 25, 23, 17, 27, 22, 21, 21, 27, 23, 15, 18, 14, 30, 40, 10, 38, 24, 22, 17, 32, 24, 40, 44, 26, 22, 19, 32, 21, 28, 18, 16, 18, 22, 13, 30, 5, 28, 7, 47, 39, 46, 64, 34}, // Jeremiah
			new int[] {22, 22, 66, 22, 22}, // Lamentations
			new int[] {28, 10, 27, 17, 17, 14, 27, 18, 11, 22, 25, 28, 23, 23, 8, 63, 24, 32, 14, 49, 32, 31, 49, 27, 17, 21, 36, 26, 21, 26, 18, 32, 33, 31, 15, 38, 28, 23, 29, 49, 26, 20, 27, 31, 25, 24, 23, 35}, // Ezekiel
			new int[] {21, 49, 30, 37, 31, 28, 28, 27, 27, 21, 45, 13}, // Daniel
			new int[] {11, 23, 5, 19, 15, 11, 16, 14, 17, 15, 12, 14, 16, 9}, // Hosea
			new int[] {20, 32, 21}, // Joel
			new int[] {15, 16, 15, 13, 27, 14, 17, 14, 15}, // Amos
			new int[] {21}, // Obadiah
			new int[] {17, 10, 10, 11}, // Jonah
			new int[] {16, 13, 12, 13, 15, 16, 20}, // Micah
			new int[] {15, 13, 19}, // Nahum
			new int[] {17, 20, 19}, // Habakkuk
			new int[] {18, 15, 20}, // Zephaniah
			new int[] {15, 23}, // Haggai
			new int[] {21, 13, 10, 14, 11, 15, 14, 23, 17, 12, 17, 14, 9, 21}, // Zechariah
			new int[] {14, 17, 18, 6}, // Malachi
			new int[] {25, 23, 17, 25, 48, 34, 29, 34, 38, 42, 30, 50, 58, 36, 39, 28, 27, 35, 30, 34, 46, 46, 39, 51, 46, 75, 66, 20}, // Matthew
			new int[] {45, 28, 35, 41, 43, 56, 37, 38, 50, 52, 33, 44, 37, 72, 47, 20}, // Mark
			new int[] {80, 52, 38, 44, 39, 49, 50, 56, 62, 42, 54, 59, 35, 35, 32, 31, 37, 43, 48, 47, 38, 71, 56, 53}, // Luke
			new int[] {51, 25, 36, 54, 47, 71, 53, 59, 41, 42, 57, 50, 38, 31, 27, 33, 26, 40, 42, 31, 25}, // John
			new int[] {26, 47, 26, 37, 42, 15, 60, 40, 43, 48, 30, 25, 52, 28, 41, 40, 34, 28, 41, 38, 40, 30, 35, 27, 27, 32, 44, 31}, // Acts
			new int[] {32, 29, 31, 25, 21, 23, 25, 39, 33, 21, 36, 21, 14, 23, 33, 27}, // Romans
			new int[] {31, 16, 23, 21, 13, 20, 40, 13, 27, 33, 34, 31, 13, 40, 58, 24}, // I Corinthians
			new int[] {24, 17, 18, 18, 21, 18, 16, 24, 15, 18, 33, 21, 14}, // II Corinthians
			new int[] {24, 21, 29, 31, 26, 18}, // Galatians
			new int[] {23, 22, 21, 32, 33, 24}, // Ephesians
			new int[] {30, 30, 21, 23}, // Philippians
			new int[] {29, 23, 25, 18}, // Colossians
			new int[] {10, 20, 13, 18, 28}, // I Thessalonians
			new int[] {12, 17, 18}, // II Thessalonians
			new int[] {20, 15, 16, 16, 25, 21}, // I Timothy
			new int[] {18, 26, 17, 22}, // II Timothy
			new int[] {16, 15, 15}, // Titus
			new int[] {25}, // Philemon
			new int[] {14, 18, 19, 16, 14, 20, 28, 13, 28, 39, 40, 29, 25}, // Hebrews
			new int[] {27, 26, 18, 17, 20}, // James
			new int[] {25, 25, 22, 19, 14}, // I Peter
			new int[] {21, 22, 18}, // II Peter
			new int[] {10, 29, 24, 21, 21}, // I John
			new int[] {13}, // II John
			new int[] {14}, // III John
			new int[] {25}, // Jude
			new int[] {20, 29, 22, 11, 14, 17, 17, 13, 21, 11, 19, 17, 18, 20, 8, 21, 18, 24, 21, 15, 27, 21}, // Revelation of John
		};

		public static otKJVBibleInfo GetInstance()
		{
			if (mInstance == null)
			{
				mInstance = new otKJVBibleInfo();
			}
			return mInstance;
		}

		public otKJVBibleInfo()
		{
			NUMBER_OF_BOOKS_IN_BIBLE = VERSES_IN_CHAPTER.Length;
			foreach (int[] book in VERSES_IN_CHAPTER)
			{
				NUMBER_OF_CHAPTERS_IN_BIBLE += book.Length;
				foreach (int verses in book)
				{
					NUMBER_OF_VERSES_IN_BIBLE += verses;
				}
			}
		}

		public override int NumberOfChaptersInBook(int book_num)
		{
			return (book_num < 1 || book_num > VERSES_IN_CHAPTER.Length) ? 0 : VERSES_IN_CHAPTER[book_num - 1].Length;
		}

		public override int NumberOfVersesInBook(int book_num)
		{
			int count = 0;
			for (int chapter = 1; chapter <= NumberOfChaptersInBook(book_num); chapter++)
			{
				count += NumberOfVersesInChapter(book_num, chapter);
			}
			return count;
		}

		public override int NumberOfVersesInChapter(int book_num, int chapter_num)
		{
			return (chapter_num < 1 || chapter_num > NumberOfChaptersInBook(book_num)) ? 0 : VERSES_IN_CHAPTER[book_num - 1][chapter_num - 1];
		}

		/// <summary>
		/// A chapter of 0 or less checks only the book; a verse of 0 or less checks only the book
		/// and chapter.
		/// </summary>
		public virtual bool IsValid(int book, int chapter, int verse)
		{
			if (NumberOfChaptersInBook(book) == 0)
			{
				return false;
			}
			if (chapter <= 0)
			{
				return true;
			}
			int verses = NumberOfVersesInChapter(book, chapter);
			return verses > 0 && verse <= verses;
		}

		public override bool IsValid(otVerseLocation loc)
		{
			return loc != null && IsValid(loc.GetBook(), loc.GetChapter(), loc.GetVerse());
		}

		/// <summary>
		/// Moves loc to the next verse, across chapter and book ends; false (loc unchanged) after
		/// the last verse of the Bible or for a book outside it.
		/// </summary>
		public override bool NextVerse(otVerseLocation loc)
		{
			int book = loc.GetBook();
			int chapter = loc.GetChapter();
			int verse = loc.GetVerse();
			if (NumberOfChaptersInBook(book) == 0)
			{
				return false;
			}
			if (chapter < 1)
			{
				chapter = 1;
				verse = 1;
			}
			else if (verse < NumberOfVersesInChapter(book, chapter))
			{
				verse++;
			}
			else if (chapter < NumberOfChaptersInBook(book))
			{
				chapter++;
				verse = 1;
			}
			else if (book < NumberOfBooksInBible())
			{
				book++;
				chapter = 1;
				verse = 1;
			}
			else
			{
				return false;
			}
			loc.SetVerse(loc.GetProductId(), book, chapter, verse, loc.GetVersisficationScheme());
			return true;
		}

		/// <summary>
		/// Moves loc to the previous verse, across chapter and book starts; false (loc unchanged)
		/// before Genesis 1:1 or for a book outside the Bible.
		/// </summary>
		public override bool PreviousVerse(otVerseLocation loc)
		{
			int book = loc.GetBook();
			int chapter = loc.GetChapter();
			int verse = loc.GetVerse();
			if (NumberOfChaptersInBook(book) == 0)
			{
				return false;
			}
			if (chapter > NumberOfChaptersInBook(book))
			{
				chapter = NumberOfChaptersInBook(book);
				verse = NumberOfVersesInChapter(book, chapter);
			}
			else if (chapter >= 1 && verse > 1)
			{
				verse = System.Math.Min(verse - 1, NumberOfVersesInChapter(book, chapter));
			}
			else if (chapter > 1)
			{
				chapter--;
				verse = NumberOfVersesInChapter(book, chapter);
			}
			else if (book > 1)
			{
				book--;
				chapter = NumberOfChaptersInBook(book);
				verse = NumberOfVersesInChapter(book, chapter);
			}
			else
			{
				return false;
			}
			loc.SetVerse(loc.GetProductId(), book, chapter, verse, loc.GetVersisficationScheme());
			return true;
		}
	}
}
