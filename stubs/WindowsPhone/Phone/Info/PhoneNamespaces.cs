// A stand-in for the Windows Phone platform: the namespaces Microsoft.Phone.Info and
// Microsoft.Phone.Notification, which the app imports without using any of their types. A
// namespace exists for the compiler only through a type in it, so each holds an empty one.

namespace Microsoft.Phone.Info
{
	internal static class NamespaceMarker
	{
	}
}

namespace Microsoft.Phone.Notification
{
	internal static class NamespaceMarker
	{
	}
}
