/*
 * Describes a parameter that failed a constraint, keeping its name, its value and the constraint
 * text as mutable strings. Each constructor fills those three fields first and then calls
 * _setErrorText, which builds the message from them. The message is built only at that point, so
 * changing a field later leaves the message unchanged unless _setErrorText runs again.
 */
using System;

using core.talleVia.types;
using Int64 = System.Int64;

namespace core.talleVia.exception {
class otParameterConstraintException : otException {
		
		protected otMutableString mParamName;
		protected otMutableString mParamValue;
		protected otMutableString mConstraintText;
		
		public otParameterConstraintException(String paramName, String paramValue, String constraintText) : base() {
			mParamName = otMutableString.CreateMutableString(paramName);
			// A null value is shown as the text "null" so the message stays readable.
			if (paramValue == null) {
				mParamValue = otMutableString.CreateMutableString("null");
			}
			else {
				mParamValue = otMutableString.CreateMutableString(paramValue);
			}
			mConstraintText = otMutableString.CreateMutableString(constraintText);
			
			// This call reads all three fields, so it must come after they are set.
			_setErrorText();
		}
		
		/// <summary>
		/// The value arrives as a number and is turned into text, so no null case is needed here.
		/// </summary>
		public otParameterConstraintException(String paramName, Int64 paramValue, String constraintText) : base() {
			mParamName = otMutableString.CreateMutableString(paramName);
			mParamValue = otMutableString.CreateMutableString();
			mParamValue.AppendInt64(paramValue);
			mConstraintText = otMutableString.CreateMutableString(constraintText);
			
			_setErrorText();
		}
		
		/// <summary>
		/// Builds text of the form: Parameter constraint failed: "text" (name=value).
		/// </summary>
		protected virtual void _setErrorText() {
			mErrorMessage = null;
			
			mErrorMessage = otMutableString.CreateMutableString("Parameter constraint failed: \"");
			mErrorMessage.Append((String)mConstraintText, -1);
			mErrorMessage.Append("\" (", -1);
			mErrorMessage.Append((String)mParamName, -1);
			mErrorMessage.Append('=');
			mErrorMessage.Append((String)mParamValue, -1);
			mErrorMessage.Append(')');
		}
	}
}
