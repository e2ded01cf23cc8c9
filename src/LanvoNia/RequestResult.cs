/*
 * Request outcome; ModifiedRequest counts any value but Succeeded as a failure.
 */
using System.Runtime.Serialization.Json;

namespace LanvoNia
{
    public enum RequestResult
    {
        Succeeded,
        Failed
    }
}
