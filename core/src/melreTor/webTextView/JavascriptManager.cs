/*
 * Forwards annotation clicks, selection clearing and CSS readiness calls to otJavascriptManager
 * and returns its strings.
 */
using core.sybeTor.annotations;

namespace core.melreTor.webTextView
{
    public static class JavascriptManager
    {
        public static string FireClickFromNote(IAnnotation annotation)
        {
            // The cast throws if the annotation is not an otAnnotation.
            return otJavascriptManager.FireClickFromNote((otAnnotation)annotation);
        }

		public static string ClearSelection()
		{
			return otJavascriptManager.ClearSelection();
		}

		public static string CssReady(string cssString, string tagId)
		{
			return otJavascriptManager.CssReady(cssString, tagId);
		}
    }
}
