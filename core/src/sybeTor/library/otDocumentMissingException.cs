using core.talleVia.exception;
using core.talleVia.types;
using core.melreTor;

namespace core.sybeTor.library
{
	internal class otDocumentMissingException : otException
	{
		protected long mProductId;

		public otDocumentMissingException(long productId) : base()
		{
			mProductId = productId;
			mErrorMessage = otMutableString.CreateMutableString();
			mErrorMessage.Append(IoC.Get<ILocalization>().Localize("library_document"));
			mErrorMessage.Append(" #");
			mErrorMessage.AppendInt64(productId);
			mErrorMessage.Append(' ');
			mErrorMessage.Append(IoC.Get<ILocalization>().Localize("library_not_found"));
			mErrorMessage.Append('.');
		}

		public otDocumentMissingException(long productId, string errorMessage) : base(errorMessage)
		{
			mProductId = productId;
		}

		public otDocumentMissingException(long productId, otMutableString errorMessage) : base(errorMessage)
		{
			mProductId = productId;
		}

		public virtual long GetProductId()
		{
			return this.mProductId;
		}
	}
}
