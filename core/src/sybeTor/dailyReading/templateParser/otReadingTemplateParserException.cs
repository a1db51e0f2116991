// namespace begin:
namespace core.sybeTor.dailyReading.templateParser
{
// imports
using core.talleVia.exception;
using core.talleVia.types;

// class definition:
internal class otReadingTemplateParserException: otException
{
	// Definition: otReadingTemplateParserException
	//
	// Public Constants
	//
	
	internal static int NEWER_TEMPLATE_ALREADY_INSTALLED_ID = 2;
	/// <summary>
	/// Each error pairs a numeric id with a message text, and the builder passes both when it
	/// throws. The ids defined here run from 2 to 14.
	/// </summary>
	internal static string NEWER_TEMPLATE_ALREADY_INSTALLED_WCHAR = "Newer Reading Template Already Installed";
	
	internal static int INFO_TAG_NOT_FOUND_ID = 3;
	internal static string INFO_TAG_NOT_FOUND_WCHAR = "Reading Template Info Tag Not Found";
	
	internal static int INVALID_TEMPLATE_ID_NUMBER_ID = 4;
	internal static string INVALID_TEMPLATE_ID_NUMBER_WCHAR = "Invalid Reading Template ID";
	
	/// <summary>
	/// The builder throws this when a template row or day row cannot be created.
	/// </summary>
	internal static int ERROR_CREATING_MANAGED_DATA_ID = 5;
	internal static string ERROR_CREATING_MANAGED_DATA_WCHAR = "There was an error creating a new managed reading template";
	
	internal static int READING_PLAN_TAG_NOT_FOUND_ID = 6;
	internal static string READING_PLAN_TAG_NOT_FOUND_WCHAR = "Reading Template Plan Tag Not Found";
	
	internal static int PLAN_DAY_TAG_NOT_FOUND_ID = 7;
	internal static string PLAN_DAY_TAG_NOT_FOUND_WCHAR = "Reading Plan Day Tag Not Found";
	
	internal static int BAD_READING_DAY_NUMBER_ID = 8;
	internal static string BAD_READING_DAY_NUMBER_WCHAR = "Invalid Reading Day Number Identifier";
	
	/// <summary>
	/// The builder throws this when a day is created while its assignment list is empty.
	/// </summary>
	internal static int DAY_ASSIGNMENT_TAG_NOT_FOUND_ID = 9;
	internal static string DAY_ASSIGNMENT_TAG_NOT_FOUND_WCHAR = "Reading Template Day Assignment Tag Not Found";
	
	internal static int BAD_BEGIN_ASSIGNMENT_LOCATION_ID = 10;
	internal static string BAD_BEGIN_ASSIGNMENT_LOCATION_WCHAR = "Invalid begin assignment location";
	
	internal static int BAD_END_ASSIGNMENT_LOCATION_ID = 11;
	internal static string BAD_END_ASSIGNMENT_LOCATION_WCHAR = "Invalid end assignment location";
	
	internal static int BAD_REVISION_NUMBER_ID = 12;
	internal static string BAD_REVISION_NUMBER_WCHAR = "Invalid Revision Number";
	
	internal static int NO_START_DATE_FOR_LOCKED_PLAN_ID = 13;
	/// <summary>
	/// The message text names the locked template type and reports that no start date was given.
	/// </summary>
	internal static string NO_START_DATE_FOR_LOCKED_PLAN_WCHAR = "Template type is specified as 'locked', but no start date was provided";
	
	internal static int BAD_PLAN_TYPE_ID = 14;
	internal static string BAD_PLAN_TYPE_WCHAR = "Invalid template type specified";
	
	//
	// Constructors
	//
	
	public otReadingTemplateParserException():
		base()
	{
		
	}

	
	/// <summary>
	/// The message-only constructors do not set mErrorCode, so it keeps the int default of 0, which
	/// matches none of the ids above.
	/// </summary>
	public otReadingTemplateParserException(string errorMessage):
		base(errorMessage)
	{
		
	}

	
	public otReadingTemplateParserException(otMutableString errorMessage):
		base(errorMessage)
	{
		
	}

	
	/// <summary>
	/// This form, with a code, is the one the builder uses for every error it raises.
	/// </summary>
	public otReadingTemplateParserException(int errorCode, string errorMessage):
		base(errorMessage)
	{
		// Only the two constructors that take a code assign this field.
		mErrorCode = errorCode;
	}

	
	public otReadingTemplateParserException(int errorCode, otMutableString errorMessage):
		base(errorMessage)
	{
		mErrorCode = errorCode;
	}
	
	// Protected Member Variables
	//
		
	protected int mErrorCode;
}
// end of class definition
// namespace end:
}
