/*
 * TimeRecorderService is a client for a JSON web service: each public ...Async method builds a URL
 * with the ticket and other values in the query or path, and sends a GET or a JSON body. The path
 * is XAsync → CreateUri/CreateSecureUri → DoGet or DoMethod<T> → BeginGetResponse → FromJson → a
 * private OnX method → the public event for that kind of result. Several operations share one
 * event (create, update and delete of a folder all raise UpdateFolderCompleted), so overlapping
 * calls cannot be told apart by the listener. Results arrive from inside the asynchronous request
 * callback, which may run on a thread other than the caller's.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Windows;

namespace LanvoNia
{
    public class TimeRecorderService
    {
        /// <summary>
        /// When TIMERECORDER_HOST is set, both the plain and the secure base use that same value;
        /// only the fallbacks differ in scheme.
        /// </summary>
        internal static string BASE_HOST = Environment.GetEnvironmentVariable("TIMERECORDER_HOST") ?? "http://www.timetracker.example";
        internal static string SECURE_BASE_HOST = Environment.GetEnvironmentVariable("TIMERECORDER_HOST") ?? "https://www.timetracker.example";
        /// <summary>
        /// Static initializers run in text order, so these composed URLs depend on BASE_HOST and
        /// SECURE_BASE_HOST being declared above them.
        /// </summary>
        static string BASE_TIMERECORDER = BASE_HOST + "/TimeRecorderService/";
        static string SECURE_BASE_TIMERECORDER = SECURE_BASE_HOST + "/TimeRecorderService/";
        static string BASE_CONTENT = BASE_HOST + "/Content/";
        static string BASE_IMAGE = BASE_CONTENT + "Images/";

        /// <summary>
        /// Internal callback shape with the exception first; on any failure the value is
        /// default(T), for example false for bool and null for Task[].
        /// </summary>
        delegate void DoMethodCompletedHandler<T>(Exception e, T result);
        public delegate void GetTasksCompletedHandler(Task[] tasks, Exception e);
        public delegate void LoginCompletedHandler(string ticket, Exception e);
        public delegate void SignUpCompletedHandler(int result, Exception e);
        public delegate void SyncFoldersCompletedHandler(SyncFoldersResult result, Exception e);
        public delegate void SyncTasksCompletedHandler(SyncTasksResult result, Exception e);
        public delegate void UpdateCompletedHandler(bool succeeded, Exception e);

        public event SignUpCompletedHandler SignUpCompleted;
        public event LoginCompletedHandler LoginCompleted;
        public event SyncTasksCompletedHandler SyncTasksCompleted;
        public event SyncFoldersCompletedHandler SyncFoldersCompleted;
        public event GetTasksCompletedHandler GetTasksCompleted;
        public event UpdateCompletedHandler UpdateFolderCompleted;
        public event UpdateCompletedHandler UpdateGoalCompleted;
        public event UpdateCompletedHandler UpdateTaskCompleted;
        public event UpdateCompletedHandler UpdateTodayTasksCompleted;
        public event UpdateCompletedHandler UpdateBalanceCompleted;

        public static Uri GetBaseHost()
        {
            return new Uri(BASE_HOST);
        }

        public static string GetUrl(string path)
        {
            return BASE_HOST + path;
        }
        
        public static string GetDefaultBackgroundImage()
        {
            // The {0} placeholder is left in the result for the caller to fill with string.Format.
            return BASE_IMAGE + "{0}1.0/Background_.png";
        }

        public static string GetBackgroundImage(string userName)
        {
            return BASE_TIMERECORDER + "UpdateTile?u=" + userName;
        }

        #region Authentication

        public void SignUpAsync(string userName, string email, string password)
        {
            Uri uri = CreateSecureUri("SignUp");

            SignUpInfo info = new SignUpInfo(userName, email, password);

            // The response body is parsed as a JSON int and passed unchanged to SignUpCompleted.
            DoMethod<int>(uri, info, POST, OnSignUpCompleted);
        }

        void OnSignUpCompleted(Exception e, int result)
        {
            if (SignUpCompleted != null)
            {
                SignUpCompleted(result, e);
            }
        }

        public void LoginAsync(string userName, string password)
        {
            Uri uri = CreateSecureUri("Login");

            LoginInfo info = new LoginInfo(userName, password);

            // The response body is parsed as a JSON string; that ticket is what the other methods
            // put in their t= parameter.
            DoMethod<string>(uri, info, POST, OnLoginCompleted);
        }

        void OnLoginCompleted(Exception e, string result)
        {
            if (LoginCompleted != null)
            {
                LoginCompleted(result, e);
            }
        }

        #endregion

        #region Tile

        public void UpdateTileNotificationAsync(string ticket, TimeSpan timeOffset, string deviceUri)
        {
            // The offset goes out as its tick count, so one hour is sent as to=36000000000.
            Uri uri = CreateUri(string.Format("TileNotification?t={0}&to={1}", ticket, timeOffset.Ticks));
            // This goes through the WebClient path: deviceUri is serialized as a JSON string and
            // sent with PUT.
            DoPut(uri, deviceUri, OnTileNotification);
        }

        void OnTileNotification(object sender, UploadStringCompletedEventArgs e)
        {
        }

        #endregion

        #region Folders

        public void SyncFoldersAsync(string ticket, long timestamp, int nonce)
        {
            // A GET with no body; the timestamp and nonce travel only in the query.
            Uri uri = CreateUri(string.Format("SyncFolders?t={0}&ts={1}&n={2}", ticket, timestamp, nonce));
            DoGet<SyncFoldersResult>(uri, OnSyncFolders);
        }

        void OnSyncFolders(Exception e, SyncFoldersResult result)
        {
            if (SyncFoldersCompleted != null)
            {
                SyncFoldersCompleted(result, e);
            }
        }

        public void CreateFolderAsync(string ticket, Folder folder)
        {
            Uri uri = CreateUri("Folder?t=" + ticket);
            // Create and update share this URL and event; only the verb differs, POST here and PUT
            // in UpdateFolderAsync.
            DoMethod<bool>(uri, folder, POST, OnUpdateFolderCompleted);
        }

        void OnUpdateFolderCompleted(Exception e, bool succeeded)
        {
            if (UpdateFolderCompleted != null)
            {
                UpdateFolderCompleted(succeeded, e);
            }
        }

        public void UpdateFolderAsync(string ticket, Folder folder)
        {
            Uri uri = CreateUri("Folder?t=" + ticket);
            DoMethod<bool>(uri, folder, PUT, OnUpdateFolderCompleted);
        }

        public void DeleteFolderAsync(Guid id, string ticket)
        {
            Uri uri = CreateUri("Folder/" + id.ToString());
            // The ticket is not in the query here; it is serialized as a JSON string and sent as
            // the DELETE request body.
            DoMethod<bool>(uri, ticket, DELETE, OnUpdateFolderCompleted);
        }

        #endregion

        #region Goals

        public void CreateGoalAsync(string ticket, Goal goal)
        {
            Uri uri = CreateUri("Goal?t=" + ticket);
            DoMethod<bool>(uri, goal, POST, OnUpdateGoalCompleted);
        }

        void OnUpdateGoalCompleted(Exception e, bool succeeded)
        {
            if (UpdateGoalCompleted != null)
            {
                UpdateGoalCompleted(succeeded, e);
            }
        }

        public void UpdateGoalAsync(string ticket, Goal goal)
        {
            Uri uri = CreateUri("Goal?t=" + ticket);
            DoMethod<bool>(uri, goal, PUT, OnUpdateGoalCompleted);
        }

        public void DeleteGoalAsync(Guid id, string ticket)
        {
            Uri uri = CreateUri("Goal/" + id.ToString());
            DoMethod<bool>(uri, ticket, DELETE, OnUpdateGoalCompleted);
        }

        #endregion

        #region Tasks
        public void SyncTasksAsync(string ticket, long timestamp, DateTime startDate, DateTime endDate, int nonce)
        {
            // Dates go out as yyyy-MM-dd, whatever the phone's culture.
            Uri uri = CreateUri(string.Format("SyncTasks?t={0}&ts={1}&sd={2}&ed={3}&n={4}", ticket, timestamp, ToUrlString(startDate), ToUrlString(endDate), nonce));
            DoGet<SyncTasksResult>(uri, OnSyncTasks);
        }

        void OnSyncTasks(Exception e, SyncTasksResult result)
        {
            if (SyncTasksCompleted != null)
            {
                SyncTasksCompleted(result, e);
            }
        }

        public void GetTasksAsync(string ticket, DateTime today, int nonce)
        {
            // Shortcut for a one-day window from today to the next day, with Guid.Empty as the
            // folder id.
            GetTasksAsync(ticket, today, today.AddDays(1), today, Guid.Empty, nonce);
        }

        public void GetTasksAsync(string ticket, DateTime startDate, DateTime endDate, DateTime today, Guid folderId, int nonce)
        {
            // incomplete=true is fixed, and the Guid is formatted in its default hyphenated form.
            Uri uri = CreateUri(string.Format("Tasks?t={0}&sd={1}&ed={2}&td={3}&incomplete=true&fid={4}&n={5}", ticket, ToUrlString(startDate), ToUrlString(endDate), ToUrlString(today), folderId, nonce));
            DoGet<Task[]>(uri, OnGetTasks);
        }

        void OnGetTasks(Exception e, Task[] tasks)
        {
            if (GetTasksCompleted != null)
            {
                GetTasksCompleted(tasks, e);
            }
        }

        public void CreateTaskTimeSpentAsync(string ticket, Guid id, DateTime today, int timeSpentTotal, int timeSpentToday)
        {
            Uri uri = CreateUri(string.Format("Task/{0}/TimeSpent?t={1}", id.ToString(), ticket));
            TimeSpent timeSpent = new TimeSpent();
            // The day is kept as a midnight value labelled UTC, so a local 23:30 stays on its own
            // calendar day instead of shifting when converted.
            timeSpent.Today = ToUtcDate(today);
            timeSpent.TimeSpentTotal = timeSpentTotal;
            timeSpent.TimeSpentToday = timeSpentToday;
            DoMethod<bool>(uri, timeSpent, POST, OnUpdateTaskCompleted);
        }

        void OnUpdateTaskCompleted(Exception e, bool succeeded)
        {
            if (UpdateTaskCompleted != null)
            {
                UpdateTaskCompleted(succeeded, e);
            }
        }

        public void UpdateTaskTimeSpentAsync(string ticket, Guid id, DateTime today, int timeSpentTotal, int timeSpentToday)
        {
            Uri uri = CreateUri(string.Format("Task/{0}/TimeSpent?t={1}", id.ToString(), ticket));
            TimeSpent timeSpent = new TimeSpent();
            timeSpent.Today = ToUtcDate(today);
            timeSpent.TimeSpentTotal = timeSpentTotal;
            timeSpent.TimeSpentToday = timeSpentToday;
            DoMethod<bool>(uri, timeSpent, PUT, OnUpdateTaskCompleted);
        }

        /// <summary>
        /// Copies year, month and day and sets Kind to Utc without any time-zone conversion, so the
        /// time of day is dropped.
        /// </summary>
        private DateTime ToUtcDate(DateTime today)
        {
            return new DateTime(today.Year, today.Month, today.Day, 0, 0, 0, DateTimeKind.Utc);
        }

        public void UpdateTaskCompletedDateAsync(string ticket, Guid id, Guid recurrenceParent, DateTime completedDate)
        {
            Uri uri = CreateUri(string.Format("Task/{0}/CompletedDate?t={1}&r={2}", id.ToString(), ticket, recurrenceParent));
            // The DateTime itself is the JSON body, written in the serializer's /Date(...)/ form.
            DoMethod<bool>(uri, completedDate, PUT, OnUpdateTaskCompleted);
        }

        public void CreateTaskAsync(string ticket, Task task)
        {
            Uri uri = CreateUri("Task?t=" + ticket);
            DoMethod<bool>(uri, task, POST, OnUpdateTaskCompleted);
        }

        public void UpdateTaskAsync(string ticket, Task task)
        {
            Uri uri = CreateUri("Task?t=" + ticket);
            DoMethod<bool>(uri, task, PUT, OnUpdateTaskCompleted);
        }

        public void DeleteTaskAsync(Guid id, Guid recurrenceParent, string ticket)
        {
            Uri uri = CreateUri(string.Format("Task/{0}?r={1}", id, recurrenceParent));
            // The recurrence parent goes in the query, while the ticket is sent as the request
            // body, as in the other deletes.
            DoMethod<bool>(uri, ticket, DELETE, OnUpdateTaskCompleted);
        }

        public void CreateTodayTasksAsync(string ticket, TodayTasks todayTasks)
        {
            // The date in the path comes from todayTasks.Date through ToUrlString, so it has the
            // form yyyy-MM-dd.
            Uri uri = CreateUri(string.Format("TodayTasks/{0}?t={1}", ToUrlString(todayTasks.Date), ticket));
            DoMethod<bool>(uri, todayTasks, POST, OnUpdateTodayTasksCompleted);
        }

        void OnUpdateTodayTasksCompleted(Exception e, bool succeeded)
        {
            if (UpdateTodayTasksCompleted != null)
            {
                UpdateTodayTasksCompleted(succeeded, e);
            }
        }

        public void UpdateTodayTasksAsync(string ticket, TodayTasks todayTasks)
        {
            Uri uri = CreateUri(string.Format("TodayTasks/{0}?t={1}", ToUrlString(todayTasks.Date), ticket));
            DoMethod<bool>(uri, todayTasks, PUT, OnUpdateTodayTasksCompleted);
        }

        public void DeleteTodayTasksAsync(DateTime date, string ticket)
        {
            Uri uri = CreateUri(string.Format("TodayTasks/{0}", ToUrlString(date)));
            DoMethod<bool>(uri, ticket, DELETE, OnUpdateTodayTasksCompleted);
        }

        public void UpdateBalanceAsync(string ticket, Balance balance)
        {
            Uri uri = CreateUri(string.Format("Balance?t={0}", ticket));
            DoMethod<bool>(uri, balance, PUT, OnUpdateBalanceCompleted);
        }

        void OnUpdateBalanceCompleted(Exception e, bool succeeded)
        {
            if (UpdateBalanceCompleted != null)
            {
                UpdateBalanceCompleted(succeeded, e);
            }
        }

        #endregion

        #region HTTP

        /// <summary>
        /// These verbs go to GetWebRequest, where any method other than "GET" also gets a JSON
        /// content type.
        /// </summary>
        private const string POST = "POST";
        private const string PUT = "PUT";
        private const string DELETE = "DELETE";

        /// <summary>
        /// Only the non-generic DoMethod uses this client, and it handles just the tile upload.
        /// </summary>
        WebClient GetWebClient()
        {
            WebClient client = new WebClient();
            client.Headers[HttpRequestHeader.Accept] = "application/json";
            return client;
        }

        HttpWebRequest GetWebRequest(Uri uri, string method)
        {
            // For an http or https Uri, WebRequest.Create yields an HttpWebRequest, which this
            // cast depends on.
            HttpWebRequest request = WebRequest.Create(uri) as HttpWebRequest;
            request.Accept = "application/json";

            // A GET keeps HttpWebRequest's default method and sends no body, so no Content-Type is
            // set for it.
            if (method != "GET")
            {
                request.ContentType = "application/json";
                request.Method = method;
            }

            return request;
        }

        void DoGet<T>(Uri uri, DoMethodCompletedHandler<T> handler)
        {
            // Get the HttpWebRequest.
            HttpWebRequest request = GetWebRequest(uri, "GET");

            BeginGetResponse<T>(request, handler);
        }

        /// <summary>
        /// Outcomes: status 200 parses the body and passes it with a null exception; any other
        /// status that does not throw gives default(T) with a null exception; a WebException or
        /// SerializationException is passed with default(T).
        /// </summary>
        void BeginGetResponse<T>(HttpWebRequest req, DoMethodCompletedHandler<T> handler)
        {
            // Call the service asynchronously to get a response.
            req.BeginGetResponse(
                ar =>
                {
                    // A non-200 response usually arrives here as a WebException, so 404s can be
                    // detected through TimeRecorderServiceUtil. A JSON parse error thrown by
                    // FromJson is handed to the handler as well.
                    try
                    {
                        // The response object.
                        using (HttpWebResponse resp = req.EndGetResponse(ar) as HttpWebResponse)
                        {
                            // Process response.
                            if (resp.StatusCode == HttpStatusCode.OK)
                            {
                                using (Stream stream = resp.GetResponseStream())
                                {
                                    // Parsing happens while the response stream is open, inside
                                    // both using blocks, which then dispose the stream and the
                                    // response.
                                    handler(null, FromJson<T>(stream));
                                }
                            }
                            else
                            {
                                // For example, a 204 reaching here reports no error but a false or
                                // null value, which callers cannot tell from a real false.
                                handler.Invoke(null, default(T));
                            }
                        }
                    }
                    catch (WebException e)
                    {
                        handler.Invoke(e, default(T));
                    }
                    catch (SerializationException e)
                    {
                        handler.Invoke(e, default(T));
                    }
                }, null);
        }

        /// <summary>
        /// The request has two asynchronous phases: first the request stream is obtained and the
        /// body written, then BeginGetResponse fetches the reply.
        /// </summary>
        void DoMethod<T>(Uri uri, object obj, string method, DoMethodCompletedHandler<T> handler)
        {
            // Get the HttpWebRequest.
            HttpWebRequest request = GetWebRequest(uri, method);

            // Serialization runs synchronously before any network call, so a serializer error is
            // thrown to the caller of the ...Async method, not handed to the handler.
            byte[] jsonBytes = Encoding.UTF8.GetBytes(ToJson(obj));

            request.BeginGetRequestStream(
                delegate(IAsyncResult ar)
                {
                    try
                    {
                        // Disposing the request stream ends the body, and that must happen before
                        // the response is requested below.
                        using (Stream postStream = request.EndGetRequestStream(ar))
                        {
                            // Write to the request stream.
                            postStream.Write(jsonBytes, 0, jsonBytes.Length);
                        }
                    }
                    catch (WebException e)
                    {
                        handler.Invoke(e, default(T));
                        // Returning here stops the response phase from starting after a failed
                        // body write.
                        return;
                    }

                    BeginGetResponse<T>(request, handler);
                }, null);
        }

        /// <summary>
        /// The WebClient variant hands the raw UploadStringCompletedEventArgs to the handler and
        /// parses nothing.
        /// </summary>
        void DoMethod(Uri uri, object obj, string method, UploadStringCompletedEventHandler handler)
        {
            // Get the WebClient.
            WebClient client = GetWebClient();
            // Content-Type is set on this client only; the Accept header comes from GetWebClient.
            client.Headers[HttpRequestHeader.ContentType] = "application/json";
            client.UploadStringCompleted += handler;
            client.UploadStringAsync(uri, method, ToJson(obj));
        }

        void DoPut(Uri uri, object obj, UploadStringCompletedEventHandler handler)
        {
            DoMethod(uri, obj, PUT, handler);
        }

        static Uri CreateUri(string relativeUrl)
        {
            // For example, CreateUri("Folder?t=abc") gives SECURE_BASE_HOST +
            // "/TimeRecorderService/Folder?t=abc".
            return new Uri(SECURE_BASE_TIMERECORDER + relativeUrl);
        }

        static Uri CreateSecureUri(string relativeUrl)
        {
            // Builds on the same secure base as CreateUri, so the login and sign-up URLs differ
            // from the others only in the relative part.
            return new Uri(SECURE_BASE_TIMERECORDER + relativeUrl);
        }

        static bool ToBool(UploadStringCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                return false;
            }

            return FromJson<bool>(e.Result);
        }
        #endregion

        #region JSON

        static T FromJson<T>(Stream stream)
        {
            try
            {
                DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T));
                // The target type is fixed by T; invalid JSON surfaces as the
                // SerializationException that BeginGetResponse catches.
                return (T)serializer.ReadObject(stream);
            }
            catch
            {
                throw;
            }
        }

        static T FromJson<T>(string input)
        {
            // The string is encoded as UTF-8 and read through the byte-array overload, which wraps
            // it in a MemoryStream.
            return FromJson<T>(Encoding.UTF8.GetBytes(input));
        }

        static T FromJson<T>(byte[] input)
        {
            using (MemoryStream stream = new MemoryStream(input))
            {
                return FromJson<T>(stream);
            }
        }

        static string ToJson(object obj)
        {
            try
            {
                MemoryStream stream = new MemoryStream();
                // The serializer is chosen from the runtime type, so a null obj throws at GetType,
                // and a derived instance is written with its own members.
                DataContractJsonSerializer serializer = new DataContractJsonSerializer(obj.GetType());
                serializer.WriteObject(stream, obj);

                // After WriteObject the position is at the end; without rewinding, ReadToEnd would
                // return an empty string.
                stream.Position = 0;
                using (StreamReader reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
            catch
            {
                throw;
            }
        }

        #endregion

        #region Utils

        static string ToUrlString(DateTime date)
        {
            // Only the date part is kept, so a value at 15:00 and one at midnight on the same day
            // give the same string.
            return date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        #endregion
    }
}
