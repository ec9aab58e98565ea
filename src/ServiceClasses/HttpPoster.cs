using System.IO;
using System.Net;

namespace ExamCreator.ServiceClasses
{
    /// <summary>
    /// Posts a JSON body as ApiClient.PostBody does, but hands back the HTTP status with the reply.
    /// </summary>
    public class HttpPoster
    {
        public class HttpResult
        {
            public HttpStatusCode StatusCode { get; set; }
            public string Body { get; set; } = "";
        }

        public static HttpResult PostRequest(string url, string json)
        {
            WebRequest request = WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = TextUtilities.DecryptText("PHKuAZ/ty8enlh2ofuMsGU8FTtWeMOLEz6LgdMv1mL0=");
            using (StreamWriter streamWriter = new StreamWriter(request.GetRequestStream()))
            {
                streamWriter.Write(json);
            }

            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException e) when (e.Response is HttpWebResponse errorResponse)
            {
                // A reply with an error status still counts as a reply: its status is handed back.
                response = errorResponse;
            }
            using (response)
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                return new HttpResult { StatusCode = response.StatusCode, Body = reader.ReadToEnd() };
            }
        }
    }
}
