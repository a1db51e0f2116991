/*
 * Marks unimplemented behaviour; each constructor forwards to the matching otException
 * constructor, keeping its message handling.
 */
using System;
using core.talleVia.types;

namespace core.talleVia.exception {
	class otImplementationMissingException : otException {
		public otImplementationMissingException() 
			: base() { }

		public otImplementationMissingException(String errorMessage) 
			: base(errorMessage) { }

		public otImplementationMissingException(otMutableString errorMessage) 
			: base(errorMessage) { }
	}
}
