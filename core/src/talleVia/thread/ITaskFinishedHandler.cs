/*
 * Receives a finished task together with its integer result.
 */
namespace core.talleVia.thread
{
	internal interface ITaskFinishedHandler
	{
		void HandleTaskFinished (ITask task, int result);
	}
}
