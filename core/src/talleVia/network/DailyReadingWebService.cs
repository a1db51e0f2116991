/*
 * Fetches daily reading plan lists, plan details and search results as JSON from a store web
 * service. Each public call first makes sure a metadata document has been read from BASE_URL. That
 * document supplies the list URL and the details and search URL templates, which Metadata keeps
 * and reuses for the rest of the instance's life. Responses are deserialized with
 * DataContractJsonSerializer into private contract types that implement the public interfaces.
 * Fetch and parse failures are logged and come back as null rather than as exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading.Tasks;
using core.pelmeTia;

namespace core.talleVia.network
{
	public class DailyReadingWebService : IDailyReadingWebService, ITestableService
	{
		/// <summary>
		/// The store's daily reading controller, as the URL manager builds it (so its overrides
		/// apply), with "json" in place of the platform part.
		/// </summary>
		public static string BASE_URL
		{
			get
			{
				string page = (string)core.melreTor.util.otRalvoLiaUrlManager.GetServerStoreDailyReadingTemplatesPageUrlAsString();
				// Example: a page ending in "/daily_reading/templates/windows" becomes one ending
				// in "/daily_reading/json". If the marker is absent, IndexOf gives -1, and the
				// prefix becomes the first 14 characters of the page URL.
				return page.Substring(0, page.IndexOf("/daily_reading/", StringComparison.Ordinal) + "/daily_reading/".Length) + "json";
			}
		}

		/// <summary>
		/// Shared by every call on this instance. It holds the links from the first successful
		/// metadata load.
		/// </summary>
		private readonly Metadata _metaData;
		/// <summary>
		/// One client serves every request this service makes.
		/// </summary>
		private readonly HttpClient _webClient;

		public DailyReadingWebService()
		{
			_metaData = new Metadata();
			_webClient = new HttpClient();
		}

		#region Implementation of IDailyReadingWebService
		public async Task<IList<IStoreDailyReadingTemplate>> GetAllTemplatesAsync()
		{
			// A null result means the metadata could not be loaded, which callers can tell apart
			// from an empty list.
			if (!await LoadedMetadata())
				return null;

			// The contract objects are exposed through the interface type. A failed parse passes
			// through as null.
			return (await this.ParseJson<IList<StoreDailyReadingTemplate>>(_metaData.GetAllTemplatesUrl()))
				?.Cast<IStoreDailyReadingTemplate>().ToArray();
		}

		public async Task<IStoreDailyReadingTemplateDetails> GetTemplateDetailsAsync(long templateId)
		{
			return !await LoadedMetadata() ? null : 
				await this.ParseJson<StoreDailyReadingTemplateDetails>(_metaData.GetDetailsUrl(templateId));
		}

		public async Task<IList<IStoreDailyReadingTemplate>> SearchForTemplatesAsync(string query)
		{
			if (!await LoadedMetadata())
				return null;

			return (await this.ParseJson<IList<StoreDailyReadingTemplate>>(_metaData.GetSearchUrl(query)))
				?.Cast<IStoreDailyReadingTemplate>().ToArray();
		}
		#endregion

		#region Implementation of IServiceTestable
		public ServiceTestResult TestService()
		{
			ServiceTestResult result = new ServiceTestResult(@"Daily Reading Web Service") {Success = true};

			// Blocks the calling thread until the asynchronous metadata load finishes.
			if (!LoadedMetadata().Result)
			{
				result.Success = false;
				result.Result = @"Failed to load metadata";
			}
			else
			{
				var sb = new StringBuilder();
				if (string.IsNullOrWhiteSpace(_metaData.GetAllTemplatesUrl()))
				{
					result.Success = false;
					sb.AppendLine(@"Could not find the url to retrieve all reading plans");
				}

				// Zero and an empty query are only probes to check that a template exists. The
				// getters return null when the metadata had no template.
				if (string.IsNullOrWhiteSpace(_metaData.GetDetailsUrl(0)))
				{
					result.Success = false;
					sb.AppendLine(@"Could not find the url to retrieve reading plan details");
				}

				if (string.IsNullOrWhiteSpace(_metaData.GetSearchUrl("")))
				{
					result.Success = false;
					sb.AppendLine(@"Could not find the url to search for reading plans");
				}

				// When all three checks pass, Result is an empty string.
				result.Result = sb.ToString();
			}
			return result;
		}
		#endregion

		/// <summary>
		/// Stores the links from one metadata response. Writes happen under the lock, but the
		/// getters read the fields without taking it.
		/// </summary>
		private class Metadata
		{
			private readonly object _lock = new object();
			private bool _loaded;

			public bool Loaded => _loaded;

			private const string DETAILS_TOKEN = @"{{id}}";
			private const string SEARCH_TOKEN = @"{{query}}";
			private const string ALL_TEMPLATE_ID = @"all_templates";

			private string _searchLinkTemplate;
			private string _detailsLinkTemplate;
			private string _allTemplatesUrl;


			public string GetAllTemplatesUrl() => _allTemplatesUrl;

			/// <summary>
			/// The template's id token was replaced with {0} earlier. For example, a template
			/// ending in "/{0}" with id 42 yields a URL ending in "/42".
			/// </summary>
			public string GetDetailsUrl(long templateId) => _detailsLinkTemplate != null ? string.Format(_detailsLinkTemplate, templateId) : null;

			/// <summary>
			/// EscapeUriString percent-encodes characters such as spaces, so "daily bread" is
			/// inserted as "daily%20bread".
			/// </summary>
			public string GetSearchUrl(string query) => _searchLinkTemplate != null ? string.Format(_searchLinkTemplate, Uri.EscapeUriString(query)) : null;


			/// <summary>
			/// A null response leaves everything unchanged and Loaded false. Otherwise Loaded
			/// becomes true even when some links are missing, so the metadata is never fetched
			/// again.
			/// </summary>
			public void SetLinks(BaseResponse response)
			{
				if (response == null)
					return;

				lock (_lock)
				{
					_searchLinkTemplate = response.SearchLinkTemplate;
					_searchLinkTemplate = _searchLinkTemplate?.Replace(SEARCH_TOKEN, @"{0}");

					_detailsLinkTemplate = response.DetailsLinkTemplate;
					_detailsLinkTemplate = _detailsLinkTemplate?.Replace(DETAILS_TOKEN, @"{0}");

					_allTemplatesUrl = response.AllTemplatesUrl;

					_loaded = true;
				}
			}
		}

		[DataContract]
		private class BaseResponse
		{
			[DataMember(Name = @"search_templates")]
			public string SearchLinkTemplate { get; set; }

			[DataMember(Name = @"template_details")]
			public string DetailsLinkTemplate { get; set; }

			[DataMember(Name = @"all_templates")]
			public string AllTemplatesUrl { get; set; }
		}

		[DataContract]
		private class AllTemplatesResponse
		{
			[DataMember(Name = @"templates")]
			public IList<StoreDailyReadingTemplate> Templates { get; set; }
		}

		[DataContract]
		private class StoreDailyReadingTemplate : IStoreDailyReadingTemplate
		{
			[DataMember(Name = @"source_name")]
			public string Source { get; set; }

			[DataMember(Name = @"title")]
			public string Title { get; set; }

			[DataMember(Name = @"template_id")]
			private string TemplateIdString { get; set; }

			/// <summary>
			/// The JSON id arrives as a string. For example, "123" gives 123, while null, blank or
			/// non-numeric text such as "abc" gives 0.
			/// </summary>
			public long TemplateID
			{
				get
				{
					if (TemplateIdString.IsNullOrWhiteSpace()) return 0;

					if (long.TryParse(TemplateIdString, out var retVal))
						return retVal;

					return 0;
				}
			}
		}

		[DataContract]
		private class StoreDailyReadingTemplateDetails : StoreDailyReadingTemplate, IStoreDailyReadingTemplateDetails
		{
			[DataMember(Name = @"description")]
			public string Description { get; set; }

			[DataMember(Name = @"source_website")]
			public string SourceWebSite { get; set; }

			[DataMember(Name = @"related_templates")]
			private IList<StoreDailyReadingTemplate> InternalRelatedTemplates { get; set; }

			/// <summary>
			/// Drops entries whose id matches this template's own id, so a plan is not listed as
			/// related to itself.
			/// </summary>
			public IList<IStoreDailyReadingTemplate> RelatedTemplates => InternalRelatedTemplates == null
				? null
				: InternalRelatedTemplates.Where(x => x.TemplateID != TemplateID).ToArray<IStoreDailyReadingTemplate>();
		}

		/// <summary>
		/// Returns null in these cases: a blank URL, a request or deserialization exception
		/// (logged), or an object that is not a T. GetStreamAsync throws on a non-success status,
		/// which lands in the same catch.
		/// </summary>
		private async Task<T> ParseJson<T>(string url) where T : class
		{
			if (!string.IsNullOrWhiteSpace(url))
			{
				try
				{
					var stream = await _webClient.GetStreamAsync(url);
					if (stream != null)
					{
						var serializer = new DataContractJsonSerializer(typeof(T));
						return serializer.ReadObject(stream) as T;
					}
				}
				catch (Exception e)
				{
					e.LogException();
				}
			}
			return default(T);
		}

		private async Task<bool> LoadedMetadata()
		{
			// After the first success the metadata is never refetched.
			if (_metaData.Loaded)
			{
				return true;
			}

			try
			{
				var response = await this.ParseJson<BaseResponse>(BASE_URL);
				if (response != null)
				{
					_metaData.SetLinks(response);
				}
			}
			catch (Exception e)
			{
				e.LogException();
			}
			// Reports whether links are now stored, whether they came from this call or from an
			// earlier or concurrent one.
			return _metaData.Loaded;
		}
	}
}
