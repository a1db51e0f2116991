/*
 * Receives a notification's name and its sender and data, which may be null.
 */
namespace core.talleVia.application
{
	public interface INotificationListener
	{
		void HandleNotification (object sender, string notificationName, object data);
	}
}
