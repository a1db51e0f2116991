/*
 * Turns a compact code string into a comma-separated English grammatical description. The first
 * character picks a word class, and each later character fills a fixed slot whose meaning depends
 * on its position. parse reads the slots in order and passes each single character to a private
 * helper. Each helper appends one label ending in ", ", or nothing for a letter it does not map,
 * and all of them write into the one caller-supplied buffer, so the call order fixes the label
 * order. After all appends, parse trims one trailing ", ". A leading '-' is stripped, the rest is
 * parsed recursively, and "(no antecedent)" is added at the end.
 */
using core.talleVia.types;
using core.talleVia.prideDexs;

namespace core.sybeTor.parsingInfo
{
    /// <summary>
    /// Has no fields, so an instance holds no state between calls; each parse works only on the two
    /// strings passed to it.
    /// </summary>
    internal class AGNTParsing : otObject, Parsing
    {
        private void convHelper()
        {
        }

        public AGNTParsing()
        {
        }

        /// <summary>
        /// Both arguments are changed. toParse is uppercased and loses a leading '-', and
        /// englishParsingOut is cleared, filled and returned as the same object, so the caller gets
        /// its own buffer back rather than a new string.
        /// </summary>
        public virtual otMutableString parse(otMutableString toParse, otMutableString englishParsingOut)
        {
            // The result of ToUpperCase is not kept, so the uppercase letters tested below rely on
            // this call changing toParse itself.
            toParse.ToUpperCase();
            // Clearing first drops whatever the caller's buffer held before, and it lets the
            // recursive '-' branch refill the same buffer from empty.
            englishParsingOut.Clear();
            int num;
            // Only the first letters listed here produce output; any other first character appends
            // nothing at all.
            switch (toParse.CharAt(0))
            {
                case 'A':
                    {
                        // Position 1 picks the subtype label. Positions 2 to 6 then give adjective
                        // type, case, gender, person and number, so this branch reads seven
                        // characters. A letter other than '-', 'B' or 'P' here gives no subtype
                        // label, but the remaining slots are still read.
                        switch (toParse.CharAt(1))
                        {
                            case '-':
                            {
                                englishParsingOut.Append("Adjective, ", -1);
                                break;
                            }

                            case 'B':
                            {
                                englishParsingOut.Append("Adverb, ", -1);
                                break;
                            }

                            case 'P':
                            {
                                englishParsingOut.Append("Pronomial adjective, ", -1);
                                break;
                            }
                        }
                        parseAdjectiveAdverbType(toParse.CharAt(2), englishParsingOut);
                        parseCase(toParse.CharAt(3), englishParsingOut);
                        parseGender(toParse.CharAt(4), englishParsingOut);
                        parsePerson(toParse.CharAt(5), englishParsingOut);
                        parseNumber(toParse.CharAt(6), englishParsingOut);
                        break;
                    }

                // Conjunctions, prepositions and particles read only position 1. Their labels are
                // full phrases with no trailing ", ", so the final trim leaves them unchanged.
                case 'C':
                    {
                        parseConjunctionType(toParse.CharAt(1), englishParsingOut);
                        break;
                    }

                // Determiners have no person slot, so case, gender and number sit at positions 1
                // to 3, one place earlier than for nouns.
                case 'D':
                    {
                        englishParsingOut.Append("Determiner, ", -1);
                        parseCase(toParse.CharAt(1), englishParsingOut);
                        parseGender(toParse.CharAt(2), englishParsingOut);
                        parseNumber(toParse.CharAt(3), englishParsingOut);
                        break;
                    }

                case 'N':
                    {
                        switch (toParse.CharAt(1))
                        {
                            case '-':
                            {
                                englishParsingOut.Append("Noun, ", -1);
                                break;
                            }

                            case 'P':
                            {
                                englishParsingOut.Append("Pronoun, ", -1);
                                break;
                            }
                        }
                        // Tracing "N-GM-S": this appends "Noun, ", "genitive, " and "masculine, ",
                        // nothing for the '-' in the person slot, then "singular, ". The trim then
                        // yields "Noun, genitive, masculine, singular".
                        parseCase(toParse.CharAt(2), englishParsingOut);
                        parseGender(toParse.CharAt(3), englishParsingOut);
                        parsePerson(toParse.CharAt(4), englishParsingOut);
                        parseNumber(toParse.CharAt(5), englishParsingOut);
                        break;
                    }

                case 'P':
                    {
                        parsePrepositionType(toParse.CharAt(1), englishParsingOut);
                        break;
                    }

                // The 'V' that parseParticleType accepts at position 1 is a particle subtype,
                // unrelated to the 'V' word-class letter tested at position 0.
                case 'Q':
                    {
                        parseParticleType(toParse.CharAt(1), englishParsingOut);
                        break;
                    }

                // Verbs get no word-class label; positions 1 to 7 give mood, tense, voice, case,
                // gender, person and number. Tracing "VIAA--3S": the first three slots give
                // "indicative, aorist, active, ", the two '-' slots add nothing, and the last two
                // give "third, singular, ". The trim leaves "indicative, aorist, active, third,
                // singular".
                case 'V':
                    {
                        parseVerbMood(toParse.CharAt(1), englishParsingOut);
                        parseVerbTense(toParse.CharAt(2), englishParsingOut);
                        parseVerbVoice(toParse.CharAt(3), englishParsingOut);
                        // Case, gender, person and number share the noun helpers, so a '-' or any
                        // unmapped character in these slots just adds nothing.
                        parseCase(toParse.CharAt(4), englishParsingOut);
                        parseGender(toParse.CharAt(5), englishParsingOut);
                        parsePerson(toParse.CharAt(6), englishParsingOut);
                        parseNumber(toParse.CharAt(7), englishParsingOut);
                        break;
                    }

                // The recursive call clears and refills the same buffer and trims its own trailing
                // ", ". "(no antecedent)" is then appended straight after the last label with no
                // separator, so "-N-GM-S" gives "Noun, genitive, masculine, singular(no
                // antecedent)".
                case '-':
                    {
                        // Removing the '-' shifts every later character down one place, so the
                        // recursive call finds the word-class letter at position 0. toParse stays
                        // shortened for the caller.
                        toParse.RemoveCharAt(0);
                        parse(toParse, englishParsingOut);
                        // The outer trim below sees ')' as the last character and leaves this
                        // suffix alone.
                        englishParsingOut.Append("(no antecedent)", -1);
                        break;
                    }
            }
            // Every slot label ends in ", ", so after the last append the buffer ends in a
            // separator. This step drops one such pair at most.
            num = englishParsingOut.Length();
            if (englishParsingOut.CharAt(num - 2) == ',' && englishParsingOut.CharAt(num - 1) == ' ')
            {
                englishParsingOut.SetToSubstring(0, englishParsingOut.Length() - 2);
            }
            return englishParsingOut;
        }

        /// <summary>
        /// Maps a case letter to its label. 'B', 'C', 'E' and 'F' have their own cases yet append
        /// nothing, just like any unlisted letter. 'N' (nominative) and 'V' (vocative) are matched
        /// inside the default branch.
        /// </summary>
        private void parseCase(char caseChar, otMutableString englishParsingOut)
        {
            switch (caseChar)
            {
                case 'A':
                {
                    englishParsingOut.Append("accusative, ", -1);
                    break;
                }

                case 'B':
                {
                    break;
                }

                case 'C':
                {
                    break;
                }

                case 'D':
                {
                    englishParsingOut.Append("dative, ", -1);
                    break;
                }

                case 'E':
                {
                    break;
                }

                case 'F':
                {
                    break;
                }

                case 'G':
                {
                    englishParsingOut.Append("genitive, ", -1);
                    break;
                }

                default:
                {
                    if (caseChar == 'N')
                    {
                        englishParsingOut.Append("nominative, ", -1);
                        break;
                    }
                    else
                    {
                        if (caseChar == 'V')
                        {
                            englishParsingOut.Append("vocative, ", -1);
                            break;
                        }
                        else
                        {
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only 'M', 'F' and 'N' add a label. Here 'N' means neuter, whereas in the case slot it
        /// means nominative, so a letter's meaning depends on the slot it came from. Any other
        /// character, such as '-', leaves the buffer unchanged.
        /// </summary>
        private void parseGender(char gender, otMutableString englishParsingOut)
        {
            switch (gender)
            {
                case 'M':
                {
                    englishParsingOut.Append("masculine, ", -1);
                    break;
                }

                default:
                {
                    if (gender == 'F')
                    {
                        englishParsingOut.Append("feminine, ", -1);
                        break;
                    }
                    else
                    {
                        if (gender == 'N')
                        {
                            englishParsingOut.Append("neuter, ", -1);
                            break;
                        }
                        else
                        {
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 'P' gives plural and 'S' gives singular; any other character falls through both branches
        /// and appends nothing. Each call appends one label at most.
        /// </summary>
        private void parseNumber(char number, otMutableString englishParsingOut)
        {
            if (number != 'P')
            {
                if (number == 'S')
                {
                    englishParsingOut.Append("singular, ", -1);
                    return;
                }
            }
            else
            {
                englishParsingOut.Append("plural, ", -1);
            }
        }

        /// <summary>
        /// Only the digits '1', '2' and '3' append a label; letters and '-' in this slot add
        /// nothing.
        /// </summary>
        private void parsePerson(char person, otMutableString englishParsingOut)
        {
            switch (person)
            {
                case '1':
                {
                    englishParsingOut.Append("first, ", -1);
                    break;
                }

                case '2':
                {
                    englishParsingOut.Append("second, ", -1);
                    break;
                }

                case '3':
                {
                    englishParsingOut.Append("third, ", -1);
                    break;
                }
            }
        }

        /// <summary>
        /// Tests 'I', 'M', 'N', 'O', 'P', 'R' and 'S' in turn, and 'R' yields the longer label
        /// "participle (imperative sense)". 'J', 'K', 'L' and 'Q' reach the inner switch but append
        /// nothing, the same as unlisted letters.
        /// </summary>
        private void parseVerbMood(char mood, otMutableString englishParsingOut)
        {
            switch (mood)
            {
                case 'I':
                {
                    englishParsingOut.Append("indicative, ", -1);
                    break;
                }

                default:
                {
                    if (mood == 'M')
                    {
                        englishParsingOut.Append("imperative, ", -1);
                        break;
                    }
                    else
                    {
                        if (mood == 'N')
                        {
                            englishParsingOut.Append("infinitive, ", -1);
                            break;
                        }
                        else
                        {
                            if (mood == 'O')
                            {
                                englishParsingOut.Append("optative, ", -1);
                                break;
                            }
                            else
                            {
                                if (mood == 'P')
                                {
                                    englishParsingOut.Append("participle, ", -1);
                                    break;
                                }
                                else
                                {
                                    if (mood == 'R')
                                    {
                                        englishParsingOut.Append("participle (imperative sense), ", -1);
                                        break;
                                    }
                                    else
                                    {
                                        // This inner switch appends only for 'S'; every path out
                                        // of it reaches the break that closes the outer default
                                        // branch.
                                        switch (mood)
                                        {
                                            case 'S':
                                                {
                                                    englishParsingOut.Append("subjunctive, ", -1);
                                                    break;
                                                }

                                            case 'J':
                                                {
                                                    break;
                                                }

                                            case 'K':
                                                {
                                                    break;
                                                }

                                            case 'L':
                                                {
                                                    break;
                                                }

                                            case 'Q':
                                                {
                                                    break;
                                                }
                                        }
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Six letters add a label: 'A' aorist, 'F' future, 'I' imperfect, 'L' pluperfect, 'P'
        /// present and 'R' perfect. So 'P' is present here and 'R' is the perfect. Anything else
        /// appends nothing.
        /// </summary>
        private void parseVerbTense(char tense, otMutableString englishParsingOut)
        {
            switch (tense)
            {
                case 'A':
                {
                    englishParsingOut.Append("aorist, ", -1);
                    break;
                }

                default:
                {
                    if (tense == 'F')
                    {
                        englishParsingOut.Append("future, ", -1);
                        break;
                    }
                    else
                    {
                        if (tense == 'I')
                        {
                            englishParsingOut.Append("imperfect, ", -1);
                            break;
                        }
                        else
                        {
                            if (tense == 'L')
                            {
                                englishParsingOut.Append("pluperfect, ", -1);
                                break;
                            }
                            else
                            {
                                if (tense == 'P')
                                {
                                    englishParsingOut.Append("present, ", -1);
                                    break;
                                }
                                else
                                {
                                    if (tense == 'R')
                                    {
                                        englishParsingOut.Append("perfect, ", -1);
                                        break;
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Seven letters add a label: 'A', 'D', 'E', 'M', 'N', 'O' and 'P'. 'D', 'N' and 'O' give
        /// the deponent variants, and 'E' gives "either middle or passive". 'B', 'C' and unlisted
        /// letters append nothing.
        /// </summary>
        private void parseVerbVoice(char voice, otMutableString englishParsingOut)
        {
            switch (voice)
            {
                case 'A':
                {
                    englishParsingOut.Append("active, ", -1);
                    break;
                }

                default:
                {
                    if (voice == 'D')
                    {
                        englishParsingOut.Append("middle deponent, ", -1);
                        break;
                    }
                    else
                    {
                        if (voice == 'E')
                        {
                            englishParsingOut.Append("either middle or passive, ", -1);
                            break;
                        }
                        else
                        {
                            if (voice == 'M')
                            {
                                englishParsingOut.Append("middle, ", -1);
                                break;
                            }
                            else
                            {
                                if (voice == 'N')
                                {
                                    englishParsingOut.Append("middle or passive deponent, ", -1);
                                    break;
                                }
                                else
                                {
                                    if (voice == 'O')
                                    {
                                        englishParsingOut.Append("passive deponent, ", -1);
                                        break;
                                    }
                                    else
                                    {
                                        // Only 'P' appends in this innermost switch; 'B' and 'C'
                                        // are matched but leave the buffer as it was.
                                        switch (voice)
                                        {
                                            case 'P':
                                                {
                                                    englishParsingOut.Append("passive, ", -1);
                                                    break;
                                                }

                                            case 'B':
                                                {
                                                    break;
                                                }

                                            case 'C':
                                                {
                                                    break;
                                                }
                                        }
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Eight letters add a label: 'C', 'D', 'I', 'M', 'O', 'R', 'S' and 'T', with 'M' mapping
        /// to comparative and 'T' to interrogative. 'N', 'P', 'Q' and any other character append
        /// nothing. The label precedes the case and the other slot labels in the output.
        /// </summary>
        private void parseAdjectiveAdverbType(char charCode, otMutableString englishParsingOut)
        {
            switch (charCode)
            {
                case 'C':
                {
                    englishParsingOut.Append("cardinal, ", -1);
                    break;
                }

                case 'D':
                {
                    englishParsingOut.Append("demonstrative, ", -1);
                    break;
                }

                default:
                {
                    switch (charCode)
                    {
                        case 'I':
                        {
                            englishParsingOut.Append("indefinite, ", -1);
                            break;
                        }

                        default:
                        {
                            if (charCode == 'M')
                            {
                                englishParsingOut.Append("comparative, ", -1);
                                break;
                            }
                            else
                            {
                                if (charCode == 'O')
                                {
                                    englishParsingOut.Append("ordinal, ", -1);
                                    break;
                                }
                                else
                                {
                                    if (charCode == 'R')
                                    {
                                        englishParsingOut.Append("relative, ", -1);
                                        break;
                                    }
                                    else
                                    {
                                        if (charCode == 'S')
                                        {
                                            englishParsingOut.Append("superlative, ", -1);
                                            break;
                                        }
                                        else
                                        {
                                            // 'T' is the only letter here that appends; the break
                                            // after this switch ends the enclosing default branch.
                                            switch (charCode)
                                            {
                                                case 'T':
                                                    {
                                                        englishParsingOut.Append("interrogative, ", -1);
                                                        break;
                                                    }

                                                case 'N':
                                                    {
                                                        break;
                                                    }

                                                case 'P':
                                                    {
                                                        break;
                                                    }

                                                case 'Q':
                                                    {
                                                        break;
                                                    }
                                            }
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Adds one complete phrase with no trailing separator, for 'C', 'H' or 'S' only; any other
        /// letter leaves the output empty.
        /// </summary>
        private void parseConjunctionType(char charCode, otMutableString englishParsingOut)
        {
            switch (charCode)
            {
                case 'C':
                {
                    englishParsingOut.Append("Coordinating conjunction", -1);
                    break;
                }

                case 'H':
                {
                    englishParsingOut.Append("Superordinating conjunction", -1);
                    break;
                }

                case 'S':
                {
                    englishParsingOut.Append("Subordinating conjunction", -1);
                    break;
                }
            }
        }

        /// <summary>
        /// Only 'A', 'D' and 'G' produce a label, naming the case the preposition takes. 'B', 'C',
        /// 'E' and 'F' are matched but append nothing, like unlisted letters.
        /// </summary>
        private void parsePrepositionType(char charCode, otMutableString englishParsingOut)
        {
            switch (charCode)
            {
                case 'A':
                {
                    englishParsingOut.Append("Taking accusative preposition", -1);
                    break;
                }

                case 'B':
                {
                    break;
                }

                case 'C':
                {
                    break;
                }

                case 'D':
                {
                    englishParsingOut.Append("Taking dative preposition", -1);
                    break;
                }

                case 'E':
                {
                    break;
                }

                case 'F':
                {
                    break;
                }

                case 'G':
                {
                    englishParsingOut.Append("Taking genitive preposition", -1);
                    break;
                }
            }
        }

        /// <summary>
        /// 'N', 'S', 'T' and 'V' each add a full phrase with no trailing separator; 'U' and any
        /// other character append nothing.
        /// </summary>
        private void parseParticleType(char charCode, otMutableString englishParsingOut)
        {
            switch (charCode)
            {
                case 'N':
                {
                    englishParsingOut.Append("Negative particle", -1);
                    break;
                }

                default:
                {
                    if (charCode == 'S')
                    {
                        englishParsingOut.Append("Sentential particle", -1);
                        break;
                    }
                    else
                    {
                        if (charCode == 'T')
                        {
                            englishParsingOut.Append("Interrogative particle", -1);
                            break;
                        }
                        else
                        {
                            switch (charCode)
                            {
                                case 'V':
                                    {
                                        englishParsingOut.Append("Verbal particle", -1);
                                        break;
                                    }

                                case 'U':
                                    {
                                        break;
                                    }
                            }
                            break;
                        }
                    }
                }
            }
        }
    }
}
