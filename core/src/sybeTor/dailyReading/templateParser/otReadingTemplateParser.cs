/*
 * Reads a reading template XML file as a SAX delegate and builds the template through factory
 * methods that subclasses supply. BuildTemplate opens the file and runs otCoreSaxReader with this
 * object as the delegate. DidStartTag and DidEndTag keep a stack of open elements whose top is
 * mCurrentTag. Text seen before the info element closes fills the metadata fields. When that
 * element closes, the fields are validated and CreateReadingTemplate is called, and from then on
 * start tags and text go through ParseReadingPlanTag. That path records a day's number,
 * description and assignments and calls CreateReadingTemplateDay when the day closes, after which
 * the per-day state is reset. Rule failures are thrown as otReadingTemplateParserException, which
 * BuildTemplate turns into a false result.
 */
using System;
using System.Linq;

using core.talleVia.xml.sax2;
using core.talleVia.prideDexs;
using core.talleVia.types;
using core.talleVia.util;
using core.sybeTor.dailyReading.readingTemplate;
using core.sybeTor.dailyReading.readingTemplateAssignment;
using core.talleVia.storage;
using core.talleVia.file;
using core.talleVia.xml.sax2.nodes;
using core.sybeTor.location;
using core.sybeTor.dailyReading.assignmentLocation;
using core.sybeTor.bibleInfo;


namespace core.sybeTor.dailyReading.templateParser
{    
    abstract class otReadingTemplateParser : otObject, ISaxReaderDelegate
    {		
    	internal static  string ROOT_TAG = "otReadingTemplate";

        /// <summary>
        /// Matched only against the name of the innermost open element, so the parent element is
        /// never checked.
        /// </summary>
        internal static  string INFO_TAG = "otTemplateInfo";
        internal static  string TEMPLATE_ID_TAG = "otTemplateId";
        internal static  string TITLE_TAG = "otTemplateTitle";
        internal static  string ABBR_TITLE_TAG = "otTemplateAbbrTitle";
        internal static  string CATEGORY_ID_TAG = "otTemplateCategoryId";
        internal static  string AUTHOR_TAG = "otTemplateAuthor";
        internal static  string SOURCE_TAG = "otTemplateSource";
        internal static  string SOURCE_CONTACT_TAG = "otTemplateSourceContact";
        internal static  string COPYRIGHT_TAG = "otTemplateCopyright";
        internal static  string CREATED_TAG = "otTemplateCreated";
        internal static  string MODIFIED_TAG = "otTemplateModified";
        internal static  string REVISION_TAG = "otTemplateRevision";
        internal static  string TYPE_TAG = "otTemplateType";
        internal static  string START_DATE_TAG = "otTemplateStartDate";
        internal static  string DIFFICULTY_TAG = "otTemplateDifficulty";
        internal static  string DESCRIPTION_TAG = "otTemplateDescription";

        internal static  string READING_PLAN_TAG = "otReadingPlan";

        /// <summary>
        /// Plan tags: a day carries a "day" attribute, and each assignment carries "begin" and
        /// "end" attributes.
        /// </summary>
        internal static  string PLAN_DAY_TAG = "otPlanDay";

        internal static  string DAY_ASSIGNMENT_TAG = "otDayAssignment";
        internal static  string DAY_DESCRIPTION_TAG = "otDayDescription";

        /// <summary>
        /// Metadata read from the info section and read by subclasses when CreateReadingTemplate
        /// runs.
        /// </summary>
        protected long mTemplateId;
        protected otMutableString mTitle;
        protected otMutableString mAbbrTitle;
        protected long mCategoryId;
        protected otMutableString mAuthor;
        protected otMutableString mSource;
        protected otMutableString mSourceContact;
        protected otMutableString mCopyright;
        protected long mCreated;
        protected long mModified;
        protected long mRevision;
        protected otMutableString mType;
        protected long mStartDate;
        protected long mDifficulty;
        protected otMutableString mDescription;
        /// <summary>
        /// Once true, start tags and text are routed to plan parsing instead of metadata parsing;
        /// CheckTemplateParsed also requires it.
        /// </summary>
        protected bool mTemplateInfoParsed;
        protected bool mReadingPlanParsed;
        protected IReadingTemplate mReadingTemplate;
        /// <summary>
        /// Per-day state, filled while a day element is open and cleared when it closes.
        /// </summary>
        protected bool mParsingTemplateDay;
        protected int mCurrentDayNum;
        protected otMutableString mDayDescription;
        protected otMutableArray<IReadingTemplateAssignment> mDayAssignments;


        protected otStack<otXmlElement> mParsingStack;
        protected otXmlElement mCurrentTag;
        /// <summary>
        /// Gives chapter verse counts, used when an end location ends with "ff".
        /// </summary>
        protected otKJVBibleInfo mBibleInfo;



        /// <summary>
        /// Called each time the info element closes, after ValidateTemplateInfo has passed.
        /// </summary>
        public abstract void CreateReadingTemplate();
        /// <summary>
        /// Called when a day closes, while mCurrentDayNum, mDayDescription and mDayAssignments
        /// still hold that day's values.
        /// </summary>
        public abstract void CreateReadingTemplateDay();
        public abstract IReadingTemplateAssignment CreateReadingTemplateAssignment(long iuid, long beginLocationId, long endLocationId, int assignmentOrder);

        /// <summary>
        /// If the returned object's GetLocation is null, the parser then calls
        /// CreateNewAssignmentLocation for the same verse.
        /// </summary>
        public abstract IAssignmentLocation CreateExistingAssignmentLocation(long locationId);
        public abstract IAssignmentLocation CreateNewAssignmentLocation(otVerseLocation location);
        
        
        //====================================================================
        void convHelper()
        {
        }

        public otReadingTemplateParser()
        {
        	// Template id and revision start at -1, so a file missing either tag fails
        	// ValidateTemplateInfo.
        	mTemplateId = -1;
            mTitle = otMutableString.CreateMutableString();
            mAbbrTitle = otMutableString.CreateMutableString();
            mCategoryId = 0;
            mAuthor = otMutableString.CreateMutableString();
            mSource = otMutableString.CreateMutableString();
            mSourceContact = otMutableString.CreateMutableString();
            mCopyright = otMutableString.CreateMutableString();

            mCreated = 0;
            mModified = 0;
            mRevision = -1;
            mType = otMutableString.CreateMutableString();
            mStartDate = 0;
            mDifficulty = 0;
            mDescription = otMutableString.CreateMutableString();
            mTemplateInfoParsed = false;
            mReadingPlanParsed = false;
            mReadingTemplate = null;

            mCurrentDayNum = 0;
            mParsingTemplateDay = false;
            mDayDescription = otMutableString.CreateMutableString();
            mDayAssignments = new otMutableArray<IReadingTemplateAssignment>();

            mParsingStack = new otStack<otXmlElement>();
            mCurrentTag = null;
            mBibleInfo = new otKJVBibleInfo();
        }
        
        /// <summary>
        /// Returns false when the parser raised an error; any objects the factory methods already
        /// created stay in place.
        /// </summary>
        public virtual bool BuildTemplate(IStorageFile file)
        {
            otFile fileIO = otFile.CreateInstance();
            fileIO.SetFileReference(file);
            // The reader reads the stream as it is, so the file is opened for it here.
            fileIO.OpenReadonly();

            // Exceptions of other types are not caught here and reach the caller, while the
            // finally block closes the file on every path.
            try
            {
                otCoreSaxReader reader = new otCoreSaxReader();
                reader.StartParsing(fileIO, this);

                // Run after the reader returns, so a file that never closes the info or plan
                // element is reported as a failure.
                CheckTemplateParsed();
                return true;
            }
            catch (otReadingTemplateParserException)
            {
                return false;
            }
            finally
            {
                fileIO.Close();
            }
        }
        
        public virtual void CheckTemplateParsed()
        {           
            if(!mTemplateInfoParsed)
            {
                throw new otReadingTemplateParserException(otReadingTemplateParserException.INFO_TAG_NOT_FOUND_ID,
                                                           otReadingTemplateParserException.INFO_TAG_NOT_FOUND_WCHAR);
            }
            
            if(!mReadingPlanParsed)
            {
                throw new otReadingTemplateParserException(otReadingTemplateParserException.READING_PLAN_TAG_NOT_FOUND_ID,
                                                           otReadingTemplateParserException.READING_PLAN_TAG_NOT_FOUND_WCHAR);
            }

        }
        
        /// <summary>
        /// Chooses the field by the innermost tag name and ignores text under any other tag. Strcpy
        /// replaces the stored value, so a repeated tag keeps its last value.
        /// </summary>
        public virtual void ParseReadingTemplateInfo(otMutableString content)
        {
            if (mCurrentTag.IsTagNamed(TEMPLATE_ID_TAG))
            {
                mTemplateId = otStringExtensions.ToINT64(content);
            }
            
            else if (mCurrentTag.IsTagNamed(TITLE_TAG))
            {
                mTitle.Strcpy( content );
            }
            
            else if (mCurrentTag.IsTagNamed(ABBR_TITLE_TAG))
            {
                mAbbrTitle.Strcpy( content );
            }
            
            else if (mCurrentTag.IsTagNamed(CATEGORY_ID_TAG))
            {
                mCategoryId = otStringExtensions.ToINT64(content);
            }
            
            else if (mCurrentTag.IsTagNamed(AUTHOR_TAG))
            {
                mAuthor.Strcpy( content );
            }
            
            else if (mCurrentTag.IsTagNamed(SOURCE_TAG))
            {
                mSource.Strcpy( content );
            }
            
            else if (mCurrentTag.IsTagNamed(SOURCE_CONTACT_TAG))
            {
                mSourceContact.Strcpy( content );
            }
            
            else if (mCurrentTag.IsTagNamed(COPYRIGHT_TAG))
            {
                mCopyright.Strcpy( content );
            }
            
            else if (mCurrentTag.IsTagNamed(CREATED_TAG))
            {
                otDate date = new otDate(false);

                // Dates are parsed by otDate and stored as its UTC value cast to long.
                date.SetDateFromWellFormedString( content.ToOTString() );
                mCreated = (long)date.GetDateAsUTC();

                date = null;
            }
            
            else if (mCurrentTag.IsTagNamed(MODIFIED_TAG))
            {
                otDate date = new otDate(false);

                date.SetDateFromWellFormedString( content.ToOTString() );
                mModified = (long)date.GetDateAsUTC();

                date = null;
            }
            
            else if (mCurrentTag.IsTagNamed(REVISION_TAG))
            {
                mRevision = otStringExtensions.ToInt32(content);
            }
            
            else if (mCurrentTag.IsTagNamed(TYPE_TAG))
            {
                mType.Strcpy( content );
            }
            
            else if (mCurrentTag.IsTagNamed(START_DATE_TAG))
            {
                // The text is parsed with "/1971" appended, so the year of the stored date comes
                // from this suffix rather than from the file.
                otMutableString date_in_utc_string = otMutableString.CreateMutableString(content);
                date_in_utc_string.Append("/1971", -1); // add a default date with a valid year :)

                otDate date = new otDate(false);

                date.SetDateFromWellFormedString( date_in_utc_string.ToOTString() );
                mStartDate = (long)date.GetDateAsUTC();

                date = null;
            }
            
            else if (mCurrentTag.IsTagNamed(DIFFICULTY_TAG))
            {
                mDifficulty = otStringExtensions.ToInt32(content);
            }
            
            else if (mCurrentTag.IsTagNamed(DESCRIPTION_TAG))
            {
                mDescription.Strcpy( content );
            }
        }


        /// <summary>
        /// Rules: id and revision must be above zero. An empty type becomes open. Any other type
        /// must match locked or open. A locked plan needs a start date above zero. For example, an
        /// empty type with revision 3 becomes open and passes.
        /// </summary>
        public virtual void ValidateTemplateInfo()
        {
            if (mTemplateId <= 0)
            {
                throw new otReadingTemplateParserException(otReadingTemplateParserException.INVALID_TEMPLATE_ID_NUMBER_ID,
                                                           otReadingTemplateParserException.INVALID_TEMPLATE_ID_NUMBER_WCHAR);
            }

            if (mRevision <= 0)
            {
                throw new otReadingTemplateParserException(otReadingTemplateParserException.BAD_REVISION_NUMBER_ID,
                                                           otReadingTemplateParserException.BAD_REVISION_NUMBER_WCHAR);
            }

            // The default is filled in before the locked check below, so an empty type never needs
            // a start date.
            if (mType.Length() == 0)
            {
                mType.Strcpy(otReadingTemplate.PLAN_TYPE_OPEN);
            }
            else if ( !mType.Equals(otReadingTemplate.PLAN_TYPE_LOCKED, true) && !mType.Equals(otReadingTemplate.PLAN_TYPE_OPEN, true) )
            {
                throw new otReadingTemplateParserException(otReadingTemplateParserException.BAD_PLAN_TYPE_ID,
                                                           otReadingTemplateParserException.BAD_PLAN_TYPE_WCHAR);
            }

            if (mType.Equals(otReadingTemplate.PLAN_TYPE_LOCKED, true) && mStartDate <= 0)
            {
                throw new otReadingTemplateParserException(otReadingTemplateParserException.NO_START_DATE_FOR_LOCKED_PLAN_ID,
                                                           otReadingTemplateParserException.NO_START_DATE_FOR_LOCKED_PLAN_WCHAR);
            }
        }

        // stub for no content tags
        public virtual void ParseReadingPlanTag()
        {
            // Start tags have no text, so a description tag reached this way is ignored by
            // ParseTemplateDayDescription.
            ParseReadingPlanTag(null);
        }

        /// <summary>
        /// Reached from DidStartTag with null content and from DidFindText with trimmed text while
        /// the matching tag is innermost.
        /// </summary>
        public virtual void ParseReadingPlanTag(otMutableString content)
        {
            if (mCurrentTag.IsTagNamed(PLAN_DAY_TAG))
            {
                ParseReadingTemplateDayTag();
            }             
            else if (mCurrentTag.IsTagNamed(DAY_DESCRIPTION_TAG))
            {
                ParseTemplateDayDescription(content);
            }
            else if (mCurrentTag.IsTagNamed(DAY_ASSIGNMENT_TAG))
            {
                ParseReadingTemplateAssignmentTag();
            }
        }
        
        public virtual void ParseReadingTemplateDayTag()
        {
            // The "day" attribute is required and must parse to a number above zero; day="0"
            // throws just like a missing attribute.
            string day_num_tempstring = mCurrentTag.GetAttr("day");

            if (day_num_tempstring == null)
	        {
		            throw new otReadingTemplateParserException(otReadingTemplateParserException.BAD_READING_DAY_NUMBER_ID,
	                                                           otReadingTemplateParserException.BAD_READING_DAY_NUMBER_WCHAR);				
	        }

            mCurrentDayNum = otString.StringWithWChars(day_num_tempstring).ToInt32();

            if (mCurrentDayNum <= 0)
            {
                throw new otReadingTemplateParserException(otReadingTemplateParserException.BAD_READING_DAY_NUMBER_ID,
                                                           otReadingTemplateParserException.BAD_READING_DAY_NUMBER_WCHAR);
            }

            // Marks a day as open, so assignments become legal and DidEndTag will create the day.
            mParsingTemplateDay = true;
        }
        
        public virtual void ParseTemplateDayDescription(otMutableString desc)
        {
            if ( desc != null )
            {
                mDayDescription.Strcpy(desc);
            }
        }

        public virtual void ParseReadingTemplateAssignmentTag()
        {
            // An assignment outside an open day with a positive number is rejected.
            if (!mParsingTemplateDay || mCurrentDayNum == 0)
            {
                throw new otReadingTemplateParserException(otReadingTemplateParserException.PLAN_DAY_TAG_NOT_FOUND_ID,
                                                           otReadingTemplateParserException.PLAN_DAY_TAG_NOT_FOUND_WCHAR);
            }

            // Order is zero-based within the day: the first assignment gets 0, the second 1, and
            // so on.
            int assignmentOrder = (int)mDayAssignments.Length();
            otVerseLocation beginLocation = ParseBeginLocation();
            otVerseLocation endLocation = ParseEndLocation(beginLocation);


            // calculate the id for this reading template assignment to be used as the record id in the database.
            long assignment_id = GeneralHashFunctions.GetPersistentHash(beginLocation.GetLocationHash());
            assignment_id = GeneralHashFunctions.GetPersistentHash(endLocation.GetLocationHash(), assignment_id);
            assignment_id = GeneralHashFunctions.GetPersistentHash((long)mCurrentDayNum, assignment_id);
            assignment_id = GeneralHashFunctions.GetPersistentHash((long)assignmentOrder, assignment_id);
            assignment_id = GeneralHashFunctions.GetPersistentHash(mTemplateId, assignment_id);


            IReadingTemplateAssignment model = CreateReadingTemplateAssignment(assignment_id, beginLocation.GetLocationHash(), endLocation.GetLocationHash(), assignmentOrder);
            // Kept until the day closes and then cleared after CreateReadingTemplateDay has run.
            mDayAssignments.Append(model);
            model = null;
            
            beginLocation = null;
            endLocation = null;
        }
        
        /// <summary>
        /// Reads "begin" as book.chapter.verse. A missing or invalid value throws, with the day
        /// number and raw value in the message. A location record is created if none exists for the
        /// verse.
        /// </summary>
        public virtual otVerseLocation ParseBeginLocation()
        {
            otVerseLocation beginCalendarLocation = new otVerseLocation();
            bool valid_begin = false;
            
            string begin = mCurrentTag.GetAttr("begin");
            
            if( begin != null )
            {
                valid_begin = ParseVerseString(otMutableString.StringWithWChars(begin), beginCalendarLocation);
            }
            
            if (!valid_begin)
            {
                otMutableString debug = otMutableString.CreateMutableString(otReadingTemplateParserException.BAD_BEGIN_ASSIGNMENT_LOCATION_WCHAR);
                debug.Append(": Day: ", -1);
                debug.AppendInt32(mCurrentDayNum);
                debug.Append(", Assignment Value: ", -1);
                debug.Append(begin, -1);
                
                throw new otReadingTemplateParserException(otReadingTemplateParserException.BAD_BEGIN_ASSIGNMENT_LOCATION_ID,
                                                           debug);
            }
            
            IAssignmentLocation existing_begin_location = CreateExistingAssignmentLocation(beginCalendarLocation.GetLocationHash());
            if ( existing_begin_location.GetLocation() == null )
            {
                CreateNewAssignmentLocation(beginCalendarLocation);
            }
            
            return beginCalendarLocation;
        }

        /// <summary>
        /// "end" has three forms. A bare "ff" means the last verse of the begin chapter. A value
        /// containing "ff" after position 0 has it replaced by 0 and its verse set to the chapter's
        /// last verse, e.g. "43.3.ff" becomes "43.3.0" and then chapter 3's final verse. Any other
        /// value is parsed as a plain verse string.
        /// </summary>
        public virtual otVerseLocation ParseEndLocation(otVerseLocation beginLocation)
        {
            otVerseLocation endCalendarLocation = new otVerseLocation();
            bool valid_end = false;
            
            otString end_dup = null;
            
            string end = mCurrentTag.GetAttr("end");            
            if( end != null )
            {
                end_dup = otString.StringWithWChars(end);
              
                int indexOfSpecialSubstring = 0;
                if (end_dup.Equals("ff", true))
                {
                    endCalendarLocation.SetVerse(beginLocation.GetBook(), beginLocation.GetChapter(), mBibleInfo.NumberOfVersesInChapter(beginLocation.GetBook(), beginLocation.GetChapter()));
                    valid_end = true;
                }
                else if ((indexOfSpecialSubstring = end_dup.IndexOfSubstring(0, "ff", false)) > 0)
                {
                    otMutableString ff_append_string = otMutableString.CreateMutableString(end_dup.CreateSubstring(0, indexOfSpecialSubstring));
                    ff_append_string.AppendInt32(0);
                    valid_end = ParseVerseString(ff_append_string, endCalendarLocation);
                    
                    endCalendarLocation.SetVerse(endCalendarLocation.GetBook(), endCalendarLocation.GetChapter(), mBibleInfo.NumberOfVersesInChapter(endCalendarLocation.GetBook(), endCalendarLocation.GetChapter()));

                    ff_append_string = null;

                }
                else
                {
                    valid_end = ParseVerseString(end_dup.ToOTMutableString(), endCalendarLocation);
                }
            }

            if (!valid_end)
            {
                otMutableString debug = otMutableString.CreateMutableString(otReadingTemplateParserException.BAD_END_ASSIGNMENT_LOCATION_WCHAR);
                debug.Append(": Day: ", -1);
                debug.AppendInt32(mCurrentDayNum);
                debug.Append(", Assignment Value: ", -1);
                // end_dup is still null here when the attribute is missing.
                debug.Append(end_dup, -1);
                
                throw new otReadingTemplateParserException(otReadingTemplateParserException.BAD_END_ASSIGNMENT_LOCATION_ID,
                                                           debug);
            }
            
            
            IAssignmentLocation existing_end_location = CreateExistingAssignmentLocation(endCalendarLocation.GetLocationHash());
            if ( existing_end_location.GetLocation() == null )
            {
                CreateNewAssignmentLocation(endCalendarLocation);
            }

            return endCalendarLocation;
        }

        /// <summary>
        /// Trims the passed string in place and splits it on '.'. Chapter and verse default to 1,
        /// and verse 0 also becomes 1. The result counts only if the book is above zero, e.g. "1.2"
        /// gives book 1, chapter 2, verse 1, while "0.5" fails.
        /// </summary>
        public virtual bool ParseVerseString(otMutableString verseString, otVerseLocation bookLocation)
        {
            bool parsedValidLocation = false;

            verseString.TrimWhitespace();
            otArray<otString> components = verseString.Explode('.');

            int components_len = (int)components.Length();
            
            int book = 0, chapter = 1, verse = 1;
            if (components_len > 0)
            {
                book = otStringExtensions.ToInt32( components.GetAt(0) );
            }
            if (components_len > 1)
            {
                chapter = otStringExtensions.ToInt32( components.GetAt(1) );
            }
            if (components_len > 2)
            {
                verse = otStringExtensions.ToInt32( components.GetAt(2) );
                if (verse == 0)
                {
                    verse = 1;
                }
            }
            
            if (book > 0)
            {
                bookLocation.SetVerse(book, chapter, verse);
                parsedValidLocation = true;
            }
                                    
            return parsedValidLocation;
        }
        
        // otParserDelegate protocol
        public virtual void DidStartTag(otCoreSaxReader parser, otXmlElement tag)
        {            
            mCurrentTag = tag;     
            
            // Every element is pushed, as DidEndTag pops on every closing tag; change them together.
            mParsingStack.Push(mCurrentTag);
            
            // we parse the plan as the tags come in.
            if(mTemplateInfoParsed)
            {
                // Day and assignment tags are handled here as they open, using their attributes.
                ParseReadingPlanTag();
            }
        }
        
        public virtual void DidEndTag(otCoreSaxReader parser, otXmlElement tag)
        {
            // Validation runs before the factory call and before the flag is set, so a failure
            // leaves the parser still in info mode.
            if (tag.IsTagNamed(INFO_TAG))
            {
                ValidateTemplateInfo();
                CreateReadingTemplate();
                mTemplateInfoParsed = true;
            }
            else if (tag.IsTagNamed(READING_PLAN_TAG))
            {
                mReadingPlanParsed = true;
            }
            else if (tag.IsTagNamed(PLAN_DAY_TAG) && mParsingTemplateDay)
            {
                CreateReadingTemplateDay();
                mParsingTemplateDay = false;
                mCurrentDayNum = 0;
                mDayDescription.Clear();                
                mDayAssignments.Clear();
            }

            // The closed tag leaves the stack, and text after it belongs to its parent again.
            mParsingStack.Pop();
            mCurrentTag = mParsingStack.Peek();
        }
        
        /// <summary>
        /// Nothing is recorded here, so an error reported through this callback does not by itself
        /// make BuildTemplate return false.
        /// </summary>
        public virtual void ParserError(string errorMessage)
        {
            
        }
        
        public virtual void DidFindText(otCoreSaxReader parser, string text)
        {
            // trim the string to check if we're in a validation case.
            otMutableString found_string = otMutableString.CreateMutableString(text);
            // Whitespace between tags trims to nothing and is dropped by the check below.
            found_string.TrimWhitespace();
            
            // if we have zero length string, don't parse it.
            if (found_string.Length() == 0)
            {
                return;
            }
                        
            // The same flag that routes start tags decides whether text is plan data or metadata.
            if (mTemplateInfoParsed)
            {
                ParseReadingPlanTag(found_string);  
            }
            else
            {
                ParseReadingTemplateInfo(found_string);
            }


        }
        
        public virtual void DidStartDocument(otCoreSaxReader parser)
        {
            
        }
        
        public virtual void DidEndDocument(otCoreSaxReader parser)
        {
            
        }
        
        public virtual void DidFindComment(otCoreSaxReader parser, string comment)
        {
            
        }
        
        /// <summary>
        /// CDATA content is ignored, so text placed in a CDATA section never reaches either parse
        /// path.
        /// </summary>
        public virtual void DidFindCData(otCoreSaxReader parser, string text)
        {
            
        }
        
    }
}
