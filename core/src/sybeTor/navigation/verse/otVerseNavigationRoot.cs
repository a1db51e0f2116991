/*
 * Builds the top level of a verse chooser from an EPub's bible data. Book numbers are read once in
 * the constructor, and GetChildren walks them in stored order. It starts a new titled group
 * whenever the group id changes and adds one navigation node per book, with its full and short
 * names. GroupIdForBook maps a book number to a group for the chosen grouping mode, and
 * TitleForGroupId supplies localized headings for testament grouping. The title getters return the
 * localized "verse_chooser" text whatever SetTitle stored.
 */
using System.Linq;
using core.sybeTor.ePub;
using core.talleVia.prideDexs;
using core.talleVia.types;
using core.talleVia.util;
using core.sybeTor.location;
using core.sybeTor.bibleInfo;
using core.melreTor;

namespace core.sybeTor.navigation.verse
{
    internal class otVerseNavigationRoot : otObject, IDocumentChooser
    {
        protected otEPubResource mEPub;
        protected otMutableString mTitle;
        protected IArray<long> mBookNumbers;

        internal static int VERSE_CHOOSER_TESTAMENT_GROUPING = 1;
        internal static int VERSE_CHOOSER_CANONICAL_GROUPING = 2;

    public otVerseNavigationRoot(otEPubResource epub)
    {
        mEPub = epub;
        mTitle = null;
        otEPubBibleInfo verseData = epub.GetVerseData();
        if (verseData != null) {
            // Without verse data mBookNumbers stays null, and GetChildren then returns null.
            mBookNumbers = verseData.GetAllBookNumbers();
        }
    }

    /***** IDocumentChooser interface *****/

    public virtual otMutableString GetTitle()
    {
        return otMutableString.StringWithWChars(IoC.Get<ILocalization>().Localize("verse_chooser"));
    }

    public virtual void SetTitle(otMutableString title)
    {
        if ((object)title != (object)mTitle)
        {
            mTitle = null;
            mTitle = title;
        }
    }

    public virtual otMutableString GetShortTitle()
    {
        return GetTitle();
    }

    public virtual void SetShortTitle(otMutableString title)
    {
        SetTitle(title);
    }

    public virtual otArray<otGroup<IDocumentChooser>> GetChildren(int groupingMode)
    {
        if (mBookNumbers != null && mBookNumbers.Length() > 0)
        {
            otMutableArray<otGroup<IDocumentChooser>> sections = new otMutableArray<otGroup<IDocumentChooser>>();
            // -1 makes the first book open a group, provided no book maps to -1.
            int currGroupId = -1;
            otMutableArray<IDocumentChooser> currBookGroup = null;
            for (int i = 0; i < mBookNumbers.Length(); ++i)
            {
                long bookNum = mBookNumbers.GetAt(i);
                // Groups follow consecutive runs, not sets: books 1, 2, 40, 3 give OT, NT, then a
                // second OT group.
                if (currGroupId != GroupIdForBook(bookNum, groupingMode))
                {
                    currGroupId = GroupIdForBook(bookNum, groupingMode);
                    currBookGroup = new otMutableArray<IDocumentChooser>();
                    // The group keeps a reference to currBookGroup, so books appended later in the
                    // same run land in this group. In canonical mode TitleForGroupId returns null,
                    // so those groups have null titles.
                    otGroup<IDocumentChooser> group = new otGroup<IDocumentChooser>(TitleForGroupId(currGroupId, groupingMode), currBookGroup);
                    sections.Append(group);
                    group = null;
                }
                sybeTorNavigationNode bookNode = new sybeTorNavigationNode(mEPub);
                // The true argument to GetBookName selects the short name used on the next line;
                // here the full name is used.
                bookNode.SetTitle(otMutableString.StringWithWChars(otBibleInfo.GetBookName((int)bookNum, false)));
                bookNode.SetShortTitle(otMutableString.StringWithWChars(otBibleInfo.GetBookName((int)bookNum, true)));
                currBookGroup.Append(bookNode);
            

            }
            currBookGroup = null;
            return sections;

        }
        return null;
    }

    public virtual otArray<otGroup<IDocumentChooser>> GetChildren()
    {
        // The parameterless overload uses testament grouping.
        return GetChildren(otVerseNavigationRoot.VERSE_CHOOSER_TESTAMENT_GROUPING);
    }

    public virtual bool ShouldNavigate()
    {
        return false;
    }

    public virtual otDocumentLocation GetLocation()
    {
        return null;
    }

    /***** End of IDocumentChooser interface *****/

    public static int GroupIdForBook(long bookNum, int groupingMode)
    {
        // For example, 221 gives 0, 45 gives 3, 100 gives 4 and 223 gives 5. A number that matches
        // no branch, such as 200, falls through to the final return 0 and joins the intro group.
        if (groupingMode == otVerseNavigationRoot.VERSE_CHOOSER_TESTAMENT_GROUPING)
        {
            // order: intro section, OT, intro section, NT, TODO section, End matter
            if (bookNum == 220 || bookNum == 222 || bookNum == 221 ) 
            {
                return 0; // Intro
            }
            else if (bookNum >= 1 && bookNum <= 39)
            {
                return 1; // OT
            }
            else if (bookNum == 230 || bookNum == 232 || bookNum == 231 )
            {
                return 2; // NT intro
            }
            else if (bookNum >= 40 && bookNum <= 66)
            {
                return 3; // NT
            }
            else if (bookNum >= 67 && bookNum <= 199)
            {
                return 4;
            }
            else if (bookNum == 223)
            {
                return 5; // End matter
            }
        }
        if (groupingMode == otVerseNavigationRoot.VERSE_CHOOSER_CANONICAL_GROUPING)
        {
            // In canonical mode the id is the starting book of the canonical section, so books in
            // one section share an id.
            return otBibleInfo.StartOfCanonicalSectionContainingBookNum((int)bookNum);
        }
        return 0;
    }



    public static otMutableString TitleForGroupId(int groupId, int groupingMode)
    {
        if (groupingMode == otVerseNavigationRoot.VERSE_CHOOSER_TESTAMENT_GROUPING)
        {
            switch (groupId)
            {
            case 0:
                return otMutableString.StringWithWChars(IoC.Get<ILocalization>().Localize("introduction"));
            case 1:
                return otMutableString.StringWithWChars(IoC.Get<ILocalization>().Localize("old_testament"));
            case 2:
                return otMutableString.StringWithWChars(IoC.Get<ILocalization>().Localize("new_testament_introduction"));
            case 3:
                return otMutableString.StringWithWChars(IoC.Get<ILocalization>().Localize("new_testament"));
            case 4:
                return otMutableString.StringWithWChars(IoC.Get<ILocalization>().Localize("uc_todo"));
            case 5:
                return otMutableString.StringWithWChars(IoC.Get<ILocalization>().Localize("end_matter"));
            }
        }
        // Null is returned for canonical grouping and for any id outside 0 to 5.
        return null;
    }
    }
}
