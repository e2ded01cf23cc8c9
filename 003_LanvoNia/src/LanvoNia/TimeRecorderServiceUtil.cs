using System;
using System.Net;

namespace LanvoNia
{
    public static class TimeRecorderServiceUtil
    {
        /// <summary>
        /// True only for a WebException whose response is HTTP 404.
        /// </summary>
        public static bool IsHttpNotFound(Exception e)
        {
            return IsStatusCode(e, HttpStatusCode.NotFound);
        }

        static bool IsStatusCode(Exception e, HttpStatusCode statusCode)
        {
            WebException w = e as WebException;
            // Transport failures carry no HttpWebResponse and give false rather than throwing.
            return w != null && w.Response is HttpWebResponse && ((HttpWebResponse)w.Response).StatusCode == statusCode;
        }
    }
}
