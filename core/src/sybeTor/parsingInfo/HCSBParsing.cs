/*
 * Turns a compact morphology code into readable English such as "noun, genitive, masculine,
 * singular". parse clears the caller's output buffer and, for version-1 documents, first rewrites
 * the code's leading letter. It then dispatches on the part-of-speech letter at index 0 and reads
 * further letters at fixed positions, which depend on that letter and on a subtype letter at index
 * 1. Four helpers decode the shared case, gender, number and person letters, each appending one
 * term that ends in ", ". parse trims the final separator and returns the buffer it was given.
 */
using core.talleVia.prideDexs;
using core.talleVia.types;

namespace core.sybeTor.parsingInfo
{
    /// <summary>
    /// Implements Parsing for codes whose field positions are fixed per part of speech. The only
    /// state is documentVersion, which turns the leading-letter rewriting in parse on or off, so
    /// one instance can be reused across calls for documents of the same version.
    /// </summary>
    internal class HCSBParsing : otObject, Parsing
    {
        /// <summary>
        /// Format version of the codes being read. At 1 or below, parse rewrites a leading 'p' or
        /// 's' before dispatching; above 1 the code is read as given.
        /// </summary>
        private int documentVersion;
        private void convHelper()
        {
        }

        /// <summary>
        /// A new instance starts at version 1, so the version-1 rewriting applies until
        /// setDocumentVersion is given a value above 1.
        /// </summary>
        public HCSBParsing()
        {
            documentVersion = 1;
        }

        public virtual int getDocumentVersion()
        {
            return documentVersion;
        }

        /// <summary>
        /// Takes effect on the next parse call. There is no range check, so zero and negative
        /// values behave exactly like 1.
        /// </summary>
        public virtual void setDocumentVersion(int documentVersion)
        {
            this.documentVersion = documentVersion;
        }

        /// <summary>
        /// Fills englishParsingOut from toParse and returns the same buffer. Most branches index
        /// straight into the code with no length check, so the caller must pass a code long enough
        /// for its part of speech. Only the optional trailing fields are read after a length test:
        /// adjective and adverb degree, conjunction and particle kind, personal-pronoun gender and
        /// the verb's second-tense marker.
        /// </summary>
        public virtual otMutableString parse(otMutableString toParse, otMutableString englishParsingOut)
        {
            
            var toParseIndex = 0;
            
            // Clearing first lets one buffer be reused across calls, so each description starts
            // empty and never carries terms from the previous code.
            englishParsingOut.Clear();

            {
                toParseIndex = 0;
                // Version-1 codes have their first letter normalised before dispatch. This changes
                // toParse itself, so later reads see the rewritten code.
                if (documentVersion <= 1)
                {
                    switch (toParse.CharAt(0))
                    {
                        // A leading 'p' is overwritten with 'o', so version-1 codes starting with
                        // 'p' are read by the preposition branch, never the pronoun branch.
                        case 'p':
                            toParse.ReplaceCharAt('o', 0);
                            break;
                        // A leading 's' adds "substantive, " and cuts the code with SetToSubstring
                        // from index 1. The following letter then becomes the part of speech at
                        // index 0, and every offset below counts from it.
                        case 's':
                            englishParsingOut.Append("substantive, ", - 1);
                            toParse.SetToSubstring(1, toParse.Length() - 1);
                            break;
                    }
                }
                // Dispatches on the part-of-speech letter at index 0. Each branch then reads its
                // fields at literal offsets counted from the start of the code.
                switch (toParse.CharAt(toParseIndex++))
                {
                    case 'n':
                    {
                        englishParsingOut.Append("noun, ", - 1);
                        // Proper nouns have an extra letter at index 1, which shifts case, gender
                        // and number from indices 2–4 to 3–5. For a common noun whose letters at
                        // 2, 3 and 4 are 'g', 'm' and 's', the trimmed result is "noun, genitive,
                        // masculine, singular".
                        if (toParse.CharAt(1) == 'p')
                        {
                            englishParsingOut.Append("proper, ", - 1);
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
                    }

                    case 'a':
                    {
                        englishParsingOut.Append("adjective, ", - 1);
                        // Case normally starts at index 3, after the subtype letter at 1 and one
                        // more character at 2. A '%' at index 1 adds no subtype term and moves
                        // case to index 2, so gender and number then sit at 3 and 4.
                        short toParseIndex3 = 3;

                        switch (toParse.CharAt(1))
                        {
                            case '%':
                                toParseIndex3 = 2;
                                break;
                            case 'p':
                                englishParsingOut.Append("proper, ", - 1);
                                break;
                            case 'v':
                                englishParsingOut.Append("verbal, ", - 1);
                                break;
                            case 'o':
                                englishParsingOut.Append("ordinal, ", - 1);
                                break;
                            case 'c':
                                englishParsingOut.Append("cardinal, ", - 1);
                                break;
                            case 'n':
                                englishParsingOut.Append("numeral, ", - 1);
                                break;
                            case 'x':
                                englishParsingOut.Append("indefinite, ", - 1);
                                break;
                            case 'd':
                                englishParsingOut.Append("demonstrative, ", - 1);
                                break;
                            case 's':
                                englishParsingOut.Append("possessive, ", - 1);
                                break;
                            // An unlisted subtype letter adds the unknown marker but still reads
                            // case, gender and number at the default offsets 3, 4 and 5.
                            default:
                                englishParsingOut.Append("interpretation unknown", - 1);
                                break;
                        }
                        parseCase(toParse.CharAt(toParseIndex3), englishParsingOut);
                        parseGender(toParse.CharAt(toParseIndex3 + 1), englishParsingOut);
                        parseNumber(toParse.CharAt(toParseIndex3 + 2), englishParsingOut);
                        // The degree letter sits two places after the number letter and is read
                        // only when the code reaches it. With '%' the number is at 4 and the
                        // degree at 6, read only when the length exceeds 6. Codes that stop after
                        // the number end in "…, singular" once the separator is trimmed. Because
                        // the degree terms carry no ", ", a result with a degree ends in
                        // "comparative" or "superlative".
                        if (toParse.Length() > toParseIndex3 + 4)
                        {
                            switch (toParse.CharAt(toParseIndex3 + 4))
                            {
                                case 'c':
                                    englishParsingOut.Append("comparative", - 1);
                                    break;
                                case 's':
                                    englishParsingOut.Append("superlative", - 1);
                                    break;
                                default:
                                    englishParsingOut.Append("interpretation unknown", - 1);
                                    break;
                            }
                        }
                        break;
                    }

                    // Reached for a leading 'p' only when documentVersion is above 1, or after a
                    // leading 's' was cut away. Each subtype reads its fields at fixed offsets. An
                    // unlisted subtype letter leaves just "pronoun" after trimming.
                    case 'p':
                    {
                        englishParsingOut.Append("pronoun, ", - 1);
                        switch (toParse.CharAt(1))
                        {
                            case 'd':
                                englishParsingOut.Append("demonstrative, ", - 1);
                                parseCase(toParse.CharAt(3), englishParsingOut);
                                parseGender(toParse.CharAt(4), englishParsingOut);
                                parseNumber(toParse.CharAt(5), englishParsingOut);
                                break;
                            case 'i':
                                englishParsingOut.Append("interrogative, ", - 1);
                                parseCase(toParse.CharAt(3), englishParsingOut);
                                parseGender(toParse.CharAt(4), englishParsingOut);
                                parseNumber(toParse.CharAt(5), englishParsingOut);
                                break;
                            case 'x':
                                englishParsingOut.Append("indefinite, ", - 1);
                                parseCase(toParse.CharAt(3), englishParsingOut);
                                parseGender(toParse.CharAt(4), englishParsingOut);
                                parseNumber(toParse.CharAt(5), englishParsingOut);
                                break;
                            case 'r':
                                englishParsingOut.Append("relative, ", - 1);
                                // An 'i' at index 2 marks the indefinite relative form. It shifts
                                // case, gender and number one place right, from indices 3–5 to
                                // 4–6.
                                if (toParse.CharAt(2) == 'i')
                                {
                                    englishParsingOut.Append("indefinite, ", - 1);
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
                            case 'p':
                                englishParsingOut.Append("personal, ", - 1);
                                // Intensive personal pronouns ('i' at index 2) use indices 4–6,
                                // the same layout as the indefinite relative.
                                if (toParse.CharAt(2) == 'i')
                                {
                                    englishParsingOut.Append("intensive, ", - 1);
                                    parseCase(toParse.CharAt(4), englishParsingOut);
                                    parseGender(toParse.CharAt(5), englishParsingOut);
                                    parseNumber(toParse.CharAt(6), englishParsingOut);
                                }
                                else
                                {
                                    // Plain personal pronouns carry a person digit at index 3
                                    // before the case letter at 4.
                                    parsePerson(toParse.CharAt(3), englishParsingOut);
                                    parseCase(toParse.CharAt(4), englishParsingOut);
                                    // Gender is present only in codes of 7 or more characters. A
                                    // 6-character code has its letter at index 5 read as number,
                                    // giving for example "pronoun, personal, first, nominative,
                                    // singular" with no gender term.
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
                            case 'f':
                                // Reflexive pronouns always carry both person and gender, so all
                                // four fields are read from indices 3–6 with no length check.
                                englishParsingOut.Append("reflexive, ", - 1);
                                parsePerson(toParse.CharAt(3), englishParsingOut);
                                parseCase(toParse.CharAt(4), englishParsingOut);
                                parseGender(toParse.CharAt(5), englishParsingOut);
                                parseNumber(toParse.CharAt(6), englishParsingOut);
                                break;
                            case 'c':
                                englishParsingOut.Append("reciprocal, ", - 1);
                                parseCase(toParse.CharAt(3), englishParsingOut);
                                parseGender(toParse.CharAt(4), englishParsingOut);
                                parseNumber(toParse.CharAt(5), englishParsingOut);
                                break;
                            case 'k':
                                englishParsingOut.Append("correlative, ", - 1);
                                parseCase(toParse.CharAt(3), englishParsingOut);
                                parseGender(toParse.CharAt(4), englishParsingOut);
                                parseNumber(toParse.CharAt(5), englishParsingOut);
                                break;
                        }
                        break;
                    }

                    case 'v':
                    {
                        englishParsingOut.Append("verb, ", - 1);
                        // Verb fields start at index 2: tense at 2, voice at 3 and mood at 4.
                        // Index 1 is never examined. toParseIndex2 is stepped past each field and
                        // then past the mood-specific fields, so it ends where an optional '2'
                        // marker may follow.
                        short toParseIndex2 = 2;
                        switch (toParse.CharAt(toParseIndex2))
                        {
                            case 'a':
                                englishParsingOut.Append("aorist, ", - 1);
                                break;
                            case 'f':
                                englishParsingOut.Append("future, ", - 1);
                                break;
                            case 'i':
                                englishParsingOut.Append("imperfect, ", - 1);
                                break;
                            case 'p':
                                englishParsingOut.Append("present, ", - 1);
                                break;
                            case 'r':
                                englishParsingOut.Append("perfect, ", - 1);
                                break;
                            case 'l':
                                englishParsingOut.Append("pluperfect, ", - 1);
                                break;
                            case 'z':
                                englishParsingOut.Append("future perfect, ", - 1);
                                break;
                            default:
                                englishParsingOut.Append("interpretation unknown", - 1);
                                break;
                        }
                        toParseIndex2++;
                        switch (toParse.CharAt(toParseIndex2))
                        {
                            case 'a':
                                englishParsingOut.Append("active, ", - 1);
                                break;
                            case 'm':
                                englishParsingOut.Append("middle, ", - 1);
                                break;
                            case 'p':
                                englishParsingOut.Append("passive, ", - 1);
                                break;
                            case 'x':
                                englishParsingOut.Append("no voice, ", - 1);
                                break;
                            default:
                                englishParsingOut.Append("interpretation unknown", - 1);
                                break;
                        }
                        toParseIndex2++;
                        // isDone stays true only for indicative, imperative, subjunctive and
                        // optative, whose person and number are read after this switch.
                        // Participles, infinitives and unknown moods set their own end position
                        // and clear it.
                        var isDone = true;
                        switch (toParse.CharAt(toParseIndex2))
                        {
                            case 'i':
                                englishParsingOut.Append("indicative, ", - 1);
                                break;
                            case 'p':
                                englishParsingOut.Append("participle, ", - 1);
                                // Participles skip index 5 and take case, gender and number from
                                // 6, 7 and 8. Adding 6 to 4 leaves toParseIndex2 at 10, past one
                                // more character at 9.
                                parseCase(toParse.CharAt(toParseIndex2 + 2), englishParsingOut);
                                parseGender(toParse.CharAt(toParseIndex2 + 3), englishParsingOut);
                                parseNumber(toParse.CharAt(toParseIndex2 + 4), englishParsingOut);
                                toParseIndex2 += 6;
                                isDone = false;
                                break;
                            case 'm':
                                englishParsingOut.Append("imperative, ", - 1);
                                break;
                            case 'n':
                                englishParsingOut.Append("infinitive, ", - 1);
                                // Infinitives carry no person or number, so only the position
                                // moves, from 4 to 6. The default case below does the same, so an
                                // unknown mood adds no person or number either.
                                toParseIndex2 += 2;
                                isDone = false;
                                break;
                            case 's':
                                englishParsingOut.Append("subjunctive, ", - 1);
                                break;
                            case 'o':
                                englishParsingOut.Append("optative, ", - 1);
                                break;
                            default:
                                englishParsingOut.Append("interpretation unknown", - 1);
                                toParseIndex2 += 2;
                                isDone = false;
                                break;
                        }
                        if (isDone)
                        {
                            // Finite moods read person from 6 and number from 7, and adding 5
                            // moves the index from 4 to 9. Letters 'a', 'a', 'i' at 2–4 with '3'
                            // and 's' at 6–7 give "verb, aorist, active, indicative, third,
                            // singular".
                            parsePerson(toParse.CharAt(toParseIndex2 + 2), englishParsingOut);
                            parseNumber(toParse.CharAt(toParseIndex2 + 3), englishParsingOut);
                            toParseIndex2 += 5;
                        }
                        // A '2' at the computed end position appends "second (of tense)", and the
                        // length check makes the marker optional. This term has no trailing ", ",
                        // so the final trim leaves the preceding separator in place, as in "…,
                        // singular, second (of tense)".
                        if (toParse.Length() > toParseIndex2 && toParse.CharAt(toParseIndex2) == '2')
                        {
                            englishParsingOut.Append("second (of tense)", - 1);
                            toParseIndex2++;
                        }
                        break;
                    }
                    case 'c':

                        englishParsingOut.Append("conjunction, ", - 1);

                        // Index 1 picks coordinating or subordinating. The finer kind at index 3
                        // is optional and read only when the code has more than 3 characters. Any
                        // other letter at index 1 yields "conjunction, interpretation unknown".
                        if (toParse.CharAt(1) == 'c')
                        {
                            englishParsingOut.Append("coordinating, ", - 1);
                            if (toParse.Length() > 3)
                            {
                                switch (toParse.CharAt(3))
                                {
                                    case 'f':
                                        englishParsingOut.Append("continuative", - 1);
                                        break;
                                    case 'c':
                                        englishParsingOut.Append("correlative", - 1);
                                        break;
                                    case 'd':
                                        englishParsingOut.Append("disjunctive", - 1);
                                        break;
                                    case 'w':
                                        englishParsingOut.Append("interrogative", - 1);
                                        break;
                                    case 'a':
                                        englishParsingOut.Append("copulative", - 1);
                                        break;
                                    case 'i':
                                        englishParsingOut.Append("inferential", - 1);
                                        break;
                                    case 'x':
                                        englishParsingOut.Append("explanatory", - 1);
                                        break;
                                    case 'v':
                                        englishParsingOut.Append("adversative", - 1);
                                        break;
                                    case 'g':
                                        englishParsingOut.Append("imperatival", - 1);
                                        break;
                                    default:
                                        englishParsingOut.Append("interpretation unknown", - 1);
                                        break;
                                }
                            }
                        }
                        else if (toParse.CharAt(1) == 's')
                        {
                            englishParsingOut.Append("subordinating, ", - 1);
                            if (toParse.Length() > 3)
                            {
                                switch (toParse.CharAt(3))
                                {
                                    case 'b':
                                        englishParsingOut.Append("causal", - 1);
                                        break;
                                    case 's':
                                        englishParsingOut.Append("conditional", - 1);
                                        break;
                                    case 'l':
                                        englishParsingOut.Append("locational", - 1);
                                        break;
                                    case 'e':
                                        englishParsingOut.Append("equative", - 1);
                                        break;
                                    case 'p':
                                        englishParsingOut.Append("comparative", - 1);
                                        break;
                                    case 'n':
                                        englishParsingOut.Append("resultative", - 1);
                                        break;
                                    case 'q':
                                        englishParsingOut.Append("concessive", - 1);
                                        break;
                                    case 't':
                                        englishParsingOut.Append("temporal", - 1);
                                        break;
                                    case 'r':
                                        englishParsingOut.Append("recitative", - 1);
                                        break;
                                    case 'u':
                                        englishParsingOut.Append("purposive", - 1);
                                        break;
                                    default:
                                        englishParsingOut.Append("interpretation unknown", - 1);
                                        break;
                                }
                            }
                        }
                        else
                        {
                            englishParsingOut.Append("interpretation unknown", - 1);
                        }
                        break;

                    case 'i':

                        // Interjections have no further fields, and any later letters are ignored.
                        englishParsingOut.Append("interjection", - 1);
                        break;

                    case 'r':

                        // Articles skip index 1 and read case, gender and number from indices 2, 3
                        // and 4.
                        englishParsingOut.Append("article, ", - 1);
                        parseCase(toParse.CharAt(2), englishParsingOut);
                        parseGender(toParse.CharAt(3), englishParsingOut);
                        parseNumber(toParse.CharAt(4), englishParsingOut);
                        break;

                    case 'd':
                    {
                        englishParsingOut.Append("adverb, ", - 1);
                        // A one-letter code gives just "adverb" after trimming. Otherwise index 1
                        // holds a subtype, and an optional degree letter sits at index 3, or at 2
                        // when index 1 is '%'. For "d%c" the '%' moves the index to 2, the length
                        // 3 exceeds it, and the result is "adverb, comparative".
                        short toParseIndex2 = 3;
                        if (toParse.Length() > 1)
                        {
                            switch (toParse.CharAt(1))
                            {
                                case '%':
                                    toParseIndex2 = 2;
                                    break;
                                case 'p':
                                    englishParsingOut.Append("proper, ", - 1);
                                    break;
                                case 't':
                                    englishParsingOut.Append("temporal, ", - 1);
                                    break;
                                case 'l':
                                    englishParsingOut.Append("place, ", - 1);
                                    break;
                                case 'f':
                                    englishParsingOut.Append("frequency, ", - 1);
                                    break;
                                case 'n':
                                    englishParsingOut.Append("sequence, ", - 1);
                                    break;
                                case 'd':
                                    englishParsingOut.Append("demonstration, ", - 1);
                                    break;
                                case 'i':
                                    englishParsingOut.Append("intensity, ", - 1);
                                    break;
                                case 's':
                                    englishParsingOut.Append("similarity, ", - 1);
                                    break;
                                default:
                                    englishParsingOut.Append("interpretation unknown", - 1);
                                    break;
                            }
                            // Any letter at the degree position other than 'c' or 's' appends the
                            // unknown marker.
                            if (toParse.Length() > toParseIndex2)
                            {
                                if (toParse.CharAt(toParseIndex2) == 'c')
                                {
                                    englishParsingOut.Append("comparative", - 1);
                                }
                                else if (toParse.CharAt(toParseIndex2) == 's')
                                {
                                    englishParsingOut.Append("superlative", - 1);
                                }
                                else
                                {
                                    englishParsingOut.Append("interpretation unknown", - 1);
                                }
                            }
                        }
                        break;
                    }

                    case 'o':
                    {
                        englishParsingOut.Append("preposition, ", - 1);
                        // A '%' at index 1 puts the governed case letter at index 2, accepting n,
                        // g, d, a or x. Otherwise the preposition is labelled improper and only a
                        // dative or genitive letter at index 3 is recognised. Under version 1,
                        // codes that began with 'p' arrive here after the rewrite to 'o'.
                        if (toParse.CharAt(1) == '%')
                        {
                            switch (toParse.CharAt(2))
                            {
                                case 'n':
                                    englishParsingOut.Append("governing a nominative", - 1);
                                    break;
                                case 'g':
                                    englishParsingOut.Append("governing a genitive", - 1);
                                    break;
                                case 'd':
                                    englishParsingOut.Append("governing a dative", - 1);
                                    break;
                                case 'a':
                                    englishParsingOut.Append("governing an accusative", - 1);
                                    break;
                                case 'x':
                                    englishParsingOut.Append("governing no case", - 1);
                                    break;
                                default:
                                    englishParsingOut.Append("interpretation unknown", - 1);
                                    break;
                            }
                        }
                        else
                        {
                            englishParsingOut.Append("improper, ", - 1);
                            switch (toParse.CharAt(3))
                            {
                                case 'd':
                                    englishParsingOut.Append("governing a dative", - 1);
                                    break;
                                case 'g':
                                    englishParsingOut.Append("governing a genitive", - 1);
                                    break;
                                default:
                                    englishParsingOut.Append("interpretation unknown", - 1);
                                    break;
                            }
                        }
                        break;
                    }

                    case 'q':
                    {
                        englishParsingOut.Append("particle, ", - 1);
                        // The particle kind at index 2 is optional and read only when the code is
                        // longer than 2. A shorter code yields just "particle".
                        if (toParse.Length() > 2)
                        {
                            switch (toParse.CharAt(2))
                            {
                                case 'n':
                                    englishParsingOut.Append("negative", - 1);
                                    break;
                                case 'i':
                                    englishParsingOut.Append("interrogative", - 1);
                                    break;
                                case 'q':
                                    englishParsingOut.Append("indefinite", - 1);
                                    break;
                                case 'h':
                                    englishParsingOut.Append("Hebrew word transliterated", - 1);
                                    break;
                                case 'a':
                                    englishParsingOut.Append("Aramaic word transliterated", - 1);
                                    break;
                                case 'l':
                                    englishParsingOut.Append("alternating", - 1);
                                    break;
                                case 'm':
                                    englishParsingOut.Append("emphatic", - 1);
                                    break;
                                case 'd':
                                    englishParsingOut.Append("disjunctive", - 1);
                                    break;
                                case 'c':
                                    englishParsingOut.Append("comparative", - 1);
                                    break;
                                case 'u':
                                    englishParsingOut.Append("hypothetical", - 1);
                                    break;
                                case 'g':
                                    englishParsingOut.Append("contingent", - 1);
                                    break;
                                default:
                                    englishParsingOut.Append("interpretation unknown", - 1);
                                    break;
                            }
                        }
                        break;
                    }

                    default:
                        // For an unrecognised part-of-speech letter the whole description is the
                        // unknown marker.
                        englishParsingOut.Append("interpretation unknown", - 1);
                        break;
                }
            }

            // Every branch appends at least one term, the shortest being "adverb, ", so the output
            // always has at least two characters before these reads. When it ends in ", " the last
            // two characters are cut, so "noun, genitive, masculine, singular, " becomes "noun,
            // genitive, masculine, singular". Results ending in a term with no separator, such as
            // "comparative" or "governing a dative", are returned unchanged.
            var printStringLength = englishParsingOut.Length();
            if ((englishParsingOut.CharAt(printStringLength - 2) == ',') && (englishParsingOut.CharAt(printStringLength - 1) == ' '))
            {
                englishParsingOut.SetToSubstring(0, englishParsingOut.Length() - 2);
            }

            return englishParsingOut;
        }

        /// <summary>
        /// Appends the English case name followed by ", ". Every branch calls it before gender and
        /// number, so the output order is case, gender, number.
        /// </summary>
        private void parseCase(char caseChar, otMutableString englishParsingOut)
        {
            switch (caseChar)
            {
                case 'n':
                    englishParsingOut.Append("nominative, ", - 1);
                    break;
                case 'g':
                    englishParsingOut.Append("genitive, ", - 1);
                    break;
                case 'd':
                    englishParsingOut.Append("dative, ", - 1);
                    break;
                case 'a':
                    englishParsingOut.Append("accusative, ", - 1);
                    break;
                case 'v':
                    englishParsingOut.Append("vocative, ", - 1);
                    break;
                // The unknown marker has no trailing ", ", so the next term is appended directly
                // after it with no separator.
                default:
                    englishParsingOut.Append("interpretation unknown", - 1);
                    break;
            }
        }

        /// <summary>
        /// Gender letters m, f and n. Each known term ends in ", ", like the other helpers.
        /// </summary>
        private void parseGender(char gender, otMutableString englishParsingOut)
        {
            switch (gender)
            {
                case 'm':
                    englishParsingOut.Append("masculine, ", - 1);
                    break;
                case 'f':
                    englishParsingOut.Append("feminine, ", - 1);
                    break;
                case 'n':
                    englishParsingOut.Append("neuter, ", - 1);
                    break;
                default:
                    englishParsingOut.Append("interpretation unknown", - 1);
                    break;
            }
        }

        /// <summary>
        /// Number letters: 'd' is accepted as dual alongside singular and plural.
        /// </summary>
        private void parseNumber(char number, otMutableString englishParsingOut)
        {
            switch (number)
            {
                case 'p':
                    englishParsingOut.Append("plural, ", - 1);
                    break;
                case 'd':
                    englishParsingOut.Append("dual, ", - 1);
                    break;
                case 's':
                    englishParsingOut.Append("singular, ", - 1);
                    break;
                default:
                    englishParsingOut.Append("interpretation unknown", - 1);
                    break;
            }
        }

        /// <summary>
        /// Person is a digit from '1' to '3' rather than a letter. Only finite verbs and personal
        /// or reflexive pronouns call this.
        /// </summary>
        private void parsePerson(char person, otMutableString englishParsingOut)
        {
            switch (person)
            {
                case '1':
                    englishParsingOut.Append("first, ", - 1);
                    break;
                case '2':
                    englishParsingOut.Append("second, ", - 1);
                    break;
                case '3':
                    englishParsingOut.Append("third, ", - 1);
                    break;
                default:
                    englishParsingOut.Append("interpretation unknown", - 1);
                    break;
            }
        }
    }
}
