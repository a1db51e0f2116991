/*
 * A form post whose parameters are set by name and string value.
 */
using core.talleVia.prideDexs.windows;

namespace core.talleVia.network
{
	public interface IFormPost : IObject
	{
		void SetParameter (string paramName, string value);
	}
}
