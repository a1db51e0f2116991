/*
 * Declares a single lookup that turns a string key into localized text.
 */
namespace core.melreTor
{
	public interface ILocalization
	{
		string Localize (string key);
	}
}
