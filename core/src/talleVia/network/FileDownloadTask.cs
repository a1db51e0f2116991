/*
 * Downloads the base task's URL, with its method and post data, into a newly created, randomly
 * named file in the temporary folder and returns that file. DoDownload blocks on the asynchronous
 * worker. The worker streams the body in 1 KB chunks, reports progress and stops reading when the
 * token requests cancellation. If a failure happens after the file exists, the exception is
 * logged, the file is deleted and null is returned.
 */
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using core.talleVia.storage;
using core.pelmeTia;
using core.talleVia.thread;
using core.talleVia.@file;
using core.talleVia.util;
using JetBrains.Annotations;

namespace core.talleVia.network
{
	using System;
	using System.IO;

	internal class FileDownloadTask : otFileDownloadTask
	{
		private readonly IApplicationData _applicationData;

		public FileDownloadTask([NotNull]IApplicationData applicationData)
		{
			_applicationData = applicationData ?? throw new ArgumentNullException(nameof(applicationData));
		}

		protected override IStorageFile DoDownload(otCancelationToken token, thread.IProgress<int> progress)
		{
			// Blocks until the download ends. If creating the file throws, the exception surfaces
			// wrapped in an AggregateException.
			return _downloadAsync(token, progress).Result;
		}

		protected async Task<IStorageFile> _downloadAsync(otCancelationToken token, thread.IProgress<int> progress)
		{

			IStorageFile downloadFile = _applicationData.GetTemporaryFolder().CreateFile(otApplicationData.GenerateRandomFileName());
			if (downloadFile == null)
				throw new otFileException("Couldn't create output file.");

			try
			{
				var request = new HttpRequestMessage(new HttpMethod(mMethod), new Uri(mUrl));
				if (mMethod == HttpMethod.Post.Method)
				{
					// The POST body is sent as UTF-8 form-encoded text.
					request.Content = new StringContent((string)mPostData.ToOTString(), Encoding.UTF8, "application/x-www-form-urlencoded");
				}
				
				using (var client = new HttpClient())
				using (var response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, token.Token))
				using (var httpStream = await response.EnsureSuccessStatusCode().Content.ReadAsStreamAsync()) // Get HttpContentStream
				using (var fileStream = File.OpenWrite(downloadFile.GetPath())) // Create a local file
				{
					int iterations = 0, totalReceived = 0;
					var buffer = new byte[1024];
					int length;

					// Cancellation is checked before each read. When it stops the loop, the partly
					// written file is still returned.
					while (!token.CancelRequested() && (length = await httpStream.ReadAsync(buffer, 0, 1024)) > 0)
					{
						totalReceived += length;
						// Progress is reported on iterations 0, 10, 20 and so on, which is roughly
						// every 10 KB. The value is the cumulative byte count, held in an int.
						if (progress != null && iterations++ % 10 == 0)
							progress.Report(totalReceived);

						await fileStream.WriteAsync(buffer, 0, length);
					}
				}

				return downloadFile;
			}
			catch (Exception e)
			{
				e.LogException();
				downloadFile.Delete();
			}

			return null;
		}
	}
}
