/*
 * Receives logged messages as otLogMessage objects.
 */
using core.talleVia.prideDexs;

namespace core.talleVia.logging
{
	internal interface ILogListener : IObject
	{
		void LogMessage (otLogMessage message);
	}
}
