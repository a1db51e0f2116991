/*
 * Converts a positional morphology code into an English description. Here the first letter names
 * the word class, and substantives ('s') carry a second letter choosing noun, adjective or
 * pronoun. parse clears the output buffer and reads the leading letters with a post-incremented
 * index, then reads later fields at offsets relative to that index. Terms are appended through
 * case, gender, number and person helpers, which also accept 'x' for an unknown value. Noun,
 * adjective and verb branches pass the start of a trailing segment to declension or stem helpers,
 * and a final step trims the last ", ".
 */
using core.talleVia.prideDexs;
using core.talleVia.types;

namespace core.sybeTor.parsingInfo
{
    /// <summary>
    /// Holds no fields, so one instance can serve any number of calls. Every code is read with a
    /// single fixed layout and no version switch.
    /// </summary>
    internal class LXXParsing : otObject, Parsing
    {
        private void convHelper()
        {
        }

        public LXXParsing()
        {
        }

        /// <summary>
        /// Fills englishParsingOut from toParse and returns that same buffer. Field reads carry few
        /// length checks, so the code must be long enough for its class, including any degree
        /// letter an adjective branch reaches for.
        /// </summary>
        public virtual otMutableString parse(otMutableString toParse, otMutableString englishParsingOut)
        {
            var toParseIndex = 0;
            
            englishParsingOut.Clear();

            {
                // Reading index 0 leaves toParseIndex at 1, where the substantive class,
                // conjunction kind or preposition case letter is found.
                switch (toParse.CharAt(toParseIndex++))
                {
                    case 's':

                        englishParsingOut.Append("substantive, ", - 1);
                        
                        // After this read toParseIndex is 2, pointing at the subtype letter of
                        // nouns, adjectives and pronouns.
                        switch (toParse.CharAt(toParseIndex++))
                        {
                            case 'n':

                                englishParsingOut.Append("noun, ", - 1);

                                // The noun subtype at index 2 is consumed here, leaving
                                // toParseIndex at 3. The else-if tests look back at that same
                                // letter through toParseIndex - 1.
                                if (toParse.CharAt(toParseIndex++) == 'p')
                                {
                                    englishParsingOut.Append("proper, ", - 1);
                                }
                                else if (toParse.CharAt(toParseIndex - 1) == 'c')
                                {
                                    englishParsingOut.Append("common, ", - 1);
                                }
                                else if (toParse.CharAt(toParseIndex - 1) == 'x')
                                {
                                    englishParsingOut.Append("unclassified, ", - 1);
                                }
                                else
                                {
                                    englishParsingOut.Append("interpretation unknown", - 1);
                                }
                                // With toParseIndex at 3, index 3 is skipped and case, gender and
                                // number come from 4, 5 and 6. Letters 's', 'n', 'c' followed by
                                // 'g', 'f', 's' at 4–6 give "substantive, noun, common, genitive,
                                // feminine, singular". The declension segment is taken to start at
                                // 8.
                                parseCase(toParse.CharAt(toParseIndex + 1), englishParsingOut);
                                parseGender(toParse.CharAt(toParseIndex + 2), englishParsingOut);
                                parseNumber(toParse.CharAt(toParseIndex + 3), englishParsingOut);
                                parseNounDeclension(toParse, toParseIndex + 5, englishParsingOut);
                                break;
                            case 'a':

                                englishParsingOut.Append("adjective, ", - 1);

                                // The adjective subtype is read at index 2 without advancing
                                // toParseIndex, so the fields normally start at 4. A '%' there
                                // adds no subtype term and starts them at 3.
                                var toParseIndex2 = toParseIndex + 2;
                                switch (toParse.CharAt(toParseIndex))
                                {
                                    case '%':
                                        toParseIndex2 = toParseIndex2 - 1;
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
                                    case 'i':
                                        englishParsingOut.Append("indefinite, ", - 1);
                                        break;
                                    case 'd':
                                        englishParsingOut.Append("demonstrative, ", - 1);
                                        break;
                                    case 's':
                                        englishParsingOut.Append("possessive, ", - 1);
                                        break;
                                    case 'g':
                                        englishParsingOut.Append("interrogative, ", - 1);
                                        break;
                                    case 't':
                                        englishParsingOut.Append("intensive, ", - 1);
                                        break;
                                    case 'r':
                                        englishParsingOut.Append("relative, ", - 1);
                                        break;
                                    case 'x':
                                        englishParsingOut.Append("no subtype, ", - 1);
                                        break;
                                    default:
                                        englishParsingOut.Append("interpretation unknown", - 1);
                                        break;
                                }
                                parseCase(toParse.CharAt(toParseIndex2), englishParsingOut);
                                parseGender(toParse.CharAt(toParseIndex2 + 1), englishParsingOut);
                                parseNumber(toParse.CharAt(toParseIndex2 + 2), englishParsingOut);
                                // The degree letter sits four places after case, at 8, or at 7
                                // with '%', and is read without a length check. A 'c' or 's' moves
                                // the index 6 places to 10 (or 9), past the degree and one more
                                // character. Any other letter appends nothing and moves the index
                                // 4 places to 8 (or 7), so the declension segment then starts at
                                // the degree position itself.
                                switch (toParse.CharAt(toParseIndex2 + 4))
                                {
                                    case 'c':
                                        englishParsingOut.Append("comparative", - 1);
                                        toParseIndex2 = (short)(toParseIndex2 + 6);
                                        break;
                                    case 's':
                                        englishParsingOut.Append("superlative", - 1);
                                        toParseIndex2 = (short)(toParseIndex2 + 6);
                                        break;
                                    default:
                                        toParseIndex2 = (short)(toParseIndex2 + 4);
                                        break;
                                }
                                parseAdjectiveDeclension(toParse, toParseIndex2, englishParsingOut);
                                break;

                            case 'p':

                                englishParsingOut.Append("pronoun, ", - 1);
                                
                                // The pronoun subtype at index 2 is consumed, leaving toParseIndex
                                // at 3, so the common layout reads case, gender and number from 4,
                                // 5 and 6. An unlisted subtype leaves "substantive, pronoun" after
                                // trimming.
                                switch (toParse.CharAt(toParseIndex++))
                                {
                                    case 'd':
                                        englishParsingOut.Append("demonstrative, ", - 1);
                                        parseCase(toParse.CharAt(toParseIndex + 1), englishParsingOut);
                                        parseGender(toParse.CharAt(toParseIndex + 2), englishParsingOut);
                                        parseNumber(toParse.CharAt(toParseIndex + 3), englishParsingOut);
                                        break;
                                    case 'i':
                                        englishParsingOut.Append("interrogative, ", - 1);
                                        parseCase(toParse.CharAt(toParseIndex + 1), englishParsingOut);
                                        parseGender(toParse.CharAt(toParseIndex + 2), englishParsingOut);
                                        parseNumber(toParse.CharAt(toParseIndex + 3), englishParsingOut);
                                        break;
                                    case 'x':
                                        englishParsingOut.Append("indefinite, ", - 1);
                                        parseCase(toParse.CharAt(toParseIndex + 1), englishParsingOut);
                                        parseGender(toParse.CharAt(toParseIndex + 2), englishParsingOut);
                                        parseNumber(toParse.CharAt(toParseIndex + 3), englishParsingOut);
                                        break;
                                    case 'r':
                                        englishParsingOut.Append("relative, ", - 1);
                                        // An 'i' at index 3 marks the indefinite relative form and
                                        // shifts the three fields one place right, to indices 5–7.
                                        if (toParse.CharAt(toParseIndex) == 'i')
                                        {
                                            englishParsingOut.Append("indefinite, ", - 1);
                                            parseCase(toParse.CharAt(toParseIndex + 2), englishParsingOut);
                                            parseGender(toParse.CharAt(toParseIndex + 3), englishParsingOut);
                                            parseNumber(toParse.CharAt(toParseIndex + 4), englishParsingOut);
                                        }
                                        else
                                        {
                                            parseCase(toParse.CharAt(toParseIndex + 1), englishParsingOut);
                                            parseGender(toParse.CharAt(toParseIndex + 2), englishParsingOut);
                                            parseNumber(toParse.CharAt(toParseIndex + 3), englishParsingOut);
                                        }
                                        break;
                                    case 'p':
                                        englishParsingOut.Append("personal, ", - 1);
                                        // Intensive personal pronouns ('i' at index 3) read case
                                        // at 5, and gender only when the code has at least 8
                                        // characters; otherwise the letter at 6 is number. Plain
                                        // personal pronouns read case at 4 and need 7 characters
                                        // for gender, so a 6-character code reads number from
                                        // index 5.
                                        if (toParse.CharAt(toParseIndex) == 'i')
                                        {
                                            englishParsingOut.Append("intensive, ", - 1);
                                            parseCase(toParse.CharAt(toParseIndex + 2), englishParsingOut);
                                            if (toParse.Length() >= 5 + toParseIndex)
                                            {
                                                parseGender(toParse.CharAt(toParseIndex + 3), englishParsingOut);
                                                parseNumber(toParse.CharAt(toParseIndex + 4), englishParsingOut);
                                            }
                                            else
                                            {
                                                parseNumber(toParse.CharAt(toParseIndex + 3), englishParsingOut);
                                            }
                                        }
                                        else
                                        {
                                            parseCase(toParse.CharAt(toParseIndex + 1), englishParsingOut);
                                            if (toParse.Length() >= 4 + toParseIndex)
                                            {
                                                parseGender(toParse.CharAt(toParseIndex + 2), englishParsingOut);
                                                parseNumber(toParse.CharAt(toParseIndex + 3), englishParsingOut);
                                            }
                                            else
                                            {
                                                parseNumber(toParse.CharAt(toParseIndex + 2), englishParsingOut);
                                            }
                                        }
                                        break;
                                    case 'f':
                                        englishParsingOut.Append("reflexive, ", - 1);
                                        parseCase(toParse.CharAt(toParseIndex + 1), englishParsingOut);
                                        parseGender(toParse.CharAt(toParseIndex + 2), englishParsingOut);
                                        parseNumber(toParse.CharAt(toParseIndex + 3), englishParsingOut);
                                        break;
                                    case 'c':
                                        englishParsingOut.Append("reciprocal, ", - 1);
                                        parseCase(toParse.CharAt(toParseIndex + 1), englishParsingOut);
                                        parseGender(toParse.CharAt(toParseIndex + 2), englishParsingOut);
                                        parseNumber(toParse.CharAt(toParseIndex + 3), englishParsingOut);
                                        break;
                                    case 'k':
                                        englishParsingOut.Append("correlative, ", - 1);
                                        parseCase(toParse.CharAt(toParseIndex + 1), englishParsingOut);
                                        parseGender(toParse.CharAt(toParseIndex + 2), englishParsingOut);
                                        parseNumber(toParse.CharAt(toParseIndex + 3), englishParsingOut);
                                        break;
                                }
                                break;
                            default:
                                englishParsingOut.Append("interpretation unknown", - 1);
                                break;
                        }
                        break;

                    case 'v':

                        englishParsingOut.Append("verb, ", - 1);

                        // Verb fields are read with a post-incremented index from 2: tense at 2,
                        // voice at 3 and mood at 4, leaving toParseIndex3 at 5. Index 1 is not
                        // examined.
                        short toParseIndex3 = 2;
                        
                        switch (toParse.CharAt(toParseIndex3++))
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
                        switch (toParse.CharAt(toParseIndex3++))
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
                        // isDone stays true for indicative, imperative, subjunctive and optative,
                        // the moods whose person and number follow this switch.
                        var isDone = true;
                        switch (toParse.CharAt(toParseIndex3++))
                        {
                            case 'i':
                                englishParsingOut.Append("indicative, ", - 1);
                                break;
                            case 'p':
                                englishParsingOut.Append("participle, ", - 1);
                                // Participle case, gender and number come from 6, 7 and 8. Adding
                                // 5 to 5 leaves the index at 10 for the stem segment.
                                parseCase(toParse.CharAt(toParseIndex3 + 1), englishParsingOut);
                                parseGender(toParse.CharAt(toParseIndex3 + 2), englishParsingOut);
                                parseNumber(toParse.CharAt(toParseIndex3 + 3), englishParsingOut);
                                toParseIndex3 = (short)(toParseIndex3 + 5);
                                isDone = false;
                                break;
                            case 'm':
                                englishParsingOut.Append("imperative, ", - 1);
                                break;
                            case 'n':
                                englishParsingOut.Append("infinitive, ", - 1);
                                // Infinitive and unknown moods move the index only from 5 to 6 and
                                // read no person or number.
                                toParseIndex3++;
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
                                toParseIndex3++;
                                isDone = false;
                                break;
                        }
                        if (isDone)
                        {
                            // Finite verbs take person from 6 and number from 7, and adding 4
                            // moves the index from 5 to 9. So the stem segment starts at 9 for
                            // finite verbs, at 10 for participles and at 6 otherwise. For example,
                            // 'a', 'a', 'i' at 2–4 with '3', 's' at 6–7 give "verb, aorist,
                            // active, indicative, third, singular".
                            parsePerson(toParse.CharAt(toParseIndex3 + 1), englishParsingOut);
                            parseNumber(toParse.CharAt(toParseIndex3 + 2), englishParsingOut);
                            toParseIndex3 += 4;
                        }
                        parseVerbStem(toParse, toParseIndex3, englishParsingOut);
                        break;

                    case 'c':

                        englishParsingOut.Append("conjunction, ", - 1);

                        // toParseIndex is 1 here, so the conjunction kind is the letter at index
                        // 1, and nothing after it is read.
                        if (toParse.CharAt(toParseIndex) == 'c')
                        {
                            englishParsingOut.Append("coordinating, ", - 1);
                        }
                        else if (toParse.CharAt(toParseIndex) == 's')
                        {
                            englishParsingOut.Append("subordinating, ", - 1);
                        }
                        else
                        {
                            englishParsingOut.Append("interpretation unknown", - 1);
                        }
                        break;

                    case 'i':

                        englishParsingOut.Append("interjection", - 1);
                        break;

                    case 'r':

                        // Article fields come from indices 2, 3 and 4, skipping the letter at 1.
                        englishParsingOut.Append("article, ", - 1);
                        parseCase(toParse.CharAt(toParseIndex + 1), englishParsingOut);
                        parseGender(toParse.CharAt(toParseIndex + 2), englishParsingOut);
                        parseNumber(toParse.CharAt(toParseIndex + 3), englishParsingOut);
                        break;

                    case 'd':

                        // Adverbs, like particles and interjections, read nothing beyond index 0
                        // and carry no trailing separator.
                        englishParsingOut.Append("adverb", - 1);
                        break;

                    case 'p':

                        englishParsingOut.Append("preposition, ", - 1);

                        // The governed case letter is at index 1, where 'u' marks an uncertain
                        // case. Later letters are ignored.
                        switch (toParse.CharAt(toParseIndex++))
                        {
                            case 'g':
                                englishParsingOut.Append("governing a genitive", - 1);
                                break;
                            case 'd':
                                englishParsingOut.Append("governing a dative", - 1);
                                break;
                            case 'a':
                                englishParsingOut.Append("governing an accusative", - 1);
                                break;
                            case 'u':
                                englishParsingOut.Append("governing uncertain case", - 1);
                                break;
                            default:
                                englishParsingOut.Append("interpretation unknown", - 1);
                                break;
                        }
                        break;

                    case 'q':

                        englishParsingOut.Append("particle", - 1);
                        break;

                    default:
                        englishParsingOut.Append("interpretation unknown", - 1);
                        
                        break;
                }
            }

            // Every branch appends at least one term, the shortest being "adverb", so the output
            // has at least two characters. A trailing ", " is cut, turning "…, third, singular, "
            // into "…, third, singular". Endings without a separator, such as "particle" or
            // "comparative", are left as they are.
            var printStringLength = englishParsingOut.Length();
            if ((englishParsingOut.CharAt(printStringLength - 2) == ',') && (englishParsingOut.CharAt(printStringLength - 1) == ' '))
            {
                englishParsingOut.SetToSubstring(0, englishParsingOut.Length() - 2);
            }
            
            return englishParsingOut;
        }

        /// <summary>
        /// Appends the case name with a trailing ", ". The 'x' term "unknown case, " keeps the
        /// separator, unlike the "interpretation unknown" fallback for unlisted letters, which is
        /// joined directly to whatever follows.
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
                case 'x':
                    englishParsingOut.Append("unknown case, ", - 1);
                    break;
                default:
                    englishParsingOut.Append("interpretation unknown", - 1);
                    break;
            }
        }

        /// <summary>
        /// Gender letters m, f and n, plus 'x' for an unknown gender, each appended with ", ".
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
                case 'x':
                    englishParsingOut.Append("unknown gender, ", - 1);
                    break;
                default:
                    englishParsingOut.Append("interpretation unknown", - 1);
                    break;
            }
        }

        /// <summary>
        /// Number letters s, p and d, plus 'x' for an unknown number.
        /// </summary>
        private void parseNumber(char number, otMutableString englishParsingOut)
        {
            switch (number)
            {
                case 's':
                    englishParsingOut.Append("singular, ", - 1);
                    break;
                case 'p':
                    englishParsingOut.Append("plural, ", - 1);
                    break;
                case 'd':
                    englishParsingOut.Append("dual, ", - 1);
                    break;
                case 'x':
                    englishParsingOut.Append("unknown number, ", - 1);
                    break;
                default:
                    englishParsingOut.Append("interpretation unknown", - 1);
                    break;
            }
        }

        /// <summary>
        /// Person digits '1' to '3', plus 'x' for an unknown person. Only finite verbs call this.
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
                case 'x':
                    englishParsingOut.Append("unknown person, ", - 1);
                    break;
                default:
                    englishParsingOut.Append("interpretation unknown", - 1);
                    break;
            }
        }

        /// <summary>
        /// Receives the full code and the start index of the noun declension segment, which parse
        /// always passes as 8.
        /// </summary>
        private void parseNounDeclension(otMutableString toParse, int toParseIndex, otMutableString englishParsingOut)
        {
        }

        /// <summary>
        /// Receives the start index of the adjective declension segment: 8 or 10 normally, or 7 or
        /// 9 when the subtype letter is '%'.
        /// </summary>
        private void parseAdjectiveDeclension(otMutableString toParse, int toParseIndex, otMutableString englishParsingOut)
        {
        }

        /// <summary>
        /// Receives the start index of the verb stem segment: 9 for finite moods, 10 for
        /// participles and 6 for infinitive or unknown moods.
        /// </summary>
        private void parseVerbStem(otMutableString toParse, int toParseIndex, otMutableString englishParsingOut)
        {
        }
    }
}
