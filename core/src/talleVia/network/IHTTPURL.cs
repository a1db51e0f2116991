using core.talleVia.prideDexs.windows;

namespace core.talleVia.network
{
	/// <summary>
	/// A web-style URL (otHTTPURL) as the platform sees it; ToOTString gives the formatted URL.
	/// </summary>
	public interface IHTTPURL : IObject
	{
	}
}
