using core.melreTor.buildIdDiviner;

namespace core.talleVia.application
{
    /// <summary>
    /// Established June 2014: Created to address exposing the ICoreApplication methods through
    /// the WindowsRT framework.
    ///
    /// Older code will be refactored to use this this interface. In Platform code C#/XAML code
    /// you can call OTFAppDelegate.App.GetApplication().Blah() rather than the old way of
    /// OTFAppDelegate.App.shared.Blah().
    /// </summary>
    public interface IApplication
    {
        /// <summary>
        /// Build identity of the running app.
        /// </summary>
        IBuildId GetBuildId ();
    }
}
