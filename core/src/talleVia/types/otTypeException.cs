/*
 * Type-mismatch exception that records the expected and the given type names as mutable strings.
 * The two-argument constructors build a localized message from the error_type_error resource; the
 * overloads that take a message pass it to the base and skip that step.
 */
using core.talleVia.exception;

namespace core.talleVia.types
{
	class otTypeException : otException
	{
		protected otMutableString mExpectedType;
		protected otMutableString mGivenType;

		public otTypeException(string expectedType, string givenType)
		{
			mExpectedType = otMutableString.CreateMutableString(expectedType);
			mGivenType = otMutableString.CreateMutableString(givenType);
			_generateErrorMessageText();
		}

		public otTypeException(string expectedType, string givenType, string message):base(message)
		{
			mExpectedType = otMutableString.CreateMutableString(expectedType);
			mGivenType = otMutableString.CreateMutableString(givenType);
		}

		public otTypeException(otMutableString expectedType, otMutableString givenType)
		{
			mExpectedType = otMutableString.CreateMutableString(expectedType);
			mGivenType = otMutableString.CreateMutableString(givenType);
			_generateErrorMessageText();
		}

		public otTypeException(otMutableString expectedType, otMutableString givenType, otMutableString message) : base(message)
		{
			mExpectedType = otMutableString.CreateMutableString(expectedType);
			mGivenType = otMutableString.CreateMutableString(givenType);
		}

		protected virtual void _generateErrorMessageText()
		{
			mErrorMessage = null;

			// The localized text is a format string filled first with the expected type and then
			// with the given type, and it replaces the inherited mErrorMessage.
			mErrorMessage = otMutableString.CreateMutableStringWithFormat(IoC.Get<core.melreTor.ILocalization>().Localize("error_type_error"), mExpectedType.ToPlatformString(), mGivenType.ToPlatformString());
		}
	}
}
