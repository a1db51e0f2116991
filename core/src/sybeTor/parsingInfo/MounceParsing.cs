/*
 * Turns a compact lowercase morphology code into an English description with comma-separated
 * parts, written into a caller-supplied buffer that parse also returns. parse clears the buffer
 * and, for documentVersion 1 or lower, first rewrites the code in place, so the caller's toParse
 * is changed. It then dispatches on the first character to a part of speech and reads later
 * characters at fixed positions. The parseCase, parseGender, parseNumber and parsePerson helpers
 * each append one word followed by ", ", and parse trims a final ", " at the end. documentVersion
 * is the only state; parse reads it, and the constructor and setter write it.
 */
using core;

namespace core.sybeTor.parsingInfo
{
	using otObject = core.talleVia.prideDexs.otObject;
	using otMutableString = core.talleVia.types.otMutableString;



	/// <summary>
	/// SEE Interface for full description  
	/// This is the mounce oblike parsing implementation
	/// </summary>
	class MounceParsing : otObject, Parsing
	{
		/// <summary>
		/// Lexicon Entries each contain a textual parsing.  This key indicates whether the
		/// parsing is a traditional morphological parsing (documentVersion = 1) or a more human-readable
		/// parsing (documentVersion = 2). 
		/// </summary>
		private int documentVersion;

		private void convHelper()
		{
		}

		/// <summary>
		/// default cxtor
		/// </summary>
		public MounceParsing()
		{
			// Starting at 1 means the version-1 pre-pass in parse runs until setDocumentVersion is
			// called with a value above 1.
			documentVersion = 1;
		}

		/// <summary>
		/// SEE Interface for full description
		/// </summary>
		/// <returns> documentVersion is Lexicon Entries each contain a textual parsing.  This
		/// object indicates whether the parsing is a traditional morphological parsing (documentVersion = 1)
		/// or a more human-readable parsing (documentVersion = 2).  </returns>
		public virtual int getDocumentVersion()
		{
			return documentVersion;
		}

		/// <summary>
		/// The value is stored without checks; any value of 1 or less, including 0 and negatives,
		/// selects the version-1 handling in parse.
		/// </summary>
		public virtual void setDocumentVersion(int documentVersion)
		{
			this.documentVersion = documentVersion;
		}

		/// <summary>
		/// SEE Interface for full description 
		/// This is the mounce parsing implementation
		/// </summary>
		public virtual otMutableString parse(otMutableString toParse, otMutableString englishParsingOut)
		{
			// The buffer is cleared first, so text left from an earlier call on the same buffer is
			// not carried into this result.
			englishParsingOut.Clear();

			// Substantive adjectives have their case one position earlier.
			short adjectivalOffset; // 2 = substantive, 3 otherwise

			int length;

			// This pre-pass edits toParse in place before dispatch, and the caller sees the
			// changed code after the call.
			if (this.documentVersion <= 1)
			{
				switch (toParse.CharAt(0))
				{
					// In this format a leading 'p' becomes 'o' and is parsed as a preposition. So
					// the pronoun branch below is reached only when documentVersion is above 1.
					case 'p':
						toParse.ReplaceCharAt('o', 0);
						break;
					// A leading 's' adds "substantive, " to the output. The code is then cut to
					// begin after the 's', so the next letter is dispatched as the part of speech.
					case 's':
						englishParsingOut.Append("substantive, ",-1);
						toParse.SetToSubstring(1, toParse.Length() - 1);
						break;
				}
			}

			// Each branch reads its fields at fixed indexes without checking length, except where
			// a Length() test is shown, so the code must be long enough for the branch it selects.
			switch (toParse.CharAt(0))
			{ // part of speech
				case 'n': // noun
					englishParsingOut.Append("noun, ",-1);
					// A 'p' at index 1 moves case, gender and number one place right. For example,
					// "n-nms" gives "noun, nominative, masculine, singular", and "np-nms" gives
					// "noun, proper, nominative, masculine, singular".
					if (toParse.CharAt(1) == 'p')
					{
						englishParsingOut.Append("proper, ",-1);
						parseCase(toParse.CharAt(3), englishParsingOut);
						parseGender(toParse.CharAt(4), englishParsingOut);
						parseNumber(toParse.CharAt(5), englishParsingOut);
					}
					else
					{
						parseCase(toParse.CharAt(2), englishParsingOut);
						parseGender(toParse.CharAt(3), englishParsingOut);
						parseNumber(toParse.CharAt(4), englishParsingOut);
					}
					break;
				case 'a': // adjective
					englishParsingOut.Append("adjective, ",-1);
					// The fields start at index 3 unless index 1 is '%'. For example, "ao-nms"
					// reads case, gender and number from indexes 3 to 5, and "a%nms" reads them
					// from indexes 2 to 4.
					adjectivalOffset = 3;
					switch (toParse.CharAt(1))
					{
						case '%': // substantive
							adjectivalOffset = 2;
							break;
						case 'p': // proper
							englishParsingOut.Append("proper, ",-1);
							break;
						case 'v': // verbal
							englishParsingOut.Append("verbal, ",-1);
							break;
						case 'o': // ordinal
							englishParsingOut.Append("ordinal, ",-1);
							break;
						case 'c': // cardinal
							englishParsingOut.Append("cardinal, ",-1);
							break;
						case 'n': // numeral
							englishParsingOut.Append("numeral, ",-1);
							break;
						case 'x': // indefinite
							englishParsingOut.Append("indefinite, ",-1);
							break;
						case 'd': // demonstrative
							englishParsingOut.Append("demonstrative, ",-1);
							break;
						case 's': // possessive
							englishParsingOut.Append("possessive, ",-1);
							break;
						default:
							englishParsingOut.Append("interpretation unknown",-1);
							break;
					}
					parseCase(toParse.CharAt(adjectivalOffset),
							englishParsingOut);
					parseGender(toParse.CharAt(adjectivalOffset + 1),
							englishParsingOut);
					parseNumber(toParse.CharAt(adjectivalOffset + 2),
							englishParsingOut);
					length = toParse.Length();
					// The degree letter sits one place after the number letter, at
					// adjectivalOffset + 4. It is read only when the code reaches past that index,
					// so "ao-nms" has no degree part.
					if (length > adjectivalOffset + 4)
					{
						switch (toParse.CharAt(adjectivalOffset + 4))
						{
							case 'c':
								englishParsingOut.Append("comparative",-1);
								break;
							case 's':
								englishParsingOut.Append("superlative",-1);
								break;
							default:
								englishParsingOut.Append("interpretation unknown",-1);
								break;
						}
					}
					break;
				case 'p': // pronoun
					englishParsingOut.Append("pronoun, ",-1);
					// This switch has no default, so a subtype letter that is not listed leaves
					// just "pronoun", and the trailing comma is trimmed at the end.
					switch (toParse.CharAt(1))
					{
						case 'd': // demonstrative
							englishParsingOut.Append("demonstrative, ",-1);
							parseCase(toParse.CharAt(3), englishParsingOut);
							parseGender(toParse.CharAt(4), englishParsingOut);
							parseNumber(toParse.CharAt(5), englishParsingOut);
							break;
						case 'i': // interrogative
							englishParsingOut.Append("interrogative, ",-1);
							parseCase(toParse.CharAt(3), englishParsingOut);
							parseGender(toParse.CharAt(4), englishParsingOut);
							parseNumber(toParse.CharAt(5), englishParsingOut);
							break;
						case 'x': // indefinite
							englishParsingOut.Append("indefinite, ",-1);
							parseCase(toParse.CharAt(3), englishParsingOut);
							parseGender(toParse.CharAt(4), englishParsingOut);
							parseNumber(toParse.CharAt(5), englishParsingOut);
							break;
						case 'r': // relative
							englishParsingOut.Append("relative, ",-1);
							// The indefinite-relative marker 'i' at index 2 moves case, gender and
							// number to indexes 4 to 6. Otherwise they are read from indexes 3 to
							// 5.
							if (toParse.CharAt(2) == 'i')
							{ // indefinite
								englishParsingOut.Append("indefinite, ",-1);
								parseCase(toParse.CharAt(4), englishParsingOut);
								parseGender(toParse.CharAt(5), englishParsingOut);
								parseNumber(toParse.CharAt(6), englishParsingOut);
							}
							else
							{
								parseCase(toParse.CharAt(3), englishParsingOut);
								parseGender(toParse.CharAt(4), englishParsingOut);
								parseNumber(toParse.CharAt(5), englishParsingOut);
							}
							break;
						case 'p': // personal
							englishParsingOut.Append("personal, ",-1);
							// An 'i' at index 2 marks the intensive form, with case, gender and
							// number at indexes 4 to 6. Otherwise the person is at 3 and the case
							// is at 4.
							if (toParse.CharAt(2) == 'i')
							{ // intensive
								englishParsingOut.Append("intensive, ",-1);
								parseCase(toParse.CharAt(4), englishParsingOut);
								parseGender(toParse.CharAt(5), englishParsingOut);
								parseNumber(toParse.CharAt(6), englishParsingOut);
							}
							else
							{
								parsePerson(toParse.CharAt(3), englishParsingOut);
								parseCase(toParse.CharAt(4), englishParsingOut);
								// Code length decides the layout: with 7 or more characters,
								// gender and number are at 5 and 6; with fewer, only number is
								// read, at 5.
								if (toParse.Length() >= 7)
								{
									parseGender(toParse.CharAt(5), englishParsingOut);
									parseNumber(toParse.CharAt(6), englishParsingOut);
								}
								else
								{
									parseNumber(toParse.CharAt(5), englishParsingOut);
								}
							}
							break;
						case 'f': // reflexive
							englishParsingOut.Append("reflexive, ",-1);
							// Reflexive codes always carry person, case, gender and number at
							// indexes 3 to 6.
							parsePerson(toParse.CharAt(3), englishParsingOut);
							parseCase(toParse.CharAt(4), englishParsingOut);
							parseGender(toParse.CharAt(5), englishParsingOut);
							parseNumber(toParse.CharAt(6), englishParsingOut);
							break;
						case 'c': // reciporcal
							englishParsingOut.Append("reciprocal, ",-1);
							parseCase(toParse.CharAt(3), englishParsingOut);
							parseGender(toParse.CharAt(4), englishParsingOut);
							parseNumber(toParse.CharAt(5), englishParsingOut);
							break;
						case 'k': // correlative
							englishParsingOut.Append("correlative, ",-1);
							parseCase(toParse.CharAt(3), englishParsingOut);
							parseGender(toParse.CharAt(4), englishParsingOut);
							parseNumber(toParse.CharAt(5), englishParsingOut);
							break;
					}
					break;
				case 'v': // verb
					englishParsingOut.Append("verb, ",-1);

					int verbalIndex;
					// verbalIndex walks through the verb code. Tense is at 2, voice at 3 and mood
					// at 4, and the mood branch decides where the optional second-tense marker is
					// checked.
					verbalIndex = 2;

					switch (toParse.CharAt(verbalIndex))
					{
						case 'a': // aorist
							englishParsingOut.Append("aorist, ",-1);
							break;
						case 'f': // future
							englishParsingOut.Append("future, ",-1);
							break;
						case 'i': // imperfect
							englishParsingOut.Append("imperfect, ",-1);
							break;
						case 'p': // present
							englishParsingOut.Append("present, ",-1);
							break;
						case 'r': // perfect
							englishParsingOut.Append("perfect, ",-1);
							break;
						case 'l': // pluperfect
							englishParsingOut.Append("pluperfect, ",-1);
							break;
						case 'z': // future perfect
							englishParsingOut.Append("future perfect, ",-1);
							break;
						default:
							englishParsingOut.Append("interpretation unknown",-1);
							break;
					}
					verbalIndex++; // verbalIndex = 3

					switch (toParse.CharAt(verbalIndex))
					{
						case 'a':
							englishParsingOut.Append("active, ",-1);
							break;
						case 'm':
							englishParsingOut.Append("middle, ",-1);
							break;
						case 'p':
							englishParsingOut.Append("passive, ",-1);
							break;
						case 'x':
							englishParsingOut.Append("no voice, ",-1);
							break;
						default:
							englishParsingOut.Append("interpretation unknown",-1);
							break;
					}
					verbalIndex++; // verbalIndex = 4

					// didFinishVerb stays true only for moods that still need person and number.
					// Participle, infinitive and unknown moods clear it and set verbalIndex
					// themselves.
					bool didFinishVerb = true; // a participle will have 2 more chars

					switch (toParse.CharAt(verbalIndex))
					{
						case 'i': // indicative
							englishParsingOut.Append("indicative, ",-1);
							break;
						case 'p': // participle
							englishParsingOut.Append("participle, ",-1);
							// The participle skips one character after the mood letter, so case,
							// gender and number are at indexes 6, 7 and 8. Adding 6 leaves
							// verbalIndex at 10 for the marker check.
							parseCase(toParse.CharAt(verbalIndex + 2), englishParsingOut);
							parseGender(toParse.CharAt(verbalIndex + 3), englishParsingOut);
							parseNumber(toParse.CharAt(verbalIndex + 4), englishParsingOut);
							verbalIndex += 6;
							didFinishVerb = false; // we have handled whole the rest of the verb
							break;
						case 'm': // imperative
							englishParsingOut.Append("imperative, ",-1);
							break;
						case 'n': // infinitive
							englishParsingOut.Append("infinitive, ",-1);
							// Infinitives have no person or number, and verbalIndex becomes 6 for
							// the marker check.
							verbalIndex += 2;
							didFinishVerb = false; // we have handled whole the rest of the verb
							break;
						case 's': // subjunctive
							englishParsingOut.Append("subjunctive, ",-1);
							break;
						case 'o': // optative
							englishParsingOut.Append("optative, ",-1);
							break;
						default:
							englishParsingOut.Append("interpretation unknown",-1);
							// For an unknown mood, verbalIndex is moved to 6 as for an infinitive,
							// and no person or number is read.
							verbalIndex += 2;
							didFinishVerb = false; // not sure what to do
							break;
					}
					if (didFinishVerb)
					{
						// Person and number are at mood + 2 and mood + 3, which are indexes 6 and
						// 7. Adding 5 puts verbalIndex at 9.
						parsePerson(toParse.CharAt(verbalIndex + 2), englishParsingOut);
						parseNumber(toParse.CharAt(verbalIndex + 3), englishParsingOut);
						verbalIndex += 5;
					}
					// For example, "v-aai-3s-2" has '2' at index 9 and gives "verb, aorist,
					// active, indicative, third, singular, second (of tense)". A shorter code, or
					// any other character there, adds nothing.
					if (toParse.Length() > verbalIndex)
					{
						if (toParse.CharAt(verbalIndex) == '2')
						{
							englishParsingOut.Append("second (of tense)",-1);
							verbalIndex++;
						}
					}
					break;
				case 'c': // conjunction
					englishParsingOut.Append("conjunction, ",-1);
					// Only 'c' or 's' at index 1 is recognised. The finer subtype is at index 3
					// and is read only when the code has more than 3 characters.
					if (toParse.CharAt(1) == 'c')
					{ // coordinating
						englishParsingOut.Append("coordinating, ",-1);
						// The length check is here because database didn't always
						// have this additional subclassification code
						if (toParse.Length() > 3)
						{ // it does
							switch (toParse.CharAt(3))
							{
								case 'f': // continuative
									englishParsingOut.Append("continuative",-1);
									break;
								case 'c': // correlative
									englishParsingOut.Append("correlative",-1);
									break;
								case 'd': // disjunctive
									englishParsingOut.Append("disjunctive",-1);
									break;
								case 'w': // interrogative
									englishParsingOut.Append("interrogative",-1);
									break;
								case 'a': // copulative
									englishParsingOut.Append("copulative",-1);
									break;
								case 'i': // inferential
									englishParsingOut.Append("inferential",-1);
									break;
								case 'x': // explanatory
									englishParsingOut.Append("explanatory",-1);
									break;
								case 'v': // adversative
									englishParsingOut.Append("adversative",-1);
									break;
								case 'g': // imperatival
									englishParsingOut.Append("imperatival",-1);
									break;
								default:
									englishParsingOut.Append("interpretation unknown",-1);
									break;
							}
						}
					}
					else if (toParse.CharAt(1) == 's')
					{ // subordinating
						englishParsingOut.Append("subordinating, ",-1);
						// Same length guard as for coordinating conjunctions: "cs" or "cs-" ends
						// with "subordinating".
						if (toParse.Length() > 3)
						{ // it does
							switch (toParse.CharAt(3))
							{
								case 'b': // causal
									englishParsingOut.Append("causal",-1);
									break;
								case 's': // conditional
									englishParsingOut.Append("conditional",-1);
									break;
								case 'l': // locational
									englishParsingOut.Append("locational",-1);
									break;
								case 'e': // equative
									englishParsingOut.Append("equative",-1);
									break;
								case 'p': // comparative
									englishParsingOut.Append("comparative",-1);
									break;
								case 'n': // resultative
									englishParsingOut.Append("resultative",-1);
									break;
								case 'q': // concessive
									englishParsingOut.Append("concessive",-1);
									break;
								case 't': // temporal
									englishParsingOut.Append("temporal",-1);
									break;
								case 'r': // recitative
									englishParsingOut.Append("recitative",-1);
									break;
								case 'u': // purposive
									englishParsingOut.Append("purposive",-1);
									break;
								default:
									englishParsingOut.Append("interpretation unknown",-1);
									break;
							}
						}
					}
					else
					{
						englishParsingOut.Append("interpretation unknown",-1);
					}
					break;
				case 'i': // interjection
					englishParsingOut.Append("interjection",-1);
					break;
				case 'r': // article
					englishParsingOut.Append("article, ",-1);
					parseCase(toParse.CharAt(2), englishParsingOut);
					parseGender(toParse.CharAt(3), englishParsingOut);
					parseNumber(toParse.CharAt(4), englishParsingOut);
					break;
				case 'd': // adverb
					englishParsingOut.Append("adverb, ",-1);
					int adverbialOffset;
					// As for adjectives, '%' at index 1 moves the degree letter from index 3 to
					// index 2.
					adverbialOffset = 3;
					// A bare "d" gives just "adverb". The subtype and degree are read only when
					// more characters exist.
					if (toParse.Length() > 1)
					{ // first sub code
						switch (toParse.CharAt(1))
						{
							case '%': // substantive (v1)
								adverbialOffset = 2;
								break;
							case 'p': // proper
								englishParsingOut.Append("proper, ",-1);
								break;
							case 't': // temporal
								englishParsingOut.Append("temporal, ",-1);
								break;
							case 'l': // place
								englishParsingOut.Append("place, ",-1);
								break;
							case 'f': // frequency
								englishParsingOut.Append("frequency, ",-1);
								break;
							case 'n': // sequence
								englishParsingOut.Append("sequence, ",-1);
								break;
							case 'd': // demonstration
								englishParsingOut.Append("demonstration, ",-1);
								break;
							case 'i': // intensity
								englishParsingOut.Append("intensity, ",-1);
								break;
							case 's': // similarity
								englishParsingOut.Append("similarity, ",-1);
								break;
							default:
								englishParsingOut.Append("interpretation unknown",-1);
								break;
						}
						// When a character exists at adverbialOffset, anything other than 'c' or
						// 's' there gives "interpretation unknown" instead of being ignored.
						if (toParse.Length() > adverbialOffset)
						{
							if (toParse.CharAt(adverbialOffset) == 'c')
							{ // comparative
								englishParsingOut.Append("comparative",-1);
							}
							else if (toParse.CharAt(adverbialOffset) == 's')
							{ // superlative
								englishParsingOut.Append("superlative",-1);
							}
							else
							{
								englishParsingOut.Append("interpretation unknown",-1);
							}
						}
					}
					break;
				case 'o': // preposition
					englishParsingOut.Append("preposition, ",-1);
					// '%' at index 1 means the governed case letter is at index 2. Any other
					// character there marks an improper preposition, whose case letter is at index
					// 3 and must be 'd' or 'g'.
					if (toParse.CharAt(1) == '%')
					{ // governs a certain case
						switch (toParse.CharAt(2))
						{
							case 'n':
								englishParsingOut.Append("governing a nominative",-1);
								break;
							case 'g':
								englishParsingOut.Append("governing a genitive",-1);
								break;
							case 'd':
								englishParsingOut.Append("governing a dative",-1);
								break;
							case 'a':
								englishParsingOut.Append("governing an accusative",-1);
								break;
							case 'x':
								englishParsingOut.Append("governing no case",-1);
								break;
							default:
								englishParsingOut.Append("interpretation unknown",-1);
								break;
						}
					}
					else
					{ // improper
						englishParsingOut.Append("improper, ",-1);
						switch (toParse.CharAt(3))
						{
							case 'd':
								englishParsingOut.Append("governing a dative",-1);
								break;
							case 'g':
								englishParsingOut.Append("governing a genitive",-1);
								break;
							default:
								englishParsingOut.Append("interpretation unknown",-1);
								break;
						}
					}
					break;
				case 'q': // particle
					englishParsingOut.Append("particle, ",-1);
					// The subtype letter is read from index 2 only when the code is long enough to
					// hold it.
					if (toParse.Length() > 2)
					{
						switch (toParse.CharAt(2))
						{
							case 'n':
								englishParsingOut.Append("negative",-1);
								break;
							case 'i':
								englishParsingOut.Append("interrogative",-1);
								break;
							case 'q':
								englishParsingOut.Append("indefinite",-1);
								break;
							case 'h':
								englishParsingOut.Append("Hebrew word transliterated",-1);
								break;
							case 'a':
								englishParsingOut.Append("Aramaic word transliterated",-1);
								break;
							case 'l':
								englishParsingOut.Append("alternating",-1);
								break;
							case 'm': // empHatic
								englishParsingOut.Append("emphatic",-1);
								break;
							case 'd':
								englishParsingOut.Append("disjunctive",-1);
								break;
							case 'c':
								englishParsingOut.Append("comparative",-1);
								break;
							case 'u':
								englishParsingOut.Append("hypothetical",-1);
								break;
							case 'g':
								englishParsingOut.Append("contingent",-1);
								break;
							default:
								englishParsingOut.Append("interpretation unknown",-1);
								break;
						}
					}
					break;
				default:
					englishParsingOut.Append("interpretation unknown",-1);
					break;
			}

			// delete the last two characters
			length = englishParsingOut.Length();
			// Every branch appends at least one word before this point, so the buffer has two or
			// more characters to inspect. Results ending in a word without a comma, such as
			// "superlative" or "interpretation unknown", are left as they are.
			if (englishParsingOut.CharAt(length - 2) == ',' && englishParsingOut.CharAt(length - 1) == ' ')
			{
				englishParsingOut.SetToSubstring(0, englishParsingOut.Length() - 2);
			}
			// The return value is the same buffer object that was passed in, so callers may use
			// either one.
			return englishParsingOut;
		}

		/// <summary>
		/// Private helper method for parsing cases and appending them to the parsing out
		/// </summary>
		/// <param name="caseChar"> the case char     </param>
		/// <param name="englishParsingOut"> OutParam </param>
		private void parseCase(char caseChar, otMutableString englishParsingOut)
		{
			// Each recognised letter appends its name plus ", " for parse to trim later. Any other
			// letter appends "interpretation unknown" with no separator, so a following part is
			// joined to it without a comma.
			switch (caseChar)
			{
				case 'n': // nominative
					englishParsingOut.Append("nominative, ",-1);
					break;
				case 'g': // genitive
					englishParsingOut.Append("genitive, ",-1);
					break;
				case 'd': // dative
					englishParsingOut.Append("dative, ",-1);
					break;
				case 'a': // accusative
					englishParsingOut.Append("accusative, ",-1);
					break;
				case 'v': // vocative
					englishParsingOut.Append("vocative, ",-1);
					break;
				default:
					englishParsingOut.Append("interpretation unknown",-1);
					break;
			}
		}

		/// <summary>
		/// re-used gender code for all kinds of parts of speech
		/// </summary>
		/// <param name="gender"> as found in the Mounce parsing </param>
		/// <param name="englishParsingOut"> outParam </param>
		private void parseGender(char gender, otMutableString englishParsingOut)
		{
			// Only 'm', 'f' and 'n' are recognised. Like the other helpers, it appends ", " after
			// a known value and no separator after "interpretation unknown".
			switch (gender)
			{
				case 'm':
					englishParsingOut.Append("masculine, ",-1);
					break;
				case 'f':
					englishParsingOut.Append("feminine, ",-1);
					break;
				case 'n':
					englishParsingOut.Append("neuter, ",-1);
					break;
				default:
					englishParsingOut.Append("interpretation unknown",-1);
					break;
			}
		}

		/// <summary>
		/// parse out the var number in Mounce parsing
		/// </summary>
		/// <param name="number">            in Mounce </param>
		/// <param name="englishParsingOut"> outParam </param>
		private void parseNumber(char number, otMutableString englishParsingOut)
		{
			// Besides singular and plural, 'd' is accepted and gives "dual".
			switch (number)
			{
				case 's':
					englishParsingOut.Append("singular, ",-1);
					break;
				case 'd':
					englishParsingOut.Append("dual, ",-1);
					break;
				case 'p':
					englishParsingOut.Append("plural, ",-1);
					break;
				default:
					englishParsingOut.Append("interpretation unknown",-1);
					break;
			}
		}

		/// <summary>
		/// parse out the person char in Mounce code
		/// </summary>
		/// <param name="person">            in Mounce code </param>
		/// <param name="englishParsingOut"> out param </param>
		private void parsePerson(char person, otMutableString englishParsingOut)
		{
			// Digits '1' to '3' give the bare ordinal, such as "third", with no following
			// "person".
			switch (person)
			{
				case '1':
					englishParsingOut.Append("first, ",-1);
					break;
				case '2':
					englishParsingOut.Append("second, ",-1);
					break;
				case '3':
					englishParsingOut.Append("third, ",-1);
					break;
				default:
					englishParsingOut.Append("interpretation unknown",-1);
					break;
			}
		}

	} // MounceParsing
}
