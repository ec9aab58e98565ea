/*
 * Sends HTTP requests through WebRequest and returns the response body as a string, or null when a
 * request fails. The instance methods add an Authorization header derived from Token whenever it
 * has text, while static SendRequest takes that header from a caller-supplied collection. Form
 * parameters become URL-encoded key=value pairs, which GetAsync appends to the URL and PostForm
 * writes as a UTF-8 body. All methods block on the network; GetAsync just runs that work on a
 * thread-pool task.
 */
using System.Linq;
using System.Text;
using System;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Collections.Specialized;

namespace ExamCreator.ServiceClasses
{
    /// <summary>
    /// APIServiceクラス
    /// </summary>
    public class ApiClient
    {
        public string Token = null;
        /// <summary>
        /// The default empty token leaves the Authorization header off; the argument must not be
        /// null, because Trim is called on it directly.
        /// </summary>
        public ApiClient(string _token = "")
        {
            Token = _token.Trim();
        }

        /// <summary>
        /// Any exception, including the WebException that GetResponse throws for an HTTP error
        /// status, is written to the error stream and becomes a null result, so the task itself
        /// completes normally.
        /// </summary>
        public Task<string> GetAsync(string url, NameValueCollection parameters = null)
            => Task.Run<string>(() =>
            {
                try
                {
                    string requestUrl = url;
                    if (parameters != null)
                    {
                        StringBuilder builder = new StringBuilder(url);
                        foreach (var key in parameters.AllKeys)
                        {
                            // Each pair is appended URL-encoded, and url must already end with
                            // "?" or "&". Example: url "a?" with x=1,y=2 gives "a?x=1&y=2&", and
                            // the trailing "&" is cut.
                            builder.Append($"{WebUtility.UrlEncode(key)}={WebUtility.UrlEncode(parameters[key])}&");
                        }
                        // With an empty collection nothing is appended, so this cut removes the
                        // last character of url itself.
                        requestUrl = builder.ToString(0, builder.Length - 1);
                    }

                    WebRequest request = WebRequest.Create(requestUrl);
                    request.Method = "GET";
                    request.ContentType = TextUtilities.DecryptText("TF/VHR2+S+sLHvbFT878VvWAp1sFo8lLyORq5Mxs9/M4Jp39ZZlfZZNLe7Na4rHk");
                    // The header value is a fixed prefix plus ImageUtility.EncodeUtf8Base64 of
                    // Token joined to a fixed suffix; PostForm and PostBody build it the same way.
                    if (!string.IsNullOrEmpty(Token))
                        request.Headers.Add(HttpRequestHeader.Authorization, TextUtilities.DecryptText("vKJxzovi5tcN3LBseL7fxA==") + ImageUtility.EncodeUtf8Base64(Token + TextUtilities.DecryptText("cNRH+I5MUtwUkWnMYgNGVQ==")));

                    string result = "";
                    using (WebResponse response = request.GetResponse())
                    {
                        using (Stream stream = response.GetResponseStream())
                        {
                            using (StreamReader reader = new StreamReader(stream))
                            {
                                result = reader.ReadToEnd();
                            }
                        }
                    }
                    return result;
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e.Message);
                }
                return null;
            });

        /// <summary>
        /// Runs synchronously and, unlike GetAsync, returns null without logging. parameters must
        /// not be null, since AllKeys is read before any try block and a null collection throws to
        /// the caller.
        /// </summary>
        public string PostForm(string url, NameValueCollection parameters)
        {
            string param = "";
            foreach (var key in parameters.AllKeys)
            {
                // Keys and values are URL-encoded, so "&" or "=" inside a value stays in its field.
                param += "&" + WebUtility.UrlEncode(key) + "=" + WebUtility.UrlEncode(parameters[key]);
            }
            // Substring(1) drops the leading separator: keys a=1 and b=2 build "&a=1&b=2", which
            // is sent as "a=1&b=2". With no keys, param stays empty and a zero-length body is
            // posted.
            if (!string.IsNullOrEmpty(param) && 0 < param.Length) param = param.Substring(1);

            byte[] postData = Encoding.UTF8.GetBytes(param);

            WebRequest request = WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = TextUtilities.DecryptText("TF/VHR2+S+sLHvbFT878VvWAp1sFo8lLyORq5Mxs9/M4Jp39ZZlfZZNLe7Na4rHk");
            // ContentLength is the UTF-8 byte count rather than the character count, so it matches
            // the bytes written below even for non-ASCII values.
            request.ContentLength = postData.Length;
            if (!string.IsNullOrEmpty(Token))
                request.Headers.Add(HttpRequestHeader.Authorization, TextUtilities.DecryptText("vKJxzovi5tcN3LBseL7fxA==") + ImageUtility.EncodeUtf8Base64(Token + TextUtilities.DecryptText("cNRH+I5MUtwUkWnMYgNGVQ==")));
            // Writing and reading sit in separate try blocks, but both turn any exception into
            // null, so a caller cannot tell which step failed.
            try
            {
                using (Stream reqStream = request.GetRequestStream())
                {
                    reqStream.Write(postData, 0, postData.Length);
                }
            }
            catch (Exception)
            {
                return null;
            }

            string result = "";
            try
            {
                using (WebResponse response = request.GetResponse())
                {
                    using (Stream stream = response.GetResponseStream())
                    {
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            result = reader.ReadToEnd();
                        }
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }

            return result;
        }

        /// <summary>
        /// Static, so Token plays no part: Authorization comes only from a headers entry whose key
        /// equals one fixed DecryptText value, and other header keys are dropped. Both collections
        /// must be non-null.
        /// </summary>
        public static string SendRequest(string url, string method, NameValueCollection parameters, NameValueCollection headers, string contentType = "application/x-www-form-urlencoded")
        {
            string param = "";
            foreach (var key in parameters.AllKeys)
            {
                param += "&" + WebUtility.UrlEncode(key) + "=" + WebUtility.UrlEncode(parameters[key]);
            }
            if (!string.IsNullOrEmpty(param) && 0 < param.Length) param = param.Substring(1);

            byte[] postData = Encoding.UTF8.GetBytes(param);

            WebRequest request = WebRequest.Create(url);
            request.Method = method;
            request.ContentType = contentType;
            // Content length and the body write both depend on method equalling the same fixed
            // DecryptText value; for any other method the encoded parameters are built but never
            // sent.
            if (TextUtilities.DecryptText("PbNdtizNFY77o9SbnI72GQ==") == method) request.ContentLength = postData.Length;
            if (0 < headers.Count)
            {
                foreach (var key in headers.AllKeys)
                {
                    if (TextUtilities.DecryptText("1Yyn9/hPUHCHjUvVH9aEABFCgs/jpx3byB2cEVjgvuA=") == key) request.Headers.Add(HttpRequestHeader.Authorization, headers[key]);
                }
            }

            try
            {
                if (TextUtilities.DecryptText("PbNdtizNFY77o9SbnI72GQ==") == method)
                {
                    using (Stream reqStream = request.GetRequestStream())
                    {
                        reqStream.Write(postData, 0, postData.Length);
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }

            string result = "";
            try
            {
                using (WebResponse response = request.GetResponse())
                {
                    using (Stream stream = response.GetResponseStream())
                    {
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            result = reader.ReadToEnd();
                        }
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }

            return result;
        }
        /// <summary>
        /// Sends body unchanged through a StreamWriter, whose disposal closes the request stream
        /// before GetResponse runs; the content type is a different fixed value from the form
        /// methods.
        /// </summary>
        public string PostBody(string url, string body)
        {
            WebRequest request = WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = TextUtilities.DecryptText("PHKuAZ/ty8enlh2ofuMsGU8FTtWeMOLEz6LgdMv1mL0=");

            if (!string.IsNullOrEmpty(Token))
                request.Headers.Add(HttpRequestHeader.Authorization, TextUtilities.DecryptText("vKJxzovi5tcN3LBseL7fxA==") + ImageUtility.EncodeUtf8Base64(Token + TextUtilities.DecryptText("cNRH+I5MUtwUkWnMYgNGVQ==")));
            try
            {
                using (StreamWriter streamWriter = new StreamWriter(request.GetRequestStream()))
                {
                    streamWriter.Write(body);
                }
            }
            catch (Exception)
            {
                return null;
            }

            string result = "";
            try
            {
                using (WebResponse response = request.GetResponse())
                {
                    using (Stream stream = response.GetResponseStream())
                    {
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            result = reader.ReadToEnd();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Only a WebException carrying an HTTP 404 response yields the string "404"; every
                // other failure, with or without a response, gives null, letting callers tell a
                // missing resource apart from other errors.
                if (e is WebException we && we.Response is HttpWebResponse res)
                {
                    if (res.StatusCode == HttpStatusCode.NotFound) return "404";
                    return null;
                }
                return null;
            }
            return result;
        }
    }
}
