/*
 * A testable web service for daily reading templates, which can list them all, search them by
 * query text, or fetch one template's details by id.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace core.talleVia.network
{
	public interface IDailyReadingWebService : ITestableService
	{
		Task<IList<IStoreDailyReadingTemplate>> GetAllTemplatesAsync ();

		Task<IList<IStoreDailyReadingTemplate>> SearchForTemplatesAsync (string query);

		Task<IStoreDailyReadingTemplateDetails> GetTemplateDetailsAsync (
			long templateId
		);
	}
}
