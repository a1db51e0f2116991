/*
 * Models a document header record that starts with the characters T, r, e, e, then major version
 * 24 and sub version 14, and moves it to and from bytes in ARM byte order. SetDocumentHeader12
 * fills a header for a new document. write serializes a fixed block followed by optional tagged
 * extensions, and read parses the same layout, returning 213 or 212 on a signature or version
 * mismatch and 0 otherwise. Titles, authors and publisher live in fixed-size char arrays that read
 * and write transfer as wide-char strings of the same lengths. Video file names, a download
 * product id and a DRM policy can also travel in the tagged extension area, which flag value 4 of
 * SpecialFlags announces.
 */
using System;
using System.Linq;
using core.talleVia.types;
using core.talleVia.prideDexs;
using core.talleVia.@file;

namespace core.sybeTor.bookDatabase
{
    class otDocHeader12:otObject
    {
        /// <summary>
        /// Four signature bytes; SetDocumentHeader12 sets them to T, r, e, e, and read checks only
        /// the first two.
        /// </summary>
        public byte Signature01;
        public byte Signature02;
        public byte Signature03;
        public byte Signature04;
        /// <summary>
        /// read accepts only 24 here and only 14 for SubHeaderVersion; any other value makes it
        /// return early.
        /// </summary>
        public int MajorHeaderVersion;
        public int SubHeaderVersion;
        public long ProductRegistrationId;
        public int UserCategory01;
        public int UserCategory02;
        public int CreationDate;
        public int LastUpdateDate;
        public int DocumentVersion;
        public int mCoverImgRecord_01;
        public int mCoverImgRecord_02;
        /// <summary>
        /// Each array length matches the character count that read and write pass for that string:
        /// 70 for the title, 35 for the abbreviated title, and 40 for each author and the
        /// publisher.
        /// </summary>
        public char[] FullTitle;
        public char[] AbbrevTitle;
        public char[] Author01;
        public char[] Author02;
        public char[] Author03;
        public char[] Author04;
        public char[] Publisher;
        public int idAuthor01;
        public int idAuthor02;
        public int idAuthor03;
        public int idAuthor04;
        public int PrimaryUserLanguageCategory;
        public int PrimaryDisplayFontGroup;
        /// <summary>
        /// Flag value 4 marks that tagged extension data follows the fixed block. write sets it
        /// whenever a video file name is present, and read parses extensions only when it is set.
        /// </summary>
        public int SpecialFlags;
        /// <summary>
        /// Written as a 16-bit field in the fixed block; a 304 extension tag read later replaces it
        /// with a 32-bit value.
        /// </summary>
        public int mDRMPolicy;
        public int Spare04; //  place holder
        public int MinimumFeatureBuildNumber;   //  replace 0-29 from SpareBytes
        public long otDocBuilderRegistrationId; //  format flags
        public int CreationLocation;            //  contains C2X location info
        public int DictionaryEntryType;         //  format 12 only replace SpareBytes
        public int doNotUse;                    //  16-bits made available on conversion to format version 24

        //  verse navigation doc head start
        public int FirstVerseNavRecord;          // first verse navigation record in doc
        public int LastVerseNavRecord;           // last verse navigation record in doc
        public int NumVerseNavTopItems;          // number with index = 0
        public int FirstVerseNavTopLevelRecord;  // first index = 0 verse navigation record in doc
        public int FirstVerseNavTopLevelOffset;  // offset from first index = 0 verse navigation record in doc

        public int CompressionVersion;

        public int DictionaryEncodingType;       //  format 12 only replace SpareBytes,  bytes [258-259]
        public long idOfPdbForDictionaries;      //  field replaces SpareBytes [260-261]

        //  dictionary navigation doc head start
        public int NumDictNavTopItems;           //  bytes [262-263]
        public int FirstDictNavTopLevelRecord;   //  bytes [264-265]
        public int FirstDictNavTopLevelOffset;   //  bytes [266-267]

        //  toc navigation doc head start
        public int NumTOCNavTopItems;            //  bytes [268-269]
        public int FirstTOCNavTopLevelRecord;    //  bytes [270-271]
        public int FirstTOCNavTopLevelOffset;    //  bytes [272-273]

        public long _DeprecatedDocIdOfDefaultDictionary;    //  field replaces SpareBytes [274-277]
        public long _DeprecatedDocIdOfNotesFile;            //  field replaces SpareBytes [278-281]

        //  special flags and data extension
        //  360 -> 540   180 data  going to be 90 data bytes
        //  additional header data go here

        //  field replaces SpareBytes [360-423]
        public otMutableString mIPhoneVideoFile;

        //  field replaces SpareBytes [424-485]
        public otMutableString mBlackBerryVideoFile;

        /// <summary>
        /// Written as only 16 bits in the fixed block; read can replace it with a 32-bit value from
        /// extension tag 303.
        /// </summary>
        public long mDownloadProductId;                             //  field replaces SpareBytes [486-489]
        private void convHelper()
        {

        }



        public otDocHeader12()
        {
            FullTitle = new char[70];        //  NOTE, the array is has 10 extra place holder chars
            AbbrevTitle = new char[35];    //  NOTE, the array is has 10 extra place holder chars
            Author01 = new char[40];         //  NOTE, the array is has 10 extra place holder chars
            Author02 = new char[40];         //  NOTE, the array is has 10 extra place holder chars
            Author03 = new char[40];         //  NOTE, the array is has 10 extra place holder chars
            Author04 = new char[40];         //  NOTE, the array is has 10 extra place holder chars
            Publisher = new char[40];        //  NOTE, the array is has 10 extra place holder chars
            mIPhoneVideoFile = null;
            mBlackBerryVideoFile = null;
            mDownloadProductId = 0;
            mDRMPolicy = 0;
            // The arrays are created above before Clear runs, because Clear writes their first
            // element.
            Clear();
        }

        /// <summary>
        /// A null argument leaves the matching stored name unchanged. A non-null one creates the
        /// target string on first use and copies its text in.
        /// </summary>
        public virtual void SetVideoFiles( otMutableString iPhoneVideoFile, otMutableString BlackBerryVideoFile)
        {
            if (mIPhoneVideoFile == null && iPhoneVideoFile != null)
            {
                mIPhoneVideoFile = otMutableString.CreateMutableString();
            }
            if (iPhoneVideoFile != null)
            {
                mIPhoneVideoFile.Strcpy(iPhoneVideoFile);
            }
            if (mBlackBerryVideoFile == null && BlackBerryVideoFile != null)
            {
                mBlackBerryVideoFile = otMutableString.CreateMutableString();
            }
            if (BlackBerryVideoFile != null)
            {
                mBlackBerryVideoFile.Strcpy(BlackBerryVideoFile);
            }

        }

        public virtual void SetDownloadProductId(int productId)
        {
            mDownloadProductId = productId;
        }

        public virtual void SetDRMPolicy(int DRMPolicy)
        {
            mDRMPolicy = DRMPolicy;
        }

		/// <summary>
		/// Strings are emptied by putting NUL in the first slot only, so the rest of each array
		/// keeps its old characters. SetDocumentHeader12 zero-fills the whole arrays before copying
		/// text in.
		/// </summary>
		public virtual void  Clear()
		{
			Signature01 = 0;
			Signature02 = 0;
			Signature03 = 0;
			Signature04 = 0;
			MajorHeaderVersion = 0;
			SubHeaderVersion = 0;
			ProductRegistrationId = 0;
			UserCategory01 = 0;
			UserCategory02 = 0;
			CreationDate = 0;
			LastUpdateDate = 0;
			DocumentVersion = 0;
			mCoverImgRecord_01 = 0;
			mCoverImgRecord_02 = 0;
			FullTitle[0] = '\0';
			AbbrevTitle[0] = '\0';
			Author01[0] = '\0';
			Author02[0] = '\0';
			Author03[0] = '\0';
			Author04[0] = '\0';
			Publisher[0] = '\0';
			mCoverImgRecord_01 = 0;
			mCoverImgRecord_02 = 0;
			idAuthor01 = 0;
			idAuthor02 = 0;
			idAuthor03 = 0;
			idAuthor04 = 0;
			NumTOCNavTopItems = 0;

			PrimaryUserLanguageCategory = 0;
			PrimaryDisplayFontGroup = 0;

			SpecialFlags = 0;
			mDownloadProductId = 0;
			//  replace 90, 8, 2 byte SpareBytes, DOCUMENT VERSION 24 NEW MEMBERS!
			mDRMPolicy = 0;

		    Spare04 = 0;

			MinimumFeatureBuildNumber = 0;
			otDocBuilderRegistrationId = 0;
			CreationLocation = 0;
			DictionaryEntryType = 0;
			_DeprecatedDocIdOfNotesFile = 0;

			//  verse navigation doc head start
			FirstVerseNavRecord = 0;
			LastVerseNavRecord = 0;
			NumVerseNavTopItems = 0;
			FirstVerseNavTopLevelRecord = 0;
			FirstVerseNavTopLevelOffset = 0;

			//  document version 24 update
			idOfPdbForDictionaries = 0;
			//  verse navigation doc head end

			CompressionVersion = 0;

			DictionaryEncodingType = 0;

			//  dictionary navigation doc head start
			_DeprecatedDocIdOfDefaultDictionary = 0;

			// Dropping the video names here also makes write leave out extension tags 301 and 302
			// until names are set again.
			mIPhoneVideoFile = null;
			mBlackBerryVideoFile = null;
		}

		/// <summary>
		/// Builds a header for a new document with the T, r, e, e signature and version 24/14, and
		/// stamps both creation and last-update dates with Time. str_HandheldTitle_notused is
		/// ignored, and Publisher is left all NUL.
		/// </summary>
		public virtual void SetDocumentHeader12(long mOtDocBuilderRegistrationId, int UserCategory, otMutableString str_Title, otMutableString str_AbbrevTitle, otMutableString str_Author01, otMutableString str_Author02, otMutableString str_Author03,
			otMutableString str_Author04, otMutableString str_HandheldTitle_notused, long DatabaseProductRegistration, int docVersion, int Time, int creationLoc)
		{
		    int a;

			Signature01 = (byte) 'T';
			Signature02 = (byte) 'r';
			Signature03 = (byte) 'e';
			Signature04 = (byte) 'e';


			MajorHeaderVersion = 24;
			SubHeaderVersion = 14;

			ProductRegistrationId = DatabaseProductRegistration;

			UserCategory01 = UserCategory;
			UserCategory02 = 00;

			CreationDate = Time;
			LastUpdateDate = Time;

			DocumentVersion = docVersion;

			mCoverImgRecord_01 = 0;
			mCoverImgRecord_02 = 0;

		    // Every slot is zeroed, not just the first, so no leftover characters follow the
		    // copied text when the arrays are written.
		    for (a = 0; a < 70; ++a)
			{
				FullTitle[a] = '\0';
			}
		    for (a = 0; a < 35; ++a)
			{
				AbbrevTitle[a] = '\0';
			}
			for (a = 0; a < 40; ++a)
			{
				Author01[a] = '\0';
			}
			for (a = 0; a < 40; ++a)
			{
				Author02[a] = '\0';
			}
			for (a = 0; a < 40; ++a)
			{
				Author03[a] = '\0';
			}
			for (a = 0; a < 40; ++a)
			{
				Author04[a] = '\0';
			}
			for (a = 0; a < 40; ++a)
			{
				Publisher[a] = '\0';
			}			
			// The title and abbreviated title have no null check, so callers must pass both. A
			// null author is allowed and leaves that array all NUL.
			str_Title.Strcpy(FullTitle);
			str_AbbrevTitle.Strcpy(AbbrevTitle);

			if (str_Author01 != null)
			{
				str_Author01.Strcpy(Author01);
			}
			if (str_Author02 != null)
			{
				str_Author02.Strcpy(Author02);
			}
			if (str_Author03 != null)
			{
				str_Author03.Strcpy(Author03);
			}
			if (str_Author04 != null)
			{
				str_Author04.Strcpy(Author04);
			}
			idAuthor01 = 0;
			idAuthor02 = 0;
			idAuthor03 = 0;
			idAuthor04 = 0;

			PrimaryUserLanguageCategory = 0;
			PrimaryDisplayFontGroup = 0;

			SpecialFlags = 0;
			mDownloadProductId = 0;
			//  replace 90, 8, 2 byte SpareBytes, DOCUMENT VERSION 24 NEW MEMBERS!
			mDRMPolicy = 0;

		    Spare04 = 0;

			otDocBuilderRegistrationId = mOtDocBuilderRegistrationId;
			CreationLocation = creationLoc;

			DictionaryEntryType = 0;
			_DeprecatedDocIdOfNotesFile = 0;

			//  verse navigation doc head start
			FirstVerseNavRecord = 0;
			LastVerseNavRecord = 0;
			NumVerseNavTopItems = 0;
			FirstVerseNavTopLevelRecord = 0;
			FirstVerseNavTopLevelOffset = 0;
			//  verse navigation doc head end

			CompressionVersion = 12;

			DictionaryEncodingType = 2;

			//  dictionary navigation doc head start
			_DeprecatedDocIdOfDefaultDictionary = 0;
		}


		/// <summary>
		/// quickScan stops after Spare04 and skips the rest of the fixed fields and all extensions.
		/// recordLen is compared directly with parser.Index(), so it must be the record's end
		/// position in the parser's own index terms.
		/// </summary>
		public virtual int read(otByteParser parser, bool quickScan, int recordLen)
		{
			// Each failed check returns at once with only the fields read so far filled in: 213
			// for a wrong signature or major version, 212 for a wrong sub version.
			Signature01 = (byte)parser.NextByte();
			if (Signature01 != (byte) 'T')
			{
			    //  fine, I have a hack in MasterRead, where this is handled
				return 213;
			}

			Signature02 = (byte) parser.NextByte();
			if (Signature02 != (byte) 'r')
			{	//  fine
				return 213;
			}

			// The third and fourth signature bytes are stored but not checked.
			Signature03 = (byte)parser.NextByte();
			Signature04 = (byte)parser.NextByte();

			MajorHeaderVersion = parser.NextInt16_FromArm();

			if (MajorHeaderVersion != 24)
			{
				return 213;
			}
			SubHeaderVersion = parser.NextInt16_FromArm();


			if (SubHeaderVersion != 14)
			{	//  fine
				return 212;
			}
			ProductRegistrationId = parser.NextInt32_FromArm();

			UserCategory01 = parser.NextInt32_FromArm();
			UserCategory02 = parser.NextInt32_FromArm();
			CreationDate = parser.NextInt32_FromArm();
			LastUpdateDate = parser.NextInt32_FromArm();

			DocumentVersion = parser.NextInt32_FromArm();

			otDocBuilderRegistrationId = parser.NextInt32_FromArm();
			CreationLocation = parser.NextInt32_FromArm();

			mCoverImgRecord_01 = parser.NextInt16_FromArm();
			mCoverImgRecord_02 = parser.NextInt16_FromArm();

			// Each string is read with the same length write uses, which keeps the reader aligned
			// with the writer's layout.
			parser.ParseWcharString_FromArm(FullTitle, 70);
			parser.ParseWcharString_FromArm(AbbrevTitle, 35);
			parser.ParseWcharString_FromArm(Author01, 40);
			parser.ParseWcharString_FromArm(Author02, 40);
			parser.ParseWcharString_FromArm(Author03, 40);
			parser.ParseWcharString_FromArm(Author04, 40);
			parser.ParseWcharString_FromArm(Publisher, 40);


			idAuthor01 = parser.NextInt16_FromArm();
			idAuthor02 = parser.NextInt16_FromArm();
			idAuthor03 = parser.NextInt16_FromArm();
			idAuthor04 = parser.NextInt16_FromArm();

			PrimaryUserLanguageCategory = parser.NextInt16_FromArm();
			PrimaryDisplayFontGroup = parser.NextInt16_FromArm();
			SpecialFlags = parser.NextInt16_FromArm();
			mDownloadProductId = parser.NextInt16_FromArm();
			mDRMPolicy = parser.NextInt16_FromArm();

			Spare04 = parser.NextInt16_FromArm();

			// The full layout continues with MinimumFeatureBuildNumber, 29 unused 16-bit slots and
			// the navigation and dictionary fields. It ends with 180 padding bytes that match the
			// 90 zero words write emits.
			if (!quickScan)
			{
				MinimumFeatureBuildNumber = parser.NextInt16_FromArm();

				for (int a=0; a<29; a++)
					parser.NextInt16_FromArm();	//	26 Is the DidInfo12 strings

				DictionaryEntryType = parser.NextInt16_FromArm();
				parser.NextInt16_FromArm();	//  skip extra 2 bytes

				FirstVerseNavRecord = parser.NextInt16_FromArm();
				LastVerseNavRecord = parser.NextInt16_FromArm();
				NumVerseNavTopItems = parser.NextInt16_FromArm();
				FirstVerseNavTopLevelRecord = parser.NextInt16_FromArm();
				FirstVerseNavTopLevelOffset = parser.NextInt16_FromArm();
				CompressionVersion = parser.NextInt16_FromArm();
				DictionaryEncodingType = parser.NextInt16_FromArm();		//  format 12 only replace SpareBytes,  bytes [258-259]
				idOfPdbForDictionaries = parser.NextInt16_FromArm();	//  format 12 only replace SpareBytes,  bytes [260-261]
				NumDictNavTopItems = parser.NextInt16_FromArm();
				FirstDictNavTopLevelRecord = parser.NextInt16_FromArm();
				FirstDictNavTopLevelOffset = parser.NextInt16_FromArm();
				NumTOCNavTopItems = parser.NextInt16_FromArm();
				FirstTOCNavTopLevelRecord = parser.NextInt16_FromArm();
				FirstTOCNavTopLevelOffset = parser.NextInt16_FromArm();

				_DeprecatedDocIdOfDefaultDictionary = parser.NextInt32_FromArm();
				_DeprecatedDocIdOfNotesFile = parser.NextInt32_FromArm();

				parser.SkipByte(180);
			}


			// Extensions are read only on a full scan and only when flag value 4 is set. Each
			// extension is a 16-bit ID and a 16-bit length followed by its payload.
			if (!quickScan && (SpecialFlags & 4) != 0)
			{
				int ID = parser.NextInt16_FromArm();
				int extLen = parser.NextInt16_FromArm();
				// For each extension, tags 301 and 302 copy extLen bytes into strings, and 303 and
				// 304 read a 4-byte value whatever extLen says. Any other ID skips extLen bytes.
				while (parser.Index() < recordLen)
				{
					if (ID == 301)
					{
						if (mIPhoneVideoFile == null)
						{
							mIPhoneVideoFile = otMutableString.CreateMutableString();
						}
						// Clearing before appending means that if a 301 tag repeats, only the last
						// one's text is kept.
						mIPhoneVideoFile.Clear();
						for (int i = 0; i < extLen; ++i)
						{
							// Each byte becomes one char, mirroring write, which keeps only the
							// low byte of each char.
							char c = (char)parser.NextByte();
							mIPhoneVideoFile.Append(c);
						}
					}
					else if (ID == 302)
					{
						if (mBlackBerryVideoFile == null)
						{
							mBlackBerryVideoFile = otMutableString.CreateMutableString();
						}
						mBlackBerryVideoFile.Clear();
						for (int i = 0; i < extLen; ++i)
						{
							char c = (char)parser.NextByte();
							mBlackBerryVideoFile.Append(c);
						}
					}
					else if (ID == 303)
					{
						mDownloadProductId = parser.NextInt32_FromArm();
					}
					else if (ID == 304)
					{
						mDRMPolicy = parser.NextInt32_FromArm();
					}
					else
					{
						parser.SkipByte(extLen);
					}

					// With fewer than four bytes left there is no room for another ID and length,
					// so parsing stops. For recordLen 1000, the loop ends once the index reaches
					// 996.
					if (parser.Index() >= recordLen - 4)
						break;
					ID = parser.NextInt16_FromArm();
					extLen = parser.NextInt16_FromArm();
				}
			}

			// Returns 0 for success even when a quick scan left the later fields untouched.
			return (0);
		}


		/// <summary>
		/// Emits the fixed block in the same order read consumes it, then the 301 and 302
		/// extensions. As a side effect it can change SpecialFlags and MinimumFeatureBuildNumber.
		/// </summary>
		public virtual bool  write(otByteBuilder byteBuilder)
		{
		    
			// This must run before SpecialFlags and MinimumFeatureBuildNumber are written, so that
			// read sees flag value 4 and parses the tags emitted at the end. The build number is
			// raised to at least 86 but never lowered, and the flag is not cleared here when both
			// names are null.
			if (mIPhoneVideoFile != null || mBlackBerryVideoFile != null)
			{
				SpecialFlags |= 4;
				if (MinimumFeatureBuildNumber < 86)
				{
					MinimumFeatureBuildNumber = 86;
				}
			}

			byteBuilder.PutNextByte(Signature01);
			byteBuilder.PutNextByte(Signature02);
			byteBuilder.PutNextByte(Signature03);
			byteBuilder.PutNextByte(Signature04);

			byteBuilder.PutNextInt16_Arm(MajorHeaderVersion);
			byteBuilder.PutNextInt16_Arm(SubHeaderVersion);

			byteBuilder.PutNextInt32_Arm((int)ProductRegistrationId);

			byteBuilder.PutNextInt32_Arm(UserCategory01);
			byteBuilder.PutNextInt32_Arm(UserCategory02);
			byteBuilder.PutNextInt32_Arm(CreationDate);
			byteBuilder.PutNextInt32_Arm(LastUpdateDate);

			byteBuilder.PutNextInt32_Arm(DocumentVersion);
			byteBuilder.PutNextInt32_Arm((int)otDocBuilderRegistrationId);

			byteBuilder.PutNextInt32_Arm(CreationLocation);
			byteBuilder.PutNextInt16_Arm(mCoverImgRecord_01);
			byteBuilder.PutNextInt16_Arm(mCoverImgRecord_02);

			byteBuilder.PutWcharString_Arm(FullTitle, 70);
			byteBuilder.PutWcharString_Arm(AbbrevTitle, 35);
			byteBuilder.PutWcharString_Arm(Author01, 40);
			byteBuilder.PutWcharString_Arm(Author02, 40);
			byteBuilder.PutWcharString_Arm(Author03, 40);
			byteBuilder.PutWcharString_Arm(Author04, 40);

			byteBuilder.PutWcharString_Arm(Publisher, 40);

			byteBuilder.PutNextInt16_Arm(idAuthor01);
			byteBuilder.PutNextInt16_Arm(idAuthor02);
			byteBuilder.PutNextInt16_Arm(idAuthor03);
			byteBuilder.PutNextInt16_Arm(idAuthor04);

			byteBuilder.PutNextInt16_Arm(PrimaryUserLanguageCategory);
			byteBuilder.PutNextInt16_Arm(PrimaryDisplayFontGroup);

			byteBuilder.PutNextInt16_Arm(SpecialFlags);
			// Only 16 bits of the download product id and of the DRM policy go into the fixed
			// block, and write emits no 303 or 304 tag.
			byteBuilder.PutNextInt16_Arm((int)mDownloadProductId);
			byteBuilder.PutNextInt16_Arm(mDRMPolicy);

			byteBuilder.PutNextInt16_Arm(Spare04);			//  place holder

			byteBuilder.PutNextInt16_Arm(MinimumFeatureBuildNumber);	//  replace spacebytes 90, 8, 2 byte values

			// These 29 zero words fill the slots read skips after MinimumFeatureBuildNumber.
			for (int a=0; a<29;a++)
			{
				byteBuilder.PutNextInt16_Arm(0);//  place spare SpareData
			}

			byteBuilder.PutNextInt16_Arm(DictionaryEntryType);
			byteBuilder.PutNextInt16_Arm(0);	//  skip extra 2 bytes

			byteBuilder.PutNextInt16_Arm(FirstVerseNavRecord);
			byteBuilder.PutNextInt16_Arm(LastVerseNavRecord);
			byteBuilder.PutNextInt16_Arm(NumVerseNavTopItems);
			byteBuilder.PutNextInt16_Arm(FirstVerseNavTopLevelRecord);
			byteBuilder.PutNextInt16_Arm(FirstVerseNavTopLevelOffset);
			byteBuilder.PutNextInt16_Arm(CompressionVersion);
			byteBuilder.PutNextInt16_Arm(DictionaryEncodingType);
			byteBuilder.PutNextInt16_Arm((int)idOfPdbForDictionaries);
			byteBuilder.PutNextInt16_Arm(NumDictNavTopItems);
			byteBuilder.PutNextInt16_Arm(FirstDictNavTopLevelRecord);
			byteBuilder.PutNextInt16_Arm(FirstDictNavTopLevelOffset);
			byteBuilder.PutNextInt16_Arm(NumTOCNavTopItems);
			byteBuilder.PutNextInt16_Arm(FirstTOCNavTopLevelRecord);
			byteBuilder.PutNextInt16_Arm(FirstTOCNavTopLevelOffset);

			byteBuilder.PutNextInt32_Arm((int)_DeprecatedDocIdOfDefaultDictionary);
			byteBuilder.PutNextInt32_Arm((int)_DeprecatedDocIdOfNotesFile);

			// These 90 zero words make up the 180 bytes read skips before the extension area.
			for (int a = 0; a < 90; a++)
			{
				byteBuilder.PutNextInt16_Arm(0);
			}

			if (mIPhoneVideoFile != null)
			{
				byteBuilder.PutNextInt16_Arm(301);
				// The char count is written as 16 bits, and it is also the number of payload bytes
				// that follow.
				int strLen = mIPhoneVideoFile.Length();
				byteBuilder.PutNextInt16_Arm(strLen);
				for (int i = 0; i < strLen; ++i)
				{
					// Each char is cut to its low byte, so characters above 255 don't survive a
					// write and read round trip.
					byte b = (byte)mIPhoneVideoFile.CharAt(i);
					byteBuilder.PutNextByte(b);
				}
			}

			if (mBlackBerryVideoFile != null)
			{
				byteBuilder.PutNextInt16_Arm(302);
				int strLen = mBlackBerryVideoFile.Length();
				byteBuilder.PutNextInt16_Arm(strLen);
				for (int i = 0; i < strLen; ++i)
				{
					byte b = (byte)mBlackBerryVideoFile.CharAt(i);
					byteBuilder.PutNextByte(b);
				}
			}
			return true;
		}


		public virtual void  Copy(otDocHeader12 src)
		{
			// Clear sets both video names to null, so a non-null source name always gets a freshly
			// created string below rather than the source's own object.
			Clear();

			if (src != null)
			{
				Signature01 = src.Signature01;
				Signature02 = src.Signature02;
				Signature03 = src.Signature03;
				Signature04 = src.Signature04;
				MajorHeaderVersion = src.MajorHeaderVersion;
				SubHeaderVersion = src.SubHeaderVersion;
				ProductRegistrationId = src.ProductRegistrationId;
				UserCategory01 = src.UserCategory01;
				UserCategory02 = src.UserCategory02;
				CreationDate = src.CreationDate;
				LastUpdateDate = src.LastUpdateDate;
				DocumentVersion = src.DocumentVersion;
				mCoverImgRecord_01 = src.mCoverImgRecord_01;
				mCoverImgRecord_02 = src.mCoverImgRecord_02;

			    // All slots of each array are copied, including any characters after the
			    // terminating NUL.
			    int a;
				for (a = 0; a < 70; ++a)
				{
					FullTitle[a] = src.FullTitle[a];
				}
				for (a = 0; a < 35; ++a)
				{
					AbbrevTitle[a] = src.AbbrevTitle[a];
				}
				for (a = 0; a < 40; ++a)
				{
					Author01[a] = src.Author01[a];
				}
				for (a = 0; a < 40; ++a)
				{
					Author02[a] = src.Author02[a];
				}
				for (a = 0; a < 40; ++a)
				{
					Author03[a] = src.Author03[a];
				}
				for (a = 0; a < 40; ++a)
				{
					Author04[a] = src.Author04[a];
				}
				for (a = 0; a < 40; ++a)
				{
					Publisher[a] = src.Publisher[a];
				}
				idAuthor01 = src.idAuthor01;
				idAuthor02 = src.idAuthor02;
				idAuthor03 = src.idAuthor03;
				idAuthor04 = src.idAuthor04;
				PrimaryUserLanguageCategory = src.PrimaryUserLanguageCategory;
				PrimaryDisplayFontGroup = src.PrimaryDisplayFontGroup;
				SpecialFlags = src.SpecialFlags;

				//  replace 90, 8, 2 byte SpareBytes
				mDRMPolicy = src.mDRMPolicy;
				Spare04 = src.Spare04;
				MinimumFeatureBuildNumber = src.MinimumFeatureBuildNumber;
				otDocBuilderRegistrationId = src.otDocBuilderRegistrationId;
				CreationLocation = src.CreationLocation;
				DictionaryEntryType = src.DictionaryEntryType;
				doNotUse = src.doNotUse;

				//  verse navigation doc head start
				FirstVerseNavRecord = src.FirstVerseNavRecord;
				LastVerseNavRecord = src.LastVerseNavRecord;
				NumVerseNavTopItems = src.NumVerseNavTopItems;
				FirstVerseNavTopLevelRecord = src.FirstVerseNavTopLevelRecord;
				FirstVerseNavTopLevelOffset = src.FirstVerseNavTopLevelOffset;

				//  verse navigation doc head end


				CompressionVersion = src.CompressionVersion;

				DictionaryEncodingType = src.DictionaryEncodingType;
				idOfPdbForDictionaries = src.idOfPdbForDictionaries;

				//  dictionary navigation doc head start
				NumDictNavTopItems = src.NumDictNavTopItems;
				FirstDictNavTopLevelRecord = src.FirstDictNavTopLevelRecord;
				FirstDictNavTopLevelOffset = src.FirstDictNavTopLevelOffset;
				//  dictionary navigation doc head end

				//  toc navigation doc head start
				NumTOCNavTopItems = src.NumTOCNavTopItems;
				FirstTOCNavTopLevelRecord = src.FirstTOCNavTopLevelRecord;
				FirstTOCNavTopLevelOffset = src.FirstTOCNavTopLevelOffset;
				//  toc navigation doc head end

				_DeprecatedDocIdOfDefaultDictionary = src._DeprecatedDocIdOfDefaultDictionary;
				_DeprecatedDocIdOfNotesFile = src._DeprecatedDocIdOfNotesFile;

				if (mIPhoneVideoFile == null && src.mIPhoneVideoFile != null)
				{
					mIPhoneVideoFile = otMutableString.CreateMutableString();
				}
				if (src.mIPhoneVideoFile != null)
				{
					mIPhoneVideoFile.Strcpy(src.mIPhoneVideoFile);
				}
				if (mBlackBerryVideoFile == null && src.mBlackBerryVideoFile != null)
				{
					mBlackBerryVideoFile = otMutableString.CreateMutableString();
				}
				if (src.mBlackBerryVideoFile != null)
				{
					mBlackBerryVideoFile.Strcpy(src.mBlackBerryVideoFile);
				}
				mDownloadProductId = src.mDownloadProductId;
			}
		}


		/// <summary>
		/// 954 bytes is the fixed part that write emits; each video name adds a 4-byte tag header
		/// plus one byte per char. For example, an 8-char name gives 954 + 4 + 8 = 966.
		/// </summary>
		public virtual int GetWrittenByteSize()
		{
			// The 954 works out when each wide char takes two bytes: 610 bytes for the 305 title,
			// author and publisher chars plus 344 bytes of numeric fields and padding.
			int size = 954;

			if (mIPhoneVideoFile != null)
			{
				size += 4 + mIPhoneVideoFile.Length();
			}
			if (mBlackBerryVideoFile != null)
			{
				size += 4 + mBlackBerryVideoFile.Length();
			}
			return size;
		}
	}
}
