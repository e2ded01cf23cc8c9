// A stand-in (replacement) for the TimeRecorderService web service: the routes that
// LanvoNia.TimeRecorderService calls, with JSON bodies and answers written and read by
// DataContractJsonSerializer and the LanvoNia model classes, as the client does.

using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;
using LanvoNia;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Logging;
using Task = LanvoNia.Task;

namespace TimeRecorderSite
{
    /// <summary>
    /// Starts the service on the address given with --urls, for example
    /// "dotnet run --project stubs/TimeRecorderSite -- --urls http://127.0.0.1:5080".
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            Create(args).Run();
        }

        /// <summary>
        /// Builds the service with its routes and an empty set of users, not yet started; args are
        /// the command line's, e.g. "--urls", "http://127.0.0.1:0".
        /// </summary>
        public static WebApplication Create(params string[] args)
        {
            WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            WebApplication app = builder.Build();

            Accounts accounts = new Accounts();
            RouteGroupBuilder service = app.MapGroup("/TimeRecorderService");

            #region Authentication

            Map<SignUpInfo>(service, "POST", "SignUp", accounts, false, (account, info, request, now) => accounts.SignUp(info, now));
            Map<LoginInfo>(service, "POST", "Login", accounts, false, (account, info, request, now) => accounts.Login(info));

            #endregion

            #region Tile

            Map<string>(service, "PUT", "TileNotification", accounts, true, (account, deviceUri, request, now) => account.SetTileNotification(deviceUri, long.Parse(request.Query["to"])));

            #endregion

            #region Folders and goals

            Map<object>(service, "GET", "SyncFolders", accounts, true, (account, body, request, now) => account.SyncFolders(long.Parse(request.Query["ts"]), now));
            Map<Folder>(service, "POST", "Folder", accounts, true, (account, folder, request, now) => account.PutFolder(folder, now));
            Map<Folder>(service, "PUT", "Folder", accounts, true, (account, folder, request, now) => account.PutFolder(folder, now));
            Map<string>(service, "DELETE", "Folder/{id:guid}", accounts, true, (account, ticket, request, now) => Found(account.DeleteFolder(GetId(request), now)));
            Map<Goal>(service, "POST", "Goal", accounts, true, (account, goal, request, now) => account.PutGoal(goal, now));
            Map<Goal>(service, "PUT", "Goal", accounts, true, (account, goal, request, now) => account.PutGoal(goal, now));
            Map<string>(service, "DELETE", "Goal/{id:guid}", accounts, true, (account, ticket, request, now) => Found(account.DeleteGoal(GetId(request), now)));

            #endregion

            #region Tasks

            Map<object>(service, "GET", "SyncTasks", accounts, true, (account, body, request, now) => account.SyncTasks(long.Parse(request.Query["ts"]), ParseDate(request.Query["sd"]), now));
            Map<object>(service, "GET", "Tasks", accounts, true, (account, body, request, now) => account.GetTasks(
                ParseDate(request.Query["sd"]), ParseDate(request.Query["ed"]), ParseDate(request.Query["td"]),
                bool.Parse(request.Query["incomplete"]), Guid.Parse(request.Query["fid"])));
            Map<Task>(service, "POST", "Task", accounts, true, (account, task, request, now) => account.PutTask(task, now));
            Map<Task>(service, "PUT", "Task", accounts, true, (account, task, request, now) => account.PutTask(task, now));
            Map<string>(service, "DELETE", "Task/{id:guid}", accounts, true, (account, ticket, request, now) => Found(account.DeleteTask(GetId(request), now)));
            Map<TimeSpent>(service, "POST", "Task/{id:guid}/TimeSpent", accounts, true, (account, timeSpent, request, now) => Found(account.SetTimeSpent(GetId(request), timeSpent, now)));
            Map<TimeSpent>(service, "PUT", "Task/{id:guid}/TimeSpent", accounts, true, (account, timeSpent, request, now) => Found(account.SetTimeSpent(GetId(request), timeSpent, now)));
            Map<DateTime>(service, "PUT", "Task/{id:guid}/CompletedDate", accounts, true, (account, completedDate, request, now) => Found(account.SetCompletedDate(GetId(request), completedDate, now)));
            Map<TodayTasks>(service, "POST", "TodayTasks/{date}", accounts, true, (account, todayTasks, request, now) => account.PutTodayTasks(GetDate(request), todayTasks, now));
            Map<TodayTasks>(service, "PUT", "TodayTasks/{date}", accounts, true, (account, todayTasks, request, now) => account.PutTodayTasks(GetDate(request), todayTasks, now));
            Map<string>(service, "DELETE", "TodayTasks/{date}", accounts, true, (account, ticket, request, now) => Found(account.DeleteTodayTasks(GetDate(request), now)));
            Map<Balance>(service, "PUT", "Balance", accounts, true, (account, balance, request, now) => account.PutBalance(balance, now));

            #endregion

            return app;
        }

        #region Routes

        /// <summary>
        /// The work of one call, done under the users' lock: the caller's account (null for sign-up
        /// and login), the body, the request and the server time that stamps any change. Null
        /// answers 404 Not Found (401 Unauthorized for login); anything else is the JSON answer.
        /// </summary>
        delegate object Work<TBody>(Account account, TBody body, HttpRequest request, long now);

        /// <summary>
        /// Maps one call. The ticket comes as "t" in the query, or as the whole body of a DELETE;
        /// a missing or unknown ticket answers 401 Unauthorized, a body that does not read answers
        /// 400 Bad Request.
        /// </summary>
        static void Map<TBody>(RouteGroupBuilder group, string method, string pattern, Accounts accounts, bool needsTicket, Work<TBody> work)
        {
            group.MapMethods(pattern, new[] { method }, async (HttpContext context) =>
            {
                HttpRequest request = context.Request;
                HttpResponse response = context.Response;

                TBody body = default(TBody);
                if (method != "GET")
                {
                    MemoryStream stream = new MemoryStream();
                    await request.Body.CopyToAsync(stream);
                    stream.Position = 0;
                    try
                    {
                        body = (TBody)new DataContractJsonSerializer(typeof(TBody)).ReadObject(stream);
                    }
                    catch (SerializationException)
                    {
                        response.StatusCode = StatusCodes.Status400BadRequest;
                        return;
                    }
                }

                byte[] answer;
                lock (accounts)
                {
                    Account account = null;
                    if (needsTicket)
                    {
                        string ticket = method == "DELETE" ? body as string : (string)request.Query["t"];
                        account = accounts.GetAccount(ticket);
                        if (account == null)
                        {
                            response.StatusCode = StatusCodes.Status401Unauthorized;
                            return;
                        }
                    }

                    object result = work(account, body, request, accounts.Now());
                    if (result == null)
                    {
                        response.StatusCode = needsTicket ? StatusCodes.Status404NotFound : StatusCodes.Status401Unauthorized;
                        return;
                    }
                    answer = ToJson(result);
                }

                response.ContentType = "application/json";
                await response.Body.WriteAsync(answer, 0, answer.Length);
            });
        }

        /// <summary>
        /// True for an id the user has; null (404 Not Found) otherwise.
        /// </summary>
        static object Found(bool found)
        {
            return found ? (object)true : null;
        }

        static byte[] ToJson(object result)
        {
            MemoryStream stream = new MemoryStream();
            new DataContractJsonSerializer(result.GetType()).WriteObject(stream, result);
            return stream.ToArray();
        }

        static Guid GetId(HttpRequest request)
        {
            return Guid.Parse((string)request.RouteValues["id"]);
        }

        /// <summary>
        /// The date in the path, written yyyy-MM-dd by the client.
        /// </summary>
        static DateTime GetDate(HttpRequest request)
        {
            return DateTime.ParseExact((string)request.RouteValues["date"], "yyyy-MM-dd", null);
        }

        /// <summary>
        /// A date of the query, as yyyy-MM-dd; null when it does not read.
        /// </summary>
        static DateTime? ParseDate(string date)
        {
            DateTime value;
            return DateTime.TryParse(date, out value) ? value : (DateTime?)null;
        }

        #endregion
    }
}
