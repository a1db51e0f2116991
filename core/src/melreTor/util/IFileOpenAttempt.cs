using core.talleVia.prideDexs.windows;
using core.sybeTor.library;
namespace core.melreTor.util
{
	/// <summary>
	/// Represents an attempt by the library service to open a particular document (or
	/// match by file name, or match by ... some identifier ...). This class both
	/// represents creates the returned structure from the library service AND
	/// can be used later to begin opening an original file. See otvwm.OpenExistingFileAsync
	/// for the "begin opening" code.
	/// 
	/// This class takes advantage of a not-that-subtle behavior of the library
	/// fetching code, which is that every single time this object is passed to
	/// a client, it binds to the managed document object on return.
	/// 
	/// In order to stop this, some action will need to be performed.
	/// 
	/// We can:
	///   * Bind to the proper existing document, because bascially cares about
	///     only a couple properties: which document is it, and the last location
	///     read attribute
	///   * In order to deal with this, we will strip an attempt after the call to
	///     OpenExistingFileAsync to strip the managed document, mainly in the case
	///     where our open document is a *different* document than what the attempt
	///     expected.
	/// 
	/// Why does this isssue occur online while going through the library panel?
	/// 
	/// This is the result of an application/shell code recognizing the issue, and
	/// writing new code that extends the model server cache and iterates the
	/// cache whenever an attempt to send a file open message is processed.
	/// </summary>
	public interface IFileOpenAttempt : IObject
	{
		/// <summary>
		/// Document this attempt is bound to.
		/// </summary>
		IDocument GetTargetDocument ();
	}
}
