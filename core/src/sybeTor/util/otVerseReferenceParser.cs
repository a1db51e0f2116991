/*
 * Finds Bible references in text and either rewrites them in place as markup tags or reports them
 * through a delegate. The constructor builds a character tree of book-name aliases from a list
 * with one book per line; find_next walks the text, matches a book name at a word boundary through
 * that tree, then reads the chapter, verse and range numbers and checks them against
 * otKJVBibleInfo. Results live in instance fields that the getters and insert_reference read
 * afterwards. The list flags carry over between calls, so a following ", 5" or "; 3:2" reuses the
 * previous book. Parse loops find_next and insert_reference, resuming each scan at mEndOffset.
 */
using core.talleVia.prideDexs;
using core.sybeTor.bibleInfo;
using core.talleVia.types;
using core.talleVia.util;
using core.talleVia.prideDexs.windows;
using core.sybeTor.util.Windows;

namespace core.sybeTor.util
{
	internal class otVerseReferenceParser : otObject, IVerseReferenceParser
	{
		private bool mValid;
		/// <summary>
		/// True after a comma or semicolon closed the last reference; the next find_next then reads
		/// a leading number as a continuation of the previous book instead of looking for a book
		/// name.
		/// </summary>
		private bool in_verse_reference_list;
		/// <summary>
		/// Holds whether that list item was still in chapter mode, so the next item's numbers are
		/// read as chapters and find_next resets mStartVerse.
		/// </summary>
		private bool checking_chapter_list;
		/// <summary>
		/// Set by at_valid_char from the last character it saw; decides whether mEndOffset includes
		/// that character.
		/// </summary>
		private bool is_punctuation;
		/// <summary>
		/// Set when a space follows a digit; the next digit is then rejected once by at_valid_char,
		/// so "3 4" stops after 3.
		/// </summary>
		private bool diget_is_not_valid;
		private int mStartBook;
		private int mStartChapter;
		private int mStartVerse;
		private int mEndBook;
		private int mEndChapter;
		private int mEndVerse;
		private int mStartOffset;
		private int mEndOffset;
		private int mTaggedCount;
		/// <summary>
		/// Root of the alias tree; it holds no character of its own and is created on the first
		/// character of the alias list.
		/// </summary>
		private otBibleBookNode mRoot;

		private otMutableString mBookData;

		private static otVerseReferenceParser mInstance = null;

		void IVerseReferenceParser.Parse(string @string, int startIndex, IVerseReferenceParserDelegate @delegate)
		{
			// Adapts the interface call: the plain string becomes an otMutableString and the
			// delegate is wrapped, so insert_reference reports matches instead of rewriting text.
			Parse((otMutableString)@string, startIndex, (otVerseReferenceParserDelegate)(new VerseReferenceParserDelegate(@delegate)));
		}

		private void convHelper()
		{
		}

		public otVerseReferenceParser() :base()
		{
			mRoot = null;

			// One line per book with comma-separated aliases; build_tree numbers books by line
			// starting at 1, so reordering lines changes book numbers. Spaces belong to aliases,
			// so none may follow a comma.
			mBookData = otMutableString.CreateMutableString("gen,ge,gn,genesis\nexo,ex,exod,exodus\nle,leviticus,lev,lv\nnu,num,numbers,nm\nde,deuteronomy,deut,deu,du,dt\njos,josh,joshua\njdg,judges,judg,jgs,jud\nru,ruth,rth\n1 sa,1sa,1samuel,1 samuel,1 sam,1sam,1 kingdoms,i samuel,1-sam,1-sa,1-samuel,first samuel,1 sm,isam\n2 sa,2sa,2samuel,2 samuel,2 sam,2sam,2 kingdoms,ii samuel,2-sam,2-sa,2-samuel,second samuel,2 sm,iisam\n1 ki,1ki,1kings,1 kings,1 kgs,1 kin,i kings,1kings,3 kingdoms,1-kings,1-ki,1-king,first kings,iki\n2 ki,2ki,2kings,2 kings,2 kgs,2 kin,ii kings,2kings,4 kingdoms,2-kings,2-ki,2-king,second kings,iiki\n1 ch,1ch,1chr,1chronicles,1 chronicles,1 chr,1 chron,1chron,i chronicles,1-ch,1-chr,1-chron,1-chronicles,first chronicles,ich\n2 ch,2ch,2chr,2chronicles,2 chronicles,2 chr,2 chron,2chron,ii chronicles,2-ch,2-chr,2-chron,2-chronicles,second chronicles,iich\nezr,ezra\nne,neh,nehemiah\nes,esther,esth,est\njb,job\nps,psalm,psalms,psa,pss\npr,proverbs,pro,prov,prv\nec,ecc,ecclesiastes,eccles,ecclesiastics,eccl\nsong of songs,song of solomon,ss,so\nisaiah,isa,isi\nje,jeremiah,jer\nla,lamentations,lam\nez,ezekiel,ezek,ezk,eze\nda,daniel,dan,dn\nho,hosea,hos,hs\njl,joel,joe\namos,amo\nob,obadiah,obad,obd\njnh,jonah,jon\nmi,micah,mic\nna,nahum,nah\nhab,habakkuk\nzep,zephaniah,zeph\nhag,haggai,hg\nzch,zec,zech,zec,zechariah\nmal,malachi\nmat,matthew,mt,matt\nmar,mark,mk,mr\nlk,luke,lu,luk\njn,john,joh\nac,acts,act\nrm,romans,roman,rom,roms,ro\n1cor,1 co,1co,1corinthians,1 corinthians,1 cor,i cor,i corinthians,1-cor,1-co,1-corinthians,first corinthians\n2cor,2 co,2co,2corinthians,2 corinthians,2 cor,ii cor,ii corinthians,2-cor,2-co,2-corinthians,second corinthians\nga,galatians,gal\nep,ephesians,eph\nphil,philippians,php,philipians,phillipians,phi,phl\ncol,colossians,co\n1 th,1th,1thessalonians,1 thessalonians,1 thess,1 thes,i thessalonians,1-thess,1-th,1-thessalonians,first thessalonians,ith\n2 th,2th,2thessalonians,2 thessalonians,2 thess,2 thes,ii thessalonians,2-thess,2-th,2-thessalonians,second thessalonians,iith\n1 ti,1ti,1timothy,1 timothy,1 tim,i timothy,1-ti,1-tim,1-timothy,first timothy,1 tm,1tim,iti\n2 ti,2ti,2timothy,2 timothy,2 tim,2tim,ii timothy,2-ti,2-tim,2-timothy,second timothy,2 tm,2tim,iiti\nti,titus,tit\nphile,philemon,phlm,philm,pm,philem,phm\nhb,hebrews,heb,he\nja,james,jas,jms,jam\n1 pe,1pe,1peter,1 peter,1 pet,i peter,1-pe,1-pet,1-peter,first peter,1 pt,1pet\n2 pe,2pe,2peter,2 peter,2 pet,ii peter,2-pe,2-pet,2-peter,second peter,2 pt,2pet\n1 jn,1jn,1john,1 john,i john,1-jn,1-john,first john,1jo\n2 jn,2jn,2john,2 john,ii john,2-jn,2-john,second john,2jo\n3 jn,3jn,3john,3 john,iii john,3-jn,3-john,third john,3jo\njde,jude\napoc,revelation,rev,rv,re");
			build_tree(mBookData);

			// -1 marks an unset book, chapter or verse; find_next and insert_reference test verses
			// against -1.
			mStartBook = -1;
			mStartChapter = -1;
			mStartVerse = 1;
			mEndBook = -1;
			mEndChapter = -1;
			mEndVerse = 1;

			mStartOffset = -1;
			mEndOffset = -1;

			in_verse_reference_list = false;
			checking_chapter_list = false;
		}

		public virtual bool IsRefValid(otMutableString _ref)
		{
			// Scans from index 0 and leaves the first match in the fields, so the getters describe
			// it afterwards.
			find_next(_ref, 0);
			return mValid;
		}

		public virtual bool IsRefValid(string _ref)
		{
			otMutableString s = otMutableString.CreateMutableString(_ref);
			find_next(s, 0);
			s = null;
			return mValid;
		}

		protected virtual bool is_valid()
		{
			return mValid;
		}

		public virtual int GetStartBook()
		{
			return mStartBook;
		}

		public virtual int GetStartChapter()
		{
			return mStartChapter;
		}

		public virtual int GetStartVerse()
		{
			return mStartVerse;
		}

		public virtual int GetEndBook()
		{
			return mEndBook;
		}

		public virtual int GetEndChapter()
		{
			return mEndChapter;
		}

		public virtual int GetEndVerse()
		{
			return mEndVerse;
		}

		public virtual int GetStartOffset()
		{
			return mStartOffset;
		}

		public virtual int GetEndOffset()
		{
			return mEndOffset;
		}

		public virtual int GetTaggedCount()
		{
			return mTaggedCount;
		}

		/// <summary>
		/// Returns the child of parent for ch, creating it when absent. An existing node is only
		/// updated when valid is true, so a longer alias passing through the end of a shorter one
		/// never clears it, while a later alias ending at the same node overwrites its book number.
		/// </summary>
		protected virtual otBibleBookNode insert_wchar(otBibleBookNode parent, char ch, bool valid, int book_num)
		{
			if (parent == null)
			{
				return null;
			}

			otBibleBookNode node = parent.GetNode(ch);
			if (node == null)
			{
				node = new otBibleBookNode(ch, valid, true, book_num);
				parent.AddNode(node);
			}
			else
			{
				if (valid)
				{
					node.SetValid(valid);
					node.SetBook(book_num);
				}
			}

			return node;
		}

		/// <summary>
		/// Each character becomes one tree level. The character before a comma, a newline or the
		/// string end marks the end of an alias, so its node gets valid and the current book
		/// number, and parent returns to the root. Example: "gen,ge\nexo" makes g-e-n with n valid
		/// for book 1, then marks that e valid for book 1, then makes e-x-o with o valid for book
		/// 2.
		/// </summary>
		protected virtual void build_tree(otMutableString book_names)
		{
			int len = book_names.Length();
			bool end_node = false;

			otBibleBookNode parent = null;
			int book_count = 1;

			for (int i = 0; i < len; i++)
			{
				// Looks one character ahead, because validity belongs to the last character of an
				// alias.
				if (i + 1 < len)
				{
					char c = book_names.CharAt(i + 1);

					if ((c == ','))
					{
						end_node = true;
					}

					if ((c == '\n'))
					{
						end_node = true;
					}
				}
				else
				{
					end_node = true;
				}

				char ch = book_names.CharAt(i);

				if ((ch != ','))
				{
					// Newlines are not stored; they only advance the book number.
					if ((ch == '\n'))
					{
						book_count++;
					}
					else
					{
						if (mRoot == null)
						{
							mRoot = new otBibleBookNode('\0', false, false, 0);
							parent = mRoot;
						}

						parent = insert_wchar(parent, ch, end_node, book_count);

						if (end_node)
						{
							parent = mRoot;
						}

						end_node = false;
					}
				}
			}
		}

		/// <summary>
		/// True only for the listed book numbers; for these find_next reads the first number as a
		/// verse and defaults the chapter to 1.
		/// </summary>
		protected virtual bool book_has_only_one_chapter(int book)
		{
			switch (book)
			{
				case 31:
				case 57:
				case 63:
				case 64:
				case 65:
				case 73:
				case 80:
				case 81:
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// Accepts the ASCII hyphen, the em dash and several other dash code points.
		/// </summary>
		protected virtual bool is_dash_char(char ch)
		{
			switch (ch)
			{
				case '-':
				case '—':
				case (char)8211:
				case (char)8210:
				case (char)8213:
				case (char)8208:
				case (char)8209:
					return true;
			}

			return false;
		}

		/// <summary>
		/// Decides whether scanning of the number part continues: digits, blanks, dashes, ',', '.',
		/// ';' and ':'. It also records is_punctuation on every call, as a side effect.
		/// </summary>
		protected virtual bool at_valid_char(char ch)
		{
			// One digit after a digit-then-space ends the number part, and the flag clears.
			if (diget_is_not_valid && ch >= '0' && ch <= '9')
			{
				diget_is_not_valid = false;
				return false;
			}

			bool result = ((ch >= '0' && ch <= '9') || ch == ' ' || ch == '\t' || is_dash_char(ch) || ch == ',' || ch == '.' || ch == ';' || ch == ':');

			is_punctuation = (ch == '!' || ch == '.' || ch == ')' || ch == ']' || ch == '?' || ch == '\n' || ch == '"');

			return result;
		}

		protected virtual bool is_alpha(char ch)
		{
			return ((ch >= 'a' && ch <= 'z') || (ch >= 'A' && ch <= 'Z'));
		}

		protected virtual int wchar_to_int(char ch)
		{
			// Digit value by offset from '0': '7' gives ('0' - '7') * -1 = 7. Only called with
			// ASCII digits.
			return ('0' - ch) * -1;
		}

		/// <summary>
		/// Same as the three-argument Parse with no delegate, so matches are rewritten as tags in
		/// the_string.
		/// </summary>
		public virtual void Parse(otMutableString the_string, int start_index)
		{
			Parse(the_string, start_index, (otVerseReferenceParserDelegate)null);
		}

		/// <summary>
		/// mTaggedCount counts the references handled in this call. Each scan resumes at
		/// mEndOffset, which insert_reference has shifted past any inserted tag.
		/// </summary>
		public virtual void Parse(otMutableString the_string, int start_index, otVerseReferenceParserDelegate _delegate)
		{
			mTaggedCount = 0;
			while (find_next(the_string, start_index))
			{
				insert_reference(the_string, start_index, _delegate);
				start_index = mEndOffset;
			}
		}

		protected virtual void insert_reference(otMutableString the_string, int start_index, otVerseReferenceParserDelegate _delegate)
		{
			// A reference without an end, such as a single verse, becomes a range of one verse.
			if (mEndVerse == -1)
			{
				mEndBook = mStartBook;
				mEndChapter = mStartChapter;
				mEndVerse = mStartVerse;
			}

			// Without a delegate the matched text is rewritten in place.
			if (_delegate == null)
			{
				otAutoReleasePool pool = new otAutoReleasePool();
				otVerseRange goodRef = new otVerseRange(mStartBook, mStartChapter, mStartVerse, mEndBook, mEndChapter, mEndVerse, otKJVBibleInfo.GetInstance());

				int start = mStartOffset;
				int end = mEndOffset - 1;

				// Takes the matched text between the stored offsets; punctuation is trimmed before
				// it becomes the original reference and the replacement target.
				otMutableString badRef = the_string.Substring(start, end).ToOTMutableString();

				if (badRef != null)
				{
					badRef.TrimPunctuation();

					goodRef.SetOriginalRef(badRef.ToOTString());
					otMutableString goodRefString = goodRef.AsOTMLTag(true);

					mTaggedCount++;

					long orig_len = goodRefString.Length();

					// replace the content in the remainder of the string..
					the_string.ReplaceOneTime(start_index, badRef.ToPlatformString(), goodRefString.ToPlatformString());

					// Replacing moves later text by the length difference, so mEndOffset is
					// shifted by it; 8 characters replaced by a 40-character tag shift it by 32,
					// and the next scan starts after the tag.
					long diff = (orig_len - badRef.Length());

					goodRef = null;

					mEndOffset += (int)diff;

					pool = null;
				}
			}
			else
			{
				// With a delegate the text is left unchanged and the caller gets the numbers and
				// offsets.
				_delegate.DidFindVerseReference(mStartBook, mStartChapter, mStartVerse, mEndBook, mEndChapter, mEndVerse, mStartOffset, mEndOffset);
				mTaggedCount++;
			}
		}

		/// <summary>
		/// Returns true when a reference is found, with its parts in the fields. A new scan clears
		/// the start verse unless it continues a verse list, so "Gen 1:1, 5" reads 5 as verse 5 of
		/// chapter 1.
		/// </summary>
		protected virtual bool find_next(otMutableString the_string, int start_index)
		{
			if (!in_verse_reference_list || checking_chapter_list)
			{
				mStartVerse = -1;
			}

			mEndVerse = -1;

			int len = the_string.Length();
			otBibleBookNode parent = mRoot;
			int i = start_index;
			bool valid = true;
			bool end_of_string = false;
			int found_dash = -1;
			diget_is_not_valid = false;

			mValid = false;

			while (!mValid && !end_of_string && i < the_string.Length())
			{
				mStartOffset = i;
				char ch = the_string.CharAt(i++);

				// Separators set valid to true: a book name may only start at the string start or
				// right after one of these, so letters inside words never match.
				if (ch == ' ' || is_dash_char(ch) || ch == '\t' || ch == '\n' || ch == '(' || ch == ')' || ch == '[' || ch == ']' || ch == '{' || ch == '}' || ch == '<' || ch == '>' || ch == '/' || ch == '\\' || ch == '"' || ch == '\'' || ch == '@' || ch == '#' || ch == '`' || ch == '~' || ch == ',' || ch == '.' || ch == ';')
				{
					valid = true;
				}
				else
				{
					if (in_verse_reference_list)
					{
						// A digit might begin a numbered book name such as "1 co" rather than
						// continue the list; the tree is probed, and list mode ends if a full
						// alias followed by '.', a blank or a tab is found.
						if (ch >= '0' && ch <= '9')
						{
							in_verse_reference_list = true;

							int tempI = i;
							bool found_valid = false;
							parent = mRoot;

							while (parent != null)
							{
								parent = parent.GetNode(ch);

								if (parent == null)
								{
									break;
								}

								found_valid = parent.IsValid();

								if (i < the_string.Length())
								{
									ch = the_string.CharAt(i);
								}
								else
								{
									ch = '\0';
								}

								i++;

								if (found_valid)
								{
									if (ch == '.' || ch == ' ' || ch == '\t')
									{
										in_verse_reference_list = false;
										break;
									}
								}
							}

							// The probe is undone: position and character are restored so one of
							// the paths below reads them again.
							i = tempI;
							ch = the_string.CharAt(i - 1);
							parent = mRoot;
						}
						else
						{
							in_verse_reference_list = false;
						}
					}

					// Book lookup walks the tree while characters match; a match needs a complete
					// alias followed by a blank, a tab or '.', so "genesisx" fails.
					if (valid && !in_verse_reference_list)
					{
						bool found_end_node = false;

						while (parent != null && (i < the_string.Length()))
						{
							parent = parent.GetNode(ch);

							if (parent == null)
							{
								break;
							}

							found_end_node = parent.IsValid();
							ch = the_string.CharAt(i++);

							if (found_end_node)
							{
								if (ch == ' ' || ch == '\t' || ch == '.')
								{
									// Chapter and verse are unset until the number part is read.
									mStartBook = parent.GetBook();
									mStartChapter = -1;
									mStartVerse = -1;

									mEndBook = parent.GetBook();
									mEndChapter = -1;
									mEndVerse = -1;

									in_verse_reference_list = false;
									checking_chapter_list = false;

									mValid = true;
									break;
								}
							}
						}

						checking_chapter_list = false;
					}

					if (mValid || in_verse_reference_list)
					{
						// Books with several chapters read the first number as a chapter; a list
						// item continuing after a verse reads its numbers as verses.
						bool have_to_check_for_colon = !book_has_only_one_chapter(mStartBook);

						if ((in_verse_reference_list && mStartVerse != -1))
						{
							have_to_check_for_colon = false;
						}

						in_verse_reference_list = false;

						int dlen = 0;
						bool add_to_start_verse = true;

						// Reads the number part; the loop stops at the first other character, or
						// after a comma or semicolon switches on list mode.
						while (at_valid_char(ch) && !in_verse_reference_list)
						{
							if (ch >= '0' && ch <= '9')
							{
								dlen++;

								// Digits build decimal values into the start or end chapter or
								// verse: "1" then "2" gives 1, then 1 * 10 + 2 = 12.
								if (have_to_check_for_colon)
								{
									if (add_to_start_verse)
									{
										if (dlen == 1)
										{
											mStartChapter = wchar_to_int(ch);
										}
										else
										{
											mStartChapter *= 10;
											mStartChapter += wchar_to_int(ch);
										}
									}
									else
									{
										if (dlen == 1)
										{
											mEndChapter = wchar_to_int(ch);
										}
										else
										{
											mEndChapter *= 10;
											mEndChapter += wchar_to_int(ch);
										}
									}
								}
								else
								{
									if (add_to_start_verse)
									{
										if (dlen == 1)
										{
											mStartVerse = wchar_to_int(ch);
										}
										else
										{
											mStartVerse *= 10;
											mStartVerse += wchar_to_int(ch);
										}
									}
									else
									{
										if (dlen == 1)
										{
											mEndVerse = wchar_to_int(ch);
										}
										else
										{
											mEndVerse *= 10;
											mEndVerse += wchar_to_int(ch);
										}
									}
								}
							}
							else
							{
								if (dlen > 0)
								{
									diget_is_not_valid = (ch == ' ');
								}

								dlen = 0;
							}

							// After ':' or '.', following digits are verses. In verse mode a ':'
							// turns the start verse just read into the chapter, and on the end
							// side ':' or '.' does the same for the end verse, so "Gen 1:1-2:3"
							// ends at 2:3.
							if (ch == ':' || ch == '.')
							{
								if (!have_to_check_for_colon)
								{
									if (add_to_start_verse)
									{
										if (ch == ':')
										{
											mStartChapter = mStartVerse;
										}
									}
									else
									{
										if (mEndVerse != -1)
										{
											mEndChapter = mEndVerse;
										}
									}
								}

								have_to_check_for_colon = false;
							}

							// A dash switches digits to the end part, which starts as a copy of
							// the start; found_dash records where to resume if the end turns out
							// invalid.
							if (is_dash_char(ch))
							{
								add_to_start_verse = false;
								mEndChapter = mStartChapter;
								mEndVerse = mStartVerse;

								found_dash = i + 1;
							}

							// Ends this reference and marks a list so the next find_next continues
							// it; checking_chapter_list keeps whether items are chapters.
							if (ch == ',' || ch == ';')
							{
								in_verse_reference_list = true;
								checking_chapter_list = have_to_check_for_colon;
							}

							if (i < the_string.Length())
							{
								ch = the_string.CharAt(i);
							}
							else
							{
								ch = '\0';
							}

							i++;
						}

						// No colon seen, so this is a chapter reference. It starts at verse 1, and
						// a chapter range ends at the last verse of its end chapter, so "Gen 3-4"
						// becomes 3:1 to the end of 4.
						if (have_to_check_for_colon)
						{
							mStartVerse = 1;
							mValid = otKJVBibleInfo.GetInstance().IsValid(mStartBook, mStartChapter, mStartVerse);

							//if we are not valid then don't increment i any longer..
							if (!mValid)
							{
								i--;
							}

							if (!add_to_start_verse)
							{
								mEndVerse = otKJVBibleInfo.GetInstance().NumberOfVersesInChapter(mEndBook, mEndChapter);
								mValid = otKJVBibleInfo.GetInstance().IsValid(mEndBook, mEndChapter, mEndVerse);
							}
						}
						else
						{
							// A single-chapter book given only a verse gets chapter 1.
							if ((book_has_only_one_chapter(mStartBook)) && (mStartChapter == -1))
							{
								mStartChapter = 1;
							}

							mValid = otKJVBibleInfo.GetInstance().IsValid(mStartBook, mStartChapter, mStartVerse);

							if (!add_to_start_verse && mValid)
							{
								// An invalid end drops the range: the position returns to
								// found_dash and the reference shrinks to its start.
								if (!otKJVBibleInfo.GetInstance().IsValid(mEndBook, mEndChapter, mEndVerse))
								{
									// restore the lost position..
									i = found_dash;

									// set up textual position..
									mEndBook = mStartBook;
									mEndChapter = mStartChapter;
									mEndVerse = mStartVerse;
								}
							}
						}
					}

					// A non-blank character outside the tree clears valid, so the rest of that
					// word cannot start a book name.
					if (parent == null && ch != ' ' && ch != '\t')
					{
						valid = false;
					}

					if (parent != mRoot)
					{
						parent = mRoot;
					}

					end_of_string = (i >= len);

					// The end offset keeps the last examined character when it is punctuation, a
					// letter or the string end, and stops before it otherwise.
					if (mValid)
					{
						if (is_punctuation || end_of_string || is_alpha(ch))
						{
							mEndOffset = i;
						}
						else
						{
							mEndOffset = i - 1;
						}
					}
				}
			}

			return mValid;
		}

		/// <summary>
		/// Created on the first call; later calls return the same parser with its parse state.
		/// </summary>
		public static otVerseReferenceParser GetInstance()
		{
			if (mInstance == null)
			{
				mInstance = new otVerseReferenceParser();
			}

			return mInstance;
		}
	}
}
