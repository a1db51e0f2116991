/*
 * Holds the settings that decide how selected text is copied: whether headings and verse numbers
 * are kept, whether a verse reference or a title goes before or after the text and with which
 * separator, fallback reference and title strings, and whether the text is put in quotes.
 * Instances come from the IoC container through CreateDefaultForTextCopy, and the parameterless
 * constructor fills in the defaults. Two defaults are read from the reader settings singleton when
 * the object is built. Every other member is a plain get/set pair with no checks.
 */
using core.talleVia.prideDexs;

namespace core.sybeTor.ePub.contentParsing.util
{
	internal class otCopyOptions : otObject, ICopyOptions
	{
		protected bool bIncludeHeadings;
		protected bool bIncludeVerseNumbers;
		protected bool bPrependVerseReference;
		protected bool bAppendVerseReference;
		protected string mVerseReferenceSeparator;
		protected string mFallbackReference;
		protected bool bPrependTitle;
		protected bool bAppendTitle;
		protected bool bEncloseWithQuotes;
		protected string mTitleSeparator;
		protected string mFallbackTitle;
		
		/// <summary>
		/// Gets the instance from the IoC container rather than with new, so callers receive
		/// whatever the container supplies for this type.
		/// </summary>
		public static otCopyOptions CreateDefaultForTextCopy()
		{
            return IoC.Get<otCopyOptions>();
		}

        public otCopyOptions() // required by IoC for construction
		{
			bIncludeHeadings = true;
			// The setting is read once, here, so a later change to the reader setting does not
			// reach an instance that already exists.
			bIncludeVerseNumbers = core.melreTor.readerSettings.melreTorSettings.Instance().GetBoolForId(1292);
			bPrependVerseReference = false;
			bAppendVerseReference = false;
			mVerseReferenceSeparator = " ";
			// Both fallbacks start as null and stay null until a setter assigns them.
			mFallbackTitle = null;
			mFallbackReference = null;
			bPrependTitle = core.melreTor.readerSettings.melreTorSettings.Instance().GetBoolForId(1293);
			bAppendTitle = false;
			mTitleSeparator = " ";
			bEncloseWithQuotes = false;
		}

		public virtual bool GetIncludeHeadings()
		{
			return bIncludeHeadings;
		}
		public virtual void SetIncludeHeadings(bool value)
		{
			bIncludeHeadings = value;
		}
		public virtual bool GetIncludeVerseNumbers()
		{
			return bIncludeVerseNumbers;
		}
		public virtual void SetIncludeVerseNumbers(bool value)
		{
			bIncludeVerseNumbers = value;
		}
		public virtual bool GetPrependVerseReference()
		{
			return bPrependVerseReference;
		}
		public virtual void SetPrependVerseReference(bool value)
		{
			bPrependVerseReference = value;
		}
		public virtual bool GetAppendVerseReference()
		{
			return bAppendVerseReference;
		}
		public virtual void SetAppendVerseReference(bool value)
		{
			bAppendVerseReference = value;
		}
		public virtual string GetVerseReferenceSeparator()
		{
			return mVerseReferenceSeparator;
		}
		/// <summary>
		/// The `!=` operator on strings compares contents, so assigning an equal string changes
		/// nothing. A null value is stored as given, with no check.
		/// </summary>
		public virtual void SetVerseReferenceSeparator(string value)
		{
			if (value != mVerseReferenceSeparator)
			{
				mVerseReferenceSeparator = null;
				mVerseReferenceSeparator = value;
			}
		}
		public virtual bool GetPrependTitle()
		{
			return bPrependTitle;
		}
		public virtual void SetPrependTitle(bool value)
		{
			bPrependTitle = value;
		}
		public virtual bool GetAppendTitle()
		{
			return bAppendTitle;
		}
		public virtual void SetAppendTitle(bool value)
		{
			bAppendTitle = value;
		}
		public virtual bool GetEncloseWithQuotes()
		{
			return bEncloseWithQuotes;
		}
		public virtual void SetEncloseWithQuotes(bool value)
		{
			bEncloseWithQuotes = value;
		}
		public virtual string GetTitleSeparator()
		{
			return mTitleSeparator;
		}
		/// <summary>
		/// This follows the same rule as the verse reference separator: it assigns only when the
		/// contents differ, and null is accepted.
		/// </summary>
		public virtual void SetTitleSeparator(string value)
		{
			if (mTitleSeparator != value)
			{
				mTitleSeparator = null;
				mTitleSeparator = value;
			}
		}
		public virtual string GetFallbackVerseReference()
		{
			return mFallbackReference;
		}
		public virtual void SetFallbackVerseReference(string value)
		{
			mFallbackReference = value;
		}
		public virtual string GetFallbackTitle()
		{
			return mFallbackTitle;
		}
		public virtual void SetFallbackTitle(string value)
		{
			mFallbackTitle = value;
		}
	}
}
