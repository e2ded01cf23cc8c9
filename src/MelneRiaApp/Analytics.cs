/*
 * Reports one page view to Google Analytics by building a __utm.gif request URL from the visit's
 * details and starting an asynchronous GET for it. Record is the only public entry point and hands
 * its arguments straight to TrackPageView. TrackPageView normalizes the referer, path and user
 * agent, then appends each query parameter in a fixed order. The remote address is shortened with
 * IpAddressMatcher so that only its first three parts are sent. No state is shared between calls
 * apart from the constants and the compiled regex.
 */
using System;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace MelneRiaApp
{
    public static class Analytics
    {
        private const string UtmGifLocation = "http://www.google-analytics.com/__utm.gif";
        private const string Version = "4.4sa";

        /// <summary>
        /// Captures the first three dot-separated parts together with their trailing dot, so
        /// "a.b.c.d" gives "a.b.c.", and GetIP then turns that into "a.b.c.0".
        /// </summary>
        private static readonly Regex IpAddressMatcher = new Regex(@"^([^.]+\.[^.]+\.[^.]+\.).*");

        private static bool IsEmpty(string input)
        {
            // A lone "-" counts as absent, the same as null or "".
            return (string.IsNullOrEmpty(input) || input == "-");
        }

        private static string GetIP(string remoteAddress)
        {
            if (IsEmpty(remoteAddress))
            {
                return "";
            }
            Match m = IpAddressMatcher.Match(remoteAddress);
            // An address with fewer than three dots, such as an IPv6 "::1", does not match and
            // gives "", so no address is sent.
            if (m.Success)
            {
                return m.Groups[1] + "0";
            }
            else
            {
                return "";
            }
        }

        private static string GetRandomNumber()
        {
            Random r = new Random();
            // Gives the utmn value, a number in the range [0, Int32.MaxValue).
            return r.Next(Int32.MaxValue).ToString();
        }

        private static void SendRequestToGoogleAnalytics(string utmUrl)
        {
            try
            {
                WebClient client = new WebClient();
                // Starts the request and returns without reading the reply. Any exception raised
                // while starting it, for example from building the Uri, is swallowed, so tracking
                // never interrupts the caller.
                client.OpenReadAsync(new Uri(utmUrl));
            }
            catch (Exception) { }
        }

        private static void TrackPageView(string documentReferer,
            string documentPath, string account, string userAgent,
            string visitorId, string remoteAddress)
        {
            TimeSpan timeStamp = DateTime.Now - new DateTime(1970, 1, 1).ToLocalTime();
            string elapsedSeconds = timeStamp.TotalSeconds.ToString();
            string domain = "";

            // A missing referer is sent as "-", while a missing path is sent as "". A value that
            // is present is decoded here and encoded again below, so input that is already
            // percent-encoded is encoded only once.
            if (IsEmpty(documentReferer))
            {
                documentReferer = "-";
            }
            else
            {
                documentReferer = HttpUtility.UrlDecode(documentReferer);
            }
            if (IsEmpty(documentPath))
            {
                documentPath = "";
            }
            else
            {
                documentPath = HttpUtility.UrlDecode(documentPath);
            }
            if (IsEmpty(userAgent))
            {
                userAgent = "";
            }

            StringBuilder url = new StringBuilder();
            url.Append(UtmGifLocation);
            url.Append("?utmwv=").Append(Version);
            url.Append("&utmn=").Append(GetRandomNumber());
            url.Append("&utmhn=").Append(HttpUtility.UrlEncode(domain));
            url.Append("&utmr=").Append(HttpUtility.UrlEncode(documentReferer));
            url.Append("&utmp=").Append(HttpUtility.UrlEncode(documentPath));
            // account and visitorId are appended without encoding, so they must already be
            // URL-safe.
            url.Append("&utmac=").Append(account);
            url.Append("&utmcc=__utma%3D999.999.999.999.999.1%3B");
            url.Append("&utmvid=").Append(visitorId);
            url.Append("&utmip=").Append(GetIP(remoteAddress));

            SendRequestToGoogleAnalytics(url.ToString());
        }

        public static void Record(string documentReferer, string documentPath, string account, string userAgent, string visitorId, string remoteAddress) {
            TrackPageView(documentReferer, documentPath, account, userAgent, visitorId, remoteAddress);
        }
    }
}
