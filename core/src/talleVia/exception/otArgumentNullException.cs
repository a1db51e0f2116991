/*
 * Reports a null argument with the message "Argument '<name>' is null".
 */
using System;

namespace core.talleVia.exception {
	class otArgumentNullException : otArgumentException {
		public otArgumentNullException(String argumentName) : base(argumentName, "is null") {
			
		}
	}
}
