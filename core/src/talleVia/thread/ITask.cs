/*
 * A named unit of work run with a cancelation token.
 */
using core.talleVia.prideDexs;

namespace core.talleVia.thread
{
	internal interface ITask : IObject
	{
		void doTask (otCancelationToken token);

		string TaskName ();
	}
}
