// A stand-in for the Windows Phone platform: Silverlight's System.Net.HttpUtility, handing on to
// .NET's WebUtility.

using System;

namespace System.Net
{
	public static class HttpUtility
	{
		public static string UrlEncode(string url)
		{
			return WebUtility.UrlEncode(url);
		}

		public static string UrlDecode(string url)
		{
			return WebUtility.UrlDecode(url);
		}
	}
}
