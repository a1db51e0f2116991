/*
 * Turns a comma-separated string of grammar codes into one string of navigation-link markup, and
 * can also spell out single-letter case, gender, number and person codes in English. The parse
 * method reads and strips a three-character prefix, which picks one of two lookup tables. It then
 * cuts codes off the front of its input one at a time, strips an optional "MULTIPLY" suffix, and
 * swaps any known code for fixed markup. It adds an irregular marker where the suffix was present
 * and appends each piece to the caller's output buffer, with "; " between pieces. Both buffers
 * belong to the caller and are changed in place; the object's only field is a version number,
 * which parse does not read. The four private helpers each append one English word, and parse
 * removes a single ", " if its final output ends with one.
 */
using System;
using core.talleVia.types;

namespace core.sybeTor.parsingInfo
{
	/// <description>
	/// Parser which gets englishParsing by codes in cwsb.
	/// </description>

	internal class CWSBParsing : talleVia.prideDexs.otObject, core.sybeTor.parsingInfo.Parsing
	{
		/// <summary>
		/// Version number of the parsing format this object reports. The constructor sets it to 1,
		/// and callers may overwrite it through the setter.
		/// </summary>
		private int documentVersion;
		
		private void convHelper()
		{
		}

		/// <summary>
		/// Runs the base constructor before the version is set. Nothing else needs setting up here,
		/// because parse keeps everything it needs in its arguments and locals.
		/// </summary>
		public CWSBParsing() : base()
		{
			documentVersion = 1;
		}

		/// <summary>
		/// Virtual, so a subclass can override what version is reported. In this class it returns
		/// whatever the constructor or the latest setDocumentVersion call stored, with no other
		/// bookkeeping.
		/// </summary>
		public virtual int getDocumentVersion()
		{
			return documentVersion;
		}

		/// <summary>
		/// Stores any int exactly as given, including zero or negative numbers, with no range
		/// check.
		/// </summary>
		public virtual void  setDocumentVersion(int documentVersion)
		{
			// The parameter has the same name as the field, so "this." is what reaches the field.
			// Without it the parameter would be assigned to itself and the stored version would
			// stay unchanged.
			this.documentVersion = documentVersion;
		}

		/// <summary>
		/// Turns a comma-separated list of grammar codes into one string of link markup, with the
		/// pieces joined by "; ". It consumes toParse: the prefix and each code are cut off as they
		/// are read, so toParse is always empty on return. englishParsingOut is cleared first,
		/// filled, and also returned.
		/// </summary>
		public virtual talleVia.types.otMutableString parse(talleVia.types.otMutableString toParse, talleVia.types.otMutableString englishParsingOut)
		{
			
			// Every later write to englishParsingOut is an append, so this clear is what keeps
			// text from an earlier call on the same buffer out of this result. Because the buffer
			// is cleared rather than replaced, a caller that reuses one buffer across calls sees
			// only the latest result in it.
			englishParsingOut.Clear();
			// Set once from the prefix and never changed afterwards, so every code in one call is
			// looked up in the same table. A single input string cannot mix codes from the Greek
			// and Hebrew/Aramaic tables.
			bool isGreek = false;
			bool isIrregular = false;
			// A leading "NT_" selects the Greek table. Anything else uses the Hebrew/Aramaic
			// table. The same code can mean different entries in the two tables, such as "pr" or
			// "nn".
			if (toParse.StartsWith("NT_", false ))
			{
				// Trace for this branch: "NT_ad,nn" has length 8, so the next call keeps 5
				// characters starting at index 3 and leaves "ad,nn". The other branch makes the
				// same cut, so on both paths toParse now starts at its fourth character.
				isGreek = true;
				toParse.SetToSubstring(3, toParse.Length() - 3);
			}
			else
			{
				// The first three characters are removed even when the input does not start with
				// "NT_". The code therefore expects every input to carry a three-character prefix.
				// Without one, the first code would lose its leading characters.
				toParse.SetToSubstring(3, toParse.Length() - 3);
			}
			// One buffer holds the code being worked on and then, after a match, its markup. It is
			// created once per call and reused by every pass of the loop, not made anew for each
			// code.
			talleVia.types.otMutableString parse = talleVia.types.otMutableString.CreateMutableString();
            // Holds the comma position found in the current pass, or -1 when no comma remains.
            // IndexOf resets it at every pass, so its value never carries over from one code to
            // the next.
            int nextIndex = 0;
            // Each pass takes one code off the front of toParse. If the remainder after the prefix
            // is empty, the loop never runs and the output stays empty.
            while (toParse.Length() > 0)
			{
				// Clearing at the start of each pass means no markup from the previous code is
				// left in the buffer when the next code is copied in. isIrregular is reset on the
				// next line for the same reason.
				parse.Clear();
				isIrregular = false;
				// With no comma left, the rest of the input is the last code. Otherwise the code
				// runs up to the comma, and the comma itself is dropped from toParse. For example,
				// "ad,nn" gives "ad" and leaves "nn". Two commas in a row produce an empty code,
				// which passes through unchanged.
				nextIndex = toParse.IndexOf(0, ',');
				// The search starts at position 0, so only the first comma counts. Later commas
				// are found in later passes, after the front of the string has been cut away.
				if (nextIndex == - 1)
				{
					// This is the last code. toParse is emptied on the next line, which makes the
					// while condition fail once this pass finishes.
					parse.Strcpy(toParse);
					// Emptying toParse here also makes the separator check near the end of the
					// pass skip the "; " after this last piece.
					toParse.Clear();
				}
				else
				{
					// Trace with toParse "aina,pl": the comma is at index 4, so the substring is
					// "aina". The following call then keeps 7 - 5 = 2 characters from index 5 and
					// leaves "pl".
					talleVia.types.otString substr = toParse.CreateSubstring(0, nextIndex);
					parse.Strcpy(substr);
					// The length argument is the number of characters after the comma, so the
					// remainder runs exactly to the end of the string. A trailing comma, as in
					// "ad,", leaves zero characters. The loop then ends, and no empty code is
					// produced for that comma.
					toParse.SetToSubstring(nextIndex + 1, toParse.Length() - (nextIndex + 1));
					// Only clears the local reference to the substring, whose text has already
					// been copied into parse by Strcpy.
					substr = null;
				}
				// A code ending in "MULTIPLY" marks the form as irregular. The marker is cut off
				// before the lookup below.
				if (parse.EndsWith("MULTIPLY", false))
				{
					// This flag is reset at the start of each pass, so it applies only to this code.
					isIrregular = true;
					// Trace: "ainaMULTIPLY" is 12 characters long; keeping 12 - 8 = 4 characters
					// from index 0 leaves "aina", which the table then matches. The suffix is
					// checked only at the end of the code. "MULTIPLY" anywhere else stays in the
					// text, and such a code matches no entry.
					parse.SetToSubstring(0, parse.Length() - "MULTIPLY".Length);
				}

				// These are separate if statements, not else-if. Still, at most one can match:
				// after a match, parse holds link markup, which never equals another short code. A
				// code that matches nothing is copied to the output unchanged.
				if (isGreek)
				{
					// Every entry follows one pattern. The main entry is a navigation link to an
					// anchor of the form NT_nnn, sometimes followed by an "(also see ...)" list of
					// related links. Keep the opening parenthesis, because the irregular marker is
					// placed by searching for it.
					if (parse.Equals("ad", false))
					{
						// An entry with no "(" in its markup. If this code carries the irregular
						// flag, the marker has nowhere to be inserted and is appended after the
						// closing tag instead.
						parse.Strcpy("<xf anchor=NT_004 productId=3109 type=navigation>Adverb" + "</xf>");
					}
					
					if (parse.Equals("aid", false))
					{
						// The four articular-infinitive entries share their "also see" targets
						// (article, infinitive, preposition). Only the main anchor and the
						// preposition in italics differ.
						parse.Strcpy("<xf anchor=NT_025 productId=3109 type=navigation>" + "articular infinitive with <i>dia</i>" + "</xf> (also see <xf anchor=NT_024 productId=3109 type=navigation>" + "Definite Article" + "</xf>, <xf anchor=NT_046 productId=3109 type=navigation>" + "Infinitive" + "</xf>, <xf anchor=NT_078 productId=3109 type=navigation>" + "Preposition" + "</xf>)");
					}
					
					// Writes the label and its closing tag as one literal, where the neighbouring
					// entries split them into separate pieces. The joined text still has the same
					// shape: a main link, then the list in parentheses.
					if (parse.Equals("aie", false))
					{
						parse.Strcpy("<xf anchor=NT_027 productId=3109 type=navigation>" + "articular infinitive with <i>en</i></xf> (also see <xf anchor=NT_024 productId=3109 type=navigation>" + "Definite Article" + "</xf>, <xf anchor=NT_046 productId=3109 type=navigation>" + "Infinitive" + "</xf>, <xf anchor=NT_078 productId=3109 type=navigation>" + "Preposition" + "</xf>)");
					}
					
					if (parse.Equals("aies", false))
					{
						parse.Strcpy("<xf anchor=NT_026 productId=3109 type=navigation>" + "articular infinitive with <i>eis</i>" + "</xf> (also see <xf anchor=NT_024 productId=3109 type=navigation>" + "Definite Article" + "</xf>, <xf anchor=NT_046 productId=3109 type=navigation>" + "Infinitive" + "</xf>, <xf anchor=NT_078 productId=3109 type=navigation>" + "Preposition" + "</xf>)");
					}
					
					// Each comparison is made against the whole code, so "aifm" and "aifp" cannot
					// match each other or any longer code that starts the same way. Every new
					// table entry therefore needs its own exact string.
					if (parse.Equals("aifm", false))
					{
						parse.Strcpy("<xf anchor=NT_014 productId=3109 type=navigation>" + "Aorist Infinitive Middle" + "</xf> (also see <xf anchor=NT_006 productId=3109 type=navigation>" + "Aorist Tense" + "</xf>, <xf anchor=NT_046 productId=3109 type=navigation>" + "Infinitive" + "</xf>, <xf anchor=NT_050 productId=3109 type=navigation>" + "Middle Voice" + "</xf>)");
					}
					
					if (parse.Equals("aifp", false))
					{
						parse.Strcpy("<xf anchor=NT_015 productId=3109 type=navigation>" + "Aorist Infinitive Passive" + "</xf> (also see <xf anchor=NT_006 productId=3109 type=navigation>" + "Aorist Tense" + "</xf>, <xf anchor=NT_046 productId=3109 type=navigation>" + "Infinitive" + "</xf>, <xf anchor=NT_060 productId=3109 type=navigation>" + "Passive Voice" + "</xf>)");
					}
					
					// In the verb entries the main link names a combined form, and the list links
					// each part of that form separately. Here the three parts are the voice, tense
					// and mood anchors, which the other aorist entries reuse as well.
					if (parse.Equals("aima", false))
					{
						parse.Strcpy("<xf anchor=NT_007 productId=3109 type=navigation>" + "Aorist Imperative Active" + "</xf> (also see <xf anchor=NT_001 productId=3109 type=navigation>" + "Active Voice" + "</xf>, <xf anchor=NT_006 productId=3109 type=navigation>" + "Aorist Tense" + "</xf>, <xf anchor=NT_043 productId=3109 type=navigation>" + "Imperative Mood" + "</xf>)");
					}
					
					if (parse.Equals("aime", false))
					{
						parse.Strcpy("<xf anchor=NT_028 productId=3109 type=navigation>" + "articular infinitive with <i>met`</i>" + "</xf> (also see <xf anchor=NT_024 productId=3109 type=navigation>" + "Definite Article" + "</xf>, <xf anchor=NT_046 productId=3109 type=navigation>" + "Infinitive" + "</xf>, <xf anchor=NT_078 productId=3109 type=navigation>" + "Preposition" + "</xf>)");
					}
					
					if (parse.Equals("aina", false))
					{
						parse.Strcpy("<xf anchor=NT_010 productId=3109 type=navigation>" + "Aorist Indicative Active" + "</xf> (also see <xf anchor=NT_001 productId=3109 type=navigation>" + "Active Voice" + "</xf>, <xf anchor=NT_006 productId=3109 type=navigation>" + "Aorist Tense" + "</xf>, <xf anchor=NT_045 productId=3109 type=navigation>" + "Indicative Mood" + "</xf>)");
					}
					
					if (parse.Equals("ainf", false))
					{
						parse.Strcpy("<xf anchor=NT_013 productId=3109 type=navigation>" + "Aorist Infinitive Active" + "</xf> (also see <xf anchor=NT_001 productId=3109 type=navigation>" + "Active Voice" + "</xf>, <xf anchor=NT_006 productId=3109 type=navigation>" + "Aorist Tense" + "</xf>, <xf anchor=NT_046 productId=3109 type=navigation>" + "Infinitive" + "</xf>)");
					}
					
					if (parse.Equals("ainm", false))
					{
						parse.Strcpy("<xf anchor=NT_011 productId=3109 type=navigation>" + "Aorist Indicative Middle" + "</xf> (also see <xf anchor=NT_006 productId=3109 type=navigation>" + "Aorist Tense" + "</xf>, <xf anchor=NT_045 productId=3109 type=navigation>" + "Indicative Mood" + "</xf>, <xf anchor=NT_050 productId=3109 type=navigation>" + "Middle Voice" + "</xf>)");
					}
					
					if (parse.Equals("ainp", false))
					{
						parse.Strcpy("<xf anchor=NT_012 productId=3109 type=navigation>" + "Aorist Indicative Passive" + "</xf> (also see <xf anchor=NT_006 productId=3109 type=navigation>" + "Aorist Tense" + "</xf>, <xf anchor=NT_045 productId=3109 type=navigation>" + "Indicative Mood" + "</xf>, <xf anchor=NT_060 productId=3109 type=navigation>" + "Passive Voice" + "</xf>)");
					}
					
					if (parse.Equals("aip", false))
					{
						parse.Strcpy("<xf anchor=NT_029 productId=3109 type=navigation>" + "articular infinitive with <i>pro</i>" + "</xf> (also see <xf anchor=NT_024 productId=3109 type=navigation>" + "Definite Article" + "</xf>, <xf anchor=NT_046 productId=3109 type=navigation>" + "Infinitive" + "</xf>, <xf anchor=NT_078 productId=3109 type=navigation>" + "Preposition" + "</xf>)");
					}
					
					if (parse.Equals("aipm", false))
					{
						parse.Strcpy("<xf anchor=NT_008 productId=3109 type=navigation>" + "Aorist Imperative Middle" + "</xf> (also see <xf anchor=NT_006 productId=3109 type=navigation>" + "Aorist Tense" + "</xf>, <xf anchor=NT_043 productId=3109 type=navigation>" + "Imperative Mood" + "</xf>, <xf anchor=NT_050 productId=3109 type=navigation>" + "Middle Voice" + "</xf>)");
					}
					
					if (parse.Equals("aipp", false))
					{
						// This entry opens its list with "(<i>see:</i> " instead of "(also see ".
						// It still contains an opening parenthesis, so an irregular marker is
						// placed in front of it just as for the other entries.
						parse.Strcpy("<xf anchor=NT_009 productId=3109 type=navigation>" + "Aorist Imperative Passive" + "</xf> (<i>see:</i> <xf anchor=NT_006 productId=3109 type=navigation>" + "Aorist Tense" + "</xf>, <xf anchor=NT_043 productId=3109 type=navigation>" + "Imperative Mood" + "</xf>, <xf anchor=NT_060 productId=3109 type=navigation>" + "Passive Voice" + "</xf>)");
					}
					
					if (parse.Equals("aipr", false))
					{
						parse.Strcpy("<xf anchor=NT_030 productId=3109 type=navigation>" + "articular infinitive with <i>pros</i>" + "</xf> (also see <xf anchor=NT_024 productId=3109 type=navigation>" + "Definite Article" + "</xf>, <xf anchor=NT_046 productId=3109 type=navigation>" + "Infinitive" + "</xf>, <xf anchor=NT_078 productId=3109 type=navigation>" + "Preposition" + "</xf>)");
					}
					
					// "aj" and "ajn" are separate codes. "ajn" gets its own anchor and lists the
					// anchor of "aj" as a related entry rather than reusing it as its main link.
					if (parse.Equals("aj", false))
					{
						parse.Strcpy("<xf anchor=NT_002 productId=3109 type=navigation>" + "Adjective" + "</xf>");
					}
					
					if (parse.Equals("ajn", false))
					{
						parse.Strcpy("<xf anchor=NT_003 productId=3109 type=navigation>" + "Adjectival Noun" + "</xf> (also see <xf anchor=NT_002 productId=3109 type=navigation>" + "Adjective" + "</xf>, <xf anchor=NT_051 productId=3109 type=navigation>" + "Noun" + "</xf>)");
					}
					
					if (parse.Equals("an", false))
					{
						parse.Strcpy("<xf anchor=NT_005 productId=3109 type=navigation>" + "Anarthrous" + "</xf> (also see <xf anchor=NT_024 productId=3109 type=navigation>" + "Definite Article" + "</xf>)");
					}
					
					if (parse.Equals("aom", false))
					{
						parse.Strcpy("<xf anchor=NT_016 productId=3109 type=navigation>" + "Aorist Middle" + "</xf> (also see <xf anchor=NT_006 productId=3109 type=navigation>" + "Aorist Tense" + "</xf>, <xf anchor=NT_050 productId=3109 type=navigation>" + "Middle Voice" + "</xf>)");
					}
					
					if (parse.Equals("aop", false))
					{
						parse.Strcpy("<xf anchor=NT_012 productId=3109 type=navigation>" + "Aorist Indicative Passive" + "</xf> (also see <xf anchor=NT_006 productId=3109 type=navigation>" + "Aorist Tense" + "</xf>, <xf anchor=NT_050 productId=3109 type=navigation>" + "Middle Voice" + "</xf>)");
					}
					
					if (parse.Equals("aosi", false))
					{
						// This list has four links, and one of them is the main anchor of the
						// "aima" entry. A list can therefore point to another combined form, not
						// only to basic terms.
						parse.Strcpy("<xf anchor=NT_020 productId=3109 type=navigation>" + "Aorist Subjunctive" + "</xf> (also see <xf anchor=NT_006 productId=3109 type=navigation>" + "Aorist Tense" + "</xf>, <xf anchor=NT_007 productId=3109 type=navigation>" + "Aorist Imperative Active" + "</xf>, <xf anchor=NT_043 productId=3109 type=navigation>" + "Imperative Mood" + "</xf>, <xf anchor=NT_094 productId=3109 type=navigation>" + "Subjunctive Mood" + "</xf>)");
					}
					
					if (parse.Equals("apta", false))
					{
						parse.Strcpy("<xf anchor=NT_017 productId=3109 type=navigation>" + "Aorist Participle Active" + "</xf> (also see <xf anchor=NT_001 productId=3109 type=navigation>" + "Active Voice" + "</xf>, <xf anchor=NT_006 productId=3109 type=navigation>" + "Aorist Tense" + "</xf>, <xf anchor=NT_057 productId=3109 type=navigation>" + "Participle" + "</xf>)");
					}
					
					if (parse.Equals("aptm", false))
					{
						parse.Strcpy("<xf anchor=NT_018 productId=3109 type=navigation>" + "Aorist Participle Middle" + "</xf> (also see <xf anchor=NT_006 productId=3109 type=navigation>" + "Aorist Tense" + "</xf>, <xf anchor=NT_050 productId=3109 type=navigation>" + "Middle Voice" + "</xf>, <xf anchor=NT_057 productId=3109 type=navigation>" + "Participle" + "</xf>)");
					}
					
					if (parse.Equals("aptp", false))
					{
						parse.Strcpy("<xf anchor=NT_019 productId=3109 type=navigation>" + "Aorist Participle Passive" + "</xf> (also see <xf anchor=NT_006 productId=3109 type=navigation>" + "Aorist Tense" + "</xf>, <xf anchor=NT_057 productId=3109 type=navigation>" + "Participle" + "</xf>, <xf anchor=NT_060 productId=3109 type=navigation>" + "Passive Voice" + "</xf>)");
					}
					
					// "art" and "an" each list the other, so a reader can move between the two
					// entries from either side.
					if (parse.Equals("art", false))
					{
						parse.Strcpy("<xf anchor=NT_024 productId=3109 type=navigation>" + "Definite Article" + "</xf> (also see <xf anchor=NT_005 productId=3109 type=navigation>" + "Anarthrous" + "</xf>)");
					}
					
					if (parse.Equals("asba", false))
					{
						parse.Strcpy("<xf anchor=NT_021 productId=3109 type=navigation>" + "Aorist Subjunctive Active" + "</xf> (also see <xf anchor=NT_001 productId=3109 type=navigation>" + "Active Voice" + "</xf>, <xf anchor=NT_006 productId=3109 type=navigation>" + "Aorist Tense" + "</xf>, <xf anchor=NT_094 productId=3109 type=navigation>" + "Subjunctive Mood" + "</xf>)");
					}
					
					if (parse.Equals("asbm", false))
					{
						parse.Strcpy("<xf anchor=NT_022 productId=3109 type=navigation>" + "Aorist Subjunctive Middle" + "</xf> (also see <xf anchor=NT_006 productId=3109 type=navigation>" + "Aorist Tense" + "</xf>, <xf anchor=NT_050 productId=3109 type=navigation>" + "Middle Voice" + "</xf>, <xf anchor=NT_094 productId=3109 type=navigation>" + "Subjunctive Mood" + "</xf>)");
					}
					
					if (parse.Equals("asbp", false))
					{
						parse.Strcpy("<xf anchor=NT_023 productId=3109 type=navigation>" + "Aorist Subjunctive Passive" + "</xf> (also see <xf anchor=NT_006 productId=3109 type=navigation>" + "Aorist Tense" + "</xf>, <xf anchor=NT_060 productId=3109 type=navigation>" + "Passive Voice" + "</xf>, <xf anchor=NT_094 productId=3109 type=navigation>" + "Subjunctive Mood" + "</xf>)");
					}
					
					if (parse.Equals("cd", false))
					{
						// Like other short entries such as "efn", "ipf" and "opt", this one has no
						// related list, so its markup ends right after the closing tag.
						parse.Strcpy("<xf anchor=NT_031 productId=3109 type=navigation>" + "Comparative Degree" + "</xf>");
					}
					
					if (parse.Equals("depro", false))
					{
						parse.Strcpy("<xf anchor=NT_032 productId=3109 type=navigation>" + "Demonstrative Pronoun" + "</xf> (also see <xf anchor=NT_072 productId=3109 type=navigation>" + "Pronoun" + "</xf>)");
					}
					
					if (parse.Equals("efn", false))
					{
						parse.Strcpy("<xf anchor=NT_033 productId=3109 type=navigation>" + "Emphatic Future Negative" + "</xf>");
					}
					
					if (parse.Equals("epn", false))
					{
						parse.Strcpy("<xf anchor=NT_034 productId=3109 type=navigation>" + "Emphatic Personal Pronoun" + "</xf> (also see <xf anchor=NT_072 productId=3109 type=navigation>" + "Pronoun" + "</xf>)");
					}
					
					if (parse.Equals("fifm", false))
					{
						parse.Strcpy("<xf anchor=NT_039 productId=3109 type=navigation>" + "Future Infinitive Middle" + "</xf> (also see <xf anchor=NT_035 productId=3109 type=navigation>" + "Future Active" + "</xf>, <xf anchor=NT_046 productId=3109 type=navigation>" + "Infinitive" + "</xf>, <xf anchor=NT_050 productId=3109 type=navigation>" + "Middle Voice" + "</xf>)");
					}
					
					if (parse.Equals("finf", false))
					{
						parse.Strcpy("<xf anchor=NT_038 productId=3109 type=navigation>" + "Future Infinitive Active" + "</xf> (also see <xf anchor=NT_001 productId=3109 type=navigation>" + "Active Voice" + "</xf>, <xf anchor=NT_035 productId=3109 type=navigation>" + "Future Active" + "</xf>, <xf anchor=NT_046 productId=3109 type=navigation>" + "Infinitive" + "</xf>)");
					}
					
					// The future entries all point to the NT_035 anchor, which is the main link of
					// the "ft" entry further down. Where that entry sits in the chain makes no
					// difference to these lists.
					if (parse.Equals("fm", false))
					{
						parse.Strcpy("<xf anchor=NT_036 productId=3109 type=navigation>" + "Future Middle" + "</xf> (also see <xf anchor=NT_035 productId=3109 type=navigation>" + "Future Active" + "</xf>, <xf anchor=NT_050 productId=3109 type=navigation>" + "Middle Voice" + "</xf>)");
					}
					
					if (parse.Equals("fp", false))
					{
						parse.Strcpy("<xf anchor=NT_037 productId=3109 type=navigation>" + "Future Passive" + "</xf> (also see <xf anchor=NT_035 productId=3109 type=navigation>" + "Future Active" + "</xf>, <xf anchor=NT_060 productId=3109 type=navigation>" + "Passive Voice" + "</xf>)");
					}
					
					if (parse.Equals("fpta", false))
					{
						parse.Strcpy("<xf anchor=NT_040 productId=3109 type=navigation>" + "Future Participle Active" + "</xf> (also see <xf anchor=NT_001 productId=3109 type=navigation>" + "Active Voice" + "</xf>, <xf anchor=NT_035 productId=3109 type=navigation>" + "Future Active" + "</xf>, <xf anchor=NT_057 productId=3109 type=navigation>" + "Participle" + "</xf>)");
					}
					
					if (parse.Equals("fptm", false))
					{
						parse.Strcpy("<xf anchor=NT_041 productId=3109 type=navigation>" + "Future Participle Middle" + "</xf> (also see <xf anchor=NT_035 productId=3109 type=navigation>" + "Future Active" + "</xf>, <xf anchor=NT_050 productId=3109 type=navigation>" + "Middle Voice" + "</xf>, <xf anchor=NT_057 productId=3109 type=navigation>" + "Participle" + "</xf>)");
					}
					
					if (parse.Equals("fptp", false))
					{
						parse.Strcpy("<xf anchor=NT_042 productId=3109 type=navigation>" + "Future Participle Passive" + "</xf> (also see <xf anchor=NT_035 productId=3109 type=navigation>" + "Future Active" + "</xf>, <xf anchor=NT_057 productId=3109 type=navigation>" + "Participle" + "</xf>, <xf anchor=NT_060 productId=3109 type=navigation>" + "Passive Voice" + "</xf>)");
					}
					
					if (parse.Equals("ft", false))
					{
						// Supplies the main link that "fm", "fp", "fifm", "finf" and the three
						// future participle entries reuse in their lists under the label "Future
						// Active".
						parse.Strcpy("<xf anchor=NT_035 productId=3109 type=navigation>" + "Future Active" + "</xf>");
					}
					
					if (parse.Equals("idpro", false))
					{
						parse.Strcpy("<xf anchor=NT_048 productId=3109 type=navigation>" + "Indefinite Pronoun" + "</xf> (also see <xf anchor=NT_072 productId=3109 type=navigation>" + "Pronoun" + "</xf>)");
					}
					
					// This entry links to NT_047, and NT_046 appears in its "also see" list. The
					// two anchors are different entries in the guide.
					if (parse.Equals("infg", false))
					{
						parse.Strcpy("<xf anchor=NT_047 productId=3109 type=navigation>" + "Infinitive" + "</xf> (also see <xf anchor=NT_024 productId=3109 type=navigation>" + "Definite Article" + "</xf>, <xf anchor=NT_046 productId=3109 type=navigation>" + "Infinitive" + "</xf>)");
					}
					
					if (parse.Equals("inpro", false))
					{
						parse.Strcpy("<xf anchor=NT_049 productId=3109 type=navigation>" + "Interrogative Pronoun" + "</xf> (also see <xf anchor=NT_072 productId=3109 type=navigation>" + "Pronoun" + "</xf>)");
					}
					
					if (parse.Equals("ipf", false))
					{
						parse.Strcpy("<xf anchor=NT_044 productId=3109 type=navigation>" + "Imperfect Tense" + "</xf>");
					}
					
					if (parse.Equals("nn", false))
					{
						parse.Strcpy("<xf anchor=NT_051 productId=3109 type=navigation>" + "Noun" + "</xf>");
					}
					
					if (parse.Equals("nu", false))
					{
						parse.Strcpy("<xf anchor=NT_052 productId=3109 type=navigation>" + "Cardinal Number" + "</xf>");
					}
					
					if (parse.Equals("nuad", false))
					{
						// "nuad" reuses the label "Cardinal Number" from "nu" but links to its own
						// anchor, NT_054 rather than NT_052. Two different targets can therefore
						// show the same visible text.
						parse.Strcpy("<xf anchor=NT_054 productId=3109 type=navigation>" + "Cardinal Number" + "</xf> (also see <xf anchor=NT_004 productId=3109 type=navigation>" + "Adverb" + "</xf>)");
					}
					
					if (parse.Equals("nuaj", false))
					{
						parse.Strcpy("<xf anchor=NT_053 productId=3109 type=navigation>" + "Ordinal Number" + "</xf> (also see <xf anchor=NT_002 productId=3109 type=navigation>" + "Adjective" + "</xf>)");
					}
					
					if (parse.Equals("nuajn", false))
					{
						parse.Strcpy("<xf anchor=NT_055 productId=3109 type=navigation>" + "Ordinal Number" + "</xf> (also see <xf anchor=NT_002 productId=3109 type=navigation>" + "Adjective" + "</xf>, <xf anchor=NT_051 productId=3109 type=navigation>" + "Noun" + "</xf>)");
					}
					
					if (parse.Equals("opt", false))
					{
						parse.Strcpy("<xf anchor=NT_056 productId=3109 type=navigation>" + "Optative Mood" + "</xf>");
					}
					
					if (parse.Equals("pap", false))
					{
						parse.Strcpy("<xf anchor=NT_058 productId=3109 type=navigation>" + "Present Active Participle" + "</xf> (also see <xf anchor=NT_001 productId=3109 type=navigation>" + "Active Voice" + "</xf>, <xf anchor=NT_057 productId=3109 type=navigation>" + "Participle" + "</xf>)");
					}
					
					// The perfect entries list the perfect-tense anchor NT_061, which no code in
					// this table produces as a main link. That anchor is reachable only through
					// these lists.
					if (parse.Equals("pfi", false))
					{
						parse.Strcpy("<xf anchor=NT_063 productId=3109 type=navigation>" + "Perfect Indicative Active" + "</xf> (also see <xf anchor=NT_001 productId=3109 type=navigation>" + "Active Voice" + "</xf>, <xf anchor=NT_045 productId=3109 type=navigation>" + "Indicative Mood" + "</xf>, <xf anchor=NT_061 productId=3109 type=navigation>" + "Perfect Tense" + "</xf>)");
					}
					
					if (parse.Equals("pfim", false))
					{
						parse.Strcpy("<xf anchor=NT_064 productId=3109 type=navigation>" + "Perfect Indicative Middle" + "</xf> (also see <xf anchor=NT_045 productId=3109 type=navigation>" + "Indicative Mood" + "</xf>, <xf anchor=NT_050 productId=3109 type=navigation>" + "Middle Voice" + "</xf>, <xf anchor=NT_061 productId=3109 type=navigation>" + "Perfect Tense" + "</xf>)");
					}
					
					if (parse.Equals("pfimm", false))
					{
						parse.Strcpy("<xf anchor=NT_062 productId=3109 type=navigation>" + "Perfect Imperative Middle" + "</xf> (also see <xf anchor=NT_043 productId=3109 type=navigation>" + "Imperative Mood" + "</xf>, <xf anchor=NT_050 productId=3109 type=navigation>" + "Middle Voice" + "</xf>, <xf anchor=NT_061 productId=3109 type=navigation>" + "Perfect Tense" + "</xf>)");
					}
					
					if (parse.Equals("pfin", false))
					{
						parse.Strcpy("<xf anchor=NT_066 productId=3109 type=navigation>" + "Perfect Infinitive Active" + "</xf> (also see <xf anchor=NT_001 productId=3109 type=navigation>" + "Active Voice" + "</xf>, <xf anchor=NT_046 productId=3109 type=navigation>" + "Infinitive" + "</xf>, <xf anchor=NT_061 productId=3109 type=navigation>" + "Perfect Tense" + "</xf>)");
					}
					
					if (parse.Equals("pfinm", false))
					{
						parse.Strcpy("<xf anchor=NT_067 productId=3109 type=navigation>" + "Perfect Infinitive Middle" + "</xf> (also see <xf anchor=NT_046 productId=3109 type=navigation>" + "Infinitive" + "</xf>, <xf anchor=NT_050 productId=3109 type=navigation>" + "Middle Voice" + "</xf>, <xf anchor=NT_061 productId=3109 type=navigation>" + "Perfect Tense" + "</xf>)");
					}
					
					if (parse.Equals("pfinp", false))
					{
						parse.Strcpy("<xf anchor=NT_068 productId=3109 type=navigation>" + "Perfect Infinitive Passive" + "</xf> (also see <xf anchor=NT_046 productId=3109 type=navigation>" + "Infinitive" + "</xf>, <xf anchor=NT_060 productId=3109 type=navigation>" + "Passive Voice" + "</xf>, <xf anchor=NT_061 productId=3109 type=navigation>" + "Perfect Tense" + "</xf>)");
					}
					
					if (parse.Equals("pfip", false))
					{
						parse.Strcpy("<xf anchor=NT_065 productId=3109 type=navigation>" + "Perfect Indicative Passive" + "</xf> (also see <xf anchor=NT_045 productId=3109 type=navigation>" + "Indicative Mood" + "</xf>, <xf anchor=NT_060 productId=3109 type=navigation>" + "Passive Voice" + "</xf>, <xf anchor=NT_061 productId=3109 type=navigation>" + "Perfect Tense" + "</xf>)");
					}
					
					if (parse.Equals("pfmp", false))
					{
						parse.Strcpy("<xf anchor=NT_070 productId=3109 type=navigation>" + "Perfect Participle Middle" + "</xf> (also see <xf anchor=NT_050 productId=3109 type=navigation>" + "Middle Voice" + "</xf>, <xf anchor=NT_057 productId=3109 type=navigation>" + "Participle" + "</xf>, <xf anchor=NT_061 productId=3109 type=navigation>" + "Perfect Tense" + "</xf>)");
					}
					
					if (parse.Equals("pfp", false))
					{
						parse.Strcpy("<xf anchor=NT_069 productId=3109 type=navigation>" + "Perfect Participle Active" + "</xf> (also see <xf anchor=NT_001 productId=3109 type=navigation>" + "Active Voice" + "</xf>, <xf anchor=NT_057 productId=3109 type=navigation>" + "Participle" + "</xf>, <xf anchor=NT_061 productId=3109 type=navigation>" + "Perfect Tense" + "</xf>)");
					}
					
					if (parse.Equals("pfpp", false))
					{
						parse.Strcpy("<xf anchor=NT_071 productId=3109 type=navigation>" + "Perfect Participle Passive" + "</xf> (also see <xf anchor=NT_057 productId=3109 type=navigation>" + "Participle" + "</xf>, <xf anchor=NT_060 productId=3109 type=navigation>" + "Passive Voice" + "</xf>, <xf anchor=NT_061 productId=3109 type=navigation>" + "Perfect Tense" + "</xf>)");
					}
					
					if (parse.Equals("pifm", false))
					{
						parse.Strcpy("<xf anchor=NT_086 productId=3109 type=navigation>" + "Present Infinitive Middle" + "</xf> (also see <xf anchor=NT_046 productId=3109 type=navigation>" + "Infinitive" + "</xf>, <xf anchor=NT_050 productId=3109 type=navigation>" + "Middle Voice" + "</xf>, <xf anchor=NT_079 productId=3109 type=navigation>" + "Present Tense" + "</xf>)");
					}
					
					if (parse.Equals("pifp", false))
					{
						parse.Strcpy("<xf anchor=NT_087 productId=3109 type=navigation>" + "Present Infinitive Passive" + "</xf> (also see <xf anchor=NT_046 productId=3109 type=navigation>" + "Infinitive" + "</xf>, <xf anchor=NT_060 productId=3109 type=navigation>" + "Passive Voice" + "</xf>, <xf anchor=NT_079 productId=3109 type=navigation>" + "Present Tense" + "</xf>)");
					}
					
					// Because matching is on the whole string, "pim", "pimm", "pin", "pinf",
					// "pinm" and "pinp" are six distinct entries. A lookup for one of them never
					// falls back to a shorter code that begins the same way.
					if (parse.Equals("pim", false))
					{
						parse.Strcpy("<xf anchor=NT_080 productId=3109 type=navigation>" + "Present Imperative Active" + "</xf> (also see <xf anchor=NT_001 productId=3109 type=navigation>" + "Active Voice" + "</xf>, <xf anchor=NT_043 productId=3109 type=navigation>" + "Imperative Mood" + "</xf>, <xf anchor=NT_079 productId=3109 type=navigation>" + "Present Tense" + "</xf>)");
					}
					
					if (parse.Equals("pimm", false))
					{
						parse.Strcpy("<xf anchor=NT_081 productId=3109 type=navigation>" + "Present Imperative Middle" + "</xf> (also see <xf anchor=NT_043 productId=3109 type=navigation>" + "Imperative Mood" + "</xf>, <xf anchor=NT_050 productId=3109 type=navigation>" + "Middle Voice" + "</xf>, <xf anchor=NT_079 productId=3109 type=navigation>" + "Present Tense" + "</xf>)");
					}
					
					if (parse.Equals("pin", false))
					{
						parse.Strcpy("<xf anchor=NT_082 productId=3109 type=navigation>" + "Present Indicative Active" + "</xf> (also see <xf anchor=NT_001 productId=3109 type=navigation>" + "Active Voice" + "</xf>, <xf anchor=NT_045 productId=3109 type=navigation>" + "Indicative Mood" + "</xf>, <xf anchor=NT_079 productId=3109 type=navigation>" + "Present Tense" + "</xf>)");
					}
					
					if (parse.Equals("pinf", false))
					{
						parse.Strcpy("<xf anchor=NT_085 productId=3109 type=navigation>" + "Present Infinitive Active" + "</xf> (also see <xf anchor=NT_001 productId=3109 type=navigation>" + "Active Voice" + "</xf>, <xf anchor=NT_046 productId=3109 type=navigation>" + "Infinitive" + "</xf>, <xf anchor=NT_079 productId=3109 type=navigation>" + "Present Tense" + "</xf>)");
					}
					
					if (parse.Equals("pinm", false))
					{
						parse.Strcpy("<xf anchor=NT_083 productId=3109 type=navigation>" + "Present Indicative Middle" + "</xf> (also see <xf anchor=NT_045 productId=3109 type=navigation>" + "Indicative Mood" + "</xf>, <xf anchor=NT_050 productId=3109 type=navigation>" + "Middle Voice" + "</xf>, <xf anchor=NT_079 productId=3109 type=navigation>" + "Present Tense" + "</xf>)");
					}
					
					if (parse.Equals("pinp", false))
					{
						parse.Strcpy("<xf anchor=NT_084 productId=3109 type=navigation>" + "Present Indicative Passive" + "</xf> (also see <xf anchor=NT_045 productId=3109 type=navigation>" + "Indicative Mood" + "</xf>, <xf anchor=NT_060 productId=3109 type=navigation>" + "Passive Voice" + "</xf>, <xf anchor=NT_079 productId=3109 type=navigation>" + "Present Tense" + "</xf>)");
					}
					
					// Greek "pl" gives a bare link, while the Hebrew/Aramaic "pl" adds a list that
					// points to "Dual". The prefix read at the top decides which of the two is
					// produced.
					if (parse.Equals("pl", false))
					{
						parse.Strcpy("<xf anchor=NT_075 productId=3109 type=navigation>" + "Plural" + "</xf>");
					}
					
					// "plpf" also appears in the Hebrew/Aramaic table, where it gives a different
					// label and anchor. Only isGreek decides which of the two is used.
					if (parse.Equals("plpf", false))
					{
						parse.Strcpy("<xf anchor=NT_074 productId=3109 type=navigation>" + "Pluperfect Tense" + "</xf>");
					}
					
					if (parse.Equals("popro", false))
					{
						parse.Strcpy("<xf anchor=NT_076 productId=3109 type=navigation>" + "Possessive Pronoun" + "</xf> (also see <xf anchor=NT_072 productId=3109 type=navigation>" + "Pronoun" + "</xf>)");
					}
					
					if (parse.Equals("ppmp", false))
					{
						// One of the entries in this table whose list has four links; here they
						// cover both voices and the present tense.
						parse.Strcpy("<xf anchor=NT_059 productId=3109 type=navigation>" + "Present Passive/Middle Participle" + "</xf> (also see <xf anchor=NT_050 productId=3109 type=navigation>" + "Middle Voice" + "</xf>, <xf anchor=NT_057 productId=3109 type=navigation>" + "Participle" + "</xf>, <xf anchor=NT_060 productId=3109 type=navigation>" + "Passive Voice" + "</xf>, <xf anchor=NT_079 productId=3109 type=navigation>" + "Present Tense" + "</xf>)");
					}
					
					if (parse.Equals("ppro", false))
					{
						parse.Strcpy("<xf anchor=NT_073 productId=3109 type=navigation>" + "Personal Pronoun" + "</xf> (also see <xf anchor=NT_072 productId=3109 type=navigation>" + "Pronoun" + "</xf>)");
					}
					
					if (parse.Equals("pr", false))
					{
						parse.Strcpy("<xf anchor=NT_077 productId=3109 type=navigation>" + "Predicate Nominative" + "</xf>");
					}
					
					// The Greek preposition code is "pre", while "pr" maps to a different term. A
					// caller who mixes up the codes gets a different link, not an error.
					if (parse.Equals("pre", false))
					{
						parse.Strcpy("<xf anchor=NT_078 productId=3109 type=navigation>" + "Preposition" + "</xf>");
					}
					
					if (parse.Equals("psa", false))
					{
						parse.Strcpy("<xf anchor=NT_088 productId=3109 type=navigation>" + "Present Subjunctive Active" + "</xf> (also see <xf anchor=NT_001 productId=3109 type=navigation>" + "Active Voice" + "</xf>, <xf anchor=NT_079 productId=3109 type=navigation>" + "Present Tense" + "</xf>, <xf anchor=NT_094 productId=3109 type=navigation>" + "Subjunctive Mood" + "</xf>)");
					}
					
					if (parse.Equals("psmp", false))
					{
						parse.Strcpy("<xf anchor=NT_089 productId=3109 type=navigation>" + "Present Subjunctive Middle/Passive" + "</xf> (also see <xf anchor=NT_050 productId=3109 type=navigation>" + "Middle Voice" + "</xf>, <xf anchor=NT_060 productId=3109 type=navigation>" + "Passive Voice" + "</xf>, <xf anchor=NT_079 productId=3109 type=navigation>" + "Present Tense" + "</xf>, <xf anchor=NT_094 productId=3109 type=navigation>" + "Subjunctive Mood" + "</xf>)");
					}
					
					// All the pronoun entries in this table ("depro", "epn", "idpro", "inpro",
					// "popro", "ppro", "rcpro", "repro", "rxpro") list the NT_072 pronoun anchor
					// and nothing else.
					if (parse.Equals("rcpro", false))
					{
						parse.Strcpy("<xf anchor=NT_090 productId=3109 type=navigation>" + "Reciprocal Pronoun" + "</xf> (also see <xf anchor=NT_072 productId=3109 type=navigation>" + "Pronoun" + "</xf>)");
					}
					
					if (parse.Equals("repro", false))
					{
						parse.Strcpy("<xf anchor=NT_092 productId=3109 type=navigation>" + "Relative Pronoun" + "</xf> (also see <xf anchor=NT_072 productId=3109 type=navigation>" + "Pronoun" + "</xf>)");
					}
					
					if (parse.Equals("rxpro", false))
					{
						parse.Strcpy("<xf anchor=NT_091 productId=3109 type=navigation>" + "Reflexive Pronoun" + "</xf> (also see <xf anchor=NT_072 productId=3109 type=navigation>" + "Pronoun" + "</xf>)");
					}
					
					if (parse.Equals("sg", false))
					{
						// Last entry of the Greek table. After it, control skips the whole else
						// block and goes straight to the irregular check.
						parse.Strcpy("<xf anchor=NT_093 productId=3109 type=navigation>" + "Singular" + "</xf>");
					}
				}
				else
				{
					// This table uses OT_ anchors. Codes such as "ad", "aj", "nn", "pl" and "pr"
					// also appear in the Greek table, but this block runs only when isGreek is
					// false, so the Greek entries for those codes are never reached from here.
					if (parse.Equals("ad", false))
					{
						parse.Strcpy("<xf anchor=OT_005 productId=3109 type=navigation>" + "Adverb" + "</xf>");
					}
					
					if (parse.Equals("aj", false))
					{
						parse.Strcpy("<xf anchor=OT_004 productId=3109 type=navigation>" + "Adjective" + "</xf>");
					}
					
					// The two waw anchors in this list are the main links of the "wcj" and "wcs"
					// entries near the end of this table.
					if (parse.Equals("cj", false))
					{
						parse.Strcpy("<xf anchor=OT_008 productId=3109 type=navigation>" + "Conjunction" + "</xf> (also see <xf anchor=OT_104 productId=3109 type=navigation>" + "Waw Conjunctive" + "</xf>, <xf anchor=OT_105 productId=3109 type=navigation>" + "Waw Consecutive" + "</xf>)");
					}
					
					if (parse.Equals("cs", false))
					{
						// "cs" and "nn" both link to the OT_001 anchor, which no code in this
						// table uses as its main link.
						parse.Strcpy("<xf anchor=OT_009 productId=3109 type=navigation>" + "Construct" + "</xf> (also see <xf anchor=OT_001 productId=3109 type=navigation>" + "Absolute" + "</xf>)");
					}
					
					if (parse.Equals("df", false))
					{
						// "df" and "dfp" carry the same visible label but different anchors, and
						// each lists the other. "dfp" also links to both preposition entries.
						parse.Strcpy("<xf anchor=OT_010 productId=3109 type=navigation>" + "Definite Article" + "</xf> (also see <xf anchor=OT_011 productId=3109 type=navigation>" + "Definite Article" + "</xf>)");
					}
					
					if (parse.Equals("dfp", false))
					{
						parse.Strcpy("<xf anchor=OT_011 productId=3109 type=navigation>" + "Definite Article" + "</xf> (also see <xf anchor=OT_010 productId=3109 type=navigation>" + "Definite Article" + "</xf>, <xf anchor=OT_081 productId=3109 type=navigation>" + "Prefixed Preposition" + "</xf>, <xf anchor=OT_082 productId=3109 type=navigation>" + "Preposition" + "</xf>)");
					}
					
					if (parse.Equals("du", false))
					{
						// "du" and "pl" each list the other.
						parse.Strcpy("<xf anchor=OT_014 productId=3109 type=navigation>" + "Dual" + "</xf> (also see <xf anchor=OT_080 productId=3109 type=navigation>" + "Plural" + "</xf>)");
					}

					if (parse.Equals("he", false))
					{
						// The backslash-escaped quotes put literal double-quote characters into
						// the label text. The anchor tag and the label are written as one literal.
						parse.Strcpy("<xf anchor=OT_015 productId=3109 type=navigation>\"He\" Interrogative" + "</xf>");
					}
					
					if (parse.Equals("hicj", false))
					{
						// The Hiphil entries from here to "hipt" share a pattern. Each lists
						// Active Voice (OT_002), the stem anchor OT_016 and one form anchor. The
						// code's ending picks the form: "mf" gives OT_043, "mv" OT_042, "na"
						// OT_045, "nc" OT_046, "pf" OT_070 and "pt" OT_063. "cj" lists both OT_007
						// and OT_048.
						parse.Strcpy("<xf anchor=OT_017 productId=3109 type=navigation>" + "Hiphil Cohortative-Jussive" + "</xf> (also see <xf anchor=OT_002 productId=3109 type=navigation>" + "Active Voice" + "</xf>, <xf anchor=OT_007 productId=3109 type=navigation>" + "Cohortative" + "</xf>, <xf anchor=OT_016 productId=3109 type=navigation>" + "HIPHIL Stem" + "</xf>, <xf anchor=OT_048 productId=3109 type=navigation>" + "Jussive" + "</xf>)");
					}
					
					if (parse.Equals("himf", false))
					{
						parse.Strcpy("<xf anchor=OT_019 productId=3109 type=navigation>" + "Hiphil Imperfect" + "</xf> (also see <xf anchor=OT_002 productId=3109 type=navigation>" + "Active Voice" + "</xf>, <xf anchor=OT_016 productId=3109 type=navigation>" + "HIPHIL Stem" + "</xf>, <xf anchor=OT_043 productId=3109 type=navigation>" + "Imperfect" + "</xf>)");
					}
					
					if (parse.Equals("himv", false))
					{
						parse.Strcpy("<xf anchor=OT_018 productId=3109 type=navigation>" + "Hiphil Imperative" + "</xf> (also see <xf anchor=OT_002 productId=3109 type=navigation>" + "Active Voice" + "</xf>, <xf anchor=OT_016 productId=3109 type=navigation>" + "HIPHIL Stem" + "</xf>, <xf anchor=OT_042 productId=3109 type=navigation>" + "Imperative" + "</xf>)");
					}
					
					if (parse.Equals("hina", false))
					{
						parse.Strcpy("<xf anchor=OT_020 productId=3109 type=navigation>" + "Hiphil Infinitive Absolute" + "</xf> (also see <xf anchor=OT_002 productId=3109 type=navigation>" + "Active Voice" + "</xf>, <xf anchor=OT_016 productId=3109 type=navigation>" + "HIPHIL Stem" + "</xf>, <xf anchor=OT_045 productId=3109 type=navigation>" + "Infinitive Absolute" + "</xf>)");
					}
					
					if (parse.Equals("hinc", false))
					{
						parse.Strcpy("<xf anchor=OT_021 productId=3109 type=navigation>" + "Hiphil Infinitive Construct" + "</xf> (also see <xf anchor=OT_002 productId=3109 type=navigation>" + "Active Voice" + "</xf>, <xf anchor=OT_016 productId=3109 type=navigation>" + "HIPHIL Stem" + "</xf>, <xf anchor=OT_046 productId=3109 type=navigation>" + "Infinitive Construct" + "</xf>)");
					}
					
					if (parse.Equals("hipf", false))
					{
						parse.Strcpy("<xf anchor=OT_023 productId=3109 type=navigation>" + "Hiphil Perfect" + "</xf> (also see <xf anchor=OT_002 productId=3109 type=navigation>" + "Active Voice" + "</xf>, <xf anchor=OT_016 productId=3109 type=navigation>" + "HIPHIL Stem" + "</xf>, <xf anchor=OT_070 productId=3109 type=navigation>" + "Perfect" + "</xf>)");
					}
					
					if (parse.Equals("hipt", false))
					{
						parse.Strcpy("<xf anchor=OT_022 productId=3109 type=navigation>" + "Hiphil Participle" + "</xf> (also see <xf anchor=OT_002 productId=3109 type=navigation>" + "Active Voice" + "</xf>, <xf anchor=OT_016 productId=3109 type=navigation>" + "HIPHIL Stem" + "</xf>, <xf anchor=OT_063 productId=3109 type=navigation>" + "Participle" + "</xf>)");
					}
					
					if (parse.Equals("homf", false))
					{
						// The Hophal entries list Passive Voice (OT_069) in place of Active Voice
						// and use the stem anchor OT_032. Their form anchors follow the same
						// endings as the Hiphil group.
						parse.Strcpy("<xf anchor=OT_034 productId=3109 type=navigation>" + "Hophal Imperfect" + "</xf> (also see <xf anchor=OT_032 productId=3109 type=navigation>" + "HOPHAL Stem" + "</xf>, <xf anchor=OT_043 productId=3109 type=navigation>" + "Imperfect" + "</xf>, <xf anchor=OT_069 productId=3109 type=navigation>" + "Passive Voice" + "</xf>)");
					}
					
					if (parse.Equals("homv", false))
					{
						parse.Strcpy("<xf anchor=OT_033 productId=3109 type=navigation>" + "Hophal Imperative" + "</xf> (also see <xf anchor=OT_032 productId=3109 type=navigation>" + "HOPHAL Stem" + "</xf>, <xf anchor=OT_042 productId=3109 type=navigation>" + "Imperative" + "</xf>, <xf anchor=OT_069 productId=3109 type=navigation>" + "Passive Voice" + "</xf>)");
					}
					
					if (parse.Equals("hona", false))
					{
						parse.Strcpy("<xf anchor=OT_035 productId=3109 type=navigation>" + "Hophal Infinitive Absolute" + "</xf> (also see <xf anchor=OT_032 productId=3109 type=navigation>" + "HOPHAL Stem" + "</xf>, <xf anchor=OT_045 productId=3109 type=navigation>" + "Infinitive Absolute" + "</xf>, <xf anchor=OT_069 productId=3109 type=navigation>" + "Passive Voice" + "</xf>)");
					}
					
					if (parse.Equals("honc", false))
					{
						parse.Strcpy("<xf anchor=OT_036 productId=3109 type=navigation>" + "Hophal Infinitive Construct" + "</xf> (also see <xf anchor=OT_032 productId=3109 type=navigation>" + "HOPHAL Stem" + "</xf>, <xf anchor=OT_046 productId=3109 type=navigation>" + "Infinitive Construct" + "</xf>, <xf anchor=OT_069 productId=3109 type=navigation>" + "Passive Voice" + "</xf>)");
					}
					
					if (parse.Equals("hopf", false))
					{
						parse.Strcpy("<xf anchor=OT_038 productId=3109 type=navigation>" + "Hophal Perfect" + "</xf> (also see <xf anchor=OT_032 productId=3109 type=navigation>" + "HOPHAL Stem" + "</xf>, <xf anchor=OT_069 productId=3109 type=navigation>" + "Passive Voice" + "</xf>, <xf anchor=OT_070 productId=3109 type=navigation>" + "Perfect" + "</xf>)");
					}
					
					if (parse.Equals("hopt", false))
					{
						parse.Strcpy("<xf anchor=OT_037 productId=3109 type=navigation>" + "Hophal Participle" + "</xf> (also see <xf anchor=OT_032 productId=3109 type=navigation>" + "HOPHAL Stem" + "</xf>, <xf anchor=OT_063 productId=3109 type=navigation>" + "Participle" + "</xf>, <xf anchor=OT_069 productId=3109 type=navigation>" + "Passive Voice" + "</xf>)");
					}
					
					if (parse.Equals("hotnc", false))
					{
						// Both Hothpael entries list Passive Voice (OT_069) and Reflexive Voice
						// (OT_101), together with the stem anchor OT_039.
						parse.Strcpy("<xf anchor=OT_040 productId=3109 type=navigation>" + "Hothpael Infinitive Construct" + "</xf> (also see <xf anchor=OT_039 productId=3109 type=navigation>" + "HOTHPAEL Stem" + "</xf>, <xf anchor=OT_046 productId=3109 type=navigation>" + "Infinitive Construct" + "</xf>, <xf anchor=OT_069 productId=3109 type=navigation>" + "Passive Voice" + "</xf>, <xf anchor=OT_101 productId=3109 type=navigation>" + "Reflexive Voice" + "</xf>)");
					}
					
					if (parse.Equals("hotpf", false))
					{
						parse.Strcpy("<xf anchor=OT_041 productId=3109 type=navigation>" + "Hothpael Perfect" + "</xf> (also see <xf anchor=OT_039 productId=3109 type=navigation>" + "HOTHPAEL Stem" + "</xf>, <xf anchor=OT_069 productId=3109 type=navigation>" + "Passive Voice" + "</xf>, <xf anchor=OT_070 productId=3109 type=navigation>" + "Perfect" + "</xf>, <xf anchor=OT_101 productId=3109 type=navigation>" + "Reflexive Voice" + "</xf>)");
					}
					
					if (parse.Equals("htcj", false))
					{
						// The Hithpael entries list only Reflexive Voice (OT_101), neither Active
						// nor Passive, along with the stem anchor OT_024.
						parse.Strcpy("<xf anchor=OT_025 productId=3109 type=navigation>" + "Hithpael Cohortative-Jussive" + "</xf> (also see <xf anchor=OT_007 productId=3109 type=navigation>" + "Cohortative" + "</xf>, <xf anchor=OT_024 productId=3109 type=navigation>" + "HITHPAEL Stem" + "</xf>, <xf anchor=OT_048 productId=3109 type=navigation>" + "Jussive" + "</xf>, <xf anchor=OT_101 productId=3109 type=navigation>" + "Reflexive Voice" + "</xf>)");
					}
					
					if (parse.Equals("htmf", false))
					{
						parse.Strcpy("<xf anchor=OT_027 productId=3109 type=navigation>" + "Hithpael Imperfect" + "</xf> (also see <xf anchor=OT_024 productId=3109 type=navigation>" + "HITHPAEL Stem" + "</xf>, <xf anchor=OT_043 productId=3109 type=navigation>" + "Imperfect" + "</xf>, <xf anchor=OT_101 productId=3109 type=navigation>" + "Reflexive Voice" + "</xf>)");
					}
					
					if (parse.Equals("htmv", false))
					{
						parse.Strcpy("<xf anchor=OT_026 productId=3109 type=navigation>" + "Hithpael Imperative" + "</xf> (also see <xf anchor=OT_024 productId=3109 type=navigation>" + "HITHPAEL Stem" + "</xf>, <xf anchor=OT_042 productId=3109 type=navigation>" + "Imperative" + "</xf>, <xf anchor=OT_101 productId=3109 type=navigation>" + "Reflexive Voice" + "</xf>)");
					}
					
					if (parse.Equals("htna", false))
					{
						parse.Strcpy("<xf anchor=OT_028 productId=3109 type=navigation>" + "Hithpael Infinitive Absolute" + "</xf> (also see <xf anchor=OT_024 productId=3109 type=navigation>" + "HITHPAEL Stem" + "</xf>, <xf anchor=OT_045 productId=3109 type=navigation>" + "Infinitive Absolute" + "</xf>, <xf anchor=OT_101 productId=3109 type=navigation>" + "Reflexive Voice" + "</xf>)");
					}
					
					if (parse.Equals("htnc", false))
					{
						parse.Strcpy("<xf anchor=OT_029 productId=3109 type=navigation>" + "Hithpael Infinitive Construct" + "</xf> (also see <xf anchor=OT_024 productId=3109 type=navigation>" + "HITHPAEL Stem" + "</xf>, <xf anchor=OT_046 productId=3109 type=navigation>" + "Infinitive Construct" + "</xf>, <xf anchor=OT_101 productId=3109 type=navigation>" + "Reflexive Voice" + "</xf>)");
					}
					
					if (parse.Equals("htpf", false))
					{
						parse.Strcpy("<xf anchor=OT_031 productId=3109 type=navigation>" + "Hithpael Perfect" + "</xf> (also see <xf anchor=OT_024 productId=3109 type=navigation>" + "HITHPAEL Stem" + "</xf>, <xf anchor=OT_070 productId=3109 type=navigation>" + "Perfect" + "</xf>, <xf anchor=OT_101 productId=3109 type=navigation>" + "Reflexive Voice" + "</xf>)");
					}
					
					if (parse.Equals("htpt", false))
					{
						parse.Strcpy("<xf anchor=OT_030 productId=3109 type=navigation>" + "Hithpael Participle" + "</xf> (also see <xf anchor=OT_024 productId=3109 type=navigation>" + "HITHPAEL Stem" + "</xf>, <xf anchor=OT_063 productId=3109 type=navigation>" + "Participle" + "</xf>, <xf anchor=OT_101 productId=3109 type=navigation>" + "Reflexive Voice" + "</xf>)");
					}
					
					if (parse.Equals("lh", false))
					{
						// "lh" gives a bare link, and its label also uses escaped double quotes.
						parse.Strcpy("<xf anchor=OT_049 productId=3109 type=navigation>" + "Locative \"He\"" + "</xf>");
					}
					
					if (parse.Equals("nicj", false))
					{
						// The Niphal entries list the stem anchor OT_051 and Passive Voice
						// (OT_069), with form anchors chosen by the same endings as the other stem
						// groups.
						parse.Strcpy("<xf anchor=OT_052 productId=3109 type=navigation>" + "Niphal Cohortative-Jussive" + "</xf> (also see <xf anchor=OT_007 productId=3109 type=navigation>" + "Cohortative" + "</xf>, <xf anchor=OT_048 productId=3109 type=navigation>" + "Jussive" + "</xf>, <xf anchor=OT_051 productId=3109 type=navigation>" + "NIPHAL Stem" + "</xf>, <xf anchor=OT_069 productId=3109 type=navigation>" + "Passive Voice" + "</xf>)");
					}
					
					if (parse.Equals("nimf", false))
					{
						parse.Strcpy("<xf anchor=OT_054 productId=3109 type=navigation>" + "Niphal Imperfect" + "</xf> (also see <xf anchor=OT_043 productId=3109 type=navigation>" + "Imperfect" + "</xf>, <xf anchor=OT_051 productId=3109 type=navigation>" + "NIPHAL Stem" + "</xf>, <xf anchor=OT_069 productId=3109 type=navigation>" + "Passive Voice" + "</xf>)");
					}
					
					if (parse.Equals("nimv", false))
					{
						parse.Strcpy("<xf anchor=OT_053 productId=3109 type=navigation>" + "Niphal Imperative" + "</xf> (also see <xf anchor=OT_042 productId=3109 type=navigation>" + "Imperative" + "</xf>, <xf anchor=OT_051 productId=3109 type=navigation>" + "NIPHAL Stem" + "</xf>, <xf anchor=OT_069 productId=3109 type=navigation>" + "Passive Voice" + "</xf>)");
					}
					
					if (parse.Equals("nina", false))
					{
						parse.Strcpy("<xf anchor=OT_055 productId=3109 type=navigation>" + "Niphal Infinitive Absolute" + "</xf> (also see <xf anchor=OT_045 productId=3109 type=navigation>" + "Infinitive Absolute" + "</xf>, <xf anchor=OT_051 productId=3109 type=navigation>" + "NIPHAL Stem" + "</xf>, <xf anchor=OT_069 productId=3109 type=navigation>" + "Passive Voice" + "</xf>)");
					}
					
					if (parse.Equals("ninc", false))
					{
						parse.Strcpy("<xf anchor=OT_056 productId=3109 type=navigation>" + "Niphal Infinitive Construct" + "</xf> (also see <xf anchor=OT_046 productId=3109 type=navigation>" + "Infinitive Construct" + "</xf>, <xf anchor=OT_051 productId=3109 type=navigation>" + "NIPHAL Stem" + "</xf>, <xf anchor=OT_069 productId=3109 type=navigation>" + "Passive Voice" + "</xf>)");
					}
					
					if (parse.Equals("nipf", false))
					{
						parse.Strcpy("<xf anchor=OT_058 productId=3109 type=navigation>" + "Niphal Perfect" + "</xf> (also see <xf anchor=OT_051 productId=3109 type=navigation>" + "NIPHAL Stem" + "</xf>, <xf anchor=OT_069 productId=3109 type=navigation>" + "Passive Voice" + "</xf>, <xf anchor=OT_070 productId=3109 type=navigation>" + "Perfect" + "</xf>)");
					}
					
					if (parse.Equals("nipt", false))
					{
						parse.Strcpy("<xf anchor=OT_057 productId=3109 type=navigation>" + "Niphal Participle" + "</xf> (also see <xf anchor=OT_051 productId=3109 type=navigation>" + "NIPHAL Stem" + "</xf>, <xf anchor=OT_063 productId=3109 type=navigation>" + "Participle" + "</xf>, <xf anchor=OT_069 productId=3109 type=navigation>" + "Passive Voice" + "</xf>)");
					}
					
					if (parse.Equals("nn", false))
					{
						// The noun entry in this table lists both the Absolute and the Construct
						// anchors; the Construct anchor is the main link of "cs".
						parse.Strcpy("<xf anchor=OT_061 productId=3109 type=navigation>" + "Noun" + "</xf> (also see <xf anchor=OT_001 productId=3109 type=navigation>" + "Absolute" + "</xf>, <xf anchor=OT_009 productId=3109 type=navigation>" + "Construct" + "</xf>)");
					}
					
					if (parse.Equals("ntpf", false))
					{
						// Like the Hothpael entries, this one lists both Passive and Reflexive
						// voice.
						parse.Strcpy("<xf anchor=OT_060 productId=3109 type=navigation>" + "Nithpael Perfect" + "</xf> (also see <xf anchor=OT_059 productId=3109 type=navigation>" + "NITHPAEL Stem" + "</xf>, <xf anchor=OT_069 productId=3109 type=navigation>" + "Passive Voice" + "</xf>, <xf anchor=OT_070 productId=3109 type=navigation>" + "Perfect" + "</xf>, <xf anchor=OT_101 productId=3109 type=navigation>" + "Reflexive Voice" + "</xf>)");
					}
					
					if (parse.Equals("nu", false))
					{
						// "nu" and "nuor" each list the other.
						parse.Strcpy("<xf anchor=OT_006 productId=3109 type=navigation>" + "Cardinal Numeral" + "</xf> (also see <xf anchor=OT_062 productId=3109 type=navigation>" +"Ordinal Numeral" + "</xf>)");
					}
					
					if (parse.Equals("nuor", false))
					{
						parse.Strcpy("<xf anchor=OT_062 productId=3109 type=navigation>" + "Ordinal Numeral" + "</xf> (also see <xf anchor=OT_006 productId=3109 type=navigation>" + "Cardinal Numeral" + "</xf>)");
					}
					
					if (parse.Equals("picj", false))
					{
						// The Piel entries list the stem anchor OT_072 and Active Voice. In the
						// Greek table NT_072 is the pronoun anchor. The OT_ and NT_ prefixes make
						// these different anchor strings even where the numbers are the same.
						parse.Strcpy("<xf anchor=OT_073 productId=3109 type=navigation>" + "Piel Cohortative-Jussive" + "</xf> (also see <xf anchor=OT_002 productId=3109 type=navigation>" + "Active Voice" + "</xf>, <xf anchor=OT_007 productId=3109 type=navigation>" + "Cohortative" + "</xf>, <xf anchor=OT_048 productId=3109 type=navigation>" + "Jussive" + "</xf>, <xf anchor=OT_072 productId=3109 type=navigation>" + "PIEL Stem" + "</xf>)");
					}
					
					if (parse.Equals("pimf", false))
					{
						parse.Strcpy("<xf anchor=OT_075 productId=3109 type=navigation>" + "Piel Imperfect" + "</xf> (also see <xf anchor=OT_002 productId=3109 type=navigation>" + "Active Voice" + "</xf>, <xf anchor=OT_043 productId=3109 type=navigation>" + "Imperfect" + "</xf>, <xf anchor=OT_072 productId=3109 type=navigation>" + "PIEL Stem" + "</xf>)");
					}
					
					if (parse.Equals("pimv", false))
					{
						parse.Strcpy("<xf anchor=OT_074 productId=3109 type=navigation>" + "Piel Imperative" + "</xf> (also see <xf anchor=OT_002 productId=3109 type=navigation>" + "Active Voice" + "</xf>, <xf anchor=OT_042 productId=3109 type=navigation>" + "Imperative" + "</xf>, <xf anchor=OT_072 productId=3109 type=navigation>" + "PIEL Stem" + "</xf>)");
					}

					if (parse.Equals("pina", false))
					{
						parse.Strcpy("<xf anchor=OT_076 productId=3109 type=navigation>" + "Piel Infinitive Absolute" + "</xf> (also see <xf anchor=OT_002 productId=3109 type=navigation>" + "Active Voice" + "</xf>, <xf anchor=OT_045 productId=3109 type=navigation>" + "Infinitive Absolute" + "</xf>, <xf anchor=OT_072 productId=3109 type=navigation>" + "PIEL Stem" + "</xf>)");
					}
					
					if (parse.Equals("pinc", false))
					{
						parse.Strcpy("<xf anchor=OT_077 productId=3109 type=navigation>" + "Piel Infinitive Construct" + "</xf> (also see <xf anchor=OT_002 productId=3109 type=navigation>" + "Active Voice" + "</xf>, <xf anchor=OT_046 productId=3109 type=navigation>" + "Infinitive Construct" + "</xf>, <xf anchor=OT_072 productId=3109 type=navigation>" + "PIEL Stem" + "</xf>)");
					}
					
					if (parse.Equals("pipf", false))
					{
						parse.Strcpy("<xf anchor=OT_079 productId=3109 type=navigation>" + "Piel Perfect" + "</xf> (also see <xf anchor=OT_002 productId=3109 type=navigation>" + "Active Voice" + "</xf>, <xf anchor=OT_070 productId=3109 type=navigation>" + "Perfect" + "</xf>, <xf anchor=OT_072 productId=3109 type=navigation>" + "PIEL Stem" + "</xf>)");
					}
					
					if (parse.Equals("pipt", false))
					{
						parse.Strcpy("<xf anchor=OT_078 productId=3109 type=navigation>" + "Piel Participle" + "</xf> (also see <xf anchor=OT_002 productId=3109 type=navigation>" + "Active Voice" + "</xf>, <xf anchor=OT_063 productId=3109 type=navigation>" + "Participle" + "</xf>, <xf anchor=OT_072 productId=3109 type=navigation>" + "PIEL Stem" + "</xf>)");
					}
					
					if (parse.Equals("pl", false))
					{
						parse.Strcpy("<xf anchor=OT_080 productId=3109 type=navigation>" + "Plural" + "</xf> (also see <xf anchor=OT_014 productId=3109 type=navigation>" + "Dual" + "</xf>)");
					}
					
					if (parse.Equals("pndm", false))
					{
						// "pndm" and "ptdm" each list the other. The pronoun entries that follow
						// all include the general pronoun anchor OT_084.
						parse.Strcpy("<xf anchor=OT_013 productId=3109 type=navigation>" + "Demonstrative Pronoun" + "</xf> (also see <xf anchor=OT_012 productId=3109 type=navigation>" + "Demonstrative Particle" + "</xf>, <xf anchor=OT_084 productId=3109 type=navigation>" + "Pronoun" + "</xf>)");
					}
					
					if (parse.Equals("pnid", false))
					{
						parse.Strcpy("<xf anchor=OT_044 productId=3109 type=navigation>" + "Indefinite Pronoun" + "</xf> (also see <xf anchor=OT_084 productId=3109 type=navigation>" + "Pronoun" + "</xf>)");
					}
					
					if (parse.Equals("pnit", false))
					{
						parse.Strcpy("<xf anchor=OT_047 productId=3109 type=navigation>" + "Interrogative Pronoun" + "</xf> (also see <xf anchor=OT_084 productId=3109 type=navigation>" + "Pronoun" + "</xf>)");
					}
					
					if (parse.Equals("pnl", false))
					{
						parse.Strcpy("<xf anchor=OT_102 productId=3109 type=navigation>" + "Relative Pronoun" + "</xf> (also see <xf anchor=OT_084 productId=3109 type=navigation>" + "Pronoun" + "</xf>)");
					}
					
					if (parse.Equals("pnp", false))
					{
						// "pnp" and "pnx" each list the other.
						parse.Strcpy("<xf anchor=OT_071 productId=3109 type=navigation>" + "Personal Pronoun" + "</xf> (also see <xf anchor=OT_083 productId=3109 type=navigation>" + "Pronominal Suffix" + "</xf>, <xf anchor=OT_084 productId=3109 type=navigation>" + "Pronoun" + "</xf>)");
					}
					
					if (parse.Equals("pnx", false))
					{
						parse.Strcpy("<xf anchor=OT_083 productId=3109 type=navigation>" + "Pronominal Suffix" + "</xf> (also see <xf anchor=OT_071 productId=3109 type=navigation>" + "Personal Pronoun" + "</xf>)");
					}
					
					if (parse.Equals("pp", false))
					{
						// "pp", "pr" and "dfp" link the prefixed-preposition and preposition
						// anchors to one another.
						parse.Strcpy("<xf anchor=OT_081 productId=3109 type=navigation>" + "Prefixed Preposition" + "</xf> (also see <xf anchor=OT_011 productId=3109 type=navigation>" + "Definite Article" + "</xf>, <xf anchor=OT_082 productId=3109 type=navigation>" + "Preposition" + "</xf>)");
					}
					
					if (parse.Equals("pr", false))
					{
						parse.Strcpy("<xf anchor=OT_082 productId=3109 type=navigation>" + "Preposition" + "</xf> (also see <xf anchor=OT_081 productId=3109 type=navigation>" + "Prefixed Preposition" + "</xf>)");
					}
					
					if (parse.Equals("pta", false))
					{
						// The four particle codes "pta", "pte", "ptn" and "ptx" all show the label
						// "Particle" but link to different anchors, OT_065 to OT_068. Each lists
						// OT_064, which no code here uses as its main link. Since the four labels
						// look the same, only the anchor tells them apart.
						parse.Strcpy("<xf anchor=OT_065 productId=3109 type=navigation>" + "Particle" + "</xf> (also see <xf anchor=OT_064 productId=3109 type=navigation>" + "Particle" + "</xf>)");
					}
					
					if (parse.Equals("ptdm", false))
					{
						parse.Strcpy("<xf anchor=OT_012 productId=3109 type=navigation>" + "Demonstrative Particle" + "</xf> (also see <xf anchor=OT_013 productId=3109 type=navigation>" + "Demonstrative Pronoun" + "</xf>, <xf anchor=OT_064 productId=3109 type=navigation>" + "Particle" + "</xf>)");
					}

					if (parse.Equals("pte", false))
					{
						parse.Strcpy("<xf anchor=OT_066 productId=3109 type=navigation>" + "Particle" + "</xf> (also see <xf anchor=OT_064 productId=3109 type=navigation>" + "Particle" + "</xf>)");
					}
					
					if (parse.Equals("ptn", false))
					{
						parse.Strcpy("<xf anchor=OT_068 productId=3109 type=navigation>" + "Particle" + "</xf> (also see <xf anchor=OT_064 productId=3109 type=navigation>" + "Particle" + "</xf>)");
					}
					
					if (parse.Equals("ptx", false))
					{
						parse.Strcpy("<xf anchor=OT_067 productId=3109 type=navigation>" + "Particle" + "</xf> (also see <xf anchor=OT_064 productId=3109 type=navigation>" + "Particle" + "</xf>)");
					}
					
					if (parse.Equals("pucj", false))
					{
						// The Pual entries list the stem anchor OT_085 and Passive Voice, with the
						// usual form anchors.
						parse.Strcpy("<xf anchor=OT_086 productId=3109 type=navigation>" + "Pual Cohortative-Jussive" + "</xf> (also see <xf anchor=OT_007 productId=3109 type=navigation>" + "Cohortative" + "</xf>, <xf anchor=OT_048 productId=3109 type=navigation>" + "Jussive" + "</xf>, <xf anchor=OT_069 productId=3109 type=navigation>" + "Passive Voice" + "</xf>, <xf anchor=OT_085 productId=3109 type=navigation>" + "PUAL Stem" + "</xf>)");
					}
					
					if (parse.Equals("pumf", false))
					{
						parse.Strcpy("<xf anchor=OT_087 productId=3109 type=navigation>" + "Pual Imperfect" + "</xf> (also see <xf anchor=OT_043 productId=3109 type=navigation>" + "Imperfect" + "</xf>, <xf anchor=OT_069 productId=3109 type=navigation>" + "Passive Voice" + "</xf>, <xf anchor=OT_085 productId=3109 type=navigation>" + "PUAL Stem" + "</xf>)");
					}
					
					if (parse.Equals("puna", false))
					{
						parse.Strcpy("<xf anchor=OT_088 productId=3109 type=navigation>" + "Pual Infinitive Absolute" + "</xf> (also see <xf anchor=OT_045 productId=3109 type=navigation>" + "Infinitive Absolute" + "</xf>, <xf anchor=OT_069 productId=3109 type=navigation>" + "Passive Voice" + "</xf>, <xf anchor=OT_085 productId=3109 type=navigation>" + "PUAL Stem" + "</xf>)");
					}
					
					if (parse.Equals("punc", false))
					{
						parse.Strcpy("<xf anchor=OT_089 productId=3109 type=navigation>" + "Pual Infinitive Construct" + "</xf> (also see <xf anchor=OT_046 productId=3109 type=navigation>" + "Infinitive Construct" + "</xf>, <xf anchor=OT_069 productId=3109 type=navigation>" + "Passive Voice" + "</xf>, <xf anchor=OT_085 productId=3109 type=navigation>" + "PUAL Stem" + "</xf>)");
					}
					
					if (parse.Equals("pupf", false))
					{
						parse.Strcpy("<xf anchor=OT_091 productId=3109 type=navigation>" + "Pual Perfect" + "</xf> (also see <xf anchor=OT_069 productId=3109 type=navigation>" + "Passive Voice" + "</xf>, <xf anchor=OT_070 productId=3109 type=navigation>" + "Perfect" + "</xf>, <xf anchor=OT_085 productId=3109 type=navigation>" + "PUAL Stem" + "</xf>)");
					}
					
					if (parse.Equals("pupt", false))
					{
						parse.Strcpy("<xf anchor=OT_090 productId=3109 type=navigation>" + "Pual Participle" + "</xf> (also see <xf anchor=OT_063 productId=3109 type=navigation>" + "Participle" + "</xf>, <xf anchor=OT_069 productId=3109 type=navigation>" + "Passive Voice" + "</xf>, <xf anchor=OT_085 productId=3109 type=navigation>" + "PUAL Stem" + "</xf>)");
					}
					
					if (parse.Equals("qcj", false))
					{
						// The Qal group lists the stem anchor OT_092. Every entry but "qptp" lists
						// Active Voice; "qptp" lists Passive Voice instead, which matches its
						// label.
						parse.Strcpy("<xf anchor=OT_093 productId=3109 type=navigation>" + "Qal Cohortative-Jussive" + "</xf> (also see <xf anchor=OT_002 productId=3109 type=navigation>" + "Active Voice" + "</xf>, <xf anchor=OT_007 productId=3109 type=navigation>" + "Cohortative" + "</xf>, <xf anchor=OT_048 productId=3109 type=navigation>" + "Jussive" + "</xf>, <xf anchor=OT_092 productId=3109 type=navigation>" + "QAL Stem" + "</xf>)");
					}
					
					if (parse.Equals("qmf", false))
					{
						parse.Strcpy("<xf anchor=OT_095 productId=3109 type=navigation>" + "Qal Imperfect" + "</xf> (also see <xf anchor=OT_002 productId=3109 type=navigation>" + "Active Voice" + "</xf>, <xf anchor=OT_043 productId=3109 type=navigation>" + "Imperfect" + "</xf>, <xf anchor=OT_092 productId=3109 type=navigation>" + "QAL Stem" + "</xf>)");
					}
					
					if (parse.Equals("qmv", false))
					{
						parse.Strcpy("<xf anchor=OT_094 productId=3109 type=navigation>" + "Qal Imperative" + "</xf> (also see <xf anchor=OT_002 productId=3109 type=navigation>" + "Active Voice" + "</xf>, <xf anchor=OT_042 productId=3109 type=navigation>" + "Imperative" + "</xf>, <xf anchor=OT_092 productId=3109 type=navigation>" + "QAL Stem" + "</xf>)");
					}
					
					if (parse.Equals("qna", false))
					{
						parse.Strcpy("<xf anchor=OT_096 productId=3109 type=navigation>" + "Qal Infinitive Absolute" + "</xf> (also see <xf anchor=OT_002 productId=3109 type=navigation>" + "Active Voice" + "</xf>, <xf anchor=OT_045 productId=3109 type=navigation>" + "Infinitive Absolute" + "</xf>, <xf anchor=OT_092 productId=3109 type=navigation>" + "QAL Stem" + "</xf>)");
					}
					
					if (parse.Equals("qnc", false))
					{
						parse.Strcpy("<xf anchor=OT_097 productId=3109 type=navigation>" + "Qal Infinitive Construct" + "</xf> (also see <xf anchor=OT_002 productId=3109 type=navigation>" + "Active Voice" + "</xf>, <xf anchor=OT_046 productId=3109 type=navigation>" + "Infinitive Construct" + "</xf>, <xf anchor=OT_092 productId=3109 type=navigation>" + "QAL Stem" + "</xf>)");
					}
					
					if (parse.Equals("qpf", false))
					{
						parse.Strcpy("<xf anchor=OT_100 productId=3109 type=navigation>" + "Qal Perfect" + "</xf> (also see <xf anchor=OT_002 productId=3109 type=navigation>" + "Active Voice" + "</xf>, <xf anchor=OT_070 productId=3109 type=navigation>" + "Perfect" + "</xf>, <xf anchor=OT_092 productId=3109 type=navigation>" + "QAL Stem" + "</xf>)");
					}
					
					if (parse.Equals("qpta", false))
					{
						parse.Strcpy("<xf anchor=OT_098 productId=3109 type=navigation>" + "Qal Participle Active" + "</xf> (also see <xf anchor=OT_002 productId=3109 type=navigation>" + "Active Voice" + "</xf>, <xf anchor=OT_063 productId=3109 type=navigation>" + "Participle" + "</xf>, <xf anchor=OT_092 productId=3109 type=navigation>" + "QAL Stem" + "</xf>)");
					}
					
					if (parse.Equals("qptp", false))
					{
						parse.Strcpy("<xf anchor=OT_099 productId=3109 type=navigation>" + "Qal Participle Passive" + "</xf> (also see <xf anchor=OT_063 productId=3109 type=navigation>" + "Participle" + "</xf>, <xf anchor=OT_069 productId=3109 type=navigation>" + "Passive Voice" + "</xf>, <xf anchor=OT_092 productId=3109 type=navigation>" + "QAL Stem" + "</xf>)");
					}
					
					if (parse.Equals("wcj", false))
					{
						// "wcj" and "wcs" give bare links; only the "cj" entry points to both of
						// them.
						parse.Strcpy("<xf anchor=OT_104 productId=3109 type=navigation>" + "Waw Conjunctive" + "</xf>");
					}
					
					if (parse.Equals("wcs", false))
					{
						parse.Strcpy("<xf anchor=OT_105 productId=3109 type=navigation>" + "Waw Consecutive" + "</xf>");
					}
					
					// From here on the entries use anchors with an "A" after "OT_" (OT_A01 and
					// later). They sit alongside the numeric OT anchors in the same navigation
					// target.
					if (parse.Equals("ahmf", false))
					{
						// In this group the stem anchor (OT_A01) comes first in the list, ahead of
						// the voice and form anchors. The form anchors are the same OT_0nn targets
						// used by the numeric groups above.
						parse.Strcpy("<xf anchor=OT_A03 productId=3109 type=navigation>" + "Aphel/Haphel Imperfect"+"</xf> (also see <xf anchor=OT_A01 productId=3109 type=navigation>" + "APHEL/HAPHEL Stem" + "</xf>, <xf anchor=OT_002 productId=3109 type=navigation>" + "Active Voice" + "</xf>, <xf anchor=OT_043 productId=3109 type=navigation>" + "Imperfect" + "</xf>)");
					}
					
					if (parse.Equals("ahmv", false))
					{
						parse.Strcpy("<xf anchor=OT_A02 productId=3109 type=navigation>" + "Aphel/Haphel Imperative" + "</xf> (also see <xf anchor=OT_A01 productId=3109 type=navigation>" + "APHEL/HAPHEL Stem" + "</xf>, <xf anchor=OT_002 productId=3109 type=navigation>" + "Active Voice" + "</xf>, <xf anchor=OT_042 productId=3109 type=navigation>" + "Imperative" + "</xf>)");
					}
					
					if (parse.Equals("ahnc", false))
					{
						parse.Strcpy("<xf anchor=OT_A04 productId=3109 type=navigation>" + "Aphel/Haphel Infinitive Construct" + "</xf> (also see <xf anchor=OT_A01 productId=3109 type=navigation>" + "APHEL/HAPHEL Stem" + "</xf>, <xf anchor=OT_002 productId=3109 type=navigation>" + "Active Voice" + "</xf>, <xf anchor=OT_046 productId=3109 type=navigation>" + "Infinitive Construct" + "</xf>)");
					}
					
					if (parse.Equals("ahpf", false))
					{
						parse.Strcpy("<xf anchor=OT_A07 productId=3109 type=navigation>" + "Aphel/Haphel Perfect" + "</xf> (also see <xf anchor=OT_A01 productId=3109 type=navigation>" + "APHEL/HAPHEL Stem" + "</xf>, <xf anchor=OT_002 productId=3109 type=navigation>" + "Active Voice" + "</xf>, <xf anchor=OT_070 productId=3109 type=navigation>" + "Perfect" + "</xf>)");
					}
					
					if (parse.Equals("ahpta", false))
					{
						parse.Strcpy("<xf anchor=OT_A05 productId=3109 type=navigation>" + "Aphel/Haphel Active Participle" + "</xf> (also see <xf anchor=OT_A01 productId=3109 type=navigation>" + "APHEL/HAPHEL Stem" + "</xf>, <xf anchor=OT_002 productId=3109 type=navigation>" + "Active Voice" + "</xf>, <xf anchor=OT_063 productId=3109 type=navigation>" + "Participle" + "</xf>)");
					}
					
					if (parse.Equals("ahptp", false))
					{
						// "ahptp" lists Passive Voice instead of Active, just as "qptp" does in
						// the Qal group.
						parse.Strcpy("<xf anchor=OT_A06 productId=3109 type=navigation>" + "Aphel/Haphel Passive Participle" + "</xf> (also see <xf anchor=OT_A01 productId=3109 type=navigation>" + "APHEL/HAPHEL Stem" + "</xf>, <xf anchor=OT_063 productId=3109 type=navigation>" + "Participle" + "</xf>, <xf anchor=OT_069 productId=3109 type=navigation>" + "Passive Voice" + "</xf>)");
					}
					
					if (parse.Equals("ehpf", false))
					{
						parse.Strcpy("<xf anchor=OT_A11 productId=3109 type=navigation>" + "Hephal Perfect" + "</xf> (also see <xf anchor=OT_A10 productId=3109 type=navigation>" + "HEPHAL Stem" + "</xf>, <xf anchor=OT_069 productId=3109 type=navigation>" + "Passive Voice" + "</xf>, <xf anchor=OT_070 productId=3109 type=navigation>" + "Perfect" + "</xf>)");
					}
					
					if (parse.Equals("hismf", false))
					{
						// The entries for the OT_A12 and OT_A14 stems list Passive and Reflexive
						// voice together, like the Hothpael group.
						parse.Strcpy("<xf anchor=OT_A13 productId=3109 type=navigation>" + "Hishtaphel/Ishtaphel Imperfect" + "</xf> (also see <xf anchor=OT_A12 productId=3109 type=navigation>" + "HISHTAPHEL/ISHTAPHEL Stem" + "</xf>, <xf anchor=OT_043 productId=3109 type=navigation>" + "Imperfect" + "</xf>, <xf anchor=OT_069 productId=3109 type=navigation>" + "Passive Voice" + "</xf>, <xf anchor=OT_101 productId=3109 type=navigation>" + "Reflexive Voice" + "</xf>)");
					}
					
					if (parse.Equals("hitmf", false))
					{
						parse.Strcpy("<xf anchor=OT_A15 productId=3109 type=navigation>" + "Hithaphel Imperfect" + "</xf> (also see <xf anchor=OT_A14 productId=3109 type=navigation>" + "HITHAPHEL Stem" + "</xf>, <xf anchor=OT_043 productId=3109 type=navigation>" + "Imperfect" + "</xf>, <xf anchor=OT_069 productId=3109 type=navigation>" + "Passive Voice" + "</xf>, <xf anchor=OT_101 productId=3109 type=navigation>" + "Reflexive Voice" + "</xf>)");
					}
					
					if (parse.Equals("hpacj", false))
					{
						// The HITHPAAL entries list the stem anchor OT_A16 and Reflexive Voice.
						// "hpapt" adds Active Voice, and "hpaptp" adds Passive Voice.
						parse.Strcpy("<xf anchor=OT_A17 productId=3109 type=navigation>" + "Hithpaal Cohortative-Jussive" + "</xf> (also see <xf anchor=OT_A16 productId=3109 type=navigation>" + "HITHPAAL Stem" + "</xf>, <xf anchor=OT_007 productId=3109 type=navigation>" + "Cohortative" + "</xf>, <xf anchor=OT_048 productId=3109 type=navigation>" + "Jussive" + "</xf>, <xf anchor=OT_101 productId=3109 type=navigation>" + "Reflexive Voice" + "</xf>)");
					}
					
					if (parse.Equals("hpamf", false))
					{
						parse.Strcpy("<xf anchor=OT_A18 productId=3109 type=navigation>" + "Hithpaal Imperfect" + "</xf> (also see <xf anchor=OT_A16 productId=3109 type=navigation>" + "HITHPAAL Stem" + "</xf>, <xf anchor=OT_043 productId=3109 type=navigation>" + "Imperfect" + "</xf>, <xf anchor=OT_101 productId=3109 type=navigation>" + "Reflexive Voice" + "</xf>)");
					}
					
					if (parse.Equals("hpanc", false))
					{
						parse.Strcpy("<xf anchor=OT_A19 productId=3109 type=navigation>" + "Hithpaal Infinitive Construct" + "</xf> (also see <xf anchor=OT_A16 productId=3109 type=navigation>" + "HITHPAAL Stem" + "</xf>, <xf anchor=OT_046 productId=3109 type=navigation>" + "Infinitive Construct" + "</xf>, <xf anchor=OT_101 productId=3109 type=navigation>" + "Reflexive Voice" + "</xf>)");
					}
					
					if (parse.Equals("hpapf", false))
					{
						parse.Strcpy("<xf anchor=OT_A22 productId=3109 type=navigation>" + "Hithpaal Perfect" + "</xf> (also see <xf anchor=OT_A16 productId=3109 type=navigation>" + "HITHPAAL Stem" + "</xf>, <xf anchor=OT_070 productId=3109 type=navigation>" + "Perfect" + "</xf>, <xf anchor=OT_101 productId=3109 type=navigation>" + "Reflexive Voice" + "</xf>)");
					}
					
					if (parse.Equals("hpapt", false))
					{
						parse.Strcpy("<xf anchor=OT_A20 productId=3109 type=navigation>" + "Hithpaal Participle Active" + "</xf> (also see <xf anchor=OT_A16 productId=3109 type=navigation>" + "HITHPAAL Stem" + "</xf>, <xf anchor=OT_002 productId=3109 type=navigation>" + "Active Voice" + "</xf>, <xf anchor=OT_063 productId=3109 type=navigation>" + "Participle" + "</xf>, <xf anchor=OT_101 productId=3109 type=navigation>" + "Reflexive Voice" + "</xf>)");
					}
					
					if (parse.Equals("hpaptp", false))
					{
						parse.Strcpy("<xf anchor=OT_A21 productId=3109 type=navigation>" + "Hithpaal Participle Passive" + "</xf> (also see <xf anchor=OT_A16 productId=3109 type=navigation>" + "HITHPAAL Stem" + "</xf>, <xf anchor=OT_063 productId=3109 type=navigation>" + "Participle" + "</xf>, <xf anchor=OT_069 productId=3109 type=navigation>" + "Passive Voice" + "</xf>, <xf anchor=OT_101 productId=3109 type=navigation>" + "Reflexive Voice" + "</xf>)");
					}
					
					if (parse.Equals("hpecj", false))
					{
						// The HITHPEEL/ITHPEEL entries use the stem anchor OT_A23 together with
						// Reflexive Voice.
						parse.Strcpy("<xf anchor=OT_A24 productId=3109 type=navigation>" + "Hithpeel/Ithpeel Cohortative-Jussive"+"</xf> (also see <xf anchor=OT_A23 productId=3109 type=navigation>" + "HITHPEEL/ITHPEEL Stem" + "</xf>, <xf anchor=OT_007 productId=3109 type=navigation>" + "Cohortative" + "</xf>, <xf anchor=OT_048 productId=3109 type=navigation>" + "Jussive" + "</xf>, <xf anchor=OT_101 productId=3109 type=navigation>" + "Reflexive Voice" + "</xf>)");
					}
					
					if (parse.Equals("hpemf", false))
					{
						parse.Strcpy("<xf anchor=OT_A25 productId=3109 type=navigation>" + "Hithpeel/Ithpeel Imperfect" + "</xf> (also see <xf anchor=OT_A23 productId=3109 type=navigation>" + "HITHPEEL/ITHPEEL Stem" + "</xf>, <xf anchor=OT_043 productId=3109 type=navigation>" + "Imperfect" + "</xf>, <xf anchor=OT_101 productId=3109 type=navigation>" + "Reflexive Voice" + "</xf>)");
					}
					
					if (parse.Equals("hpenc", false))
					{
						parse.Strcpy("<xf anchor=OT_A26 productId=3109 type=navigation>" + "Hithpeel/Ithpeel Infinitive Construct" + "</xf> (also see <xf anchor=OT_A23 productId=3109 type=navigation>" + "HITHPEEL/ITHPEEL Stem" + "</xf>, <xf anchor=OT_046 productId=3109 type=navigation>" + "Infinitive Construct" + "</xf>, <xf anchor=OT_101 productId=3109 type=navigation>" + "Reflexive Voice" + "</xf>)");
					}
					
					if (parse.Equals("hpepf", false))
					{
						parse.Strcpy("<xf anchor=OT_A28 productId=3109 type=navigation>" + "Hithpeel/Ithpeel Perfect" + "</xf> (also see <xf anchor=OT_A23 productId=3109 type=navigation>" + "HITHPEEL/ITHPEEL Stem" + "</xf>, <xf anchor=OT_070 productId=3109 type=navigation>" + "Perfect" + "</xf>, <xf anchor=OT_101 productId=3109 type=navigation>" + "Reflexive Voice" + "</xf>)");
					}
					
					if (parse.Equals("hpept", false))
					{
						parse.Strcpy("<xf anchor=OT_A27 productId=3109 type=navigation>" + "Hithpeel/Ithpeel Participle" + "</xf> (also see <xf anchor=OT_A23 productId=3109 type=navigation>" + "HITHPEEL/ITHPEEL Stem" + "</xf>, <xf anchor=OT_063 productId=3109 type=navigation>" + "Participle" + "</xf>, <xf anchor=OT_101 productId=3109 type=navigation>" + "Reflexive Voice" + "</xf>)");
					}
					
					if (parse.Equals("hphpf", false))
					{
						// "hphpf" shows the label "Hophal Perfect", the same as "hopf", but it
						// links to OT_A30 with the stem anchor OT_A29 rather than to OT_038 and
						// OT_032.
						parse.Strcpy("<xf anchor=OT_A30 productId=3109 type=navigation>" + "Hophal Perfect"+"</xf> (also see <xf anchor=OT_A29 productId=3109 type=navigation>" + "HOPHAL Stem" + "</xf>, <xf anchor=OT_069 productId=3109 type=navigation>" + "Passive Voice" + "</xf>, <xf anchor=OT_070 productId=3109 type=navigation>" + "Perfect" + "</xf>)");
					}
					
					if (parse.Equals("la", false))
					{
						// "la" produces the same main link as "hphpf" but has no list. An
						// irregular marker on this code is therefore appended at the end.
						parse.Strcpy("<xf anchor=OT_A30 productId=3109 type=navigation>" + "Hophal Perfect" + "</xf>");
					}
					
					if (parse.Equals("pacj", false))
					{
						// The PAEL group uses the stem anchor OT_A32. Its two participles list
						// Active and Passive voice respectively, as in the other groups.
						parse.Strcpy("<xf anchor=OT_A33 productId=3109 type=navigation>" + "Pael Cohortative-Jussive" + "</xf> (also see <xf anchor=OT_A32 productId=3109 type=navigation>" + "PAEL Stem" + "</xf>, <xf anchor=OT_002 productId=3109 type=navigation>" + "Active Voice" + "</xf>, <xf anchor=OT_007 productId=3109 type=navigation>" + "Cohortative" + "</xf>, <xf anchor=OT_048 productId=3109 type=navigation>" + "Jussive" + "</xf>)");
					}
					
					if (parse.Equals("pamf", false))
					{
						parse.Strcpy("<xf anchor=OT_A35 productId=3109 type=navigation>" + "Pael Imperfect" + "</xf> (also see <xf anchor=OT_A32 productId=3109 type=navigation>" + "PAEL Stem" + "</xf>, <xf anchor=OT_002 productId=3109 type=navigation>" + "Active Voice" + "</xf>, <xf anchor=OT_043 productId=3109 type=navigation>" + "Imperfect" + "</xf>)");
					}
					
					if (parse.Equals("pamv", false))
					{
						parse.Strcpy("<xf anchor=OT_A34 productId=3109 type=navigation>" + "Pael Imperative" + "</xf> (also see <xf anchor=OT_A32 productId=3109 type=navigation>" + "PAEL Stem" + "</xf>, <xf anchor=OT_002 productId=3109 type=navigation>" + "Active Voice" + "</xf>, <xf anchor=OT_042 productId=3109 type=navigation>" + "Imperative" + "</xf>)");
					}
					
					if (parse.Equals("panc", false))
					{
						parse.Strcpy("<xf anchor=OT_A36 productId=3109 type=navigation>" + "Pael Infinitive Construct" + "</xf> (also see <xf anchor=OT_A32 productId=3109 type=navigation>" + "PAEL Stem" + "</xf>, <xf anchor=OT_002 productId=3109 type=navigation>" + "Active Voice" + "</xf>, <xf anchor=OT_046 productId=3109 type=navigation>" + "Infinitive Construct" + "</xf>)");
					}
					
					if (parse.Equals("papf", false))
					{
						parse.Strcpy("<xf anchor=OT_A39 productId=3109 type=navigation>" + "Pael Perfect" + "</xf> (also see <xf anchor=OT_A32 productId=3109 type=navigation>" + "PAEL Stem" + "</xf>, <xf anchor=OT_002 productId=3109 type=navigation>" + "Active Voice" + "</xf>, <xf anchor=OT_070 productId=3109 type=navigation>" + "Perfect" + "</xf>)");
					}
					
					if (parse.Equals("papta", false))
					{
						parse.Strcpy("<xf anchor=OT_A37 productId=3109 type=navigation>" + "Pael Participle Active" + "</xf> (also see <xf anchor=OT_A32 productId=3109 type=navigation>" + "PAEL Stem" + "</xf>, <xf anchor=OT_002 productId=3109 type=navigation>" + "Active Voice" + "</xf>, <xf anchor=OT_063 productId=3109 type=navigation>" + "Participle" + "</xf>)");
					}
					
					if (parse.Equals("paptp", false))
					{
						parse.Strcpy("<xf anchor=OT_A38 productId=3109 type=navigation>" + "Pael Participle Passive" + "</xf> (also see <xf anchor=OT_A32 productId=3109 type=navigation>" + "PAEL Stem" + "</xf>, <xf anchor=OT_063 productId=3109 type=navigation>" + "Participle" + "</xf>, <xf anchor=OT_069 productId=3109 type=navigation>" + "Passive Voice" + "</xf>)");
					}
					
					if (parse.Equals("pecj", false))
					{
						// The PEAL group uses the stem anchor OT_A40, with the same ending-to-form
						// pattern as the groups above.
						parse.Strcpy("<xf anchor=OT_A41 productId=3109 type=navigation>" + "Peal Cohortative-Jussive" + "</xf> (also see <xf anchor=OT_A40 productId=3109 type=navigation>" + "PEAL Stem" + "</xf>, <xf anchor=OT_002 productId=3109 type=navigation>" + "Active Voice" + "</xf>, <xf anchor=OT_007 productId=3109 type=navigation>" + "Cohortative" + "</xf>, <xf anchor=OT_048 productId=3109 type=navigation>" + "Jussive" + "</xf>)");
					}
					
					if (parse.Equals("pemf", false))
					{
						parse.Strcpy("<xf anchor=OT_A43 productId=3109 type=navigation>" + "Peal Imperfect" + "</xf> (also see <xf anchor=OT_A40 productId=3109 type=navigation>" + "PEAL Stem" + "</xf>, <xf anchor=OT_002 productId=3109 type=navigation>" + "Active Voice" + "</xf>, <xf anchor=OT_043 productId=3109 type=navigation>" + "Imperfect" + "</xf>)");
					}
					
					if (parse.Equals("pemv", false))
					{
						parse.Strcpy("<xf anchor=OT_A42 productId=3109 type=navigation>" + "Peal Imperative" + "</xf> (also see <xf anchor=OT_A40 productId=3109 type=navigation>" + "PEAL Stem" + "</xf>, <xf anchor=OT_002 productId=3109 type=navigation>" + "Active Voice" + "</xf>, <xf anchor=OT_042 productId=3109 type=navigation>" + "Imperative" + "</xf>)");
					}
					
					if (parse.Equals("penf", false))
					{
						// "penf" is labelled "Peal Infinitive" and lists the Infinitive Construct
						// anchor OT_046.
						parse.Strcpy("<xf anchor=OT_A44 productId=3109 type=navigation>" + "Peal Infinitive" + "</xf> (also see <xf anchor=OT_A40 productId=3109 type=navigation>" + "PEAL Stem" + "</xf>, <xf anchor=OT_002 productId=3109 type=navigation>" + "Active Voice" + "</xf>, <xf anchor=OT_046 productId=3109 type=navigation>" + "Infinitive Construct" + "</xf>)");
					}
					
					if (parse.Equals("pepf", false))
					{
						parse.Strcpy("<xf anchor=OT_A47 productId=3109 type=navigation>" + "Peal Perfect" + "</xf> (also see <xf anchor=OT_A40 productId=3109 type=navigation>" + "PEAL Stem" + "</xf>, <xf anchor=OT_002 productId=3109 type=navigation>" + "Active Voice" + "</xf>, <xf anchor=OT_070 productId=3109 type=navigation>" + "Perfect" + "</xf>)");
					}
					
					if (parse.Equals("pepta", false))
					{
						parse.Strcpy("<xf anchor=OT_A45 productId=3109 type=navigation>" + "Peal Participle Active" + "</xf> (also see <xf anchor=OT_A40 productId=3109 type=navigation>" + "PEAL Stem" + "</xf>, <xf anchor=OT_002 productId=3109 type=navigation>" + "Active Voice" + "</xf>, <xf anchor=OT_063 productId=3109 type=navigation>" + "Participle" + "</xf>)");
					}
					
					if (parse.Equals("peptp", false))
					{
						parse.Strcpy("<xf anchor=OT_A46 productId=3109 type=navigation>" + "Peal Participle Passive" + "</xf> (also see <xf anchor=OT_A40 productId=3109 type=navigation>" + "PEAL Stem" + "</xf>, <xf anchor=OT_063 productId=3109 type=navigation>" + "Participle" + "</xf>, <xf anchor=OT_069 productId=3109 type=navigation>" + "Passive Voice" + "</xf>)");
					}
					
					if (parse.Equals("plpf", false))
					{
						// This is the same code as the Greek "plpf", but here it gives the Peil
						// Perfect entry, whose stem anchor is OT_A48.
						parse.Strcpy("<xf anchor=OT_A49 productId=3109 type=navigation>" + "Peil Perfect" + "</xf> (also see <xf anchor=OT_A48 productId=3109 type=navigation>" + "PEIL Stem" + "</xf>, <xf anchor=OT_069 productId=3109 type=navigation>" + "Passive Voice" + "</xf>, <xf anchor=OT_070 productId=3109 type=navigation>" + "Perfect" + "</xf>)");
					}
					
					if (parse.Equals("ptg", false))
					{
						// "ptg" gives a bare link to OT_A09.
						parse.Strcpy("<xf anchor=OT_A09 productId=3109 type=navigation>" + "Genitive Particle" + "</xf>");
					}
					
					if (parse.Equals("shmf", false))
					{
						// The SHAPHEL group uses the stem anchor OT_A50. "shptp" lists Passive
						// Voice where the others in the group list Active Voice.
						parse.Strcpy("<xf anchor=OT_A51 productId=3109 type=navigation>" + "Shaphel Imperfect" + "</xf> (also see <xf anchor=OT_A50 productId=3109 type=navigation>" + "SHAPHEL Stem" + "</xf>, <xf anchor=OT_002 productId=3109 type=navigation>" + "Active Voice" + "</xf>, <xf anchor=OT_043 productId=3109 type=navigation>" + "Imperfect" + "</xf>)");
					}
					
					if (parse.Equals("shnc", false))
					{
						parse.Strcpy("<xf anchor=OT_A52 productId=3109 type=navigation>" + "Shaphel Infinitive Construct" + "</xf> (also see <xf anchor=OT_A50 productId=3109 type=navigation>" + "SHAPHEL Stem" + "</xf>, <xf anchor=OT_002 productId=3109 type=navigation>" + "Active Voice" + "</xf>, <xf anchor=OT_046 productId=3109 type=navigation>" + "Infinitive Construct" + "</xf>)");
					}
					
					if (parse.Equals("shpf", false))
					{
						parse.Strcpy("<xf anchor=OT_A55 productId=3109 type=navigation>" + "Shaphel Perfect" + "</xf> (also see <xf anchor=OT_A50 productId=3109 type=navigation>" + "SHAPHEL Stem" + "</xf>, <xf anchor=OT_002 productId=3109 type=navigation>" + "Active Voice" + "</xf>, <xf anchor=OT_070 productId=3109 type=navigation>" + "Perfect" + "</xf>)");
					}
					
					if (parse.Equals("shpta", false))
					{
						parse.Strcpy("<xf anchor=OT_A53 productId=3109 type=navigation>" + "Shaphel Active Participle" + "</xf> (also see <xf anchor=OT_A50 productId=3109 type=navigation>" + "SHAPHEL Stem" + "</xf>, <xf anchor=OT_002 productId=3109 type=navigation>" + "Active Voice" + "</xf>, <xf anchor=OT_063 productId=3109 type=navigation>" + "Participle" + "</xf>)");
					}
					
					if (parse.Equals("shptp", false))
					{
						// Last entry of either table. After it, control reaches the irregular
						// check for every code, whether it matched or not.
						parse.Strcpy("<xf anchor=OT_A54 productId=3109 type=navigation>" + "Shaphel Passive Participle" + "</xf> (also see <xf anchor=OT_A50 productId=3109 type=navigation>" + "SHAPHEL Stem" + "</xf>, <xf anchor=OT_063 productId=3109 type=navigation>" + "Participle" + "</xf>, <xf anchor=OT_069 productId=3109 type=navigation>" + "Passive Voice" + "</xf>)");
					}
				}

				// The marker goes just before the first "(" so it follows the main link and comes
				// ahead of the "also see" list. For example, "<xf ...>Adverb</xf> (also see ...)"
				// becomes "<xf ...>Adverb</xf>  [irregular]  (also see ...)". An entry with no
				// list, or an unmatched code, gets the marker at the end.
				if (isIrregular)
				{
					// The search runs from position 0 of the markup, so the first "(" is the one
					// used. For "ad" with the suffix, no "(" exists, and the piece becomes "<xf
					// anchor=NT_004 ...>Adverb</xf> [irregular]  ".
					int loc = parse.IndexOf(0, '(');
					// IndexOf returns -1 when there is no parenthesis, so a check against zero is
					// what separates the insert case from the append case.
					if (loc >= 0)
					{
						// The marker goes in front of the "(" itself. The space that already came
						// before the "(" stays in front of the marker, and the marker's two
						// trailing spaces end up just before the "(".
						parse.InsertAt(loc, " [irregular]  ");
					}
					else
					{
						// The marker text ends in two spaces, so an appended marker leaves
						// trailing spaces in this piece. The ", " trim at the end of parse does
						// not touch them.
						parse.Append(" [irregular]  ",- 1);
					}
				}
				
				// Each piece is appended whether it matched, and even when it is empty. Trace for
				// "ad,,nn" after the prefix: the first pass takes "ad" and leaves ",nn". The
				// second pass finds the comma at 0, so its code is empty and "nn" remains. The
				// third pass takes "nn". The output is the Adverb link, "; ", nothing, "; ", then
				// the Noun link.
				englishParsingOut.Append(parse,- 1);
				// The "; " separator is added only while codes remain, so the output never ends
				// with a separator.
				if (toParse.Length() > 0)
				{
					// The separator depends on whether input remains, not on whether this piece
					// matched. With the input "ad,", the cut empties toParse after the first pass,
					// so no separator is added and the output is just the Adverb link.
					englishParsingOut.Append("; ",- 1);
				}
			}
			// Only drops the local reference, after its text has been appended to the output.
			parse = null;
			
			// Drops a final ", " left by the case, gender, number and person helpers, which all
			// end their words with ", ". For example, "masculine, singular, " becomes "masculine,
			// singular". The length check keeps CharAt from reading before the start of a string
			// shorter than two characters.
			int len = englishParsingOut.Length();
			// Looks only for a comma followed by a space. The "; " separator is never left at the
			// end, and the irregular marker ends in spaces with no comma, so neither is trimmed
			// here.
			if (len >= 2 && englishParsingOut.CharAt(len - 2) == ',' && englishParsingOut.CharAt(len - 1) == ' ')
			{
				// Trace: "first, " has length 7; keeping 5 characters from index 0 leaves "first".
				// Only one trailing ", " is removed per call.
				englishParsingOut.SetToSubstring(0, englishParsingOut.Length() - 2);
			}
			// Returns the same buffer the caller passed in, now holding the result, so the caller
			// can use either the return value or its own reference.
			return englishParsingOut;
		}

		/// <summary>
		/// Appends the English name of a one-letter case code. Known letters add the word plus ", "
		/// so that further parts can follow. Any other letter adds "interpretation unknown" with no
		/// trailing comma.
		/// </summary>
		private void parseCase(char caseChar, talleVia.types.otMutableString englishParsingOut)
		{
			// A switch on char is an exact, case-sensitive match, so 'N' goes to the default
			// branch, not to "nominative". Each case appends once and breaks, so every call
			// appends exactly one piece of text.
			switch (caseChar)
			{
				
				case 'n': 
					englishParsingOut.Append("nominative, ",- 1);
					break;
				
				case 'g': 
					englishParsingOut.Append("genitive, ",- 1);
					break;
				
				case 'd': 
					englishParsingOut.Append("dative, ",- 1);
					break;
				
				case 'a': 
					englishParsingOut.Append("accusative, ",- 1);
					break;
				
				case 'v': 
					englishParsingOut.Append("vocative, ",- 1);
					break;
				
				default: 
					// The default text has no trailing ", ". When it is the last thing in the
					// output, the trim at the end of parse leaves it as it is.
					englishParsingOut.Append("interpretation unknown",- 1);
					break;
				
			}
		}
		
		/// <summary>
		/// Appends the English name of a one-letter gender code. The trailing ", " follows the same
		/// rules as parseCase.
		/// </summary>
		private void parseGender(char gender, talleVia.types.otMutableString englishParsingOut)
		{
			// The same letter means different things in different helpers: 'n' is "neuter" here
			// but "nominative" in parseCase. The caller must know which position a letter came
			// from before choosing the helper.
			switch (gender)
			{
				
				case 'm': 
					englishParsingOut.Append("masculine, ",- 1);
					break;
				
				case 'f': 
					englishParsingOut.Append("feminine, ",- 1);
					break;
				
				case 'n': 
					englishParsingOut.Append("neuter, ",- 1);
					break;
				
				default: 
					englishParsingOut.Append("interpretation unknown",- 1);
					break;
				
			}
		}
		
		/// <summary>
		/// Appends the English name of a one-letter number code. 'd' gives "dual". An unknown
		/// letter adds "interpretation unknown" with no comma.
		/// </summary>
		private void parseNumber(char number, talleVia.types.otMutableString englishParsingOut)
		{
			// Here 'd' gives "dual", while in parseCase it gives "dative"; the helper chosen
			// decides what the letter means.
			switch (number)
			{
				
				case 'p': 
					englishParsingOut.Append("plural, ",- 1);
					break;
				
				case 'd': 
					englishParsingOut.Append("dual, ",- 1);
					break;
				
				case 's': 
					englishParsingOut.Append("singular, ",- 1);
					break;
				
				default: 
					englishParsingOut.Append("interpretation unknown",- 1);
					break;
				
			}
		}
		
		/// <summary>
		/// Appends the English ordinal for a person digit from '1' to '3'. Any other character adds
		/// "interpretation unknown" with no comma.
		/// </summary>
		private void parsePerson(char person, talleVia.types.otMutableString englishParsingOut)
		{
			// The cases are the characters '1' to '3', not the integers 1 to 3. Passing (char)1
			// does not match any case and goes to the default branch.
			switch (person)
			{
				
				case '1': 
					englishParsingOut.Append("first, ",- 1);
					break;
				
				case '2': 
					englishParsingOut.Append("second, ",- 1);
					break;
				
				case '3': 
					englishParsingOut.Append("third, ",- 1);
					break;
				
				default: 
					// As in the other helpers, the fallback text has no ", " after it, unlike the
					// three ordinals above.
					englishParsingOut.Append("interpretation unknown",- 1);
					break;
				
			}
		}
	}
}
