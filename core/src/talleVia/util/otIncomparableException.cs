using core.talleVia.exception;

namespace core.talleVia.util
{
	/// <summary>
	/// Thrown when two otSortable objects cannot be ordered against each other (or on the
	/// attribute asked for). The message names the classes and attributes involved.
	/// </summary>
	internal class otIncomparableException : otException
	{
		protected string mClassName;
		protected string mOtherClassName;
		protected string mOtherAttributeName;
		protected string mAttributeName;

		public otIncomparableException(string className, string otherClassName = null,
			string otherAttributeName = null, string attributeName = null)
			: base(core.talleVia.types.otMutableString.CreateMutableString(
				"Cannot compare " + className + (attributeName != null ? "." + attributeName : "") +
				" with " + (otherClassName ?? "null") + (otherAttributeName != null ? "." + otherAttributeName : "") + "."))
		{
			mClassName = className;
			mOtherClassName = otherClassName;
			mOtherAttributeName = otherAttributeName;
			mAttributeName = attributeName;
		}
	}
}
