/*
 * Exception that otDataModel.GetDependencyGraph throws when a many-to-many relationship joins a
 * syncable table to a non-syncable one.
 */
using core.talleVia.exception;
using core.talleVia.types;

namespace core.otData.managedData
{
    internal class otBadDataModelException : otException
    {
        public otBadDataModelException() : base()
        {
        }

        public otBadDataModelException(string errorMessage) : base(errorMessage)
        {
        }

		public otBadDataModelException(otMutableString errorMessage) : base(errorMessage)
		{
		}
    }
}
