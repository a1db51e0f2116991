/*
 * Base exception keeping its message as an otMutableString for GetErrorMessage; each constructor
 * calls the _logOnThrow hook, which is empty here.
 */
using System;

using core.talleVia.types;

namespace core.talleVia.exception {
	/// <summary>
	/// This is the base exception from which others should inherit
	/// </summary>
	class otException : Exception {
		protected otMutableString mErrorMessage;
		
		protected bool mObjectDeallocd;
		
		public otException() {
			mErrorMessage = null;
			_logOnThrow();
		}
		
		public otException(String errorMessage) {
			mErrorMessage = otMutableString.CreateMutableString(errorMessage);
			_logOnThrow();
		}
		
		/// <summary>
		/// Only this constructor also hands the text to Exception, so Message carries it.
		/// </summary>
		public otException(otMutableString errorMessage) : base((String)errorMessage) {
			mErrorMessage = otMutableString.CreateMutableString(errorMessage);
			_logOnThrow();
		}
		
		public virtual otMutableString GetErrorMessage() {
			return mErrorMessage;
		}
		
		public virtual void _logOnThrow() {
		}
	}
}
