/*
 * Declares an exception type for invalid managed-data access; its constructors pass no message, a
 * plain string or a mutable string on to otException.
 */
using core.talleVia.exception;
using core.talleVia.types;

namespace core.otData.managedData
{
    internal class otInvalidManagedDataAccessException : otException
    {
        public otInvalidManagedDataAccessException() : base()
        {
        }

        public otInvalidManagedDataAccessException(string errorMessage) : base(errorMessage)
        {
        }

		public otInvalidManagedDataAccessException(otMutableString errorMessage) : base(errorMessage)
		{
		}
	}
}
