/*
 * Models one morphology tag as three small integers: a part of speech, a category, and a value
 * within that category. It turns the tag into the single-letter codes of the morphology tables or
 * into readable names. The numbers are set when an entry is built, through the constructors or the
 * static factories, and no method here changes them afterwards. MostSpecificCode chooses between
 * CodeForPartOfSpeech and CodeForValue, while FullName and MostSpecificName combine the three
 * protected GetStringFor* lookups. Category and value lists come from the otParsing singleton on
 * first request and are kept in two per-instance fields, so the category must be settled before
 * GetPossibleValuesForCategory is first called.
 */
using System;
using core.talleVia.types;
using core.talleVia.prideDexs;
using core.talleVia.util;

namespace core.sybeTor.parsingInfo
{

	/// <summary>
	/// One parse entry: a part of speech, optionally narrowed to a category, and further to a value
	/// within that category. A value is only meaningful together with its category, because each
	/// category numbers its values from 1 on its own.
	/// </summary>
	internal class otParseEntry : otObject
	{
		/// <summary>
		/// Part-of-speech number, 0 when not narrowed. Only CodeForPartOfSpeech and the
		/// part-of-speech name lookup read it. The value code and the category and value names are
		/// chosen without it.
		/// </summary>
		protected int mPos;
		/// <summary>
		/// Category number, 0 when not narrowed. Every code and name method that reads mValue first
		/// switches on or tests this field, so a value stored under category 0 never shows up in
		/// any code or name.
		/// </summary>
		protected int mCategory;
		/// <summary>
		/// Number inside the table that mCategory selects, with 0 meaning ALL. On its own it means
		/// nothing: 2 is Genitive under Case, Feminine under Gender and Plural under Number.
		/// </summary>
		protected int mValue;
		/// <summary>
		/// Read only by PartOfSpeechSubcategory. No code or name method in this class consults it.
		/// </summary>
		protected int mSubcategory;

		/// <summary>
		/// Lazy cache for GetCategoriesForPartOfSpeech. Each constructor sets it to null, so the
		/// first call to that getter runs the lookup.
		/// </summary>
		protected otArray<otObject> mAllCategories;
		/// <summary>
		/// Lazy cache for GetPossibleValuesForCategory. Only the constructors in this class write
		/// mCategory, so nothing here can make this cache stale after it is filled.
		/// </summary>
		protected otArray<otObject> mAllValues;

		/// <summary>
		/// Zero means "not narrowed" at every level. Each *_ALL constant below is also 0, so tests
		/// against POS_ALL_VALUES or POS_ALL match any category's "ALL".
		/// </summary>
		internal const int POS_ALL_VALUES = 0;

		// Parts of Speech
		internal const int POS_ALL = 0;
		/// <summary>
		/// Part-of-speech numbers are stored in mPos and form their own scale. The category and
		/// value tables below restart at 1, so POS_NOUN, POS_CATEGORY_CASE and POS_CASE_Nominative
		/// are all 1 and can only be told apart by which field holds them.
		/// </summary>
		internal const int POS_NOUN = 1;
		internal const int POS_VERB = 2;
		internal const int POS_ADJECTIVE = 3;
		internal const int POS_PRONOUN = 4;
		internal const int POS_ADVERB = 5;
		internal const int POS_CONJUNCTION = 6;
		internal const int POS_PREPOSITION = 7;
		internal const int POS_PARTICLE = 8;
		internal const int POS_INTERJECTION = 9;
		internal const int POS_TRANSLITERATION = 10;
		internal const int POS_ARTICLE = 11;

		// POS categories
		internal const int POS_CATEGORY_ALL = 0;
		/// <summary>
		/// Categories form one flat list shared by every part of speech, and the category chosen
		/// decides which value table CodeForValue and GetStringForCategoryValue use. No code in
		/// this class checks that a category suits the part of speech, so Noun with Tense is
		/// accepted and FullName prints "Noun Tense".
		/// </summary>
		internal const int POS_CATEGORY_CASE = 1;
		internal const int POS_CATEGORY_GENDER = 2;
		internal const int POS_CATEGORY_NUMBER = 3;
		internal const int POS_CATEGORY_TYPE = 4;
		internal const int POS_CATEGORY_SUBTYPE = 5;
		internal const int POS_CATEGORY_DECLENSION = 6;
		internal const int POS_CATEGORY_DECLENSION_CATEGORY = 7;
		internal const int POS_CATEGORY_TENSE = 8;
		internal const int POS_CATEGORY_VOICE = 9;
		internal const int POS_CATEGORY_MOOD = 10;
		internal const int POS_CATEGORY_PERSON = 11;
		internal const int POS_CATEGORY_STEM = 12;
		internal const int POS_CATEGORY_STEM_AUGMENTS = 13;
		internal const int POS_CATEGORY_DEGREE = 14;
		internal const int POS_CATEGORY_TAKING_CASE = 15;

		// POS Verb sub-categories
		internal const int POS_SUBCATEGORY_ALL = 0;
		/// <summary>
		/// Subcategory numbers are their own scale. PresentImperfect is 1 here, while in the Tense
		/// table Present is 1 and Imperfect is 3, so a subcategory number cannot stand in for a
		/// tense value.
		/// </summary>
		internal const int POS_SUBCATEGORY_PresentImperfect = 1;
		internal const int POS_SUBCATEGORY_Aorist = 2;
		internal const int POS_SUBCATEGORY_Perfect = 3;
		internal const int POS_SUBCATEGORY_Future = 4;

		// POS Values for Categories

		// POS Case values
		internal const int POS_CASE_ALL = 0;
		/// <summary>
		/// Nominative to Vocative take 1 to 5 and Uncertain takes 6. CodeForValue gives Uncertain
		/// the letter 'Z', the same letter it gives Uncertain under Gender and Taking Case.
		/// </summary>
		internal const int POS_CASE_Nominative = 1;
		internal const int POS_CASE_Genitive = 2;
		internal const int POS_CASE_Dative = 3;
		internal const int POS_CASE_Accusative = 4;
		internal const int POS_CASE_Vocative = 5;
		internal const int POS_CASE_Uncertain = 6;

		// POS Gender values
		internal const int POS_GENDER_ALL = 0;
		/// <summary>
		/// Neuter's code 'N' is the same letter as Nominative's under Case, which is another reason
		/// a value code has to be read together with its category.
		/// </summary>
		internal const int POS_GENDER_Masculine = 1;
		internal const int POS_GENDER_Feminine = 2;
		internal const int POS_GENDER_Neuter = 3;
		internal const int POS_GENDER_Uncertain = 4;

		// POS Number
		internal const int POS_NUMBER_ALL = 0;
		/// <summary>
		/// Dual is 3 and codes as 'D'. Singular and Plural code as 'S' and 'P'.
		/// </summary>
		internal const int POS_NUMBER_Singular = 1;
		internal const int POS_NUMBER_Plural = 2;
		internal const int POS_NUMBER_Dual = 3;

		// POS Type
		internal const int POS_TYPE_ALL = 0;
		/// <summary>
		/// Several Type names also occur in the Subtype table under different numbers. Indefinite
		/// is 7 here and 1 in Subtype, and Intensive is 8 here and 3 in Subtype.
		/// </summary>
		internal const int POS_TYPE_Common = 1;
		internal const int POS_TYPE_Proper = 2;
		internal const int POS_TYPE_Anarthrous = 3;
		internal const int POS_TYPE_Possessive = 4;
		internal const int POS_TYPE_Demonstrative = 5;
		internal const int POS_TYPE_Interrogative = 6;
		internal const int POS_TYPE_Indefinite = 7;
		internal const int POS_TYPE_Intensive = 8;
		internal const int POS_TYPE_Cardinal = 9;
		internal const int POS_TYPE_Ordinal = 10;
		internal const int POS_TYPE_Numeral = 11;
		internal const int POS_TYPE_Relative = 12;
		internal const int POS_TYPE_Verbal = 13;
		internal const int POS_TYPE_Personal = 14;
		internal const int POS_TYPE_Reflexive = 15;
		internal const int POS_TYPE_Reciprocal = 16;
		internal const int POS_TYPE_Comparative = 17;
		internal const int POS_TYPE_Superlative = 18;
		internal const int POS_TYPE_Negative = 19;
		internal const int POS_TYPE_Crasis = 20;
		internal const int POS_TYPE_Superordinating = 21; // "Superor." in Morph Tables
		internal const int POS_TYPE_Subordinate = 22; // "Subord." in Morph Tables
		internal const int POS_TYPE_Coordinating = 23; // "Coord." in Morph Tables
		internal const int POS_TYPE_Improper = 24;
		internal const int POS_TYPE_Sentential = 25;
		internal const int POS_TYPE_Alternating = 26;
		internal const int POS_TYPE_Emphatic = 27;
		internal const int POS_TYPE_Disjunctive = 28; // "Disjunct." in Morph Tables
		internal const int POS_TYPE_Hypothetical = 29;
		internal const int POS_TYPE_Contigent = 30;
		internal const int POS_TYPE_Hebrew = 31;
		internal const int POS_TYPE_Aramaic = 32;

		internal const int POS_SUBTYPE_ALL = 0;
		internal const int POS_SUBTYPE_Indefinite = 1;
		internal const int POS_SUBTYPE_Correlative = 2;
		internal const int POS_SUBTYPE_Intensive = 3;
		internal const int POS_SUBTYPE_PronomialAdjective = 4;
		internal const int POS_SUBTYPE_Proper = 5;
		internal const int POS_SUBTYPE_Temporal = 6;
		internal const int POS_SUBTYPE_Place = 7;
		internal const int POS_SUBTYPE_Frequency = 8;
		internal const int POS_SUBTYPE_Sequence = 9;
		internal const int POS_SUBTYPE_Demonstration = 10;
		internal const int POS_SUBTYPE_Intensity = 11;
		internal const int POS_SUBTYPE_Similarity = 12;
		internal const int POS_SUBTYPE_Continuative = 13;
		internal const int POS_SUBTYPE_Disjunctive = 14;
		internal const int POS_SUBTYPE_Interrogative = 15;
		internal const int POS_SUBTYPE_Copulative = 16;
		internal const int POS_SUBTYPE_Inferential = 17;
		internal const int POS_SUBTYPE_Explanatory = 18;
		internal const int POS_SUBTYPE_Adversative = 19;
		internal const int POS_SUBTYPE_Imperatival = 20;
		internal const int POS_SUBTYPE_Crasis = 21;
		internal const int POS_SUBTYPE_Causal = 22;
		internal const int POS_SUBTYPE_Conditional = 23;
		internal const int POS_SUBTYPE_Lacational = 24;
		internal const int POS_SUBTYPE_Equative = 25;
		internal const int POS_SUBTYPE_Comparative = 26;
		internal const int POS_SUBTYPE_Resultative = 27;
		internal const int POS_SUBTYPE_Concessive = 28;
		internal const int POS_SUBTYPE_Recitative = 29;
		internal const int POS_SUBTYPE_Purposive = 30;

		// POS Declensions
		internal const int POS_DECLENSION_ALL = 0;
		/// <summary>
		/// A declension value is its declension digit plus 1, because 0 is kept for ALL.
		/// POS_DECLENSION_2 is 3; CodeForValue turns it into '2' and GetStringForCategoryValue into
		/// "2nd Declension". POS_DECLENSION_0 is 1 and prints as "Indeclinable".
		/// </summary>
		internal const int POS_DECLENSION_0 = 1;
		internal const int POS_DECLENSION_1 = 2;
		internal const int POS_DECLENSION_2 = 3;
		internal const int POS_DECLENSION_3 = 4;

		// POS Declension Subcateogry
		internal const int POS_DECLENSION_CATEGORY_ALL = 0;
		/// <summary>
		/// Each name pairs a declension digit with a letter, but the code keeps only the letter. So
		/// 0V and 3V both give 'V', and 1C/3C, 1D/3D, 1M/3M, 1S/3S and 1T/3T each share one letter.
		/// </summary>
		internal const int POS_DECLENSION_CATEGORY_0V = 1;
		internal const int POS_DECLENSION_CATEGORY_1A = 2;
		internal const int POS_DECLENSION_CATEGORY_1B = 3;
		internal const int POS_DECLENSION_CATEGORY_1C = 4;
		internal const int POS_DECLENSION_CATEGORY_1D = 5;
		internal const int POS_DECLENSION_CATEGORY_1M = 6;
		internal const int POS_DECLENSION_CATEGORY_1S = 7;
		internal const int POS_DECLENSION_CATEGORY_1T = 8;
		internal const int POS_DECLENSION_CATEGORY_2N = 9;
		internal const int POS_DECLENSION_CATEGORY_3C = 10;
		internal const int POS_DECLENSION_CATEGORY_3D = 11;
		internal const int POS_DECLENSION_CATEGORY_3E = 12;
		internal const int POS_DECLENSION_CATEGORY_3G = 13;
		internal const int POS_DECLENSION_CATEGORY_3H = 14;
		internal const int POS_DECLENSION_CATEGORY_3I = 15;
		internal const int POS_DECLENSION_CATEGORY_3K = 16;
		internal const int POS_DECLENSION_CATEGORY_3M = 17;
		internal const int POS_DECLENSION_CATEGORY_3N = 18;
		internal const int POS_DECLENSION_CATEGORY_3P = 19;
		internal const int POS_DECLENSION_CATEGORY_3R = 20;
		internal const int POS_DECLENSION_CATEGORY_3S = 21;
		internal const int POS_DECLENSION_CATEGORY_3T = 22;
		internal const int POS_DECLENSION_CATEGORY_3U = 23;
		internal const int POS_DECLENSION_CATEGORY_3V = 24;
		internal const int POS_DECLENSION_CATEGORY_3W = 25;

		// POS Tense
		internal const int POS_TENSE_ALL = 0;
		/// <summary>
		/// Perfect codes as 'R', Pluperfect as 'L' and FuturePerfect as 'T', which leaves 'P' and
		/// 'F' to Present and Future. All seven tense letters differ.
		/// </summary>
		internal const int POS_TENSE_Present = 1;
		internal const int POS_TENSE_Future = 2;
		internal const int POS_TENSE_Imperfect = 3;
		internal const int POS_TENSE_Aorist = 4;
		internal const int POS_TENSE_Perfect = 5;
		internal const int POS_TENSE_Pluperfect = 6;
		internal const int POS_TENSE_FuturePerfect = 7;

		// POS Voice
		internal const int POS_VOICE_ALL = 0;
		/// <summary>
		/// All eight voice letters differ. MiddleOrPassive codes as 'E', its deponent form as 'N'
		/// and PassiveDeponent as 'O'.
		/// </summary>
		internal const int POS_VOICE_Active = 1;
		internal const int POS_VOICE_Middle = 2;
		internal const int POS_VOICE_Passive = 3;
		internal const int POS_VOICE_NoVoice = 4;
		internal const int POS_VOICE_MiddleDeponent = 5;
		internal const int POS_VOICE_MiddleOrPassive = 6;
		internal const int POS_VOICE_MiddleOrPassiveDeponent = 7;
		internal const int POS_VOICE_PassiveDeponent = 8;

		// POS Mood
		internal const int POS_MOOD_ALL = 0;
		/// <summary>
		/// Imperative codes as 'D' because Indicative holds 'I'. The six articular-infinitive
		/// moods, 8 to 13, each get their own letter, and all thirteen mood letters differ.
		/// </summary>
		internal const int POS_MOOD_Imperative = 1;
		internal const int POS_MOOD_Indicative = 2;
		internal const int POS_MOOD_Infitive = 3;
		internal const int POS_MOOD_Optative = 4;
		internal const int POS_MOOD_Subjunctive = 5;
		internal const int POS_MOOD_Participle = 6;
		internal const int POS_MOOD_ParticipleImperativeSense = 7;
		internal const int POS_MOOD_ArticularInfinitiveWithDia = 8;
		internal const int POS_MOOD_ArticularInfinitiveWithEn = 9;
		internal const int POS_MOOD_ArticularInfinitiveWithEis = 10;
		internal const int POS_MOOD_ArticularInfinitiveWithMet = 11;
		internal const int POS_MOOD_ArticularInfinitiveWithPro = 12;
		internal const int POS_MOOD_ArticularInfinitiveWithPros = 13;

		// POS Person
		internal const int POS_PERSON_ALL = 0;
		/// <summary>
		/// Person values equal the person number, so the code digit matches the value: POS_PERSON_2
		/// gives '2'.
		/// </summary>
		internal const int POS_PERSON_1 = 1;
		internal const int POS_PERSON_2 = 2;
		internal const int POS_PERSON_3 = 3;

		// POS Stem
		internal const int POS_STEM_ALL = 0;
		/// <summary>
		/// Stem codes do not follow the numbers. RegularPresent (1) gives '1' and ContractsAw (3)
		/// gives '3', but ContractsEw (2) gives 'W'. The 27 stem codes are still all distinct.
		/// </summary>
		internal const int POS_STEM_RegularPresent = 1;
		internal const int POS_STEM_ContractsEw = 2;
		internal const int POS_STEM_ContractsAw = 3;
		internal const int POS_STEM_ContractsOw = 4;
		internal const int POS_STEM_RegularMi = 5;
		internal const int POS_STEM_AStemMi = 6;
		internal const int POS_STEM_EStemMi = 7;
		internal const int POS_STEM_OStemMi = 8;
		internal const int POS_STEM_EimiAndEimi = 9;
		internal const int POS_STEM_1stAoristActive = 10;
		internal const int POS_STEM_2ndAorist = 11;
		internal const int POS_STEM_2ndAoristActiveRegular = 12;
		internal const int POS_STEM_2ndAoristActiveIrregular = 13;
		internal const int POS_STEM_NMiVerb = 14;
		internal const int POS_STEM_EMiVerb = 15;
		internal const int POS_STEM_OMiVerb = 16;
		internal const int POS_STEM_AoristFuturePassiveThetaType = 17;
		internal const int POS_STEM_AoristFuturePassiveNonThetaType = 18;
		internal const int POS_STEM_LabialAoristFuturePassive = 19;
		internal const int POS_STEM_DentalAoristFuturePassive = 20;
		internal const int POS_STEM_GutteralAoristFuturePassive = 21;
		internal const int POS_STEM_PerfectActive = 22;
		internal const int POS_STEM_PerfectMiddle = 23;
		internal const int POS_STEM_LabialPerfectMiddle = 24;
		internal const int POS_STEM_DentalPerfectMiddle = 25;
		internal const int POS_STEM_GutteralPerfectMiddle = 26;
		internal const int POS_STEM_RegularFuture = 27;

		// POS Stem Augmentation
		internal const int POS_STEM_AUGMENTS_ALL = 0;
		/// <summary>
		/// Liquid and ElaunwType code as the digits '2' and '3', and the rest as letters. The six
		/// augment codes are distinct.
		/// </summary>
		internal const int POS_STEM_AUGMENTS_Imperfet = 1;
		internal const int POS_STEM_AUGMENTS_AnyAoristStem = 2;
		internal const int POS_STEM_AUGMENTS_Pluperfect = 3;
		internal const int POS_STEM_AUGMENTS_Liquid = 4;
		internal const int POS_STEM_AUGMENTS_ElaunwType = 5;
		internal const int POS_STEM_AUGMENTS_FuturePerfect = 6;

		// POS Stem Degree
		internal const int POS_DEGREE_ALL = 0;
		/// <summary>
		/// Degree letters follow the initial of each name, and NotComparable codes as 'N'.
		/// </summary>
		internal const int POS_DEGREE_Positive = 1;
		internal const int POS_DEGREE_Comparative = 2;
		internal const int POS_DEGREE_Superlative = 3;
		internal const int POS_DEGREE_NotComparable = 4;

		// POS Stem Taking Case
		internal const int POS_TAKING_CASE_ALL = 0;
		/// <summary>
		/// Mirrors the Case values without Vocative, so Uncertain is 5 here but 6 under Case. Both
		/// code as 'Z'.
		/// </summary>
		internal const int POS_TAKING_CASE_Nominative = 1;
		internal const int POS_TAKING_CASE_Genitive = 2;
		internal const int POS_TAKING_CASE_Dative = 3;
		internal const int POS_TAKING_CASE_Accusative = 4;
		internal const int POS_TAKING_CASE_Uncertain = 5;


		private void convHelper()
		{
		}

		// constructers
		public static otParseEntry PartOfSpeech(int pos)
		{
			// Called as otParseEntry.PartOfSpeech(n). It can share its name with the instance
			// getter PartOfSpeech() because the two parameter lists differ.
			return new otParseEntry(pos);
		}

		public static otParseEntry PartOfSpeechCategory(int pos, int category)
		{
			// The value stays ALL, so MostSpecificCode still returns the part-of-speech letter for
			// this entry, not a value code.
			return new otParseEntry(pos, category);
		}

		public static otParseEntry PartOfSpeechCategoryValue(int pos, int category, int value)
		{
			// PartOfSpeechCategoryValue(POS_VERB, POS_CATEGORY_TENSE, POS_TENSE_Aorist) gives code
			// 'A' and full name "Verb Tense Aorist".
			return new otParseEntry(pos, category, value);
		}
		/// <summary>
		/// Fully unnarrowed entry. The category and value lists start unresolved and are only
		/// filled on first request.
		/// </summary>
		public otParseEntry() // default 
		{
			// With all four numbers at 0, MostSpecificCode returns '\0', because POS_ALL has no
			// letter, and FullName and MostSpecificName both return "*".
			mPos = POS_ALL;
			mCategory = POS_CATEGORY_ALL;
			mValue = POS_ALL_VALUES;
			mSubcategory = POS_SUBCATEGORY_ALL;

			mAllCategories = null;
			mAllValues = null;
		}

		/// <summary>
		/// The part of speech is not range-checked. Numbers outside 0..11 give '\0' and "" from the
		/// lookups.
		/// </summary>
		public otParseEntry(int primaryPartOfSpeech)
		{
			mPos = primaryPartOfSpeech;
			mCategory = POS_CATEGORY_ALL;
			mValue = POS_ALL_VALUES;
			mSubcategory = POS_SUBCATEGORY_ALL;

			mAllCategories = null;
			mAllValues = null;
		}

		public otParseEntry(int primaryPartOfSpeech, int partOfSpeechCategory)
		{
			// The category is stored unchecked. An unknown category such as 99 names as "", so
			// FullName for Noun with that category returns "Noun " with a trailing space.
			mPos = primaryPartOfSpeech;
			mCategory = partOfSpeechCategory;
			mValue = POS_ALL_VALUES;
			mSubcategory = POS_SUBCATEGORY_ALL;

			mAllCategories = null;
			mAllValues = null;
		}

		/// <summary>
		/// No check that the value belongs to the category. A mismatched pair yields '\0' and ""
		/// rather than an error.
		/// </summary>
		public otParseEntry(int primaryPartOfSpeech, int partOfSpeechCategory, int partOfSpeechCategoryValue)
		{
			mPos = primaryPartOfSpeech;
			mCategory = partOfSpeechCategory;
			mValue = partOfSpeechCategoryValue;
			// No constructor shown sets a subcategory, so PartOfSpeechSubcategory returns
			// POS_SUBCATEGORY_ALL for every entry built here.
			mSubcategory = POS_SUBCATEGORY_ALL;

			mAllCategories = null;
			mAllValues = null;
		}

		public virtual int PartOfSpeech()
		{
			return mPos;
		}

		public virtual int Category()
		{
			return mCategory;
		}

		public virtual int PartOfSpeechSubcategory()
		{
			return mSubcategory;
		}

		public virtual int CategoryValue()
		{
			// Returned as stored even when Category() is ALL, although every code and name method
			// ignores the value in that case.
			return mValue;
		}

		/// <summary>
		/// One letter per part of speech, as used in the morphology tables. POS_ALL and any number
		/// outside 1..11 give '\0', so callers must treat '\0' as "no code".
		/// </summary>
		public virtual char CodeForPartOfSpeech()
		{
			// The eleven letters are all distinct. Pronoun codes as 'R', Adverb as 'D', Particle
			// as 'X' and Article as 'L', so 'A', 'P' and 'C' stay with Adjective, Preposition and
			// Conjunction.
			switch (mPos)
			{
				case POS_NOUN:
					return 'N';
				case POS_VERB:
					return 'V'; ;
				case POS_ADJECTIVE:
					return 'A';
				case POS_PRONOUN:
					return 'R';
				case POS_ADVERB:
					return 'D';
				case POS_CONJUNCTION:
					return 'C';
				case POS_PREPOSITION:
					return 'P';
				case POS_PARTICLE:
					return 'X';
				case POS_INTERJECTION:
					return 'I';
				case POS_TRANSLITERATION:
					return 'T';
				case POS_ARTICLE:
					return 'L';
				default:
					return '\0';
			}
		}

		/// <summary>
		/// The code depends on mCategory and mValue alone; mPos takes no part. Noun/Case/Dative and
		/// Article/Case/Dative both give 'D'.
		/// </summary>
		public virtual char CodeForValue()
		{
			// The outer switch picks the category first because value numbers repeat across
			// categories. For example, value 2 is Genitive under Case but Feminine under Gender. A
			// category of ALL, or a value that its category does not list, falls through to the
			// '\0' at the end.
			switch (mCategory)
			{
				case POS_CATEGORY_CASE:
					switch (mValue)
					{
						// POS_ALL is 0, like every POS_*_ALL value constant, so this matches an
						// entry with a category but no value in any category switch.
						case POS_ALL:
							// MostSpecificCode never reaches the '_' cases, because it calls this
							// method only when the value is nonzero. Only a direct call to
							// CodeForValue, or a subclass call, returns '_'.
							return '_';
						case POS_CASE_Nominative:
							return 'N';
						case POS_CASE_Genitive:
							return 'G';
						case POS_CASE_Dative:
							return 'D';
						case POS_CASE_Accusative:
							return 'A';
						case POS_CASE_Vocative:
							return 'V';
						case POS_CASE_Uncertain:
							return 'Z';
					}
					// This break leaves the outer switch, so a value missing from the inner
					// switch, such as Case with value 7, reaches the '\0' at the end instead of
					// the next category's table.
					break;
				case POS_CATEGORY_GENDER:
					switch (mValue)
					{
						case POS_ALL:
							return '_';
						case POS_GENDER_Masculine:
							return 'M';
						case POS_GENDER_Feminine:
							return 'F';
						case POS_GENDER_Neuter:
							return 'N';
						case POS_GENDER_Uncertain:
							return 'Z';
					}
					break;
				case POS_CATEGORY_NUMBER:
					switch (mValue)
					{
						case POS_ALL:
							return '_';
						case POS_NUMBER_Singular:
							return 'S';
						case POS_NUMBER_Plural:
							return 'P';
						case POS_NUMBER_Dual:
							return 'D';
					}
					break;
				// Type letters are not unique within this category: Common and Cardinal both give
				// 'C', and Possessive, Superlative, Subordinate and Sentential all give 'S'. A
				// type code can only be read back together with the part of speech it belongs to.
				case POS_CATEGORY_TYPE:
					// Beyond the 'C' and 'S' repeats, Coordinating also gives 'C'. Other letters
					// repeat too: 'P' for Proper and Personal, 'A' for Anarthrous and Aramaic, 'D'
					// for Demonstrative and Disjunctive, 'G' for Interrogative and Contigent, 'I'
					// for Indefinite and Improper, 'M' for Numeral, Comparative and Emphatic, 'R'
					// for Relative and Reciprocal, and 'H' for Superordinating, Hypothetical and
					// Hebrew.
					switch (mValue)
					{
						case POS_ALL:
							return '_';
						case POS_TYPE_Common:
							return 'C';
						case POS_TYPE_Proper:
							return 'P';
						case POS_TYPE_Anarthrous:
							return 'A';
						case POS_TYPE_Possessive:
							return 'S';
						case POS_TYPE_Demonstrative:
							return 'D';
						case POS_TYPE_Interrogative:
							return 'G';
						case POS_TYPE_Indefinite:
							return 'I';
						case POS_TYPE_Intensive:
							return 'T';
						case POS_TYPE_Cardinal:
							return 'C';
						case POS_TYPE_Ordinal:
							return 'O';
						case POS_TYPE_Numeral:
							return 'M';
						case POS_TYPE_Relative:
							return 'R';
						case POS_TYPE_Verbal:
							return 'V';
						case POS_TYPE_Personal:
							return 'P';
						case POS_TYPE_Reflexive:
							return 'X';
						case POS_TYPE_Reciprocal:
							return 'R';
						case POS_TYPE_Comparative:
							return 'M';
						case POS_TYPE_Superlative:
							return 'S';
						case POS_TYPE_Negative:
							return 'N';
						case POS_TYPE_Crasis:
							return '&';
						case POS_TYPE_Superordinating:
							return 'H';
						case POS_TYPE_Subordinate:
							return 'S';
						case POS_TYPE_Coordinating:
							return 'C';
						case POS_TYPE_Improper:
							return 'I';
						case POS_TYPE_Sentential:
							return 'S';
						case POS_TYPE_Alternating:
							return 'L';
						case POS_TYPE_Emphatic:
							return 'M';
						case POS_TYPE_Disjunctive:
							return 'D';
						case POS_TYPE_Hypothetical:
							return 'H';
						case POS_TYPE_Contigent:
							return 'G';
						case POS_TYPE_Hebrew:
							return 'H';
						case POS_TYPE_Aramaic:
							return 'A';
					}
					break;

				// Subtype letters also repeat. Correlative, Comparative and Concessive all give
				// 'C', so a letter cannot be mapped back to a single subtype on its own.
				case POS_CATEGORY_SUBTYPE:
					// Other letters repeat in this table as well: 'I' for Indefinite, Intensity
					// and Inferential, 'N' for Intensive and Sequence, 'P' for PronomialAdjective
					// and Proper, 'F' for Frequency and Continuative, 'D' for Demonstration and
					// Disjunctive, 'S' for Similarity and Conditional, 'L' for Place and
					// Lacational, and 'R' for Resultative and Recitative.
					switch (mValue)
					{
						case POS_ALL:
							return '_';
						case POS_SUBTYPE_Indefinite:
							return 'I';
						case POS_SUBTYPE_Correlative:
							return 'C';
						case POS_SUBTYPE_Intensive:
							return 'N';
						case POS_SUBTYPE_PronomialAdjective:
							return 'P';
						case POS_SUBTYPE_Proper:
							return 'P';
						case POS_SUBTYPE_Temporal:
							return 'T';
						case POS_SUBTYPE_Place:
							return 'L';
						case POS_SUBTYPE_Frequency:
							return 'F';
						case POS_SUBTYPE_Sequence:
							return 'N';
						case POS_SUBTYPE_Demonstration:
							return 'D';
						case POS_SUBTYPE_Intensity:
							return 'I';
						case POS_SUBTYPE_Similarity:
							return 'S';
						case POS_SUBTYPE_Continuative:
							return 'F';
						case POS_SUBTYPE_Disjunctive:
							return 'D';
						case POS_SUBTYPE_Interrogative:
							return 'W';
						case POS_SUBTYPE_Copulative:
							return 'A';
						case POS_SUBTYPE_Inferential:
							return 'I';
						case POS_SUBTYPE_Explanatory:
							return 'X';
						case POS_SUBTYPE_Adversative:
							return 'V';
						case POS_SUBTYPE_Imperatival:
							return 'G';
						case POS_SUBTYPE_Crasis:
							return '&';
						case POS_SUBTYPE_Causal:
							return 'B';
						case POS_SUBTYPE_Conditional:
							return 'S';
						case POS_SUBTYPE_Lacational:
							return 'L';
						case POS_SUBTYPE_Equative:
							return 'E';
						case POS_SUBTYPE_Comparative:
							return 'C';
						case POS_SUBTYPE_Resultative:
							return 'R';
						case POS_SUBTYPE_Concessive:
							return 'C';
						case POS_SUBTYPE_Recitative:
							return 'R';
						case POS_SUBTYPE_Purposive:
							return 'U';
					}
					break;
				// The digit returned is one less than the value number, as set out at the
				// declension constants.
				case POS_CATEGORY_DECLENSION:
					switch (mValue)
					{
						case POS_ALL:
							return '_';
						case POS_DECLENSION_0:
							return '0';
						case POS_DECLENSION_1:
							return '1';
						case POS_DECLENSION_2:
							return '2';
						case POS_DECLENSION_3:
							return '3';
					}
					break;
				// Only the letter part of each declension category is returned, so several values
				// share a letter.
				case POS_CATEGORY_DECLENSION_CATEGORY:
					switch (mValue)
					{
						case POS_ALL:
							return '_';
						case POS_DECLENSION_CATEGORY_0V:
							return 'V';
						case POS_DECLENSION_CATEGORY_1A:
							return 'A';
						case POS_DECLENSION_CATEGORY_1B:
							return 'B';
						case POS_DECLENSION_CATEGORY_1C:
							return 'C';
						case POS_DECLENSION_CATEGORY_1D:
							return 'D';
						case POS_DECLENSION_CATEGORY_1M:
							return 'M';
						case POS_DECLENSION_CATEGORY_1S:
							return 'S';
						case POS_DECLENSION_CATEGORY_1T:
							return 'T';
						case POS_DECLENSION_CATEGORY_2N:
							return 'N';
						case POS_DECLENSION_CATEGORY_3C:
							return 'C';
						case POS_DECLENSION_CATEGORY_3D:
							return 'D';
						case POS_DECLENSION_CATEGORY_3E:
							return 'E';
						case POS_DECLENSION_CATEGORY_3G:
							return 'G';
						case POS_DECLENSION_CATEGORY_3H:
							return 'H';
						case POS_DECLENSION_CATEGORY_3I:
							return 'I';
						case POS_DECLENSION_CATEGORY_3K:
							return 'K';
						case POS_DECLENSION_CATEGORY_3M:
							return 'M';
						case POS_DECLENSION_CATEGORY_3N:
							return 'N';
						case POS_DECLENSION_CATEGORY_3P:
							return 'P';
						case POS_DECLENSION_CATEGORY_3R:
							return 'R';
						case POS_DECLENSION_CATEGORY_3S:
							return 'S';
						case POS_DECLENSION_CATEGORY_3T:
							return 'T';
						case POS_DECLENSION_CATEGORY_3U:
							return 'U';
						case POS_DECLENSION_CATEGORY_3V:
							return 'V';
						case POS_DECLENSION_CATEGORY_3W:
							return 'W';
					}
					break;
				// Each tense maps to one distinct letter, so a tense code can be read back on its
				// own within this category.
				case POS_CATEGORY_TENSE:
					switch (mValue)
					{
						case POS_ALL:
							return '_';
						case POS_TENSE_Present:
							return 'P';
						case POS_TENSE_Future:
							return 'F';
						case POS_TENSE_Imperfect:
							return 'I';
						case POS_TENSE_Aorist:
							return 'A';
						case POS_TENSE_Perfect:
							return 'R';
						case POS_TENSE_Pluperfect:
							return 'L';
						case POS_TENSE_FuturePerfect:
							return 'T';
					}
					break;
				case POS_CATEGORY_VOICE:
					switch (mValue)
					{
						case POS_ALL:
							return '_';
						case POS_VOICE_Active:
							return 'A';
						case POS_VOICE_Middle:
							return 'M';
						case POS_VOICE_Passive:
							return 'P';
						case POS_VOICE_NoVoice:
							return 'X';
						case POS_VOICE_MiddleDeponent:
							return 'D';
						case POS_VOICE_MiddleOrPassive:
							return 'E';
						case POS_VOICE_MiddleOrPassiveDeponent:
							return 'N';
						case POS_VOICE_PassiveDeponent:
							return 'O';
					}
					break;
				case POS_CATEGORY_MOOD:
					switch (mValue)
					{
						case POS_ALL:
							return '_';
						case POS_MOOD_Imperative:
							return 'D';
						case POS_MOOD_Indicative:
							return 'I';
						case POS_MOOD_Infitive:
							return 'N';
						case POS_MOOD_Optative:
							return 'O';
						case POS_MOOD_Subjunctive:
							return 'S';
						case POS_MOOD_Participle:
							return 'P';
						case POS_MOOD_ParticipleImperativeSense:
							return 'R';
						case POS_MOOD_ArticularInfinitiveWithDia:
							return 'A';
						case POS_MOOD_ArticularInfinitiveWithEn:
							return 'E';
						case POS_MOOD_ArticularInfinitiveWithEis:
							return 'H';
						case POS_MOOD_ArticularInfinitiveWithMet:
							return 'M';
						case POS_MOOD_ArticularInfinitiveWithPro:
							return 'U';
						case POS_MOOD_ArticularInfinitiveWithPros:
							return 'V';
					}
					break;

				// Person gives the only category whose codes are all digits.
				case POS_CATEGORY_PERSON:
					switch (mValue)
					{
						case POS_ALL:
							return '_';
						case POS_PERSON_1:
							return '1';
						case POS_PERSON_2:
							return '2';
						case POS_PERSON_3:
							return '3';
					}
					break;
				// Stem codes mix digits and letters; a stem digit is not always the same as the
				// value number (2ndAorist gives '2').
				case POS_CATEGORY_STEM:
					switch (mValue)
					{
						case POS_ALL:
							return '_';
						case POS_STEM_RegularPresent:
							return '1';
						case POS_STEM_ContractsEw:
							return 'W';
						case POS_STEM_ContractsAw:
							return '3';
						case POS_STEM_ContractsOw:
							return '4';
						case POS_STEM_RegularMi:
							return '5';
						case POS_STEM_AStemMi:
							return '6';
						case POS_STEM_EStemMi:
							return '7';
						case POS_STEM_OStemMi:
							return '8';
						case POS_STEM_EimiAndEimi:
							return '9';
						case POS_STEM_1stAoristActive:
							return 'A';
						case POS_STEM_2ndAorist:
							return '2';
						case POS_STEM_2ndAoristActiveRegular:
							return 'B';
						case POS_STEM_2ndAoristActiveIrregular:
							return 'Z';
						case POS_STEM_NMiVerb:
							return 'H';
						case POS_STEM_EMiVerb:
							return 'E';
						case POS_STEM_OMiVerb:
							return 'O';
						case POS_STEM_AoristFuturePassiveThetaType:
							return 'C';
						case POS_STEM_AoristFuturePassiveNonThetaType:
							return 'D';
						case POS_STEM_LabialAoristFuturePassive:
							return 'V';
						case POS_STEM_DentalAoristFuturePassive:
							return 'S';
						case POS_STEM_GutteralAoristFuturePassive:
							return 'Q';
						case POS_STEM_PerfectActive:
							return 'X';
						case POS_STEM_PerfectMiddle:
							return 'M';
						case POS_STEM_LabialPerfectMiddle:
							return 'P';
						case POS_STEM_DentalPerfectMiddle:
							return 'T';
						case POS_STEM_GutteralPerfectMiddle:
							return 'K';
						case POS_STEM_RegularFuture:
							return 'F';
					}
					break;
				// An unlisted augment value, such as 7, falls through to the final '\0' like in
				// every other table.
				case POS_CATEGORY_STEM_AUGMENTS:
					switch (mValue)
					{
						case POS_ALL:
							return '_';
						case POS_STEM_AUGMENTS_Imperfet:
							return 'I';
						case POS_STEM_AUGMENTS_AnyAoristStem:
							return 'A';
						case POS_STEM_AUGMENTS_Pluperfect:
							return 'L';
						case POS_STEM_AUGMENTS_Liquid:
							return '2';
						case POS_STEM_AUGMENTS_ElaunwType:
							return '3';
						case POS_STEM_AUGMENTS_FuturePerfect:
							return 'X';
					}
					break;
				case POS_CATEGORY_DEGREE:
					switch (mValue)
					{
						case POS_ALL:
							return '_';
						case POS_DEGREE_Positive:
							return 'P';
						case POS_DEGREE_Comparative:
							return 'C';
						case POS_DEGREE_Superlative:
							return 'S';
						case POS_DEGREE_NotComparable:
							return 'N';
					}
					break;
				// Same letters as Case for the shared names, so a Taking Case code is told apart
				// from a Case code only by the entry's category.
				case POS_CATEGORY_TAKING_CASE:
					switch (mValue)
					{
						case POS_ALL:
							return '_';
						case POS_TAKING_CASE_Nominative:
							return 'N';
						case POS_TAKING_CASE_Genitive:
							return 'G';
						case POS_TAKING_CASE_Dative:
							return 'D';
						case POS_TAKING_CASE_Accusative:
							return 'A';
						case POS_TAKING_CASE_Uncertain:
							return 'Z';
					}
					break;

			}

			// a failure occured
			return '\0';
		}

		/// <summary>
		/// Returns a value code only when both a category and a value are set. A category without a
		/// value falls back to the part-of-speech letter, so Noun+Case gives 'N', the same as plain
		/// Noun. Returns '\0' when neither switch knows the numbers.
		/// </summary>
		public virtual char MostSpecificCode()
		{
			// returns a character codes used in morphology tables; currently returns one value, in the future we might want to 
			// return more than one value!
			char tempCode = '\0';

			// if category and value are not "ALL", defer to category and value codes
			if (mCategory != POS_CATEGORY_ALL && mValue != POS_ALL_VALUES)
			{
				// A code from this branch is a bare letter with no mark of its category:
				// Verb/Tense/Aorist gives 'A', the same letter as Adjective or Active voice. If
				// the value is unknown to its category, this branch returns '\0' and does not fall
				// back to the part-of-speech letter.
				tempCode = CodeForValue();
			}
			else
			{
				// Also reached when a value is stored but the category is ALL. Category 0 with
				// value 5 gives the part-of-speech letter, and gives '\0' if the part of speech is
				// POS_ALL.
				tempCode = CodeForPartOfSpeech();
			}

			// '\0' from either branch is the only failure signal; this method throws nothing of
			// its own.
			return tempCode;
		}

		/// <summary>
		/// Resolved once through otParsing and then cached. Every later call returns the same array
		/// instance, so changes made by a caller are seen by all callers. If the lookup returns
		/// null, the lookup is repeated on the next call.
		/// </summary>
		public virtual otArray<otObject> GetCategoriesForPartOfSpeech()
		{
			// return an array containing information about categories givne a particular part of speech - plus "ALL"
			if (mAllCategories == null)
			{
				// don't support resolving more than once!
				mAllCategories = otParsing.Instance().GetCategories(this);
			}

			// Each instance keeps its own cached reference, so two entries for the same part of
			// speech each make their own first lookup.
			return mAllCategories;
		}

		/// <summary>
		/// Same once-only caching as the category list. The cache is keyed to nothing, so the
		/// entry's category must be final before the first call.
		/// </summary>
		public virtual otArray<otObject> GetPossibleValuesForCategory()
		{
			// return an array containing infort about values given a category - plus "ALL"
			if (mAllValues == null)
			{
				// don't support resolving more than once!
				mAllValues = otParsing.Instance().GetCategoryValues(this);
			}

			// An entry whose category is ALL still makes the lookup; what comes back in that case
			// is up to otParsing.
			return mAllValues;
		}

		/// <summary>
		/// Builds part of speech, then category, then value, separated by single spaces. For
		/// example, Noun/Case/Vocative gives "Noun Case Vocative", and Noun/Case alone gives "Noun
		/// Case". A value is never printed without its category, even when one is stored. POS_ALL
		/// prints as "*".
		/// </summary>
		public virtual otMutableString FullName()
		{
			// write out the first full name of the code as a POS - e.g. "Noun" "Verb" "Adjectives agreeing in Case"
			otMutableString tempName = otMutableString.CreateMutableString();

			// convert POS: append
			tempName.Append(GetStringForPartOfSpeech(mPos));

			// The value check is nested inside this one, so an entry with category ALL never shows
			// its value.
			if (mCategory != POS_CATEGORY_ALL)
			{
				// add a space between value from above and new value
				tempName.Append(" ");

				// convert Category
				tempName.Append(GetStringForCategory(mPos, mCategory));

				// With POS_ALL and Case/Genitive the result is "* Case Genitive". The
				// part-of-speech name is always appended first, even when it is "*" or "".
				if (mValue != POS_ALL_VALUES)
				{
					// add a space between value from above and new value
					tempName.Append(" ");

					// convert the category value
					tempName.Append(GetStringForCategoryValue(mPos, mCategory, mValue));
				}
			}

			// The string is built locally in this call, and the entry keeps no reference to it.
			return tempName;
		}

		/// <summary>
		/// Returns only the narrowest level that is set. Noun/Case/Vocative gives "Vocative",
		/// Noun/Case gives "Case", and Noun gives "Noun". Names at this level can be ambiguous:
		/// "Uncertain" comes from Case, Gender and Taking Case alike.
		/// </summary>
		public virtual otMutableString MostSpecificName()
		{
			// writes out the most specific description possible: so with Part Of Speech noun & category case, & value vocative, i'd expect "Vocative" not
			// "Noun Case Vocative"
			otMutableString tempName = otMutableString.CreateMutableString();

			// Once a category is set, the part of speech is not consulted, so Noun/Case and
			// Verb/Case both give "Case".
			if (mCategory != POS_CATEGORY_ALL)
			{
				// A value unknown to its category gives "" here and does not fall back to the
				// category name: Case with value 99 gives an empty result.
				if (mValue != POS_ALL_VALUES)
				{
					tempName.Append(GetStringForCategoryValue(mPos, mCategory, mValue));
				}
				else
				{
					tempName.Append(GetStringForCategory(mPos, mCategory));
				}
			}
			else
			{
				// Used whenever the category is ALL, even if a value is stored, and gives "*" for
				// POS_ALL.
				tempName.Append(GetStringForPartOfSpeech(mPos));
			}

			return tempName;
		}

		/// <summary>
		/// Both FullName and MostSpecificName call the three name lookups through virtual dispatch,
		/// so a subclass override changes both outputs at once.
		/// </summary>
		protected virtual string GetStringForPartOfSpeech(int pos)
		{
			switch (pos)
			{
				case POS_ALL:
					return "*";
				case POS_NOUN:
					return "Noun";
				case POS_VERB:
					return "Verb";
				case POS_ADJECTIVE:
					return "Adjective";
				case POS_PRONOUN:
					return "Pronoun";
				case POS_ADVERB:
					return "Adverb";
				case POS_CONJUNCTION:
					return "Conjunction";
				case POS_PREPOSITION:
					return "Preposition";
				case POS_PARTICLE:
					return "Particle";
				case POS_INTERJECTION:
					return "Interjection";
				case POS_TRANSLITERATION:
					return "Transliteration";
				case POS_ARTICLE:
					return "Article";
				default:
					// Empty string rather than null, so FullName and MostSpecificName can append
					// it without a check.
					return "";
			}
		}

		/// <summary>
		/// The name depends on the category number alone, so Case prints "Case" whatever part of
		/// speech is passed.
		/// </summary>
		protected virtual string GetStringForCategory(int pos, int category)
		{
			switch (category)
			{
				// MostSpecificName, like FullName, calls this method only with a nonzero category,
				// so "*" comes back only from a direct call or a subclass.
				case POS_CATEGORY_ALL:
					return "*";
				case POS_CATEGORY_CASE:
					return "Case";
				case POS_CATEGORY_GENDER:
					return "Gender";
				case POS_CATEGORY_NUMBER:
					return "Number";
				case POS_CATEGORY_TYPE:
					return "Type";
				case POS_CATEGORY_SUBTYPE:
					return "Subtype";
				case POS_CATEGORY_DECLENSION:
					return "Declension";
				case POS_CATEGORY_DECLENSION_CATEGORY:
					return "Declension Category";
				case POS_CATEGORY_TENSE:
					return "Tense";
				case POS_CATEGORY_VOICE:
					return "Voice";
				case POS_CATEGORY_MOOD:
					return "Mood";
				case POS_CATEGORY_PERSON:
					return "Person";
				case POS_CATEGORY_STEM:
					return "Stem";
				case POS_CATEGORY_STEM_AUGMENTS:
					return "Stem Augments";
				case POS_CATEGORY_DEGREE:
					return "Degree";
				case POS_CATEGORY_TAKING_CASE:
					return "Taking Case";
				default:
					// Empty for numbers outside 0..15. Category 0 gives "*", although FullName
					// never calls this method with it.
					return "";
			}
		}

		/// <summary>
		/// Category decides which table is used, for the same reason as in CodeForValue. An unknown
		/// category or value gives "", never null. Appending that result therefore adds nothing,
		/// but FullName still adds the preceding space.
		/// </summary>
		protected virtual string GetStringForCategoryValue(int pos, int category, int value)
		{
			// The name depends on category and value only, so Noun/Case/Genitive and
			// Adjective/Case/Genitive both print "Genitive".
			switch (category)
			{
				case POS_CATEGORY_CASE:
					switch (value)
					{
						// FullName and MostSpecificName skip this method when the value is 0, so
						// every "*" in this method is reached only by a direct call.
						case POS_ALL_VALUES:
							return "*";
						case POS_CASE_Nominative:
							return "Nominative";
						case POS_CASE_Genitive:
							return "Genitive";
						case POS_CASE_Dative:
							return "Dative";
						case POS_CASE_Accusative:
							return "Accusative";
						case POS_CASE_Vocative:
							return "Vocative";
						case POS_CASE_Uncertain:
							return "Uncertain";
					}
					break;
				case POS_CATEGORY_GENDER:
					switch (value)
					{
						case POS_ALL_VALUES:
							return "*";
						case POS_GENDER_Masculine:
							return "Masculine";
						case POS_GENDER_Feminine:
							return "Feminine";
						case POS_GENDER_Neuter:
							return "Neuter";
						case POS_GENDER_Uncertain:
							return "Uncertain";
					}
					break;
				case POS_CATEGORY_NUMBER:
					switch (value)
					{
						case POS_ALL_VALUES:
							return "*";
						case POS_NUMBER_Singular:
							return "Singular";
						case POS_NUMBER_Plural:
							return "Plural";
						case POS_NUMBER_Dual:
							return "Dual";
					}
					break;
				case POS_CATEGORY_TYPE:
					switch (value)
					{
						case POS_ALL_VALUES:
							return "*";
						case POS_TYPE_Common:
							return "Common";
						case POS_TYPE_Proper:
							return "Proper";
						case POS_TYPE_Anarthrous:
							return "Anarthrous";
						case POS_TYPE_Possessive:
							return "Possessive";
						case POS_TYPE_Demonstrative:
							return "Demonstrative";
						case POS_TYPE_Interrogative:
							return "Interrogative";
						case POS_TYPE_Indefinite:
							return "Indefinite";
						case POS_TYPE_Intensive:
							return "Intensive";
						case POS_TYPE_Cardinal:
							return "Cardinal";
						case POS_TYPE_Ordinal:
							return "Ordinal";
						case POS_TYPE_Numeral:
							return "Numeral";
						case POS_TYPE_Relative:
							return "Relative";
						case POS_TYPE_Verbal:
							return "Verbal";
						case POS_TYPE_Personal:
							return "Personal";
						case POS_TYPE_Reflexive:
							return "Reflexive";
						case POS_TYPE_Reciprocal:
							return "Reciprocal";
						case POS_TYPE_Comparative:
							return "Comparative";
						case POS_TYPE_Superlative:
							return "Superlative";
						case POS_TYPE_Negative:
							return "Negative";
						case POS_TYPE_Crasis:
							return "Crasis";
						case POS_TYPE_Superordinating:
							return "Superordinating";
						case POS_TYPE_Subordinate:
							return "Subordinate";
						case POS_TYPE_Coordinating:
							return "Coordinating";
						case POS_TYPE_Improper:
							return "Improper";
						case POS_TYPE_Sentential:
							return "Sentential";
						case POS_TYPE_Alternating:
							return "Alternating";
						case POS_TYPE_Emphatic:
							return "Emphatic";
						case POS_TYPE_Disjunctive:
							return "Disjunctive";
						case POS_TYPE_Hypothetical:
							return "Hypothetical";
						case POS_TYPE_Contigent:
							return "Contigent";
						case POS_TYPE_Hebrew:
							return "Hebrew";
						case POS_TYPE_Aramaic:
							return "Aramaic";
					}
					break;

				case POS_CATEGORY_SUBTYPE:
					switch (value)
					{
						case POS_ALL_VALUES:
							return "*";
						case POS_SUBTYPE_Indefinite:
							return "Indefinite";
						case POS_SUBTYPE_Correlative:
							return "Correlative";
						case POS_SUBTYPE_Intensive:
							return "Intensive";
						case POS_SUBTYPE_PronomialAdjective:
							return "Pronomial Adjective";
						case POS_SUBTYPE_Proper:
							return "Proper";
						case POS_SUBTYPE_Temporal:
							return "Temporal";
						case POS_SUBTYPE_Place:
							return "Place";
						case POS_SUBTYPE_Frequency:
							return "Frequency";
						case POS_SUBTYPE_Sequence:
							return "Sequence";
						case POS_SUBTYPE_Demonstration:
							return "Demonstration";
						case POS_SUBTYPE_Intensity:
							return "Intensity";
						case POS_SUBTYPE_Similarity:
							return "Similarity";
						case POS_SUBTYPE_Continuative:
							return "Continuative";
						case POS_SUBTYPE_Disjunctive:
							return "Disjunctive";
						case POS_SUBTYPE_Interrogative:
							return "Interrogative";
						case POS_SUBTYPE_Copulative:
							return "Copulative";
						case POS_SUBTYPE_Inferential:
							return "Inferential";
						case POS_SUBTYPE_Explanatory:
							return "Explanatory";
						case POS_SUBTYPE_Adversative:
							return "Adversative";
						case POS_SUBTYPE_Imperatival:
							return "Imperatival";
						case POS_SUBTYPE_Crasis:
							return "Crasis";
						case POS_SUBTYPE_Causal:
							return "Causal";
						case POS_SUBTYPE_Conditional:
							return "Conditional";
						case POS_SUBTYPE_Lacational:
							return "Lacational";
						case POS_SUBTYPE_Equative:
							return "Equative";
						case POS_SUBTYPE_Comparative:
							return "Comparative";
						case POS_SUBTYPE_Resultative:
							return "Resultative";
						case POS_SUBTYPE_Concessive:
							return "Concessive";
						case POS_SUBTYPE_Recitative:
							return "Recitative";
						case POS_SUBTYPE_Purposive:
							return "Purposive";
					}
					break;
				case POS_CATEGORY_DECLENSION:
					switch (value)
					{
						case POS_ALL_VALUES:
							return "*";
						case POS_DECLENSION_0:
							// Declension 0 is named "Indeclinable" rather than "0th Declension",
							// while its code is still '0'.
							return "Indeclinable";
						case POS_DECLENSION_1:
							return "1st Declension";
						case POS_DECLENSION_2:
							return "2nd Declension";
						case POS_DECLENSION_3:
							return "3rd Declension";
					}
					break;
				case POS_CATEGORY_DECLENSION_CATEGORY:
					switch (value)
					{
						case POS_ALL_VALUES:
							return "*";
						// Declension-category names drop the declension digit, so 1C and 3C both
						// print as "C". The declension itself has to be shown separately to tell
						// them apart.
						case POS_DECLENSION_CATEGORY_0V:
							return "Verbal Adjective";
						case POS_DECLENSION_CATEGORY_1A:
							return "A";
						case POS_DECLENSION_CATEGORY_1B:
							return "B";
						case POS_DECLENSION_CATEGORY_1C:
							return "C";
						case POS_DECLENSION_CATEGORY_1D:
							return "D";
						case POS_DECLENSION_CATEGORY_1M:
							return "M";
						case POS_DECLENSION_CATEGORY_1S:
							return "S";
						case POS_DECLENSION_CATEGORY_1T:
							return "T";
						case POS_DECLENSION_CATEGORY_2N:
							// 2N is the only category named with a word in the second declension;
							// its code is the letter 'N'.
							return "Neuters";
						case POS_DECLENSION_CATEGORY_3C:
							return "C";
						case POS_DECLENSION_CATEGORY_3D:
							return "D";
						case POS_DECLENSION_CATEGORY_3E:
							return "E";
						case POS_DECLENSION_CATEGORY_3G:
							return "G";
						case POS_DECLENSION_CATEGORY_3H:
							return "H";
						case POS_DECLENSION_CATEGORY_3I:
							return "I";
						case POS_DECLENSION_CATEGORY_3K:
							return "K";
						case POS_DECLENSION_CATEGORY_3M:
							return "M";
						case POS_DECLENSION_CATEGORY_3N:
							return "N";
						case POS_DECLENSION_CATEGORY_3P:
							return "P";
						case POS_DECLENSION_CATEGORY_3R:
							return "R";
						case POS_DECLENSION_CATEGORY_3S:
							return "S";
						case POS_DECLENSION_CATEGORY_3T:
							return "T";
						case POS_DECLENSION_CATEGORY_3U:
							return "U";
						case POS_DECLENSION_CATEGORY_3V:
							return "V";
						case POS_DECLENSION_CATEGORY_3W:
							return "W";
					}
					break;
				case POS_CATEGORY_TENSE:
					switch (value)
					{
						case POS_ALL_VALUES:
							return "*";
						case POS_TENSE_Present:
							return "Present";
						case POS_TENSE_Future:
							return "Future";
						case POS_TENSE_Imperfect:
							return "Imperfect";
						case POS_TENSE_Aorist:
							return "Aorist";
						case POS_TENSE_Perfect:
							return "Perfect";
						case POS_TENSE_Pluperfect:
							return "Pluperfect";
						case POS_TENSE_FuturePerfect:
							// The two-word tenses get a space in the name, "Future Perfect", while
							// the code stays one letter, 'T'.
							return "Future Perfect";
					}
					break;
				case POS_CATEGORY_VOICE:
					switch (value)
					{
						case POS_ALL_VALUES:
							return "*";
						case POS_VOICE_Active:
							return "Active";
						case POS_VOICE_Middle:
							return "Middle";
						case POS_VOICE_Passive:
							return "Passive";
						case POS_VOICE_NoVoice:
							return "No Voice";
						case POS_VOICE_MiddleDeponent:
							return "Middle Deponent";
						case POS_VOICE_MiddleOrPassive:
							// The MiddleOrPassive name carries the extra word "Either", so its
							// name and constant differ in form; callers matching names must use
							// the exact text.
							return "Either Middle Or Passive";
						case POS_VOICE_MiddleOrPassiveDeponent:
							return "Middle or Passive Deponent";
						case POS_VOICE_PassiveDeponent:
							return "Passive Deponent";
					}
					break;
				case POS_CATEGORY_MOOD:
					switch (value)
					{
						case POS_ALL_VALUES:
							return "*";
						case POS_MOOD_Imperative:
							return "Imperative";
						case POS_MOOD_Indicative:
							return "Indicative";
						case POS_MOOD_Infitive:
							return "Infitive";
						case POS_MOOD_Optative:
							return "Optative";
						case POS_MOOD_Subjunctive:
							return "Subjunctive";
						case POS_MOOD_Participle:
							return "Participle";
						case POS_MOOD_ParticipleImperativeSense:
							// Names with parentheses or two words, such as this one and the
							// articular infinitives, still map back to a single letter in
							// CodeForValue.
							return "Participle (Imperative Sense)";
						case POS_MOOD_ArticularInfinitiveWithDia:
							return "Articular Infinitive With Dia";
						case POS_MOOD_ArticularInfinitiveWithEn:
							return "Articular Infinitive With En";
						case POS_MOOD_ArticularInfinitiveWithEis:
							return "Articular Infinitive With Eis";
						case POS_MOOD_ArticularInfinitiveWithMet:
							return "Articular Infinitive With Met";
						case POS_MOOD_ArticularInfinitiveWithPro:
							return "Articular Infinitive With Pro";
						case POS_MOOD_ArticularInfinitiveWithPros:
							return "Articular Infinitive With Pros";
					}
					break;
				case POS_CATEGORY_PERSON:
					switch (value)
					{
						case POS_ALL_VALUES:
							return "*";
						case POS_PERSON_1:
							return "1st Person";
						case POS_PERSON_2:
							return "2nd Person";
						case POS_PERSON_3:
							return "3rd Person";
					}
					break;
				case POS_CATEGORY_STEM:
					switch (value)
					{
						case POS_ALL_VALUES:
							return "*";
						case POS_STEM_RegularPresent:
							return "Regular Present";
						case POS_STEM_ContractsEw:
							// Several stem names contain Greek characters, so code that compares,
							// stores or displays these names has to handle non-ASCII text.
							return "Contracts -εω";
						case POS_STEM_ContractsAw:
							return "Contracts -αω";
						case POS_STEM_ContractsOw:
							return "Contracts -οω";
						case POS_STEM_RegularMi:
							return "Regular -μι";
						case POS_STEM_AStemMi:
							return "α stem -μι";
						case POS_STEM_EStemMi:
							return "ε stem -μι";
						case POS_STEM_OStemMi:
							return "ο stem -μι";
						case POS_STEM_EimiAndEimi:
							return "εἰμί and εἶμι";
						case POS_STEM_1stAoristActive:
							return "1st Aorist Active";
						case POS_STEM_2ndAorist:
							return "2nd Aorist";
						case POS_STEM_2ndAoristActiveRegular:
							return "2nd Aorist Active (Regular)";
						case POS_STEM_2ndAoristActiveIrregular:
							return "2nd Aorist Active (Irregular)";
						case POS_STEM_NMiVerb:
							return "η -μι verb";
						case POS_STEM_EMiVerb:
							return "ε -μι verb";
						case POS_STEM_OMiVerb:
							return "ο -μι verb";
						case POS_STEM_AoristFuturePassiveThetaType:
							return "Aorist/Future Passive (θ-type)";
						case POS_STEM_AoristFuturePassiveNonThetaType:
							return "Aorist/Future Passive (non-θ)";
						case POS_STEM_LabialAoristFuturePassive:
							return "Labial Aorist/Future Passive";
						case POS_STEM_DentalAoristFuturePassive:
							return "dental/-ζ Aorist/Future Passive";
						case POS_STEM_GutteralAoristFuturePassive:
							return "Gutteral Aorist/Future Passive";
						case POS_STEM_PerfectActive:
							return "Perfect Active";
						case POS_STEM_PerfectMiddle:
							return "Perfect Middle";
						case POS_STEM_LabialPerfectMiddle:
							return "Labial Perfect Middle";
						case POS_STEM_DentalPerfectMiddle:
							return "dental/-ζ Perfect Middle";
						case POS_STEM_GutteralPerfectMiddle:
							return "Gutteral Perfect Middle";
						case POS_STEM_RegularFuture:
							return "Regular Future";
					}
					break;
				case POS_CATEGORY_STEM_AUGMENTS:
					switch (value)
					{
						case POS_ALL_VALUES:
							return "*";
						case POS_STEM_AUGMENTS_Imperfet:
							return "Imperfect Augmented";
						case POS_STEM_AUGMENTS_AnyAoristStem:
							return "Aorist Augmented";
						case POS_STEM_AUGMENTS_Pluperfect:
							return "Pluperfect Augmented";
						case POS_STEM_AUGMENTS_Liquid:
							// The liquid augment name keeps its lower-case start and hyphens,
							// which matters to any caller that matches names by exact text.
							return "liquid/-ζ-";
						case POS_STEM_AUGMENTS_ElaunwType:
							return "ἐλαύνω Type";
						case POS_STEM_AUGMENTS_FuturePerfect:
							return "Future Perfect";
					}
					break;
				case POS_CATEGORY_DEGREE:
					switch (value)
					{
						case POS_ALL_VALUES:
							return "*";
						case POS_DEGREE_Positive:
							return "Positive";
						case POS_DEGREE_Comparative:
							return "Comparative";
						case POS_DEGREE_Superlative:
							return "Superlative";
						case POS_DEGREE_NotComparable:
							return "Not Comparable";
					}
					break;
				case POS_CATEGORY_TAKING_CASE:
					switch (value)
					{
						case POS_ALL_VALUES:
							return "*";
						case POS_TAKING_CASE_Nominative:
							// The "Taking" prefix keeps these names apart from the Case names:
							// Case/Genitive prints "Genitive" and Taking Case/Genitive prints
							// "Taking Genitive".
							return "Taking Nominative";
						case POS_TAKING_CASE_Genitive:
							return "Taking Genitive";
						case POS_TAKING_CASE_Dative:
							return "Taking Dative";
						case POS_TAKING_CASE_Accusative:
							return "Taking Accusative";
						case POS_TAKING_CASE_Uncertain:
							// Plain "Uncertain", without the "Taking" prefix the other values here
							// carry.
							return "Uncertain";
					}
					// Ending in break rather than return lets an unlisted value in any table share
					// the single empty-string return below.
					break;

			}

			// Reached for category ALL, an unknown category, or a value that the category does not
			// list.
			return "";
		}
	}
}
