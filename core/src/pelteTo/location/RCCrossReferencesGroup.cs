using core.pelteTo.entity;
using System.Collections.Generic;
using core.pelmeTia;
using core.pelteTo.displayable;
using core.talleVia.prideDexs.windows;
using core.talleVia.prideDexs;
using core.talleVia.util;
using core.sybeTor.location;
using core.talleVia.types;
namespace core.pelteTo.location
{
	/// <summary>
	/// RC cross WS group obj ref
	/// </summary>
	class RCCrossReferencesGroup : RCContentLocation, IRCCrossReferencesGroup
	{
		public IList<IRCBibleLocation> CrossReferences
		{
			get
			{
				// Returns the cross references converted to the interface type; the list is built
				// from mCrossReferences on each call.
				return (mCrossReferences).SafeToList<RCBibleLocation, IRCBibleLocation>(false);
			}
		}
		IRCEntity IRCCrossReferencesGroup.GetSeeAlsoEntity()
		{
  			return GetSeeAlsoEntity();
		}
		protected RCEntity mParentEntity;
		protected otArray<RCEntity> mRelatedEntities;
		protected otMutableArray<RCBibleLocation> mCrossReferences;
		protected otDocumentLocation mSourceLocation;
		private void convHelper()
		{
		}
		public RCCrossReferencesGroup() : base()
		{
			mCrossReferences = new otMutableArray<RCBibleLocation>();
			mSourceLocation = null;
			mParentEntity = null;
			mRelatedEntities = null;
		}
		
		/// <summary>
		/// Sets the source location.
		/// </summary>
		/// <param name="loc">Location.</param>
		public virtual void SetSourceLocation(otDocumentLocation loc)
		{
			mSourceLocation = null;
			// Stores the result of CreateFromCopy rather than loc itself. This location is the
			// sort key used by CompareToObject and SortCrossReferences.
			mSourceLocation = otDocumentLocation.CreateFromCopy(loc);
		}
		
		/// <summary>
		/// Gets the source location.
		/// </summary>
		/// <returns>The source location.</returns>
		public virtual otDocumentLocation GetSourceLocation()
		{
			return mSourceLocation;
		}
		
		/// <summary>
		/// Gets the number of cross references.
		/// </summary>
		/// <returns>The number of cross references.</returns>
		public virtual int GetNumberOfCrossReferences()
		{
			return mCrossReferences.Length();
		}
		
		/// <summary>
		/// Gets the cross reference at index.
		/// </summary>
		/// <returns>The cross reference at index.</returns>
		/// <param name="index">Index.</param>
		public virtual RCBibleLocation GetCrossReferenceAtIndex(int index)
		{
			return mCrossReferences.GetAt(index);
		}
		
		/// <summary>
		/// Adds the cross reference.
		/// </summary>
		/// <param name="_ref">Reference.</param>
		public virtual void AddCrossReference(RCBibleLocation _ref)
		{
			if (_ref != null)
			{
				mCrossReferences.Append(_ref);
			}
		}
		
		/// <summary>
		/// Sets the parent entity.
		/// </summary>
		/// <param name="parent">Parent.</param>
		public virtual void SetParentEntity(RCEntity parent)
		{
			if (mParentEntity != parent)
			{
				mParentEntity = null;
				mParentEntity = parent;
				// Clears the related-entity list when the parent changes, so GetSeeAlsoEntity
				// fetches it again from the new parent.
				mRelatedEntities = null;
			}
		}
		
		/// <summary>
		/// Determines whether this instance is see also.
		/// </summary>
		/// <returns><c>true</c> if this instance is see also; otherwise, <c>false</c>.</returns>
		public virtual bool IsSeeAlso()
		{
			string seeAlsoString = "See ";
			// A "see also" group has a parent, no references of its own, and a title that starts
			// with "See ". Titles starting with "See Also " also pass this check.
			return (mParentEntity != null) && (mCrossReferences.Length() == 0) && mTitle.StartsWith(seeAlsoString, false);
		}
		
		/// <summary>
		/// Gets the see also entity.
		/// </summary>
		/// <returns>The see also entity.</returns>
		public virtual RCEntity GetSeeAlsoEntity()
		{
			string seeAlsoString = "See Also ", seeString = "See ";
			otMutableString tmpString = null;
			// "See Also " must be tested before "See ", because every "See Also " title also
			// starts with "See ". The offsets 9 and 4 are the lengths of those two prefixes.
			if (mTitle.StartsWith(seeAlsoString, false))
			{
				tmpString = (mTitle.Substring(((int)(9)), mTitle.Length())).ToOTMutableString();
			}
			else if (mTitle.StartsWith(seeString, false))
			{
				tmpString = (mTitle.Substring(((int)(4)), mTitle.Length())).ToOTMutableString();
			}
			// Titles without either prefix, or groups without a parent, return null.
			if (tmpString != null && mParentEntity != null)
			{
				tmpString.TrimWhitespace();
				if (mRelatedEntities == null)
				{
					// Related entities are fetched once per parent and kept until SetParentEntity
					// changes the parent.
					mRelatedEntities = mParentEntity.GetRelatedEntities();
				}
				if (mRelatedEntities != null)
				{
					int count = mRelatedEntities.Length();
					RCEntity ent = null;
					otString modTmpString = null;
					// Matching runs in three passes over the related entities and returns the
					// first hit. First it looks for an exact title match, then the target without
					// a trailing "s", then a prefix match in either direction.
					for (int i = 0; i < count; i++)
					{
						ent = (mRelatedEntities).GetAt(i);
						if ((ent.GetTitle()).Equals((string)tmpString, false))
						{
							return ent;
						}
					}
					// For example, "Kings" is also tried as "King" when nothing matches it
					// exactly.
					if (tmpString.EndsWith("s", false))
					{
						modTmpString = (tmpString.Substring(((int)(0)), tmpString.Length() - 1));
					}
					if (modTmpString != null)
					{
						count = mRelatedEntities.Length();
						for (int i = 0; i < count; i++)
						{
							ent = (mRelatedEntities).GetAt(i);
							if ((ent.GetTitle()).Equals((string)modTmpString, false))
							{
								return ent;
							}
						}
					}
					count = mRelatedEntities.Length();
					for (int i = 0; i < count; i++)
					{
						ent = (mRelatedEntities).GetAt(i);
						if (tmpString.StartsWith((string)ent.GetTitle(), false) || (ent.GetTitle()).StartsWith((string)tmpString, false))
						{
							return ent;
						}
					}
				}
			}
			return null;
		}
		
		/// <summary>
		/// Compares to object.
		/// </summary>
		/// <returns>The to object.</returns>
		/// <param name="obj">Object.</param>
		public override long CompareToObject(otSortable obj)
		{
			// Groups are ordered by their source locations. The result is -1 when obj is not a
			// group or either location is null, so the order is not symmetric in those cases.
			if (obj is RCCrossReferencesGroup)
			{
				RCCrossReferencesGroup otherRef = (RCCrossReferencesGroup)obj;
				if (GetSourceLocation() != null && otherRef.GetSourceLocation() != null)
				{
					return GetSourceLocation().CompareToObject(otherRef.GetSourceLocation());
				}
			}
			return ((long)(-1));
		}
		
		/// <summary>
		/// Sorts the cross references.
		/// </summary>
		public virtual void SortCrossReferences()
		{
			// After the plain sort, references in the same book as the source are moved to the
			// front. Same-chapter references come first, then other chapters of that book, then
			// everything else in sorted order.
			mCrossReferences.Sort();
			//now, need to reorganize sort so both the same and then verses below 
			if (mSourceLocation != null && mSourceLocation is otVerseLocation)
			{
				otVerseLocation selfLoc = (otVerseLocation)mSourceLocation;
				otMutableArray<otObject> chaps = new otMutableArray<otObject>();
				// Walking backwards keeps RemoveAt from shifting the indices still to be visited.
				// It also leaves chaps in descending order, so prepending its items one by one
				// restores ascending order at the front.
				for (int i = (mCrossReferences.Length() - 1); i >= 0; i--)
				{
					RCBibleLocation item = (mCrossReferences).GetAt(i);
					otVerseLocation loc = (item.GetLocation().GetStartLocation() as otVerseLocation);
					// References whose start is not a verse location stay where they are.
					if (loc != null && loc.GetBook() == selfLoc.GetBook())
					{
						chaps.Append(item);
						mCrossReferences.RemoveAt(i);
					}
				}
				int cCount = chaps.Length();
				// Other chapters are prepended first, so that the same-chapter pass below ends up
				// in front of them.
				for (int i = 0; i < cCount; i++)
				{
					RCBibleLocation bl = (RCBibleLocation)(chaps).GetAt(i);
					otVerseLocation loc = (bl.GetLocation().GetStartLocation() as otVerseLocation);
					if (loc != null && loc.GetChapter() != selfLoc.GetChapter())
					{
						mCrossReferences.Prepend(bl);
					}
				}
				cCount = chaps.Length();
				for (var j = 0; j < cCount; j++)
				{
					RCBibleLocation bl = (RCBibleLocation)(chaps).GetAt(j);
					otVerseLocation loc = (bl.GetLocation().GetStartLocation() as otVerseLocation);
					if (loc != null && loc.GetChapter() == selfLoc.GetChapter())
					{
						mCrossReferences.Prepend(bl);
					}
				}
				chaps = null;
			}
		}
	}
}
