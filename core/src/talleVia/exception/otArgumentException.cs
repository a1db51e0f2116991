using System;

using core.talleVia.types;

namespace core.talleVia.exception {

	/// <summary>
	/// This exception should be thrown when an argument fails validation
	/// </summary>
	class otArgumentException : otException {
		public otArgumentException(String argumentName, String message) {
			mErrorMessage = otMutableString.CreateMutableString();
			
			// A null name or message is left out of the text, so the message can come out empty.
			if (argumentName != null) {
				mErrorMessage.Append("Argument '", -1);
				mErrorMessage.Append(argumentName, -1);
				mErrorMessage.Append("' ", -1);
			}
			if (message != null) {
				mErrorMessage.Append(message, -1);			
			}
		}
	}
}
