/*
 * Signals malformed ePub data found while parsing, such as a manifest item without an id or href;
 * each constructor simply forwards to the base exception.
 */
using core.deprecated.dortaRia.common;
using core.talleVia.types;
using core.talleVia.exception;


namespace core.sybeTor.ePub
{
	// MARK: exception Class
	class otEPubParsingException : otException
	{
		public otEPubParsingException()
			: base()
		{
			
		}


		public otEPubParsingException(string errorMessage)
			: base(errorMessage)
		{
			
		}


		public otEPubParsingException(otMutableString errorMessage)
			: base(errorMessage)
		{
			
		}
	}
}
