/*
 * Turns a compact morphology key into a comma-separated English description, written into a
 * mutable string the caller supplies. parse reads the language mark at index 0 and the
 * part-of-speech letter at index 1, then hands index 2 to one sub-parser per part of speech. Those
 * sub-parsers read fields at fixed positions and use the value returned by AddHebrewAramaicGender
 * to shift every later field by one or two characters. Small lookup helpers each append one
 * labelled piece, which usually ends in ", ". Optional trailing 'X' and ']' groups go to
 * ParseSuffixInformation, which walks them one after another, and parse finally trims the last
 * separator.
 */
using System.Linq;
using core.talleVia.prideDexs;
using core.talleVia.types;


namespace core.sybeTor.parsingInfo
{
    /// <summary>
    /// Keeps no fields, so one instance can serve many calls. All results go into the buffer that
    /// each call supplies.
    /// </summary>
    class WestminsterParsing : otObject, Parsing
    {
        public WestminsterParsing()
        {
        }

        /// <summary>
        /// Clears and refills englishParsingOut and returns that same object. The key needs at
        /// least two characters, because the part-of-speech letter is always read at index 1.
        /// </summary>
        public virtual otMutableString parse(otMutableString pWestminsterKey, otMutableString englishParsingOut)
        {
            englishParsingOut.Clear();
            // A first character other than '@' or '%' adds no language label and is treated as
            // Hebrew for stem names.
            bool isHebrewNotAramaic = true;
            // Only '@' and '%' are read as language marks. The mark also sets the flag that
            // ParseHebrewAramaicStem uses to pick stem names, so an Aramaic key must start with
            // '%' to get its Aramaic stem labels.
            if(pWestminsterKey.CharAt(0) == '@')
            {
                englishParsingOut.Append("Hebrew, ", -1);
            }
            else if(pWestminsterKey.CharAt(0) == '%')
            {
                englishParsingOut.Append("Aramaic, ", -1);
                isHebrewNotAramaic = false;
            }

            // Every sub-parser begins at index 2, after the language mark and the part-of-speech
            // letter.
            switch (pWestminsterKey.CharAt(1))
            {
                // Upper-case 'P' is a particle and lower-case 'p' a pronoun. Letters are
                // case-sensitive in every position of the key.
                case 'P':
                    ParseHebrewAramaicParticle(pWestminsterKey, 2, englishParsingOut);
                    break;
                case 'x':
                    // 'x', 'k' and 'q' are complete on their own. A fixed phrase is appended,
                    // nothing after index 1 is read, and any later characters are ignored.
                    englishParsingOut.Append("paragraph marker", -1);
                    break;
                case 'p':
                    ParseHebrewAramaicPronoun(pWestminsterKey, 2, englishParsingOut);
                    break;
                case 'n':
                    ParseHebrewAramaicNoun(pWestminsterKey, 2, englishParsingOut);
                    break;
                case 'a':
                    ParseHebrewAramaicAdjective(pWestminsterKey, 2, englishParsingOut);
                    break;
                case 'v':
                    // Only the verb parser receives the language flag, because verb stems are the
                    // only field whose labels differ between the two languages.
                    ParseHebrewAramaicVerb(pWestminsterKey, 2, isHebrewNotAramaic, englishParsingOut);
                    break;
                case 'u':
                    // 'u' keys are numerals, either cardinal or ordinal. They are handled by
                    // ParseHebrewAramaicNumber, which is separate from
                    // AddHebrewAramaicNumberFromLetter, the lookup that gives singular, dual or
                    // plural.
                    ParseHebrewAramaicNumber(pWestminsterKey, 2, englishParsingOut);
                    break;
                case 'k':
                    englishParsingOut.Append("kethib without qere", -1);
                    break;
                case 'q':
                    englishParsingOut.Append("qere without kethib", -1);
                    break;
                default:
                    // An unrecognised part-of-speech letter ends parsing here, and the rest of the
                    // key is not read.
                    englishParsingOut.Append("interpretation unknown", -1);
                    break;
            }

            // Most pieces end in ", ", so the final separator is removed here. Pieces such as
            // "interpretation unknown" have no separator and are left alone. The output needs at
            // least two characters for this check to read in range.
            var strLength = englishParsingOut.Length();
            // Every case above appends at least two characters, so strLength - 2 is not negative
            // here. For example, "@vqp3ms" builds "Hebrew, verb, qal, perfect, 3rd person,
            // masculine, singular, ". The trim then yields "Hebrew, verb, qal, perfect, 3rd
            // person, masculine, singular".
            if ((englishParsingOut.CharAt(strLength - 2) == ',') && (englishParsingOut.CharAt(strLength - 1) == ' '))
            {
                englishParsingOut.SetToSubstring(0, (englishParsingOut.Length() - 2));
            }

            return englishParsingOut;
        }

        /// <summary>
        /// The particle type letter sits at toParseIndex. A suffix or bracket note may only follow
        /// right after it.
        /// </summary>
        private void ParseHebrewAramaicParticle(otMutableString toParse, int toParseIndex, otMutableString englishParsingOut)
        {
            // Particles have one type letter and no gender, number or state fields.
            englishParsingOut.Append("particle, ", -1);

            // The type letter is read at toParseIndex with no length check, so a particle key
            // needs at least three characters.
            switch (toParse.CharAt(toParseIndex))
            {
                case 'a':
                    englishParsingOut.Append("article, ", -1);
                    break;
                case 'c':
                    englishParsingOut.Append("conjunction, ", -1);
                    break;
                case 'd':
                    englishParsingOut.Append("adverb, ", -1);
                    break;
                case 'g':
                    englishParsingOut.Append("interrogative, ", -1);
                    break;
                case 'i':
                    englishParsingOut.Append("interjection, ", -1);
                    break;
                case 'n':
                    englishParsingOut.Append("negative, ", -1);
                    break;
                case 'o':
                    englishParsingOut.Append("object marker, ", -1);
                    break;
                case 'p':
                    englishParsingOut.Append("preposition, ", -1);
                    break;
                case 'r':
                    englishParsingOut.Append("relative, ", -1);
                    break;
                default:
                    englishParsingOut.Append("interpretation unknown, ", -1);
                    break;
            }
            // Reads the character after the type letter with no length check, so a key that ends
            // right after that letter depends on CharAt's behaviour past the end.
            if( (toParse.CharAt(toParseIndex + 1) == 'X') || (toParse.CharAt(toParseIndex + 1) == ']') )
            {
                // The suffix parser is given the index of the 'X' or ']' mark itself, not the
                // character after it. For example, "@PcX3ms" gives "Hebrew, particle, conjunction,
                // suffix: 3rd person, masculine, singular".
                ParseSuffixInformation(toParse, (toParseIndex + 1), englishParsingOut);
            }
        }

        /// <summary>
        /// Unlike the other parsers, this one reads the person or "i" at toParseIndex + 1 and skips
        /// the character at toParseIndex.
        /// </summary>
        private void ParseHebrewAramaicPronoun(otMutableString toParse, int toParseIndex, otMutableString englishParsingOut)
        {
            englishParsingOut.Append("independent pronoun, ", -1);
            int strLength = toParse.Length();
            // Stays 0 for the 'i' and unknown cases, which read no gender.
            int genderLength = 0;

            switch (toParse.CharAt(toParseIndex + 1))
            {
                case '1':
                case '2':
                case '3':
                    if (strLength > (toParseIndex + 1))
                    {
                        // For example, a key whose character at index 3 is '2' appends "2nd
                        // person, ", and the gender is then read from index 4.
                        AddHebrewAramaicPersonFromNumber(toParse.CharAt(toParseIndex + 1), englishParsingOut);
                    }
                    if (strLength > (toParseIndex + 1))
                    {
                        // The gender code is one or two characters long, so the number letter's
                        // position moves with it. "3ms" reads the number at +3, "3m!s" at +4.
                        genderLength = AddHebrewAramaicGender(toParse, (toParseIndex + 2), englishParsingOut);
                    }
                    if (strLength > (toParseIndex + 2 + genderLength))
                    {
                        AddHebrewAramaicNumberFromLetter(toParse.CharAt(toParseIndex + 2 + genderLength), englishParsingOut);
                    }
                    // Pronouns never look for an 'X' or ']' group, so any characters after the
                    // number letter are ignored.
                    break;
                case 'i':
                    // A pronoun marked 'i' has no person, gender or number, and nothing after it
                    // is read.
                    englishParsingOut.Append("interrogative", -1);
                    break;
                default:
                    englishParsingOut.Append("interpretation unknown", -1);
                    break;
            }
        }

        private void ParseHebrewAramaicNoun(otMutableString toParse, int toParseIndex, otMutableString englishParsingOut)
        {
            englishParsingOut.Append("noun, ", -1);
            int strLength = toParse.Length();
            // Only the common-noun branch sets this. The gentilic branch reads no gender, so its
            // number letter sits right after the 'g'.
            int genderLength = 0;

            // Only common nouns go on to read a suffix. Gentilic nouns stop after state, and
            // proper names read nothing more.
            switch (toParse.CharAt(toParseIndex))
            {
                case 'g':
                    // A gentilic noun carries number and state but no gender field.
                    englishParsingOut.Append("gentilic, ", -1);
                    // The gentilic number letter is read without a length check, unlike the state
                    // letter after it.
                    AddHebrewAramaicNumberFromLetter(toParse.CharAt(toParseIndex + 1), englishParsingOut);
                    // For example, "@ngpa" has the number 'p' at index 3 and the state 'a' at
                    // index 4, which gives "Hebrew, noun, gentilic, plural, absolute".
                    if(toParse.Length() > (toParseIndex + 2))
                    {
                        AddHebrewAramaicStateFromLetter(toParse.CharAt(toParseIndex + 2), englishParsingOut);
                    }
                    break;
                case 'c':
                    englishParsingOut.Append("common, ", -1);
                    // Each later field is read only if the key reaches it, so a common-noun key
                    // can stop after any field. For example, "@ncmsa" gives "noun, common,
                    // masculine, singular, absolute, ". With "@ncf!p" the gender takes two
                    // characters, so the number 'p' is read at index 5 and no state follows.
                    if (strLength > (toParseIndex + 1))
                    {
                        genderLength = AddHebrewAramaicGender(toParse, (toParseIndex + 1), englishParsingOut);
                    }

                    if (strLength > (toParseIndex + 1 + genderLength))
                    {
                        AddHebrewAramaicNumberFromLetter(toParse.CharAt(toParseIndex + 1 + genderLength), englishParsingOut);
                    }

                    if (strLength > (toParseIndex + 2 + genderLength))
                    {
                        AddHebrewAramaicStateFromLetter(toParse.CharAt(toParseIndex + 2 + genderLength), englishParsingOut);
                    }

                    // The suffix slot is the character after the state, at toParseIndex + 3 +
                    // genderLength. The length test comes first, so a key that ends at the state
                    // is not read any further. Only 'X' or ']' in that slot starts suffix parsing.
                    if( (strLength > (toParseIndex + 3 + genderLength)) && ( (toParse.CharAt(toParseIndex + 3 + genderLength) == 'X') || (toParse.CharAt(toParseIndex + 3 + genderLength) == ']') ) )
                    {
                        ParseSuffixInformation(toParse, (toParseIndex + 3 + genderLength), englishParsingOut);
                    }
                    break;
                case 'p':
                    englishParsingOut.Append("proper name, ", -1);
                    break;
                default:
                    englishParsingOut.Append("interpretation unknown", -1);
                    break;
            }
        }

        /// <summary>
        /// Gender, number and state come straight after the part-of-speech letter, with no subtype
        /// letter as nouns have.
        /// </summary>
        private void ParseHebrewAramaicAdjective(otMutableString toParse, int toParseIndex, otMutableString englishParsingOut)
        {
            englishParsingOut.Append("adjective, ", -1);
            int genderLength = 0;

            // The gender starts right after the part-of-speech letter. For "@amsa" the gender is
            // at index 2, the number at 3 and the state slot at 4.
            genderLength = AddHebrewAramaicGender(toParse, toParseIndex, englishParsingOut);
            // The number letter directly follows the gender, so a two-character gender such as
            // "m!" moves it from index 3 to index 4.
            AddHebrewAramaicNumberFromLetter(toParse.CharAt(toParseIndex + genderLength), englishParsingOut);
            // If no state letter is present, a suffix is looked for directly after the number. For
            // example, with key "@amsX..." and gender length 1, the 'X' sits at toParseIndex + 2.
            int nextIndexToParse = toParseIndex + 2;
            // An 'X' in the state slot means the state was left out and a suffix starts there, so
            // it is not read as a state.
            if (toParse.Length() >= (toParseIndex + 2 + genderLength) && (toParse.CharAt(toParseIndex + 1 + genderLength) != 'X'))
            {
                AddHebrewAramaicStateFromLetter(toParse.CharAt(toParseIndex + 1 + genderLength), englishParsingOut);
                // After a state letter, the suffix slot is one place past it. For "@amsaX3ms"
                // nextIndexToParse is 5, and the 'X' there is parsed as a third-person masculine
                // singular suffix.
                nextIndexToParse = toParseIndex + 2 + genderLength;
            }
            // Reads nextIndexToParse without a length check, so the key must reach at least that
            // far.
            if((toParse.CharAt(nextIndexToParse) == 'X') || (toParse.CharAt(nextIndexToParse) == ']'))
            {
                ParseSuffixInformation(toParse, nextIndexToParse, englishParsingOut);
            }
        }

        /// <summary>
        /// The cardinal or ordinal letter comes first, then optional gender, number and state. Each
        /// later field is read only if the key is long enough.
        /// </summary>
        private void ParseHebrewAramaicNumber(otMutableString toParse, int toParseIndex, otMutableString englishParsingOut)
        {
            englishParsingOut.Append("number, ", -1);

            // An unknown cardinal or ordinal letter does not stop parsing. Gender, number and
            // state are still read below.
            switch (toParse.CharAt(toParseIndex))
            {
                case 'c':
                    englishParsingOut.Append("cardinal, ", -1);
                    break;
                case 'o':
                    englishParsingOut.Append("ordinal, ", -1);
                    break;
                default:
                    englishParsingOut.Append("interpretation unknown", -1);
                    break;
            }
            int strLength = toParse.Length();
            int genderLength = 0;

            // For example, "@ucmsa" reads the gender at index 3, the number at 4 and the state at
            // 5, which gives "number, cardinal, masculine, singular, absolute, ". Numerals never
            // look for an 'X' or ']' group.
            if (strLength > (toParseIndex + 1))
            {
                genderLength = AddHebrewAramaicGender(toParse, (toParseIndex + 1), englishParsingOut);
            }
            if (strLength > (toParseIndex + 1 + genderLength))
            {
                AddHebrewAramaicNumberFromLetter(toParse.CharAt(toParseIndex + 1 + genderLength), englishParsingOut);
            }
            if (strLength > (toParseIndex + 2 + genderLength))
            {
                AddHebrewAramaicStateFromLetter(toParse.CharAt(toParseIndex + 2 + genderLength), englishParsingOut);
            }
        }

        #region Verb

        /// <summary>
        /// Several letters give different stem names for Hebrew and Aramaic ('P', 'H', 'Q'). Every
        /// other letter maps the same way for both.
        /// </summary>
        public virtual void ParseHebrewAramaicStem(char stem, bool isHebrewNotAramaic, otMutableString englishParsingOut)
        {
            // Called by ParseHebrewAramaicVerb with the letter in the verb's first field. It is
            // public and virtual, so it can also be called or overridden on its own.
            switch (stem)
            {
                case 'q':
                    englishParsingOut.Append("qal, ", -1);
                    break;
                case 'p':
                    englishParsingOut.Append("piel, ", -1);
                    break;
                // For 'P', 'H' and 'Q', the flag that parse sets from the key's first character
                // picks the label. A key that starts with neither '@' nor '%' gets the Hebrew
                // label.
                case 'P':
                    if (isHebrewNotAramaic)
                    {
                        englishParsingOut.Append("pual, ", -1);
                    }
                    else
                    {
                        englishParsingOut.Append("polel, ", -1);
                    }
                    break;
                case 'n':
                    englishParsingOut.Append("niphal, ", -1);
                    break;
                case 'h':
                    englishParsingOut.Append("hiphil, ", -1);
                    break;
                // Some labels come from more than one letter. "polel" comes from 'e' and from
                // Aramaic 'P', "hishtaphel" from 's' and Aramaic 'H', "hophal" from 'D' and Hebrew
                // 'H', and "hithpolel" from both 'v' and 'G'. So the label alone does not identify
                // the letter.
                case 'H':
                    if (isHebrewNotAramaic)
                    {
                        englishParsingOut.Append("hophal, ", -1);
                    }
                    else
                    {
                        englishParsingOut.Append("hishtaphel, ", -1);
                    }
                    break;
                case 'Q':
                    if (isHebrewNotAramaic)
                    {
                        englishParsingOut.Append("qal passive, ", -1);
                    }
                    else
                    {
                        englishParsingOut.Append("saphal, ", -1);
                    }
                    break;
                case 't':
                    englishParsingOut.Append("hithpael, ", -1);
                    break;
                case 'a':
                    englishParsingOut.Append("palel, ", -1);
                    break;
                case 'b':
                    englishParsingOut.Append("pealal, ", -1);
                    break;
                case 'c':
                    englishParsingOut.Append("pilel, ", -1);
                    break;
                case 'd':
                    englishParsingOut.Append("pilpel, ", -1);
                    break;
                case 'e':
                    englishParsingOut.Append("polel, ", -1);
                    break;
                case 'k':
                    englishParsingOut.Append("poel, ", -1);
                    break;
                case 'm':
                    englishParsingOut.Append("tiphil, ", -1);
                    break;
                case 'f':
                    englishParsingOut.Append("polal, ", -1);
                    break;
                case 'g':
                    englishParsingOut.Append("polpal, ", -1);
                    break;
                case 'i':
                    englishParsingOut.Append("pulal, ", -1);
                    break;
                case 'l':
                    englishParsingOut.Append("poal, ", -1);
                    break;
                case 'u':
                    englishParsingOut.Append("hothpaal, ", -1);
                    break;
                case 'v':
                    englishParsingOut.Append("hithpolel, ", -1);
                    break;
                case 'w':
                    englishParsingOut.Append("hithpalpel, ", -1);
                    break;
                case 's':
                    englishParsingOut.Append("hishtaphel, ", -1);
                    break;
                case 'x':
                    englishParsingOut.Append("nithpael, ", -1);
                    break;
                case 'A':
                    englishParsingOut.Append("aphel, ", -1);
                    break;
                case 'B':
                    englishParsingOut.Append("haphel, ", -1);
                    break;
                case 'S':
                    englishParsingOut.Append("hithpaal, ", -1);
                    break;
                case 'F':
                    englishParsingOut.Append("hithpeel, ", -1);
                    break;
                case 'G':
                    englishParsingOut.Append("hithpolel, ", -1);
                    break;
                case 'I':
                    englishParsingOut.Append("ishtaphel, ", -1);
                    break;
                case 'L':
                    englishParsingOut.Append("ithpeel, ", -1);
                    break;
                case 'R':
                    englishParsingOut.Append("shaphel, ", -1);
                    break;
                case 'N':
                    englishParsingOut.Append("peal, ", -1);
                    break;
                case 'M':
                    englishParsingOut.Append("pael, ", -1);
                    break;
                case 'O':
                    englishParsingOut.Append("peil, ", -1);
                    break;
                case 'D':
                    englishParsingOut.Append("hophal, ", -1);
                    break;
                case 'K':
                    englishParsingOut.Append("ithpaal, ", -1);
                    break;
                case 'V':
                    englishParsingOut.Append("ithpoel, ", -1);
                    break;
                default:
                    // An unknown stem appends no separator, and the verb parser still goes on to
                    // read the form letter.
                    englishParsingOut.Append("interpretation unknown", -1);
                    break;
            }
        }

        /// <summary>
        /// The layout depends on the verb form. Finite forms are stem, form, person, gender,
        /// number. Imperatives have no person. Participles add a state letter. Infinitives stop
        /// after the form letter.
        /// </summary>
        private void ParseHebrewAramaicVerb(otMutableString toParse, int toParseIndex, bool isHebrewNotAramaic, otMutableString englishParsingOut)
        {
            englishParsingOut.Append("verb, ", -1);

            // The stem letter is the first field after 'v'. The form letter that follows it
            // decides the layout of every later field.
            ParseHebrewAramaicStem(toParse.CharAt(toParseIndex), isHebrewNotAramaic, englishParsingOut);
            // Every branch of the switch assigns this, including the unknown case, so the suffix
            // check after the switch always has a value.
            int nextIndexToParse;
            int genderLength = 0;
            // Letters here mean something different from the same letters in the stem position.
            // For example, 'p' is perfect here but piel as a stem.
            switch (toParse.CharAt(toParseIndex + 1))
            {
                case 'p':
                    englishParsingOut.Append("perfect, ", -1);
                    // Person, gender and number are read at fixed offsets with no length checks,
                    // so a finite-form key must contain all three fields.
                    AddHebrewAramaicPersonFromNumber(toParse.CharAt(toParseIndex + 2), englishParsingOut);
                    genderLength = AddHebrewAramaicGender(toParse, (toParseIndex + 3), englishParsingOut);
                    AddHebrewAramaicNumberFromLetter(toParse.CharAt(toParseIndex + 3 + genderLength), englishParsingOut);
                    // For example, "qp3ms" at index 2: stem 2, form 3, person 4, gender 5, number
                    // 6, so the next field is at 2 + 4 + 1 = 7.
                    nextIndexToParse = (toParseIndex + 4 + genderLength);
                    break;
                // The waw-consecutive perfect and both imperfect forms below use the perfect's
                // layout and offsets. Only the appended form name differs.
                case 'q':
                    englishParsingOut.Append("waw-consecutive + perfect, ", -1);
                    AddHebrewAramaicPersonFromNumber(toParse.CharAt(toParseIndex + 2), englishParsingOut);
                    genderLength = AddHebrewAramaicGender(toParse, (toParseIndex + 3), englishParsingOut);
                    AddHebrewAramaicNumberFromLetter(toParse.CharAt(toParseIndex + 3 + genderLength), englishParsingOut);
                    nextIndexToParse = (toParseIndex + 4 + genderLength);
                    break;
                case 'i':
                    englishParsingOut.Append("imperfect, ", -1);
                    AddHebrewAramaicPersonFromNumber(toParse.CharAt(toParseIndex + 2), englishParsingOut);
                    genderLength = AddHebrewAramaicGender(toParse, (toParseIndex + 3), englishParsingOut);
                    AddHebrewAramaicNumberFromLetter(toParse.CharAt(toParseIndex + 3 + genderLength), englishParsingOut);
                    nextIndexToParse = (toParseIndex + 4 + genderLength);
                    break;
                case 'w':
                    englishParsingOut.Append("waw-consecutive + imperfect, ", -1);
                    AddHebrewAramaicPersonFromNumber(toParse.CharAt(toParseIndex + 2), englishParsingOut);
                    genderLength = AddHebrewAramaicGender(toParse, (toParseIndex + 3), englishParsingOut);
                    AddHebrewAramaicNumberFromLetter(toParse.CharAt(toParseIndex + 3 + genderLength), englishParsingOut);
                    nextIndexToParse = (toParseIndex + 4 + genderLength);
                    break;
                case 'v':
                    englishParsingOut.Append("imperative, ", -1);
                    // With no person field, the gender starts one place earlier. For "@vqvms" the
                    // gender is at index 4, the number at 5 and the suffix slot at 6.
                    genderLength = AddHebrewAramaicGender(toParse, (toParseIndex + 2), englishParsingOut);
                    AddHebrewAramaicNumberFromLetter(toParse.CharAt(toParseIndex + 2 + genderLength), englishParsingOut);
                    nextIndexToParse = (toParseIndex + 3 + genderLength);
                    break;
                case 'c':
                    englishParsingOut.Append("infinitive construct, ", -1);
                    // Infinitives have no person, gender, number or state, so the suffix slot is
                    // the character right after the form letter.
                    nextIndexToParse = toParseIndex + 2;
                    break;
                case 'a':
                    englishParsingOut.Append("infinitive absolute, ", -1);
                    nextIndexToParse = toParseIndex + 2;
                    break;
                case 'P':
                    englishParsingOut.Append("participle, ", -1);
                    // Participles read gender and number as imperatives do, then a state letter.
                    // For "@vqPmsa" the state is at index 6 and the suffix slot is at 7.
                    genderLength = AddHebrewAramaicGender(toParse, (toParseIndex + 2), englishParsingOut);
                    AddHebrewAramaicNumberFromLetter(toParse.CharAt(toParseIndex + 2 + genderLength), englishParsingOut);
                    AddHebrewAramaicStateFromLetter(toParse.CharAt(toParseIndex + 3 + genderLength), englishParsingOut);
                    nextIndexToParse = (toParseIndex + 4 + genderLength);
                    break;
                // The passive participle uses exactly the same layout. Only the appended form name
                // differs.
                case 's':
                    englishParsingOut.Append("passive participle, ", -1);
                    genderLength = AddHebrewAramaicGender(toParse, (toParseIndex + 2), englishParsingOut);
                    AddHebrewAramaicNumberFromLetter(toParse.CharAt(toParseIndex + 2 + genderLength), englishParsingOut);
                    AddHebrewAramaicStateFromLetter(toParse.CharAt(toParseIndex + 3 + genderLength), englishParsingOut);
                    nextIndexToParse = (toParseIndex + 4 + genderLength);
                    break;
                default:
                    // The unknown-form text keeps its ", ", so the final trim in parse removes it
                    // when nothing else follows.
                    englishParsingOut.Append("interpretation unknown, ", -1);
                    // For an unknown form the rest of the key is skipped, so suffix parsing is not
                    // tried on a layout it cannot read.
                    nextIndexToParse = toParse.Length();
                    break;
            }

            // A suffix is optional. Parsing goes on only while characters remain and the next one
            // starts an 'X' or ']' group.
            if (nextIndexToParse < toParse.Length())
            {
                if ((toParse.CharAt(nextIndexToParse) == 'X') || (toParse.CharAt(nextIndexToParse) == ']'))
                {
                    ParseSuffixInformation(toParse, nextIndexToParse, englishParsingOut);
                }
            }
        }
#endregion

        #region Utility Methods

        /// <summary>
        /// Returns how many characters the gender took: 2 when a '!' follows 'm' or 'f' to mark
        /// gender against the lexeme's usual one, otherwise 1. Unknown letters still count as 1.
        /// </summary>
        private int AddHebrewAramaicGender(otMutableString toParse, int toParseIndex, otMutableString englishParsingOut)
        {
            // Starts at 1 because each gender letter, known or not, takes one character. Only the
            // '!' cases below raise it to 2, and callers add it to the offset of every later
            // field.
            var toReturn = 1;
            switch (toParse.CharAt(toParseIndex))
            {
                // For example, with "m!s" at toParseIndex the method appends "masculine (lexeme
                // normally feminine), " and returns 2, so the caller finds the number 's' two
                // characters later.
                case 'm':
                    // The length check comes before reading the '!' so a gender letter at the very
                    // end of the key is read safely.
                    if ((toParse.Length() > (toParseIndex + 1)) && (toParse.CharAt(toParseIndex + 1) == '!'))
                    {
                        englishParsingOut.Append("masculine (lexeme normally feminine), ", -1);
                        toReturn = 2;
                    }
                    else
                    {
                        englishParsingOut.Append("masculine, ", -1);
                    }
                    break;
                case 'f':
                    if ((toParse.Length() > (toParseIndex + 1)) && (toParse.CharAt(toParseIndex + 1) == '!'))
                    {
                        toReturn = 2;
                        englishParsingOut.Append("feminine (lexeme normally masculine), ", -1);
                    }
                    else
                    {
                        englishParsingOut.Append("feminine, ", -1);
                    }
                    break;
                // 'b' and 'c' are not checked for a following '!', so they count as one character.
                case 'b':
                    englishParsingOut.Append("both, ", -1);
                    break;
                case 'c':
                    englishParsingOut.Append("common, ", -1);
                    break;
                default:
                    englishParsingOut.Append("interpretation unknown, ", -1);
                    break;
            }

            return toReturn;
        }

        /// <summary>
        /// Unlike the person lookup, the unknown case appends no trailing ", ". If that text ends
        /// the output, the final trim in parse leaves it as it is.
        /// </summary>
        private void AddHebrewAramaicNumberFromLetter(char theChar, otMutableString englishParsingOut)
        {
            switch (theChar)
            {
                case 'p':
                    englishParsingOut.Append("plural, ", -1);
                    break;
                case 'd':
                    englishParsingOut.Append("dual, ", -1);
                    break;
                case 's':
                    englishParsingOut.Append("singular, ", -1);
                    break;
                default:
                    englishParsingOut.Append("interpretation unknown", -1);
                    break;
            }
        }

        /// <summary>
        /// Callers pass the digit character itself, not its numeric value. Only '1', '2' and '3'
        /// are recognised.
        /// </summary>
        private void AddHebrewAramaicPersonFromNumber(char theChar, otMutableString englishParsingOut)
        {
            switch (theChar)
            {
                case '1':
                    englishParsingOut.Append("1st person, ", -1);
                    break;
                case '2':
                    englishParsingOut.Append("2nd person, ", -1);
                    break;
                case '3':
                    englishParsingOut.Append("3rd person, ", -1);
                    break;
                default:
                    englishParsingOut.Append("interpretation unknown, ", -1);
                    break;

            }
        }

        /// <summary>
        /// Nouns, adjectives, numerals and participles all share this one state lookup, so every
        /// state letter means the same in each of them.
        /// </summary>
        private void AddHebrewAramaicStateFromLetter(char theChar, otMutableString englishParsingOut)
        {
            switch (theChar)
            {
                case 'a':
                    englishParsingOut.Append("absolute, ", -1);
                    break;
                case 'c':
                    englishParsingOut.Append("construct, ", -1);
                    break;
                case 'd':
                    englishParsingOut.Append("determined, ", -1);
                    break;
                default:
                    englishParsingOut.Append("interpretation unknown", -1);
                    break;
            }
        }

        /// <summary>
        /// Reads one 'X' or ']' group at toParseIndex, then calls itself for each group that
        /// follows. nextIndexToParse is an offset from toParseIndex, not an absolute index.
        /// </summary>
        private void ParseSuffixInformation(otMutableString toParse, int toParseIndex, otMutableString englishParsingOut)
        {
            int nextIndexToParse;
            int genderLength = 0;
            switch (toParse.CharAt(toParseIndex))
            {
                case 'X':
                    // Most groups take two characters: the mark and one code letter.
                    nextIndexToParse = 2;
                    switch (toParse.CharAt(toParseIndex + 1))
                    {
                        case 'a':
                            englishParsingOut.Append("apocapated, ", -1);
                            break;
                        case 'h':
                            englishParsingOut.Append("paragogic he, ", -1);
                            break;
                        case 'n':
                            englishParsingOut.Append("paragogic nun, ", -1);
                            break;
                        case 'd':
                            englishParsingOut.Append("locative he, ", -1);
                            break;
                        case 'e':
                            englishParsingOut.Append("energic nun, ", -1);
                            break;
                        case '1':
                        case '2':
                        case '3':
                            // A person suffix uses the same person, gender and number lookups as
                            // verbs, so its gender may also take two characters with '!'.
                            englishParsingOut.Append("suffix: ", -1);
                            AddHebrewAramaicPersonFromNumber(toParse.CharAt(toParseIndex + 1), englishParsingOut);
                            genderLength = AddHebrewAramaicGender(toParse, (toParseIndex + 2), englishParsingOut);
                            // The number's index depends on the gender width. "X3ms" reads 's' at
                            // offset 3 and "X3m!s" reads it at offset 4, so the group is 4 or 5
                            // characters wide.
                            AddHebrewAramaicNumberFromLetter(toParse.CharAt(toParseIndex + 2 + genderLength), englishParsingOut);
                            // A person suffix takes the mark, the person, a gender of length 1 or
                            // 2, and the number. For example, "X3ms" takes 4 characters.
                            nextIndexToParse = 3 + genderLength;
                            break;
                        // Jussive groups take three characters: the 'X', the 'J' and a code saying
                        // whether the form, the meaning or both apply.
                        case 'J':
                            englishParsingOut.Append("jussive ", -1);
                            nextIndexToParse = 3;
                            switch (toParse.CharAt(toParseIndex + 2))
                            {
                                case'f':
                                    englishParsingOut.Append("in form only", -1);
                                    break;
                                case 'm':
                                    englishParsingOut.Append("in meaning only", -1);
                                    break;
                                case 't':
                                    englishParsingOut.Append("in form and meaning", -1);
                                    break;
                                default:
                                    englishParsingOut.Append("interpretation unknown", -1);
                                    // On an unknown code the offset is set to the end of the key,
                                    // so the length check below stops any further calls.
                                    nextIndexToParse = (toParse.Length() - toParseIndex);
                                    break;
                            }
                            break;
                        case 'C':
                            // Uses the same three-character layout and the same codes as the
                            // jussive group above.
                            englishParsingOut.Append("cohortative ", -1);
                            nextIndexToParse = 3;
                            switch (toParse.CharAt(toParseIndex + 2))
                            {
                                case'f':
                                    englishParsingOut.Append("in form only", -1);
                                    break;
                                case 'm':
                                    englishParsingOut.Append("in meaning only", -1);
                                    break;
                                case 't':
                                    englishParsingOut.Append("in form and meaning", -1);
                                    break;
                                default:
                                    englishParsingOut.Append("interpretation unknown", -1);
                                    nextIndexToParse = (toParse.Length() - toParseIndex);
                                    break;
                            }
                            break;
                        // An unknown 'X' code also ends suffix parsing for the rest of the key.
                        default:
                            englishParsingOut.Append("interpretation unknown", -1);
                            nextIndexToParse = (toParse.Length() - toParseIndex);
                            break;
                    }
                    break;
                case ']':
                    nextIndexToParse = 2;
                    // A bracket group is always two characters, the ']' and one code. Each known
                    // code appends one fixed note.
                    switch (toParse.CharAt(toParseIndex + 1))
                    {
                        // Codes '4' and '8' are accepted and consumed but add no text.
                        case '4':
                        case '8':
                            // These codes do not reach the default branch, so the width stays 2
                            // and a group that follows is still read.
                            break;
                        case '1':
                            englishParsingOut.Append("following the Leningrad Codex and BHS despite question of validity, ", -1);
                            break;
                        case '2':
                            englishParsingOut.Append("no soph pasuq at the end of this verse in the Leningrad Codex, ", -1);
                            break;
                        case '3':
                            englishParsingOut.Append("following the Leningrad Codex against BHS, ", -1);
                            break;
                        case '5':
                            englishParsingOut.Append("large letters, ", -1);
                            break;
                        case '6':
                            englishParsingOut.Append("small letters, ", -1);
                            break;
                        case '7':
                            englishParsingOut.Append("suspended letters, ", -1);
                            break;
                        case '9':
                            englishParsingOut.Append("following BHS against the Leningrad Codex, ", -1);
                            break;
                        case 'C':
                            englishParsingOut.Append("accent different from BHQ, ", -1);
                            break;
                        case 'F':
                            englishParsingOut.Append("unexpected final form, ", -1);
                            break;
                        case 'K':
                            englishParsingOut.Append("consonant different from BHQ, ", -1);
                            break;
                        case 'M':
                            englishParsingOut.Append("unexpected medial form, ", -1);
                            break;
                        case 'P':
                            englishParsingOut.Append("punctuation different from BHQ, ", -1);
                            break;
                        case 'Q':
                            englishParsingOut.Append("follow BHQ against BHS, ", -1);
                            break;
                        case 'V':
                            englishParsingOut.Append("vowel different from BHQ, ", -1);
                            break;
                        case 'a':
                            englishParsingOut.Append("adaptations to a qere that the Leningrad codex and BHS, by their design, do not indicate, ", -1);
                            break;
                        case 'c':
                            englishParsingOut.Append("accent different from BHS, ", -1);
                            break;
                        case 'k':
                            englishParsingOut.Append("consonant different from BHS, ", -1);
                            break;
                        case 'm':
                            englishParsingOut.Append("miscellaneous notes and more than one bracket category applies, ", -1);
                            break;
                        case 'n':
                            englishParsingOut.Append("anomalous form, ", -1);
                            break;
                        case 'p':
                            englishParsingOut.Append("punctuation different from BHS, ", -1);
                            break;
                        case 'q':
                            englishParsingOut.Append("kethib/qere understanding with the Leningrad Codex against BHS, ", -1);
                            break;
                        case 't':
                            englishParsingOut.Append("consonant, vowel, or punctuation against BHS, ", -1);
                            break;
                        case 'v':
                            englishParsingOut.Append("vowel different from BHS, ", -1);
                            break;
                        case 'y':
                            englishParsingOut.Append("yathir reading in the Leningrad Codex designated as qere following Dotan and BHS, ", -1);
                            break;
                        default:
                            englishParsingOut.Append("interpretation unknown", -1);
                            // As with unknown 'X' codes, an unknown bracket code moves the offset
                            // to the end of the key.
                            nextIndexToParse = (toParse.Length() - toParseIndex);
                            break;
                    }
                    break;
                default:
                    englishParsingOut.Append("interpretation unknown", -1);
                    nextIndexToParse = (toParse.Length() - toParseIndex);
                    break;
        }

            // Continues only if another 'X' or ']' group starts right after this one. Each call
            // moves forward at least two characters, so the calls always end.
            if (toParse.Length() > (toParseIndex + nextIndexToParse))
            {
                if((toParse.CharAt(toParseIndex + nextIndexToParse) == 'X') || (toParse.CharAt(toParseIndex + nextIndexToParse) == ']'))
                {
                    // Groups chain from left to right. For example, "X3ms]1" first reads the
                    // person suffix, then finds ']' at offset 4, so "suffix: 3rd person,
                    // masculine, singular, " is followed by the bracket note.
                    ParseSuffixInformation(toParse, (toParseIndex + nextIndexToParse), englishParsingOut);
                }
            }
        }
        #endregion
    }
}
