using System;
using System.Net;

namespace LanvoNia
{
    public static class TimeRecorderServiceUtil
    {
        /// <summary>
        /// True for a WebException whose response is HTTP 404, and for one that reached no service
        /// (no response at all, or 503 Service Unavailable), which the phone reports as NotFound too.
        /// </summary>
        public static bool IsHttpNotFound(Exception e)
        {
            WebException webException = e as WebException;
            return IsStatusCode(e, HttpStatusCode.NotFound) || IsStatusCode(e, HttpStatusCode.ServiceUnavailable) || (webException != null && webException.Response == null);
        }

        static bool IsStatusCode(Exception e, HttpStatusCode statusCode)
        {
            WebException webException = e as WebException;
            // Transport failures carry no HttpWebResponse and give false rather than throwing.
            return webException != null && webException.Response is HttpWebResponse && ((HttpWebResponse)webException.Response).StatusCode == statusCode;
        }
    }
}
