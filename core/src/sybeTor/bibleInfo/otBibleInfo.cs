/*
 * Maps integer book numbers and special identifiers to book names, section headers and verse
 * labels, and groups verse locations into runs. The static tables key books by number: 1 to 66
 * each belong to a canonical section, and 67 to 96 have further names. Numbers without a book
 * entry fall through to the special-identifier mappings, which give text for 220 to 224 and 230 to
 * 232 and the letters A to H for 200 to 207. Most lookups either return the literal English string
 * when ignoreLocalization is true, or build a lowercase key from it and resolve that key through
 * the ILocalization service taken from IoC. The instance members hold zeroed counts and virtual
 * navigation methods whose versions here return fixed values. GetLocationsInRange walks from start
 * to end with NextVerse, and GetContiguousVerseRangesInVerses folds such a list into runs of
 * consecutive verses.
 */
using System;
using System.Linq;
using core.sybeTor.location;
using core.sybeTor.util;
using core.talleVia.prideDexs;
using core.talleVia.types;
using core.talleVia.util;
using core.melreTor;

namespace core.sybeTor.bibleInfo
{
    /// <summary>
    /// Combines static numbering rules, which need no instance, with virtual instance members whose
    /// versions here return constants. What a range walk or a chapter count actually yields
    /// therefore depends on whichever override the runtime type supplies.
    /// </summary>
    internal class otBibleInfo : otObject, IBibleInfo
    {
        /// <summary>
        /// NumberOfBooksInBible returns this field directly. The constructor sets it and the two
        /// fields below to 0, and no member of this class assigns them afterwards.
        /// </summary>
        public int NUMBER_OF_BOOKS_IN_BIBLE;
        public int NUMBER_OF_CHAPTERS_IN_BIBLE;
        public int NUMBER_OF_VERSES_IN_BIBLE;

        private void convHelper() { }

        public otBibleInfo()
        {
            NUMBER_OF_BOOKS_IN_BIBLE = 0;
            NUMBER_OF_CHAPTERS_IN_BIBLE = 0;
            NUMBER_OF_VERSES_IN_BIBLE = 0;
        }

        /// <summary>
        /// Returns NUMBER_OF_BOOKS_IN_BIBLE as it stands, which is 0 unless something assigns the
        /// public field after construction.
        /// </summary>
        public virtual int NumberOfBooksInBible()
        {
            return NUMBER_OF_BOOKS_IN_BIBLE;
        }

        /// <summary>
        /// Answers 0 for any book number, valid or not. Because the method is virtual, the count a
        /// caller sees comes from whichever override the runtime type provides.
        /// </summary>
        public virtual int NumberOfChaptersInBook(int book_num)
        {
            return 0;
        }

        /// <summary>
        /// Answers 0 for every book, like the chapter count above.
        /// </summary>
        public virtual int NumberOfVersesInBook(int book_num)
        {
            return 0;
        }
        
        /// <summary>
        /// Answers 0 for every book and chapter pair, including out-of-range ones.
        /// </summary>
        public virtual int NumberOfVersesInChapter(int book_num, int chapter_num)
        {
            return 0;
        }

        /// <summary>
        /// Returns false and leaves loc unchanged, so no next verse is ever reported for this
        /// location type.
        /// </summary>
        public virtual bool NextVerse(ot_DeprecatedBookLocation loc)
        {
            return false;
        }

        /// <summary>
        /// This overload is the one GetLocationsInRange calls. Returning false here ends that walk
        /// after its first element, so with this version a range yields only its start verse.
        /// </summary>
        public virtual bool NextVerse(otVerseLocation loc)
        {
            return false;
        }

        /// <summary>
        /// Reports that no previous verse exists and does not touch loc.
        /// </summary>
        public virtual bool PreviousVerse(ot_DeprecatedBookLocation loc)
        {
            return false;
        }

        /// <summary>
        /// Returns false for every verse location and leaves it unchanged.
        /// </summary>
        public virtual bool PreviousVerse(otVerseLocation loc)
        {
            return false;
        }

        /// <summary>
        /// Accepts every location, but first calls ClearRecordOffset on it. This check therefore
        /// changes loc, and a caller that still needs the record offset must read it before
        /// calling.
        /// </summary>
        public virtual bool IsValid(ot_DeprecatedBookLocation loc)
        {
            loc.ClearRecordOffset();
            return true;
        }

        /// <summary>
        /// Accepts every verse location without inspecting it.
        /// </summary>
        public virtual bool IsValid(otVerseLocation loc)
        {
            return true;
        }

        /// <summary>
        /// Reports success for any location and leaves loc as it was.
        /// </summary>
        public virtual bool FirstVerseInBible(ot_DeprecatedBookLocation loc)
        {
            return true;
        }

        /// <summary>
        /// True only for the eight identifiers 220 to 224 and 230 to 232. These are the same values
        /// that NameForSpecialIdentifier and VerseNumberToSpecialTextMapping_Full turn into text.
        /// The letter codes 200 to 207, handled by VerseNumberToSpecialTextMapping_Short, are not
        /// included, so IdentifierIsSpecialConstant(200) is false.
        /// </summary>
        public static bool IdentifierIsSpecialConstant(int identifier)
        {
            switch (identifier)
            {
                case 220:
                case 222:
                case 230:
                case 232:
                case 221:
                case 231:
                case 223:
                case 224:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Accepts 1 through 66 inclusive; 0, negatives and numbers such as 67 give false.
        /// IsSybeTor and IsNTBook split this same range at 40, with no overlap and no gap between
        /// them.
        /// </summary>
        public static bool IsBibleBook(int book_num)
        {
            return (book_num > 0) && (book_num <= 66);
        }

        /// <summary>
        /// Covers 1 through 39 inclusive: 39 is true here, while 40 is false here but true for
        /// IsNTBook.
        /// </summary>
        public static bool IsSybeTor(int book_num)
        {
            return (book_num > 0) && (book_num < 40);
        }

        /// <summary>
        /// Covers 40 through 66 inclusive, the upper part of the IsBibleBook range.
        /// </summary>
        public static bool IsNTBook(int book_num)
        {
            return (book_num >= 40) && (book_num <= 66);
        }

        /// <summary>
        /// Covers 67 to 199. The value 200 and above are excluded, which is the same bound at which
        /// GetFormattedVerseNumber switches to letter and special codes.
        /// </summary>
        public static bool IsApocryphaBook(int book_num)
        {
            return (book_num > 66) && (book_num < 200);
        }

        /// <summary>
        /// Only the exact first book of a section gets its own header. Passing 2 falls to the
        /// default bible_other key rather than the Pentateuch key, so a caller holding an arbitrary
        /// book number should go through CanonicalSectionNameForBookNum. Each branch resolves
        /// ILocalization through IoC at call time, so every call, including the default, needs the
        /// service registered.
        /// </summary>
        public static string NameOfCanonicalSectionStartingAt(int firstBookInCanonicalSection )
        {
            string sectionHeader = "";
            switch (firstBookInCanonicalSection)
            {
                case 1:
                    sectionHeader = IoC.Get<ILocalization>().Localize("bible_pentateuch");
                    break;
                case 6:
                    sectionHeader = IoC.Get<ILocalization>().Localize("bible_history");
                    break;
                case 18:
                    sectionHeader = IoC.Get<ILocalization>().Localize("bible_poetry");
                    break;
                case 23:
                    sectionHeader = IoC.Get<ILocalization>().Localize("bible_prophets");
                    break;
                case 28:
                    sectionHeader = IoC.Get<ILocalization>().Localize("bible_minor_prophets");
                    break;
                case 40:
                    sectionHeader = IoC.Get<ILocalization>().Localize("bible_gospels");
                    break;
                case 44:
                    sectionHeader = IoC.Get<ILocalization>().Localize("bible_acts");
                    break;
                case 45:
                    sectionHeader = IoC.Get<ILocalization>().Localize("bible_pauline_epistles");
                    break;
                case 58:
                    sectionHeader = IoC.Get<ILocalization>().Localize("bible_epistles");
                    break;
                case 66:
                    sectionHeader = IoC.Get<ILocalization>().Localize("bible_revelation");
                    break;
                // Is 67 is what StartOfCanonicalSectionContainingBookNum returns for every book
                // from 67 through 200, so all of those books share this header.
                case 67:
                    sectionHeader = IoC.Get<ILocalization>().Localize("bible_apochrypha");
                    break;
                // Catches section values that are not starts, such as 2, as well as the 200 and -1
                // results of StartOfCanonicalSectionContainingBookNum.
                default:
                    sectionHeader = IoC.Get<ILocalization>().Localize("bible_other");
                    break;
            }
            return sectionHeader;
        }

        /// <summary>
        /// Is a two-step lookup. For example, 19 maps to section start 18 and then to the
        /// bible_poetry key. Both 0 (which maps to -1) and 201 (which maps to 200) end at the
        /// bible_other text.
        /// </summary>
        public static string CanonicalSectionNameForBookNum( int bookNum )
        {
            return NameOfCanonicalSectionStartingAt(StartOfCanonicalSectionContainingBookNum(bookNum));
        }

        /// <summary>
        /// Identifiers 230, 231 and 232 produce text only when identifierIsBook is true; otherwise
        /// they return the empty string. Identifiers 220 to 224 produce text either way. Any other
        /// identifier also yields the empty string, so an empty result is the only sign of an
        /// unhandled value.
        /// </summary>
        public static string NameForSpecialIdentifier(int identifier, bool identifierIsBook)
        {
            // Starts empty so that a gated case with identifierIsBook false, and any unmatched
            // identifier, both come back as the empty string.
            string str = "";

            switch (identifier)
            {
                case 230:
                    if (identifierIsBook) 
                        str = IoC.Get<ILocalization>().Localize("bible_new_testament_intro");
                    break;
                case 220:
                    str = IoC.Get<ILocalization>().Localize("bible_introduction");
                    break;
                case 232:
                    if (identifierIsBook)
                        str = IoC.Get<ILocalization>().Localize("bible_new_testament_outline");
                    break;
                case 222:
                    str = IoC.Get<ILocalization>().Localize("bible_outline");
                    break;
                case 231:
                    if (identifierIsBook)
                        str = IoC.Get<ILocalization>().Localize("bible_new_testament_preface");
                    break;
                case 221:
                    str = IoC.Get<ILocalization>().Localize("bible_preface");
                    break;
                case 224:
                    // This key is passed exactly as written, without the bible_ prefix used by the
                    // other cases.
                    str = IoC.Get<ILocalization>().Localize("Prologue");
                    break;   
                case 223:
                    str = IoC.Get<ILocalization>().Localize("bible_end_matter");
                    break;
            }
            return str;
        }

        /// <summary>
        /// Steps from one section start to the next along 1, 6, 18, 23, 28, 40, 44, 45, 58, 66, 67,
        /// 200. Both 200 and any value that is not a section start give -1. Repeated calls starting
        /// from 1 therefore visit those twelve starts and then stop at -1.
        /// </summary>
        public static int FirstBookInNextCanonicalSection(int firstBookInCurrentCanonicalSection)
        {
            switch (firstBookInCurrentCanonicalSection)
            {
                case 1:
                    return 6;
                case 6:
                    return 18;
                case 18:
                    return 23;
                case 23:
                    return 28;
                case 28:
                    return 40;
                case 40:
                    return 44;
                case 44:
                    return 45;
                case 45:
                    return 58;
                case 58:
                    return 66;
                case 66:
                    return 67;
                case 67:
                    // dont have the exact verse where the apocrypha begins
                    return 200;
            }
            return -1;
        }

        /// <summary>
        /// Unlike FirstBookInNextCanonicalSection, startOfCurSection may be any book inside the
        /// current section. For example, (3, 10) is true because 3 lies in 1..5 and 10 in 6..17,
        /// while (3, 18) is false. The boundaries here match those of
        /// StartOfCanonicalSectionContainingBookNum.
        /// </summary>
        public static bool BookIsInNextCanonicalSection(int startOfCurSection, int bookNumber)
        {
            if (startOfCurSection >= 1 && startOfCurSection <= 5)
            {
                return (bookNumber >= 6 && bookNumber <= 17);
            }
            else if (startOfCurSection >= 6 && startOfCurSection <= 17)
            {
                return (bookNumber >= 18 && bookNumber <= 22);
            }
            else if (startOfCurSection >= 18 && startOfCurSection <= 22)
            {
                return (bookNumber >= 23 && bookNumber <= 27);
            }
            else if (startOfCurSection >= 23 && startOfCurSection <= 27)
            {
                return (bookNumber >= 28 && bookNumber <= 39);
            }
            else if (startOfCurSection >= 28 && startOfCurSection <= 39)
            {
                return (bookNumber >= 40 && bookNumber <= 43);
            }
            else if (startOfCurSection >= 40 && startOfCurSection <= 43)
            {
                return (bookNumber == 44);
            }
            else if (startOfCurSection == 44)
            {
                return (bookNumber >= 45 && bookNumber <= 57);
            }
            else if (startOfCurSection >= 45 && startOfCurSection <= 57)
            {
                return (bookNumber >= 58 && bookNumber <= 65);
            }
            else if (startOfCurSection >= 58 && startOfCurSection <= 65)
            {
                return (bookNumber == 66);
            }
            else if (startOfCurSection == 66)
            {
                // After the section that starts at 66, every book above 66 counts as next, so (66,
                // 100) and (66, 500) are both true.
                return (bookNumber > 66);
            }
            else if (startOfCurSection > 200)
            {
                // This branch has to come before the one for values above 66, since any value
                // above 200 also exceeds 66 and would otherwise take that rule. Here every book
                // below 200 counts as next, including 0 and negatives.
                return (bookNumber < 200);
            }
            // last section
            else if (startOfCurSection > 66)
            {
                // Covers section values 67 through 200. Here "next" means a book up to 66 or
                // anything above 200, so the block 67..200 itself is excluded. For example, (70,
                // 5) and (70, 250) are true, while (70, 100) is false.
                return (bookNumber <= 66 || bookNumber > 200);
            }
            // Only zero and negative section values get here, and they accept any book.
            return true;
        }

        /// <summary>
        /// Maps a book to the first book of its section, using the same boundaries as
        /// BookIsInNextCanonicalSection; for example, 19 gives 18 and 44 gives 44. Values above 200
        /// give 200, and 0 or negatives give -1.
        /// </summary>
        public static int StartOfCanonicalSectionContainingBookNum(int bookNum)
        {
            if (bookNum >= 1 && bookNum <= 5)
            {
                return 1;
            }
            else if (bookNum >= 6 && bookNum <= 17)
            {
                return 6;
            }
            else if (bookNum >= 18 && bookNum <= 22)
            {
                return 18;
            }
            else if (bookNum >= 23 && bookNum <= 27)
            {
                return 23;
            }
            else if (bookNum >= 28 && bookNum <= 39)
            {
                return 28;
            }
            else if (bookNum >= 40 && bookNum <= 43)
            {
                return 40;
            }
            else if (bookNum == 44)
            {
                return 44;
            }
            else if (bookNum >= 45 && bookNum <= 57)
            {
                return 45;
            }
            else if (bookNum >= 58 && bookNum <= 65)
            {
                return 58;
            }
            else if (bookNum == 66)
            {
                return 66;
            }
            else if (bookNum > 200)
            {
                return 200;
            }
            else if (bookNum > 66)
            {
                return 67;
            }
            return -1;
        }

        /// <summary>
        /// Chooses between GetShortBookName and GetFullBookName on abbreviated. GetAbbr01BookName
        /// and GetAllBookNames are not reachable through this method.
        /// </summary>
        public static string GetBookName(int book, bool abbreviated, bool ignoreLocalization)
        {
            return abbreviated ? GetShortBookName(book, ignoreLocalization) : GetFullBookName(book, ignoreLocalization);
        }

        /// <summary>
        /// Makes the same choice, going through the one-argument overloads, which pass
        /// ignoreLocalization as false.
        /// </summary>
        public static string GetBookName(int book, bool abbreviated)
        {
            return abbreviated ? GetShortBookName(book) : GetFullBookName(book);
        }

        public static string GetFullBookName(int book)
        {
            return GetFullBookName(book, false);
        }

        /// <summary>
        /// Maps 1 through 96 to an English name. Any other number is treated as a special
        /// identifier and handed to VerseNumberToSpecialTextMapping_Full with the same flag. So 220
        /// gives Introduction, while an unknown value such as 97 ends as the empty string by way of
        /// the short mapping.
        /// </summary>
        public static string GetFullBookName(int book, bool ignoreLocalization)
        {
            // Stays null only on the default path, which returns before BookName is read.
            string BookName = null;
            switch (book)
            {
                case 1:
                    BookName = "Genesis";
                    break;
                case 2:
                    BookName = "Exodus";
                    break;
                case 3:
                    BookName = "Leviticus";
                    break;
                case 4:
                    BookName = "Numbers";
                    break;
                case 5:
                    BookName = "Deuteronomy";
                    break;
                case 6:
                    BookName = "Joshua";
                    break;
                case 7:
                    BookName = "Judges";
                    break;
                case 8:
                    BookName = "Ruth";
                    break;
                case 9:
                    BookName = "1 Samuel";
                    break;
                case 10:
                    BookName = "2 Samuel";
                    break;
                case 11:
                    BookName = "1 Kings";
                    break;
                case 12:
                    BookName = "2 Kings";
                    break;
                case 13:
                    BookName = "1 Chronicles";
                    break;
                case 14:
                    BookName = "2 Chronicles";
                    break;
                case 15:
                    BookName = "Ezra";
                    break;
                case 16:
                    BookName = "Nehemiah";
                    break;
                case 17:
                    BookName = "Esther";
                    break;
                case 18:
                    BookName = "Job";
                    break;
                case 19:
                    BookName = "Psalms";
                    break;
                case 20:
                    BookName = "Proverbs";
                    break;
                case 21:
                    BookName = "Ecclesiastes";
                    break;
                case 22:
                    BookName = "Song of Songs";
                    break;
                case 23:
                    BookName = "Isaiah";
                    break;
                case 24:
                    BookName = "Jeremiah";
                    break;
                case 25:
                    BookName = "Lamentations";
                    break;
                case 26:
                    BookName = "Ezekiel";
                    break;
                case 27:
                    BookName = "Daniel";
                    break;
                case 28:
                    BookName = "Hosea";
                    break;
                case 29:
                    BookName = "Joel";
                    break;
                case 30:
                    BookName = "Amos";
                    break;
                case 31:
                    BookName = "Obadiah";
                    break;
                case 32:
                    BookName = "Jonah";
                    break;
                case 33:
                    BookName = "Micah";
                    break;
                case 34:
                    BookName = "Nahum";
                    break;
                case 35:
                    BookName = "Habakkuk";
                    break;
                case 36:
                    BookName = "Zephaniah";
                    break;
                case 37:
                    BookName = "Haggai";
                    break;
                case 38:
                    BookName = "Zechariah";
                    break;
                case 39:
                    BookName = "Malachi";
                    break;
                case 40:
                    BookName = "Matthew";
                    break;
                case 41:
                    BookName = "Mark";
                    break;
                case 42:
                    BookName = "Luke";
                    break;
                case 43:
                    BookName = "John";
                    break;
                case 44:
                    BookName = "Acts";
                    break;
                case 45:
                    BookName = "Romans";
                    break;
                case 46:
                    BookName = "1 Corinthians";
                    break;
                case 47:
                    BookName = "2 Corinthians";
                    break;
                case 48:
                    BookName = "Galatians";
                    break;
                case 49:
                    BookName = "Ephesians";
                    break;
                case 50:
                    BookName = "Philippians";
                    break;
                case 51:
                    BookName = "Colossians";
                    break;
                case 52:
                    BookName = "1 Thessalonians";
                    break;
                case 53:
                    BookName = "2 Thessalonians";
                    break;
                case 54:
                    BookName = "1 Timothy";
                    break;
                case 55:
                    BookName = "2 Timothy";
                    break;
                case 56:
                    BookName = "Titus";
                    break;
                case 57:
                    BookName = "Philemon";
                    break;
                case 58:
                    BookName = "Hebrews";
                    break;
                case 59:
                    BookName = "James";
                    break;
                case 60:
                    BookName = "1 Peter";
                    break;
                case 61:
                    BookName = "2 Peter";
                    break;
                case 62:
                    BookName = "1 John";
                    break;
                case 63:
                    BookName = "2 John";
                    break;
                case 64:
                    BookName = "3 John";
                    break;
                case 65:
                    BookName = "Jude";
                    break;
                case 66:
                    BookName = "Revelation";
                    break;
                case 67:
                    BookName = "Tobit";
                    break;
                case 68:
                    BookName = "Judith";
                    break;
                case 69:
                    BookName = "Additions to Esther";
                    break;
                case 70:
                    BookName = "Wisdom of Solomon";
                    break;
                case 71:
                    BookName = "Sirach";
                    break;
                case 72:
                    BookName = "Baruch";
                    break;
                case 73:
                    BookName = "Letter of Jeremiah";
                    break;
                case 74:
                    BookName = "Prayer of Azariah";
                    break;
                case 75:
                    BookName = "Susanna";
                    break;
                case 76:
                    BookName = "Bel and the Dragon";
                    break;
                case 77:
                    BookName = "1 Maccabees";
                    break;
                case 78:
                    BookName = "2 Maccabees";
                    break;
                case 79:
                    BookName = "1 Esdras";
                    break;
                case 80:
                    BookName = "Prayer of Manasseh";
                    break;
                case 81:
                    BookName = "Psalm 151";
                    break;
                case 82:
                    BookName = "3 Maccabees";
                    break;
                case 83:
                    BookName = "2 Esdras";
                    break;
                case 84:
                    BookName = "4 Maccabees";
                    break;
                case 85:
                    BookName = "Additions to Daniel";
                    break;
                case 86:
                    BookName = "Odes of Solomon";
                    break;
                case 87:
                    BookName = "Psalms of Solomon";
                    break;
                case 88:
                    BookName = "Joshua A";
                    break;
                case 89:
                    BookName = "Judges B";
                    break;
                case 90:
                    BookName = "Daniel Theodotion";
                    break;
                case 91:
                    BookName = "Tobit S";
                    break;
                case 92:
                    BookName = "Susanna Theodotion";
                    break;
                case 93:
                    BookName = "Bel and the Dragon Theodotion";
                    break;
                case 94:
                    BookName = "3 Esdras";
                    break;
                case 95:
                    BookName = "4 Esdras";
                    break;
                case 96:
                    BookName = "Laodiceans";
                    break;
                default:
                    // Passes ignoreLocalization on unchanged, so a special identifier is localized
                    // or not exactly as a book name would be.
                    return VerseNumberToSpecialTextMapping_Full(book, ignoreLocalization);
            }
            // With ignoreLocalization set, the English string itself is returned; otherwise it is
            // used only to build the resource key.
            if (ignoreLocalization)
            {
                return BookName;
            }
            else
            {
                // Builds the key by lowercasing, turning spaces into underscores and inserting the
                // bible_ prefix at position 0. By those calls, Song of Songs becomes
                // bible_song_of_songs and 1 Samuel becomes bible_1_samuel before the ILocalization
                // lookup.
                otMutableString mutableString = otMutableString.CreateMutableString(BookName);
                mutableString.ToLowerCase();
                mutableString.Replace(" ", "_", false);
                mutableString.InsertAt(0, "bible_");
                string newString = IoC.Get<ILocalization>().Localize(mutableString.ToPlatformString());
                mutableString = null;
                return newString;
            }
        }

        public static string GetShortBookName(int book)
        {
            return GetShortBookName(book, false);
        }

        /// <summary>
        /// Maps 1 through 96 to short abbreviations. Other numbers go to
        /// VerseNumberToSpecialTextMapping_Short rather than the full mapping. So 220 yields Intro
        /// here but Introduction from GetFullBookName, and 200 yields the letter A without
        /// localization.
        /// </summary>
        public static string GetShortBookName(int book, bool ignoreLocalization)
        {
            string BookName = null;
            switch (book)
            {
                case 1: BookName = "Gen";
                    break;
                case 2: BookName = "Exo";
                    break;
                case 3: BookName = "Lev";
                    break;
                case 4: BookName = "Num";
                    break;
                case 5: BookName = "Deu";
                    break;
                case 6: BookName = "Jos";
                    break;
                case 7: BookName = "Judg";
                    break;
                case 8: BookName = "Rth";
                    break;
                case 9: BookName = "1Sa";
                    break;
                case 10: BookName = "2Sa";
                    break;
                case 11: BookName = "1Ki";
                    break;
                case 12: BookName = "2Ki";
                    break;
                case 13: BookName = "1Ch";
                    break;
                case 14: BookName = "2Ch";
                    break;
                case 15: BookName = "Eza";
                    break;
                case 16: BookName = "Neh";
                    break;
                case 17: BookName = "Est";
                    break;
                case 18: BookName = "Job";
                    break;
                case 19: BookName = "Psa";
                    break;
                case 20: BookName = "Pro";
                    break;
                case 21: BookName = "Ecc";
                    break;
                case 22: BookName = "SS";
                    break;
                case 23: BookName = "Isa";
                    break;
                case 24: BookName = "Jer";
                    break;
                case 25: BookName = "Lam";
                    break;
                case 26: BookName = "Ezk";
                    break;
                case 27: BookName = "Dan";
                    break;
                case 28: BookName = "Hos";
                    break;
                case 29: BookName = "Joe";
                    break;
                case 30: BookName = "Amo";
                    break;
                case 31: BookName = "Obd";
                    break;
                case 32: BookName = "Jon";
                    break;
                case 33: BookName = "Mic";
                    break;
                case 34: BookName = "Nah";
                    break;
                case 35: BookName = "Hab";
                    break;
                case 36: BookName = "Zep";
                    break;
                case 37: BookName = "Hag";
                    break;
                case 38: BookName = "Zch";
                    break;
                case 39: BookName = "Mal";
                    break;
                case 40: BookName = "Mat";
                    break;
                case 41: BookName = "Mar";
                    break;
                case 42: BookName = "Luk";
                    break;
                case 43: BookName = "Jn";
                    break;
                case 44: BookName = "Act";
                    break;
                case 45: BookName = "Rom";
                    break;
                case 46: BookName = "1Co";
                    break;
                case 47: BookName = "2Co";
                    break;
                case 48: BookName = "Gal";
                    break;
                case 49: BookName = "Eph";
                    break;
                case 50: BookName = "Phi";
                    break;
                case 51: BookName = "Col";
                    break;
                case 52: BookName = "1Th";
                    break;
                case 53: BookName = "2Th";
                    break;
                case 54: BookName = "1Ti";
                    break;
                case 55: BookName = "2Ti";
                    break;
                case 56: BookName = "Tit";
                    break;
                case 57: BookName = "Phm";
                    break;
                case 58: BookName = "Heb";
                    break;
                case 59: BookName = "Jam";
                    break;
                case 60: BookName = "1Pe";
                    break;
                case 61: BookName = "2Pe";
                    break;
                case 62: BookName = "1Jo";
                    break;
                case 63: BookName = "2Jo";
                    break;
                case 64: BookName = "3Jo";
                    break;
                case 65: BookName = "Jud";
                    break;
                case 66: BookName = "Rev";
                    break;
                case 67: BookName = "Tob";
                    break;
                case 68: BookName = "Jdt";
                    break;
                case 69: BookName = "Add";
                    break;
                case 70: BookName = "Wis";
                    break;
                case 71: BookName = "Sir";
                    break;
                case 72: BookName = "Bar";
                    break;
                case 73: BookName = "Let";
                    break;
                case 74: BookName = "Azar";
                    break;
                case 75: BookName = "Sus";
                    break;
                case 76: BookName = "Bel";
                    break;
                case 77: BookName = "1Mac";
                    break;
                case 78: BookName = "2Mac";
                    break;
                case 79: BookName = "1Esd";
                    break;
                case 80: BookName = "Man";
                    break;
                case 81: BookName = "P151";
                    break;
                case 82: BookName = "3Mac";
                    break;
                case 83: BookName = "2Esd";
                    break;
                case 84: BookName = "4Mac";
                    break;
                case 85: BookName = "ADa";
                    break;
                case 86: BookName = "Ode";
                    break;
                case 87: BookName = "Sol";
                    break;
                case 88: BookName = "JosA";
                    break;
                case 89: BookName = "JdgB";
                    break;
                case 90: BookName = "DanT";
                    break;
                case 91: BookName = "TobS";
                    break;
                case 92: BookName = "SusT";
                    break;
                case 93: BookName = "BelT";
                    break;
                case 94: BookName = "3Esd";
                    break;
                case 95: BookName = "4Esd";
                    break;
                case 96: BookName = "Lao";
                    break;
                default:
                    // Sends special identifiers to the short labels, where the letter codes bypass
                    // localization regardless of the flag.
                    return VerseNumberToSpecialTextMapping_Short(book, ignoreLocalization);
            }
            if (ignoreLocalization)
            {
                return BookName;
            }
            else
            {
                // Places the abbreviation into bible_abbr_%1$@ and lowercases the whole key, with
                // no space replacement because no abbreviation in this table contains a space. So
                // Gen becomes bible_abbr_gen and SS becomes bible_abbr_ss.
                otMutableString mutableString = otMutableString.CreateMutableStringWithFormat("bible_abbr_%1$@", BookName);
                mutableString.ToLowerCase();
                string newString = IoC.Get<ILocalization>().Localize(mutableString.ToPlatformString());
                mutableString = null;
                return newString;
            }
        }

        public static string GetAbbr01BookName(int book)
        {
            return GetAbbr01BookName(book, false);
        }

        /// <summary>
        /// Provides a second abbreviation set. For books 1 to 66 it differs from GetShortBookName,
        /// writing several numbered books with i and ii (such as iSam) and others with a bare digit
        /// (such as 1C). For 67 to 96 it repeats the same strings as GetShortBookName. Numbers
        /// outside the table fall to the short special mapping, as in GetShortBookName.
        /// </summary>
        public static string GetAbbr01BookName(int book, bool ignoreLocalization)
        {
            string BookName = null;
            switch (book)
            {
                case 1: BookName = "Ge";
                    break;
                case 2: BookName = "Ex";
                    break;
                case 3: BookName = "Le";
                    break;
                case 4: BookName = "Nu";
                    break;
                case 5: BookName = "De";
                    break;
                case 6: BookName = "Jos";
                    break;
                case 7: BookName = "Jdg";
                    break;
                case 8: BookName = "Ru";
                    break;
                case 9: BookName = "iSam";
                    break;
                case 10: BookName = "iiSam";
                    break;
                case 11: BookName = "iKi";
                    break;
                case 12: BookName = "iiKi";
                    break;
                case 13: BookName = "iCh";
                    break;
                case 14: BookName = "iiCh";
                    break;
                case 15: BookName = "Ezr";
                    break;
                case 16: BookName = "Ne";
                    break;
                case 17: BookName = "Es";
                    break;
                case 18: BookName = "Job";
                    break;
                case 19: BookName = "Ps";
                    break;
                case 20: BookName = "Pr";
                    break;
                case 21: BookName = "Ec";
                    break;
                case 22: BookName = "So";
                    break;
                case 23: BookName = "Isi";
                    break;
                case 24: BookName = "Jer";
                    break;
                case 25: BookName = "La";
                    break;
                case 26: BookName = "Eze";
                    break;
                case 27: BookName = "Da";
                    break;
                case 28: BookName = "Ho";
                    break;
                case 29: BookName = "Joe";
                    break;
                case 30: BookName = "Am";
                    break;
                case 31: BookName = "Ob";
                    break;
                case 32: BookName = "Jon";
                    break;
                case 33: BookName = "Mic";
                    break;
                case 34: BookName = "Na";
                    break;
                case 35: BookName = "Hab";
                    break;
                case 36: BookName = "Zep";
                    break;
                case 37: BookName = "Hag";
                    break;
                case 38: BookName = "Zec";
                    break;
                case 39: BookName = "Mal";
                    break;
                case 40: BookName = "Mt";
                    break;
                case 41: BookName = "Mk";
                    break;
                case 42: BookName = "Lk";
                    break;
                case 43: BookName = "Jo";
                    break;
                case 44: BookName = "Ac";
                    break;
                case 45: BookName = "Ro";
                    break;
                case 46: BookName = "1C";
                    break;
                case 47: BookName = "2C";
                    break;
                case 48: BookName = "Ga";
                    break;
                case 49: BookName = "Ep";
                    break;
                case 50: BookName = "Php";
                    break;
                case 51: BookName = "Co";
                    break;
                case 52: BookName = "iTh";
                    break;
                case 53: BookName = "iiTh";
                    break;
                case 54: BookName = "iTi";
                    break;
                case 55: BookName = "iiTi";
                    break;
                case 56: BookName = "Ti";
                    break;
                case 57: BookName = "Phl";
                    break;
                case 58: BookName = "He";
                    break;
                case 59: BookName = "Ja";
                    break;
                case 60: BookName = "1P";
                    break;
                case 61: BookName = "2P";
                    break;
                case 62: BookName = "1J";
                    break;
                case 63: BookName = "2J";
                    break;
                case 64: BookName = "3J";
                    break;
                case 65: BookName = "Ju";
                    break;
                case 66: BookName = "Re";
                    break;
                case 67: BookName = "Tob";
                    break;
                case 68: BookName = "Jdt";
                    break;
                case 69: BookName = "Add";
                    break;
                case 70: BookName = "Wis";
                    break;
                case 71: BookName = "Sir";
                    break;
                case 72: BookName = "Bar";
                    break;
                case 73: BookName = "Let";
                    break;
                case 74: BookName = "Azar";
                    break;
                case 75: BookName = "Sus";
                    break;
                case 76: BookName = "Bel";
                    break;
                case 77: BookName = "1Mac";
                    break;
                case 78: BookName = "2Mac";
                    break;
                case 79: BookName = "1Esd";
                    break;
                case 80: BookName = "Man";
                    break;
                case 81: BookName = "P151";
                    break;
                case 82: BookName = "3Mac";
                    break;
                case 83: BookName = "2Esd";
                    break;
                case 84: BookName = "4Mac";
                    break;
                case 85: BookName = "ADa";
                    break;
                case 86: BookName = "Ode";
                    break;
                case 87: BookName = "Sol";
                    break;
                case 88: BookName = "JosA";
                    break;
                case 89: BookName = "JdgB";
                    break;
                case 90: BookName = "DanT";
                    break;
                case 91: BookName = "TobS";
                    break;
                case 92: BookName = "SusT";
                    break;
                case 93: BookName = "BelT";
                    break;
                case 94: BookName = "3Esd";
                    break;
                case 95: BookName = "4Esd";
                    break;
                case 96: BookName = "Lao";
                    break;
                default:
                    return VerseNumberToSpecialTextMapping_Short(book, ignoreLocalization);
            }
            if (ignoreLocalization)
            {
                return BookName;
            }
            else
            {
                // Uses the bible_abbr2_ prefix, so iSam looks up bible_abbr2_isam. These keys
                // cannot clash with the bible_abbr_ keys from GetShortBookName, even where both
                // sets use the same string, such as Job.
                otMutableString mutableString = otMutableString.CreateMutableStringWithFormat("bible_abbr2_%1$@", BookName);
                mutableString.ToLowerCase();
                string newString = IoC.Get<ILocalization>().Localize(mutableString.ToPlatformString());
                mutableString = null;
                return newString;
            }
        }

        public static string GetAllBookNames(int book)
        {
            return GetAllBookNames(book, false);
        }

        /// <summary>
        /// Returns comma-separated aliases whose entries may contain spaces, hyphens or trailing
        /// periods but no commas, so splitting on commas yields each alias as written. Books 86 and
        /// 87 have no case here and fall to the default. That default returns the empty string,
        /// because VerseNumberToSpecialTextMapping_Short has no entry for them.
        /// </summary>
        public static string GetAllBookNames(int book, bool ignoreLocalization)
        {
            string BookName = null;
            switch (book)
            {
                case 1:
                    BookName = "Gen,Ge,Gn,Genesis";
                    break;
                case 2:
                    BookName = "Exo,Ex,Exod,Exodus";
                    break;
                case 3:
                    BookName = "Le,Leviticus,Lev,Lv";
                    break;
                case 4:
                    BookName = "Nu,Num,Numbers,Nm";
                    break;
                case 5:
                    BookName = "De,Deuteronomy,Deut,Deu,Du,Dt";
                    break;
                case 6:
                    BookName = "Jos,Josh,Joshua";
                    break;
                case 7:
                    BookName = "Jdg,Judges,Judg,Jgs,Jud";
                    break;
                case 8:
                    BookName = "Ru,Ruth,Rth";
                    break;
                case 9:
                    BookName = "1 Sa,1Sa,1 Samuel,1 Sam,1Sam,1 Kingdoms,I Samuel,1-Sam,1-Sa,1-Samuel,First Samuel,1 Sm";
                    break;
                case 10:
                    BookName = "2 Sa,2Sa,2 Samuel,2 Sam,2Sam,2 Kingdoms,II Samuel,2-Sam,2-Sa,2-Samuel,Second Samuel,2 Sm";
                    break;
                case 11:
                    BookName = "1 Ki,1Ki,1 Kings,1 Kgs,1 Kin,I Kings,1Kings,3 Kingdoms,1-Kings,1-Ki,1-King,First Kings";
                    break;
                case 12:
                    BookName = "2 Ki,2Ki,2 Kings,2 Kgs,2 Kin,II Kings,2Kings,4 Kingdoms,2-Kings,2-Ki,2-King,Second Kings";
                    break;
                case 13:
                    BookName = "1 Ch,1Ch,1Chr,1 Chronicles,1 Chr,1 Chron,1Chron,I Chronicles,1-Ch,1-Chr,1-Chron,1-Chronicles,First Chronicles";
                    break;
                case 14:
                    BookName = "2 Ch,2Ch,2Chr,2 Chronicles,2 Chr,2 Chron,2Chron,II Chronicles,2-Ch,2-Chr,2-Chron,2-Chronicles,Second Chronicles";
                    break;
                case 15:
                    BookName = "Ezr,Ezra";
                    break;
                case 16:
                    BookName = "Ne,Neh,Nehemiah";
                    break;
                case 17:
                    BookName = "Es,Esther,Esth,Est";
                    break;
                case 18:
                    BookName = "Jb,Job";
                    break;
                case 19:
                    BookName = "Ps,Psalm,Psalms,Psa,Pss";
                    break;
                case 20:
                    BookName = "Pr,Proverbs,Pro,Prov,Prv";
                    break;
                case 21:
                    BookName = "Ec,Ecc,Ecclesiastes,Eccles,Ecclesiastics,Eccl";
                    break;
                case 22:
                    BookName = "Cant,Song,Song of Songs,Song of Solomon,SS,So";
                    break;
                case 23:
                    BookName = "Isaiah,Is,Isa";
                    break;
                case 24:
                    BookName = "Je,Jeremiah,Jer";
                    break;
                case 25:
                    BookName = "La,Lamentations,Lam";
                    break;
                case 26:
                    BookName = "Ez,Ezekiel,Ezek,Ezk,Eze";
                    break;
                case 27:
                    BookName = "Da,Daniel,Dan,Dn";
                    break;
                case 28:
                    BookName = "Ho,Hosea,Hos,Hs";
                    break;
                case 29:
                    BookName = "Jl,Joel,Joe";
                    break;
                case 30:
                    BookName = "Am,Amos";
                    break;
                case 31:
                    BookName = "Ob,Obadiah,Obad";
                    break;
                case 32:
                    BookName = "Jnh,Jonah,Jon";
                    break;
                case 33:
                    BookName = "Mi,Micah,Mic";
                    break;
                case 34:
                    BookName = "Na,Nahum,Nah";
                    break;
                case 35:
                    BookName = "Hab,Habakkuk";
                    break;
                case 36:
                    BookName = "Zep,Zephaniah,Zeph";
                    break;
                case 37:
                    BookName = "Hag,Haggai,Hg";
                    break;
                case 38:
                    BookName = "Zech,Zec,Zechariah";
                    break;
                case 39:
                    BookName = "Mal,Malachi";
                    break;
                case 40:
                    BookName = "Mat,Matthew,Mt,Matt";
                    break;
                case 41:
                    BookName = "Mar,Mark,Mk,Mr";
                    break;
                case 42:
                    BookName = "Lk,Luke,Lu";
                    break;
                case 43:
                    BookName = "Jn,John,Joh";
                    break;
                case 44:
                    BookName = "Ac,Acts,Act";
                    break;
                case 45:
                    BookName = "Rm,Romans,Roman,Rom,Ro";
                    break;
                case 46:
                    BookName = "1Cor,1 Co,1Co,1 Corinthians,1 Cor,I Cor,I Corinthians Corinthians,I Corinthains,1C,1-Cor,1-Co,1-Corinthians,First Corinthians";
                    break;
                case 47:
                    BookName = "2Cor,2 Co,2Co,2 Corinthians,2 Cor,II Cor,II Corinthians Corinthians,II Corinthains,2C,2-Cor,2-Co,2-Corinthians,Second Corinthians";
                    break;
                case 48:
                    BookName = "Ga,Galatians,Gal";
                    break;
                case 49:
                    BookName = "Ep,Ephesians,Eph";
                    break;
                case 50:
                    BookName = "Phil,Philippians,Php,Philipians,Phillipians";
                    break;
                case 51:
                    BookName = "Col,Colossians,Co";
                    break;
                case 52:
                    BookName = "1 Th,1Th,1 Thessalonians,1 Thess,1 Thes,I Thessalonians,1-Thess,1-Th,1-Thessalonians,First Thessalonians";
                    break;
                case 53:
                    BookName = "2 Th,2Th,2 Thessalonians,2 Thess,2 Thes,II Thessalonians,2-Thess,2-Th,2-Thessalonians,Second Thessalonians";
                    break;
                case 54:
                    BookName = "1 Ti,1Ti,1 Timothy,1 Tim,I Timothy,1-Ti,1-Tim,1-Timothy,First Timothy,1 Tm,1Tim";
                    break;
                case 55:
                    BookName = "2 Ti,2Ti,2 Timothy,2 Tim,2Tim,II Timothy,2-Ti,2-Tim,2-Timothy,Second Timothy,2 Tm,2Tim";
                    break;
                case 56:
                    BookName = "Ti,Titus,Tit";
                    break;
                case 57:
                    BookName = "Phile,Philemon,Phlm,Philm,Pm,Philem,Phm";
                    break;
                case 58:
                    BookName = "Hb,Hebrews,Heb";
                    break;
                case 59:
                    BookName = "Ja,James,Jas,Jms";
                    break;
                case 60:
                    BookName = "1 Pe,1Pe,1 Peter,1 Pet,I Peter,1-Pe,1-Pet,1-Peter,First Peter,1 Pt,1Pet";
                    break;
                case 61:
                    BookName = "2 Pe,2Pe,2 Peter,2 Pet,II Peter,2-Pe,2-Pet,2-Peter,Second Peter,2 Pt,2Pet";
                    break;
                case 62:
                    BookName = "1 Jn,1Jn,1 John,I John,1-Jn,1-John,First John,1Jo";
                    break;
                case 63:
                    BookName = "2 Jn,2Jn,2 John,II John,2-Jn,2-John,Second John,2Jo";
                    break;
                case 64:
                    BookName = "3 Jn,3Jn,3 John,III John,3-Jn,3-John,Third John,3Jo";
                    break;
                case 65:
                    BookName = "Jde,Jude";
                    break;
                case 66:
                    BookName = "Apoc,Revelation,Rev,Rv,Re";
                    break;
                case 67:
                    BookName = "Tobit,To.,Tb,Tob.,Tob";
                    break;
                case 68:
                    BookName = "Jth,Judith,Jdt";
                    break;
                case 69:
                    BookName = "AdditionstoEsther,Add.";
                    break;
                case 70:
                    BookName = "WisSol,Wisd,Wis,Wisdom,WisSol.,Wisd.,Wisdom of Solomon";
                    break;
                case 71:
                    BookName = "Sirach,Ecclesia,Sir.,Sir";
                    break;
                case 72:
                    BookName = "Baruch,Ba,Ba.,Bar";
                    break;
                case 73:
                    BookName = "LetterOfJeremiah";
                    break;
                case 74:
                    BookName = "Az,Letter of Azariah,Azar,Azar.,Az.";
                    break;
                case 75:
                    BookName = "Susanna,Su,Su.,Sus,Sus.";
                    break;
                case 76:
                    BookName = "BelAndTheDragon,Bel,Bel.";
                    break;
                case 77:
                    BookName = "1 Ma,1Ma,1 Maccabees,1Mac,1 Mac,1 Macc,1-Mac,1-Macc,1-Maccabees,First Maccabees,1 Mc,I Maccabees";
                    break;
                case 78:
                    BookName = "2 Ma,2Ma,2 Maccabees,2Mac,2 Mac,2 Macc,2-Mac,2-Macc,2-Maccabees,Second Maccabees,2 Mc,II Maccabees";
                    break;
                case 79:
                    BookName = "1 Es,1Es,1 Esdras";
                    break;
                case 80:
                    BookName = "PrayerOfManasseh,Man.";
                    break;
                case 81:
                    BookName = "Psalm151,Psalms 151,p151,ps151";
                    break;
                case 82:
                    BookName = "3 Ma,3Ma,3 Maccabees,3Mac,3 Mac,3 Macc,3-Mac,3-Macc,3-Maccabees,Third Maccabees,3 Mc,III Maccabees";
                    break;
                case 83:
                    BookName = "2 Es,2Es,2 Esdras,Second Esdras";
                    break;
                case 84:
                    BookName = "4 Ma,4Ma,4 Maccabees,4Mac,4 Mac,4 Macc,4-Mac,4-Macc,4-Maccabees,Fourth Maccabees,4 Mc,IV Maccabees";
                    break;
                case 85:
                    BookName = "Ada,ADan,Additions to Daniel";
                    break;
                case 88:
                    BookName = "JosA";
                    break;
                case 89:
                    BookName = "JdgB";
                    break;
                case 90:
                    BookName = "DanT";
                    break;
                case 91:
                    BookName = "TobS";
                    break;
                case 92:
                    BookName = "SusT";
                    break;
                case 93:
                    BookName = "BelT";
                    break;
                case 94:
                    BookName = "3 Es,3Es,3 Esdras";
                    break;
                case 95:
                    BookName = "4 Es,4Es,4 Esdras";
                    break;
                case 96:
                    BookName = "Lao,Laodiceans";
                    break;
                default:
                    // Passes numbers above 96 and the gaps at 86 and 87 to the short special
                    // mapping, so 220 returns Intro rather than an alias list.
                    return VerseNumberToSpecialTextMapping_Short(book, ignoreLocalization);
            }
            // With ignoreLocalization set, the full comma-separated list comes back as one string.
            if (ignoreLocalization)
            {
                return BookName;
            }
            else
            {
                // When localizing, the alias list is not used at all. The key comes from the
                // unlocalized short name instead, so book 1 looks up bible_all_gen and book 22
                // looks up bible_all_ss.
                otMutableString mutableString = otMutableString.CreateMutableStringWithFormat("bible_all_%1$@", GetShortBookName(book, true));
                mutableString.ToLowerCase();
                string newString = IoC.Get<ILocalization>().Localize(mutableString.ToPlatformString());
                mutableString = null;
                return newString;
            }
        }

        public static string GetFormattedVerseNumber(int verseNumber)
        {
            return GetFormattedVerseNumber(verseNumber, false);
        }

        /// <summary>
        /// Numbers from 200 upward are special codes and go through the short special mapping. For
        /// example, 200 gives A, 220 gives Intro or its localized text, and 210 gives the empty
        /// string. Anything lower, including 0 and negatives, is appended as an integer. So
        /// ignoreLocalization matters only for the special codes.
        /// </summary>
        public static string GetFormattedVerseNumber(int verseNumber, bool ignoreLocalization)
        {
            if (verseNumber >= 200)
            {
                return VerseNumberToSpecialTextMapping_Short(verseNumber, ignoreLocalization);
            }
            // Is reached only for values below 200, which carry no localized form.
            otMutableString numString = otMutableString.CreateMutableString();
            numString.AppendInt32(verseNumber);
            return numString.ToPlatformString();
        }

        public static string VerseNumberToSpecialTextMapping_Full(int number)
        {
            return VerseNumberToSpecialTextMapping_Full(number, false);
        }

        /// <summary>
        /// Gives full words for the eight special identifiers. The 230 series shares the text of
        /// 220, 221 and 222, so 220 and 230 end on the same key. Other numbers, including the
        /// letter codes 200 to 207, pass to VerseNumberToSpecialTextMapping_Short.
        /// </summary>
        public static string VerseNumberToSpecialTextMapping_Full(int number, bool ignoreLocalization)
        {
            // Remains null only on the default path, which returns before verseString is used.
            string verseString = null;
            switch (number)
            {
                case 220:
                    verseString = "Introduction";
                    break;

                case 221:
                    verseString = "Preface";
                    break;

                case 224:
                    verseString = "Prologue";
                    break;

                case 222:
                    verseString = "Outline";
                    break;

                case 223:
                    verseString = "End Matter";
                    break;

                case 230:
                    verseString = "Introduction";
                    break;

                case 231:
                    verseString = "Preface";
                    break;

                case 232:
                    verseString = "Outline";
                    break;

                default:
                    return VerseNumberToSpecialTextMapping_Short(number, ignoreLocalization);
            }

            if (ignoreLocalization)
            {
                return verseString;
            }
            // Builds the key as bible_special_ plus the lowercased text with spaces turned into
            // underscores. So End Matter becomes bible_special_end_matter, and both 220 and 230
            // become bible_special_introduction.
            otMutableString mutableString = otMutableString.CreateMutableStringWithFormat("bible_special_%1$@", verseString);
            mutableString.ToLowerCase();
            mutableString.Replace(" ", "_", false);
            string newString = IoC.Get<ILocalization>().Localize(mutableString.ToPlatformString());
            mutableString = null;
            return newString;
        }

        public static string VerseNumberToSpecialTextMapping_Short(int number)
        {
            return VerseNumberToSpecialTextMapping_Short(number, false);
        }

        /// <summary>
        /// Letter codes 200 to 207 return A to H directly, before any localization and whatever
        /// ignoreLocalization says. The special identifiers set a short label that is localized
        /// below. Every other number leaves verseString null and ends as the empty string, which is
        /// the final fallback for all the name lookups above.
        /// </summary>
        public static string VerseNumberToSpecialTextMapping_Short(int number, bool ignoreLocalization)
        {
            string verseString = null;
            switch (number)
            {
                // These cases return instead of breaking, so the letters never reach the
                // localization step.
                case 200:
                    return "A";

                case 201:
                    return "B";

                case 202:
                    return "C";

                case 203:
                    return "D";

                case 204:
                    return "E";

                case 205:
                    return "F";

                case 206:
                    return "G";

                case 207:
                    return "H";

                case 220:
                    verseString = "Intro";
                    break;

                case 221:
                    verseString = "Pre";
                    break;

                case 224:
                    verseString = "Pro";
                    break;

                case 222:
                    verseString = "OL";
                    break;

                case 223:
                    verseString = "EM";
                    break;

                case 230:    // NT intro
                    verseString = "Intro";
                    break;

                case 231:    // NT preface
                    verseString = "Pre";
                    break;

                case 232:    // NT outline
                    verseString = "OL";
                    break;


            }

            // verseString is null exactly when no label case matched, so this test separates a
            // known label from the empty-string fallback.
            if (verseString != null)
            {
                if (ignoreLocalization)
                {
                    return verseString;
                }
                // Builds keys of the form bible_special_abbr_ plus the lowercased label, so OL
                // becomes bible_special_abbr_ol. This prefix keeps Pro for identifier 224 apart
                // from the bible_abbr_pro key that GetShortBookName builds for book 20.
                otMutableString mutableString = otMutableString.CreateMutableStringWithFormat("bible_special_abbr_%1$@", verseString);
                mutableString.ToLowerCase();
                string newString = IoC.Get<ILocalization>().Localize(mutableString.ToPlatformString());
                mutableString = null;
                return newString;
            }
            return "";
        }

        /// <summary>
        /// Copies start into a fresh location, then repeatedly appends a copy of it and calls
        /// NextVerse until the location passes end or NextVerse returns false. An empty array comes
        /// back when either bound is null or when start already lies after end. With the NextVerse
        /// in this class the result holds only start; longer ranges depend on an override of
        /// NextVerse(otVerseLocation).
        /// </summary>
        public virtual otArray<otVerseLocation> GetLocationsInRange(otVerseLocation start, otVerseLocation end)
        {
            otMutableArray<otVerseLocation> verseArray = new otMutableArray<otVerseLocation>();

            if (start == null || end == null)
            {
                return verseArray;
            }
            // Walks a separate object, so the caller's start is not moved while NextVerse advances
            // currentVerse.
            otVerseLocation currentVerse = new otVerseLocation(start.GetBook(), start.GetChapter(), start.GetVerse());
			// The bound is inclusive, so a location equal to end is still appended. An override of
			// NextVerse that returns true must move currentVerse forward. Nothing else in the loop
			// changes it, so otherwise the comparison would never get past end.
			while(currentVerse.CompareToVerseLocation(end) <= 0)
			{
				// Appends the object from CreateFromCopy rather than currentVerse, which the next
				// NextVerse call goes on advancing.
				otVerseLocation verseCopy = otVerseLocation.CreateFromCopy(currentVerse);
				verseArray.Append(verseCopy);
                verseCopy = null;
			
				if (!NextVerse(currentVerse))
				{
					break;
				}
			}
            currentVerse = null;
            return verseArray;
        }

        /// <summary>
        /// Simply forwards, because GetLocationsInRange already yields locations in walking order.
        /// The method is virtual, so GetContiguousVerseRangesInRange picks up any override that
        /// reorders.
        /// </summary>
        public virtual otArray<otVerseLocation> GetOrderedLocationsInRange(otVerseLocation start, otVerseLocation end)
        {
            return GetLocationsInRange(start, end);
        }

        /// <summary>
        /// Lists the locations from start to end and collapses them into runs. With the NextVerse
        /// in this class, that is at most one single-verse range.
        /// </summary>
        public virtual otArray<otLocationRange> GetContiguousVerseRangesInRange(otVerseLocation start, otVerseLocation end)
        {
            return GetContiguousVerseRangesInVerses(GetOrderedLocationsInRange(start, end));
        }

        /// <summary>
        /// Expects the verses in sorted order, since only adjacent pairs are compared. A run
        /// continues while the next verse is in the same book and chapter with a verse number
        /// exactly one higher. For Gen 1:1, 1:2, 1:4 the result is the ranges 1:1-1:2 and 1:4-1:4,
        /// while 1:1, 1:2, 1:3 give the single range 1:1-1:3. Null or empty input gives an empty
        /// array.
        /// </summary>
        public static otArray<otLocationRange> GetContiguousVerseRangesInVerses(otArray<otVerseLocation> verses)
        {
            otMutableArray<otLocationRange> arrayToReturn = new otMutableArray<otLocationRange>();
            if (verses != null && verses.Length() > 0)
            {
                // begVerse marks the first verse of the run currently being built.
                otVerseLocation begVerse = verses.GetAt(0);
                // A single verse is emitted here as a one-verse range, since the loop never runs.
                if (verses.Length() == 1)
                {
                    arrayToReturn.Append(new otLocationRange(begVerse, begVerse));
                }
                // The loop compares each verse with the one before it, so it starts at index 1,
                // and longer lists have their ranges emitted inside the loop.
                for (int len = verses.Length(), i = 1; i < len; i++ )
                {
                    otVerseLocation currentVerse = verses.GetAt(i);
                    otVerseLocation previousVerse = verses.GetAt(i - 1);
                    // Any change of chapter or book ends a run. For example, Gen 1:31 followed by
                    // Gen 2:1 fails the chapter test, so the two become separate ranges.
                    if (currentVerse.GetVerse() != previousVerse.GetVerse() + 1 || currentVerse.GetChapter() != previousVerse.GetChapter() || currentVerse.GetBook() != previousVerse.GetBook())
                    {
                        // Closes the run at previousVerse, the last verse that still matched, and
                        // the current verse then starts the next run.
                        otLocationRange newRange = new otLocationRange(begVerse, previousVerse);
                        arrayToReturn.Append(newRange);
                        begVerse = currentVerse;
                        newRange = null;
                        // When the break happens at the last element, no later pass will close the
                        // new run. So that lone last verse is emitted here as its own range.
                        if (i == len - 1)
                        {
                            newRange = new otLocationRange(currentVerse, currentVerse);
                            arrayToReturn.Append(newRange);
                            newRange = null;
                        }
                    }
                    else if (i == len - 1)
                    {
                        // Here the last element continues the run, so the run from begVerse
                        // through this verse is emitted, since the loop ends after this pass.
                        otLocationRange newRange = new otLocationRange(begVerse, currentVerse);
                        arrayToReturn.Append(newRange);
                        newRange = null;
                    }
                }
            }
            return arrayToReturn;
        }
    }
}
