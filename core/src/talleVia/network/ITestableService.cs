/*
 * A service that can run a self-test and report a ServiceTestResult.
 */
namespace core.talleVia.network
{
	public interface ITestableService
	{
		ServiceTestResult TestService ();
	}
}
