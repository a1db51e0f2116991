/*
 * Runs a library task that posts a form with "all_carts" set to "register" to the server's store
 * purchase update URL. It then parses the reply as a JSON object. If the reply has a "success"
 * value, the library's purchase scan is marked completed; otherwise the error text or the raw
 * reply is logged as a warning. The device network activity indicator is registered for the URL
 * before the request and unregistered after it, whether or not a response stream came back.
 */
using core.talleVia.thread;
using core.talleVia.util;
using core.talleVia.prideDexs;
using core.talleVia.network;
using core.talleVia.logging;
using core.talleVia.types;
using core.melreTor.util;
using core.talleVia.json;
using core.talleVia.exception;
using core.talleVia.device;
using core.talleVia.file;

namespace core.sybeTor.library
{
	internal class LibraryPurchaseScanTask : otObject, ITask
	{
		public LibraryPurchaseScanTask() : base()
		{
		}

		public virtual void doTask(otCancelationToken token)
		{
			otLogger.Instance().LogInfo(otStringExtensions.PrintF("Library: beginning initial purchase scan"));
			otHTTPConnection connection = otHTTPConnection.CreateInstance();
			otFormPost formPost = new otFormPost(true);
			formPost.SetParameter("all_carts", "register");
			otString formPostUrl = otRalvoLiaUrlManager.GetServerStorePurchaseUpdateUrlAsString();
			otHTTPURL url = new otHTTPURL(formPostUrl);
			
			// register network activity indicator
			otDevice.Instance().RegisterNetworkActivityForIndicator(formPostUrl);
			// When Open yields no stream, parsing and logging are skipped and control falls
			// straight through to unregistering the indicator.
			otInputStream stream = connection.Open(url, formPost);
			if (stream != null)
			{
				otString responseString = stream.ToOTString();
				IJsonObject dictionary = otJsonUtility.Parse(responseString.ToPlatformString()) as IJsonObject;
				if (dictionary != null)
				{
					// Only the presence of a success value is tested, not its content, so any
					// non-null string counts as a completed scan.
					string success = dictionary.GetAsString("success");
					if (success != null)
					{
						otLogger.Instance().LogInfo(otStringExtensions.PrintF("Library: sucess result from initial purchase scan: %@", success));
						otLibrary.Instance().MarkPurchaseScanCompleted();
					}
					else
					{
						// If this conversion yields null, the warning falls back to the "(no error
						// returned)" text.
						otString errorMessage = otString.StringWithWChars(dictionary.GetAsString("error"));
						otLogger.Instance().LogWarning(otStringExtensions.PrintF("Library: failed to run initial purchase scan. Error: %@", errorMessage == null ? "(no error returned)" : errorMessage.ToPlatformString()));
					}
				}
				else
				{
					otLogger.Instance().LogWarning(otStringExtensions.PrintF("Library: failed to run initial purchase scan. Null dictionary."));
					otLogger.Instance().LogWarning(otStringExtensions.PrintF("Raw data: %@", responseString.ToPlatformString()));
				}
			}
			// This runs on both the stream and no-stream paths, pairing with the registration made
			// before the request.
			otDevice.Instance().UnregisterNetworkActivityForIndicator(formPostUrl);
			url = null;
			formPost = null;
			stream = null;
		}

		public virtual string TaskName()
		{
			return "com.ralvolia.biblestudy.library.LibraryPurchaseScanTask";
		}

		private void convHelper() {}
	}
}
