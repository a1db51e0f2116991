using core;

namespace core.sybeTor.parsingInfo
{
	using otObject = core.talleVia.prideDexs.otObject;
	using otMutableString = core.talleVia.types.otMutableString;



	/// <summary>
	/// SEE Interface for full description  
	/// This is the mounce oblike parsing implementation
	/// </summary>
	class NewMounceParsing : otObject, Parsing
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
		public NewMounceParsing()
		{
			// The document version is stored only for the interface; parse in this class never
			// reads it.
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

		public virtual void setDocumentVersion(int docVersion)
		{
			documentVersion = docVersion;
		}

		/// <summary>
		/// SEE Interface for full description 
		/// This is the mounce parsing implementation
		/// </summary>
		public virtual otMutableString parse(otMutableString toParse, otMutableString englishParsingOut)
		{
			englishParsingOut.Clear();

			int length;

			// Uppercase scheme: the fields follow the part-of-speech letter with no gaps. For
			// example, "NGFS" reads as noun, genitive, feminine, singular.
			switch (toParse.CharAt(0))
			{ // part of speech
				case 'N': // noun
					englishParsingOut.Append("noun, ",-1);
					parseCase(toParse.CharAt(1), englishParsingOut);
					parseGender(toParse.CharAt(2), englishParsingOut);
					parseNumber(toParse.CharAt(3), englishParsingOut);
					break;
				case 'A': // adjective
					englishParsingOut.Append("adjective, ",-1);
					parseCase(toParse.CharAt(1), englishParsingOut);
					parseGender(toParse.CharAt(2), englishParsingOut);
					parseNumber(toParse.CharAt(3), englishParsingOut);

					// The degree letter is optional and comes right after number at index 4.
					if (toParse.Length() > 4)
					{
						parseDegree(toParse.CharAt(4), englishParsingOut);
					}

					break;
				case 'O': // pronoun
					englishParsingOut.Append("pronoun, ",-1);
					parseCase(toParse.CharAt(1), englishParsingOut);
					parseGender(toParse.CharAt(2), englishParsingOut);
					parseNumber(toParse.CharAt(3), englishParsingOut);
					// A person digit is present only on some pronouns, placed after number.
					if (toParse.Length() > 4)
					{
						parsePerson(toParse.CharAt(4), englishParsingOut);
					}

					break;
				case 'S': // crasis
					englishParsingOut.Append("Crasis, ",-1);
					// Case, gender and number are appended only when the code has at least 4
					// characters. A shorter crasis code yields just "Crasis".
					if (toParse.Length() > 3)
					{
						parseCase(toParse.CharAt(1), englishParsingOut);
						parseGender(toParse.CharAt(2), englishParsingOut);
						parseNumber(toParse.CharAt(3), englishParsingOut);
					}
					break;
				case 'V': // verb
					englishParsingOut.Append("verb, ",-1);

					switch (toParse.CharAt(1))
					{
						case 'A': // aorist
							englishParsingOut.Append("aorist, ",-1);
							break;
						case 'F': // future
							englishParsingOut.Append("future, ",-1);
							break;
						case 'I': // imperfect
							englishParsingOut.Append("imperfect, ",-1);
							break;
						case 'P': // present
							englishParsingOut.Append("present, ",-1);
							break;
						case 'R': // perfect
							englishParsingOut.Append("perfect, ",-1);
							break;
						case 'L': // pluperfect
							englishParsingOut.Append("pluperfect, ",-1);
							break;
						default:
							englishParsingOut.Append("interpretation unknown",-1);
							break;
					}

					switch (toParse.CharAt(2))
					{
						case 'A':
							englishParsingOut.Append("active, ",-1);
							break;
						case 'M':
							englishParsingOut.Append("middle, ",-1);
							break;
						case 'P':
							englishParsingOut.Append("passive, ",-1);
							break;
						default:
							englishParsingOut.Append("interpretation unknown",-1);
							break;
					}

					// When this is false, person and number are not read. Participles already took
					// indices 4 to 6, and infinitives have none.
					bool didFinishVerb = true; // a participle will have 2 more chars

					switch (toParse.CharAt(3))
					{
						case 'I': // indicative
							englishParsingOut.Append("indicative, ",-1);
							break;
						case 'P': // participle
							englishParsingOut.Append("participle, ",-1);
							parseCase(toParse.CharAt(4), englishParsingOut);
							parseGender(toParse.CharAt(5), englishParsingOut);
							parseNumber(toParse.CharAt(6), englishParsingOut);
							didFinishVerb = false; // we have handled whole the rest of the verb
							break;
						case 'M': // imperative
							englishParsingOut.Append("imperative, ",-1);
							break;
						case 'N': // infinitive
							englishParsingOut.Append("infinitive, ",-1);
							didFinishVerb = false; // we have handled whole the rest of the verb
							break;
						case 'S': // subjunctive
							englishParsingOut.Append("subjunctive, ",-1);
							break;
						case 'O': // optative
							englishParsingOut.Append("optative, ",-1);
							break;
						default:
							englishParsingOut.Append("interpretation unknown",-1);
							didFinishVerb = false; // not sure what to do
							break;
					}

					if (didFinishVerb)
					{
						// Finite verbs put person at index 4 and number at index 5, for example
						// "VPAI3S".
						parsePerson(toParse.CharAt(4), englishParsingOut);
						parseNumber(toParse.CharAt(5), englishParsingOut);
					}
					break;
				case 'C': // conjunction
					englishParsingOut.Append("conjunction, ",-1);
					break;
				case 'I': // interjection
					englishParsingOut.Append("interjection",-1);
					break;
				case 'M': // article
					englishParsingOut.Append("article, ",-1);
					parseCase(toParse.CharAt(1), englishParsingOut);
					parseGender(toParse.CharAt(2), englishParsingOut);
					parseNumber(toParse.CharAt(3), englishParsingOut);
					break;
				case 'D': // adverb
					englishParsingOut.Append("adverb, ",-1);
					if (toParse.Length() > 1)
					{ // first sub code
						parseDegree(toParse.CharAt(1), englishParsingOut);
					}
					break;
				case 'P': // preposition
					englishParsingOut.Append("preposition, ",-1);
					switch (toParse.CharAt(1))
					{
						case 'N':
							englishParsingOut.Append("governing a nominative",-1);
							break;
						case 'G':
							englishParsingOut.Append("governing a genitive",-1);
							break;
						case 'D':
							englishParsingOut.Append("governing a dative",-1);
							break;
						case 'A':
							englishParsingOut.Append("governing an accusative",-1);
							break;
						default:
							englishParsingOut.Append("interpretation unknown",-1);
							break;
					}

					break;
				case 'Q': // particle
					englishParsingOut.Append("particle",-1);
					break;
				default:
					englishParsingOut.Append("interpretation unknown",-1);
					break;
			}

			// delete the last two characters
			length = englishParsingOut.Length();
			// Removes the trailing ", " left by the last field appended. Output shorter than 2
			// characters would make CharAt read a negative index.
			if (englishParsingOut.CharAt(length - 2) == ',' && englishParsingOut.CharAt(length - 1) == ' ')
			{
				englishParsingOut.SetToSubstring(0, englishParsingOut.Length() - 2);
			}
			return englishParsingOut;
		}

		/// <summary>
		/// Private helper method for parsing cases and appending them to the parsing out
		/// </summary>
		/// <param name="caseChar"> the case char     </param>
		/// <param name="englishParsingOut"> OutParam </param>
		private void parseCase(char caseChar, otMutableString englishParsingOut)
		{
			switch (caseChar)
			{
				case 'N': // nominative
					englishParsingOut.Append("nominative, ",-1);
					break;
				case 'G': // genitive
					englishParsingOut.Append("genitive, ",-1);
					break;
				case 'D': // dative
					englishParsingOut.Append("dative, ",-1);
					break;
				case 'A': // accusative
					englishParsingOut.Append("accusative, ",-1);
					break;
				case 'V': // vocative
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
			switch (gender)
			{
				case 'M':
					englishParsingOut.Append("masculine, ",-1);
					break;
				case 'F':
					englishParsingOut.Append("feminine, ",-1);
					break;
				case 'N':
					englishParsingOut.Append("neuter, ",-1);
					break;
				// '-' marks a code with no gender, such as a first or second person pronoun. It
				// appends nothing, so no empty field is left in the output.
				case '-': // no gender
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
			switch (number)
			{
				case 'P':
					englishParsingOut.Append("plural, ",-1);
					break;
				case 'S':
					englishParsingOut.Append("singular, ",-1);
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
			switch (person)
			{
				case '1':
					englishParsingOut.Append("first person, ",-1);
					break;
				case '2':
					englishParsingOut.Append("second person, ",-1);
					break;
				case '3':
					englishParsingOut.Append("third person, ",-1);
					break;
				default:
					englishParsingOut.Append("interpretation unknown",-1);
					break;
			}
		}

		/// <summary>
		/// parse out the degree in Mounce code
		/// </summary>
		/// <param name="degree">            int Mounce's var </param>
		/// <param name="englishParsingOut"> out param </param>
		private void parseDegree(char degree, otMutableString englishParsingOut)
		{
			// 'M' marks comparative and 'S' superlative. Neither appends a separator, because
			// degree is always the last field.
			switch (degree)
			{
				case 'M':
					englishParsingOut.Append("comparative",-1);
					break;
				case 'S':
					englishParsingOut.Append("superlative",-1);
					break;
				default:
					englishParsingOut.Append("interpretation unknown",-1);
					break;
			}
		}

	} // newMounceParsing
}
