using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Runtime.CompilerServices;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace MelneRia.Tests
{
    /// <summary>
    /// The web service's replacement (stubs/TimeRecorderSite), started once in this process on a
    /// free 127.0.0.1 port, with TIMERECORDER_HOST pointing at it before LanvoNia's
    /// TimeRecorderService first reads it: it starts as the test assembly loads.
    /// </summary>
    public static class ServiceHost
    {
        private static readonly Lazy<string> _url = new Lazy<string>(Start);

        /// <summary>
        /// The service's address, e.g. http://127.0.0.1:40123.
        /// </summary>
        public static string Url
        {
            get { return _url.Value; }
        }

        /// <summary>
        /// While true every call is answered 503 Service Unavailable, as by a service that is down.
        /// </summary>
        public static bool IsDown { get; set; }

        /// <summary>
        /// While set every call is answered 200 OK with this body, as by a network's sign-in page.
        /// </summary>
        public static string Answer { get; set; }

        /// <summary>
        /// Every call that reached the service, as "METHOD /path", in order.
        /// </summary>
        public static readonly ConcurrentQueue<string> Calls = new ConcurrentQueue<string>();

        [ModuleInitializer]
        internal static void StartFirst()
        {
            Url.ToString();
        }

        private static string Start()
        {
            WebApplication app = TimeRecorderSite.Program.Create("--urls", "http://127.0.0.1:0");
            app.Use((context, next) =>
            {
                Calls.Enqueue(context.Request.Method + " " + context.Request.Path);
                if (Answer != null)
                    return context.Response.WriteAsync(Answer);
                if (!IsDown)
                    return next(context);
                context.Response.StatusCode = StatusCodes.Status503ServiceUnavailable;
                return System.Threading.Tasks.Task.CompletedTask;
            });
            app.StartAsync().GetAwaiter().GetResult();

            string url = app.Urls.Single();
            Environment.SetEnvironmentVariable("TIMERECORDER_HOST", url);
            return url;
        }
    }
}
