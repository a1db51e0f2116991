/*
 * Sends one synchronous HTTP request on behalf of the shared connection base. On success it
 * returns an HttpInputStream over the response; on failure it returns null and sets mErrorCode.
 * Every instance shares one static HttpClient, while the request and its string body are built and
 * disposed on each call. Headers are copied from paired field and value arrays, and Basic
 * authentication is added when the base holds both a username and a password. The whole body is
 * read before Open returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Text;
using core.pelmeTia;
using core.talleVia.application;
using core.talleVia.@file;
using core.talleVia.prideDexs;
using core.talleVia.types;
using core.talleVia.util;
using JetBrains.Annotations;

namespace core.talleVia.network
{
    internal class HttpConnection : otHTTPConnection
    {
        private static readonly HttpClient Client;

        static HttpConnection()
        {
            Client = new HttpClient();
        }

        /// <summary>
        /// When an instance is collected, the finalizer runs the base Close.
        /// </summary>
        ~HttpConnection()
        {
            Close();
        }

        public override otInputStream Open(string url, otArray<otObject> headerFields, otArray<otObject> headerValues)
        {
            return Open(url, headerFields, headerValues, @"GET", null);
        }

        /// <summary>
        /// A null array yields an empty array. Every element must be an otMutableString, or the
        /// cast throws InvalidCastException.
        /// </summary>
        private static string[] _safeHeaders(IEnumerable<otObject> headers) => headers?.Cast<otMutableString>().Select(s => (string)s).ToArray() ?? new string[0];

        public override otInputStream Open(string url, otArray<otObject> headerFields, otArray<otObject> headerValues,
            string method, otString bodyData)
        {
            // Any method other than GET, in any letter case, is sent as POST. For example, "PUT"
            // goes out as POST.
            using (var request = new HttpRequestMessage(method.Equals(@"GET", StringComparison.OrdinalIgnoreCase)
                        ? HttpMethod.Get
                        : HttpMethod.Post,
                    url))
            using (var stringContent = (object)bodyData == null
                ? null
                : new StringContent((string)bodyData, Encoding.UTF8))
            {
                if (stringContent != null)
                {
                    request.Content = stringContent;
                }

                var fields = _safeHeaders(headerFields);
                var values = _safeHeaders(headerValues);
                // Fields and values are paired by position. If the counts differ, every header is
                // dropped.
                if (fields.Length == values.Length)
                {
                    foreach (var hv in fields.Zip(values, (f, v) => new {Field = f, Value = v}))
                    {
                        // This call sits outside the try below, so header errors reach the caller
                        // instead of becoming error codes.
                        SetHeaderSafe(request, hv.Field, hv.Value);
                    }
                }

                if (mUserName != null && mPassword != null)
                {
                    // Example: user "a" and password "b" become "a:b", which encodes to "YTpi".
                    var bytes = Encoding.UTF8.GetBytes(string.Format(@"{0}:{1}", mUserName, mPassword));
                    request.Headers.Add(@"Authorization", @"Basic " + Convert.ToBase64String(bytes));
                }

                try
                {
                    // Blocks until the whole body has been buffered, because of
                    // ResponseContentRead.
                    var response = Client.SendAsync(request, HttpCompletionOption.ResponseContentRead).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        return new HttpInputStream(response);
                    }

                    // Each failure status maps to its own numeric code. A 401 also posts an
                    // authentication-failed notification.
                    switch (response.StatusCode)
                    {
                        case HttpStatusCode.NotFound:
                            mErrorCode = 25;
                            break;

                        case HttpStatusCode.Unauthorized:
                            otNotificationCenter.Instance().PostNotificationAsync(this, @"HTTPAuthenticationFailed");
                            mErrorCode = 27;
                            break;

                        case HttpStatusCode.InternalServerError:
                            mErrorCode = 28;
                            break;

                        default:
                            // For any other status, the code depends on whether a network
                            // interface is reported as available.
                            mErrorCode = NetworkInterface.GetIsNetworkAvailable()
                                ? 23
                                : 10;
                            break;
                    }

                    return null;
                }
                catch (Exception e)
                {
                    e.LogException();
                    // Any exception during the send, such as a network failure, gets one shared
                    // code.
                    mErrorCode = 22;
                    return null;
                }
            }
        }

        /// <summary>
        /// Blank names or values throw. Content-Type has to go on the content headers. If there is
        /// no body yet, only the form-urlencoded type is accepted, and it gets an empty form body.
        /// Any other content type throws. All other names go to the request headers, where Add
        /// throws on invalid or content-only headers.
        /// </summary>
        private static void SetHeaderSafe(HttpRequestMessage request, string name, string value)
        {
            if (request == null)
                throw new ArgumentNullException(nameof(request));
            if (string.IsNullOrWhiteSpace(name))
                throw new ArgumentException($@"{nameof(name)} must be specified");
            if (string.IsNullOrWhiteSpace(value))
                throw new ArgumentException($@"{nameof(value)} must be specified");

            var lower = name.Trim().ToLower();
            if (lower == @"content-type")
            {
                if (request.Content == null)
                {
                    if (value == @"application/x-www-form-urlencoded")
                        request.Content = new FormUrlEncodedContent(new KeyValuePair<string, string>[0]);
                    else
                        throw new Exception(@"Unknown content type");
                }

                // A malformed media type makes Parse throw FormatException.
                request.Content.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse(value);

            }
            else
            {
                request.Headers.Add(name, value);
            }
        }
    }
}
