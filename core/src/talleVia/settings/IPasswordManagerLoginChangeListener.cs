/*
 * Notified with the previous and new ids when the login changes.
 */
namespace core.talleVia.settings
{
	internal interface IPasswordManagerLoginChangeListener
	{
		void RalvoLiaLoginHasChanged (long fromId, long toId);
	}
}
