/*
 * Keeps one shared client for the app's REST server and sends it JSON, form and multipart
 * requests, plus WebClient file downloads. The server comes from the ZALRAREN_SERVER environment
 * variable or a built-in default. Every request gets an Authorization header from the stored token
 * type and access token, then goes through sendRequest. sendRequest awaits the reply, wraps it or
 * the transport exception in a JsonHttpResponse, and passes it to the caller's delegate. Login
 * saves tokens both in DevicePreferences and in fields, and the singleton reloads them from
 * preferences when first created. Logout clears both copies.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using Xamarin.Forms;
using Reachability.Net;
using System.ComponentModel;
using Plugin.Geolocator.Abstractions;


namespace zalraRen.Core
{
    public class Network
    {
        /// <summary>
        /// Sent as the OAuth client credentials in the form body of the login, password reset and
        /// registration requests.
        /// </summary>
        protected const string CLIENT_ID = "YOUR_CLIENT_ID";
        protected const string CLIENT_SECRET = "YOUR_CLIENT_SECRET";

        /// <summary>
        /// Backing field for the singleton; it stays null until theNetwork is first read.
        /// </summary>
        protected static Network _theNetwork;

        /// <summary>
        /// The first read builds the instance and loads saved OAuth tokens from preferences. If a
        /// saved access token exists, it also starts a ping whose reply updates the offline-maps
        /// preference later, after this getter has returned.
        /// </summary>
        public static Network theNetwork { get { if (_theNetwork == null) { 
                    _theNetwork = new Network(Environment.GetEnvironmentVariable("ZALRAREN_SERVER") ?? "https://app.travelspots.example");


                    _theNetwork._accessToken = DevicePreferences.thePreferences.OauthAccessToken;
                    _theNetwork._refreshToken = DevicePreferences.thePreferences.OauthRefreshToken;
                    _theNetwork._tokenType = DevicePreferences.thePreferences.OauthTokenType;

                    if (_theNetwork.LoggedIn)
                    {
                        // Ping the server, which will cause offline maps to turn on ?
                        _theNetwork.PingServer((response) =>
                        {
                            Console.WriteLine("Ping response");
                            JToken token = null;
                            // The reply can be null when building the JsonHttpResponse failed in
                            // sendRequest, so each level is checked before the flag is read.
                            if (response != null && response.responseObject != null && response.responseObject.TryGetValue("offline_maps_enabled", out token)) 
                            {
                                DevicePreferences.thePreferences.OfflineMapsEnabled = (bool)token;
                            }
                        });
                    }
                }
                return _theNetwork;
            } }

        protected HttpClient _restClient;

        // OAUTH info
        protected String _accessToken;
        protected String _refreshToken;
        protected String _tokenType;


        /// <summary>
        /// Strips the http or https scheme prefix from Host, leaving the host name plus any port or
        /// path for the reachability check.
        /// </summary>
        public string HostName { get { return Host.Replace("https://", "").Replace("http://", ""); } }

        public string Host { get; set; }

        protected IReachability reachability;
        public IReachability Reachability
        {
            get
            {
                // Created on first use with a fixed test URL and the Android implementation, then
                // reused.
                if (reachability == null)
                {
                    var TestUrl = "http://www.bing.com";

                    reachability = new global::Reachability.Net.XamarinAndroid.Reachability(TestUrl);
                }

                return reachability;
            }
        }

        public bool IsHostReachable
        {
            get
            {
                // Checks the stripped HostName, not the full Host URI.
                return Reachability.IsHostReachable(HostName);
            }
        }

        /// <summary>
        /// Request paths resolve against BaseAddress. A path with a leading slash resolves from the
        /// host root, and one without resolves relative to the base address path.
        /// </summary>
        public Network(string baseUri)
        {
            Console.WriteLine("Network: Using host: {0}", baseUri);

            Host = baseUri;
            _restClient = new HttpClient();
            _restClient.BaseAddress = new Uri(baseUri);
        }

        // Implementation inspired by: https://developer.xamarin.com/recipes/ios/std_platform/file_transfer/download_a_file/
        public void HttpDownloadFile(string url, string destFilePath, Action<NetworkDownloadInfo> responseDelegate, Action<NetworkDownloadInfo> progressDelegate)
        {
            // Refuses to overwrite an existing file and throws before any download starts.
            if (FileUtil.FileExists(destFilePath))
                throw new Exception("File already exists: "+destFilePath);

            // Carries the per-download state as the WebClient user state, so the shared completion
            // and progress handlers can recover it for each download.
            NetworkDownloadInfo info = new NetworkDownloadInfo();

            var webClient = new WebClient();
            var webUri = new Uri(url);

            webClient.DownloadFileCompleted += new AsyncCompletedEventHandler(HttpDownloadFileCompleted);
            webClient.DownloadProgressChanged += new DownloadProgressChangedEventHandler(HttpDownloadFileProgress);

            info.url = url;
            info.destFilePath = destFilePath;
            info.responseDelegate = responseDelegate;
            info.progressDelegate = progressDelegate;
            info.client = webClient;

            // Returns at once; the outcome arrives only through HttpDownloadFileCompleted and
            // HttpDownloadFileProgress.
            webClient.DownloadFileAsync(webUri, destFilePath, info);
        }

        /// <summary>
        /// Called on success, error and cancel alike, so the response delegate must check error and
        /// cancelled itself. Any exception here is logged and not rethrown.
        /// </summary>
        protected void HttpDownloadFileCompleted(Object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                NetworkDownloadInfo info = (NetworkDownloadInfo)e.UserState;
                info.progress = 1.0;
                info.error = e.Error;
                info.cancelled = e.Cancelled;
                // Runs even after an error or cancel. If it throws, the response delegate is
                // skipped and the exception goes to the log below.
                info.destFileMD5 = FileUtil.MD5(info.destFilePath);

                if (e.Error != null)
                {
                    Console.WriteLine("Error: " + e.Error);
                }
                else if (e.Cancelled)
                {
                    Console.WriteLine("Download cancelled");
                }

                // Printed for every outcome, including errors and cancels.
                Console.WriteLine("Download Completed");

                if (info.responseDelegate != null)
                    info.responseDelegate(info);
            }
            catch (Exception ex)
            {
                ErrorUtil.LogError(ex, "Error handling file download");
            }
        }

        protected void HttpDownloadFileProgress(Object sender, DownloadProgressChangedEventArgs e)
        {
            // Recovers the object that HttpDownloadFile passed as user state.
            NetworkDownloadInfo info = (NetworkDownloadInfo)e.UserState;
            // Without a length from the server TotalBytesToReceive is -1, and the progress stays
            // as it was.
            if (e.TotalBytesToReceive > 0)
                info.progress = (double)(e.BytesReceived) / (double)(e.TotalBytesToReceive);

            // Called on every progress event, even when progress did not change. For example, 250
            // of 1000 bytes gives progress 0.25.
            if (info.progressDelegate != null)
                info.progressDelegate(info);

            Console.WriteLine("{0}    downloaded {1} of {2} bytes. {3} % complete...", FileUtil.Basename(info.destFilePath), e.BytesReceived, e.TotalBytesToReceive, e.ProgressPercentage);
        }

        /// <summary>
        /// Builds a query string. Null or empty parameters give "". Otherwise it joins pairs with
        /// "&amp;" behind a leading "?", escaping values but not keys; for example, a="x y" and
        /// b="1" give "?a=x%20y&amp;b=1", in the dictionary's enumeration order.
        /// </summary>
        private String parametersToString(Dictionary<String, String> parameters)
        {
            String result = "";

            if (parameters != null)
            {
                if (parameters.Count > 0)
                {
                    result += "?";
                }

                int i = 0;
                foreach (KeyValuePair<String, String> element in parameters)
                {
                    if (i > 0)
                    {
                        result += "&";
                    }

                    result += element.Key;
                    result += "=";
                    result += Uri.EscapeDataString(element.Value);
                    i++;
                }
            }

            return result;
        }

        /// <summary>
        /// Because it is async void, callers can't await it; the result comes only through
        /// responseDelegate. The delegate gets a wrapped response on any reply, an exception-based
        /// response when sending throws, and null if wrapping the reply throws.
        /// </summary>
        private async void sendRequest(String path, HttpRequestMessage request, Action<JsonHttpResponse> responseDelegate)
        {
            HttpResponseMessage responseMessage = null;
            Exception requestException = null;

            try
            {
                responseMessage = await _restClient.SendAsync(request);
                Console.WriteLine("[NET] Response: {0}", path);
            }
            catch (Exception e)
            {
                // Makes the else branch below build the response from the exception.
                responseMessage = null;
                requestException = e;
            }

            // Stays null if the JsonHttpResponse constructor throws, and the delegate then
            // receives null.
            JsonHttpResponse jsonResponse = null;

            if (responseMessage != null)
            {
                try
                {
                    jsonResponse = new JsonHttpResponse(responseMessage);
                }
                catch (Exception e)
                {
                    ErrorUtil.LogError(e, "Error creating json response to '{0}'", path);
                }
            }
            else
            {
                jsonResponse = new JsonHttpResponse(requestException);
            }

            try
            {
                // Exceptions thrown by the caller's handler are logged here rather than lost
                // inside the async void method.
                responseDelegate(jsonResponse);
            }
            catch (Exception e)
            {
                ErrorUtil.LogError(e, "Error handling response to '{0}'", path);
            }
        }

        /// <summary>
        /// Appends the query string to the path. The log below and the error messages print only
        /// the bare path.
        /// </summary>
        public void HttpGet(String path, Dictionary<String, String> parameters, Action<JsonHttpResponse> responseDelegate)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, path+parametersToString(parameters));

            AddAccessTokenHeader(request);

            Console.WriteLine("[NET] Request: {0}", path);

            sendRequest(path, request, responseDelegate);
        }

        /// <summary>
        /// Adds no header when there is no access token. Otherwise it sends "&lt;type&gt;
        /// &lt;token&gt;", for example "Bearer abc" for token type Bearer and token abc.
        /// </summary>
        protected void AddAccessTokenHeader(HttpRequestMessage request)
        {
            if (!String.IsNullOrEmpty(_accessToken))
            {
                String authHeaderValue = String.Format("{0} {1}", _tokenType, _accessToken);
                request.Headers.Add("Authorization", authHeaderValue);
            }
        }

        /// <summary>
        /// A null jsonRequest sends a POST with no body.
        /// </summary>
        public void HttpPost(String path, JObject jsonRequest, Action<JsonHttpResponse> responseDelegate)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, path);

            AddAccessTokenHeader(request);

            if (jsonRequest != null)
            {
                String content = JsonConvert.SerializeObject(jsonRequest);
                request.Content = new StringContent(content);
            }

            sendRequest(path, request, responseDelegate);
        }

        /// <summary>
        /// Uploads one file as a multipart form-data part. The JSON metadata travels in the query
        /// string under the key "json", escaped by parametersToString. jsonRequest and fileBytes
        /// must not be null, since ToString and the MemoryStream constructor need them.
        /// </summary>
        public void HttpPost(String path, JObject jsonRequest, string name, Byte[] fileBytes, string fileName, string contentType, Action<JsonHttpResponse> responseDelegate)
        {
            Dictionary<String, String> parameters = new Dictionary<string, string> { { "json", jsonRequest.ToString() } };

            var request = new HttpRequestMessage(HttpMethod.Post, path + parametersToString(parameters));

            AddAccessTokenHeader(request);

            Stream fileStream = new MemoryStream(fileBytes);

            MultipartFormDataContent multipartContent = new MultipartFormDataContent();

            var streamContent = new StreamContent(fileStream);
            streamContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data")
            {
                Name = name,
                FileName = fileName

            };
            streamContent.Headers.ContentType = new MediaTypeHeaderValue(contentType);
            multipartContent.Add(streamContent);
            request.Content = multipartContent;

            sendRequest(path, request, responseDelegate);
        }

        /// <summary>
        /// Sends the parameters as an application/x-www-form-urlencoded body, so parameters must
        /// not be null.
        /// </summary>
        public void HttpPost(String path, Dictionary<String, String> parameters, Action<JsonHttpResponse> responseDelegate)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, path);

            AddAccessTokenHeader(request);

            // The parameters (passwords and the client secret among them) go in the form body, not
            // the URL, which servers and proxies log.
            request.Content = new FormUrlEncodedContent(parameters);

            sendRequest(path, request, responseDelegate);
        }

        /// <summary>
        /// Checks only that an access token is present; expiry is not checked.
        /// </summary>
        public bool LoggedIn
        {
            get
            {
                return _accessToken != null && _accessToken.Length > 0;
            }
        }

        /// <summary>
        /// Clears the tokens locally without calling the server. The saved Email and
        /// OfflineMapsEnabled preferences are left as they are.
        /// </summary>
        public void Logout()
        {
            DevicePreferences prefs = DevicePreferences.thePreferences;

            prefs.OauthAccessToken = null;
            prefs.OauthRefreshToken = null;
            prefs.OauthTokenType = null;

            _accessToken = null;
            _refreshToken = null;
            _tokenType = null;
        }

        /// <summary>
        /// Logs the outcome, then always forwards the response to the caller, even when it is null.
        /// </summary>
        public void PingServer(Action<JsonHttpResponse> responseDelegate)
        {
            HttpGet("api/v1/utilities/ping", null, (response) =>
            {
                if (response != null && response.success)
                {
                    Console.WriteLine("Pong: {0}", response.responseObject.ToString());
                }
                else if (response != null)
                {
                    Console.WriteLine("Doh");

                    if (response.errorException != null)
                    {
                        Console.WriteLine("Caught exception pinging server: {0}", response.errorException.Message);
                    }
                    else if (response.error.ToString() == "unknown_user")
                    {
                        Console.WriteLine("User looks invalid");
                    }
                }

                responseDelegate(response);
            });
        }

        /// <summary>
        /// Sends the credentials and client id/secret as a form body. On success it saves the
        /// tokens before calling responseDelegate, so the delegate already sees LoggedIn as true.
        /// </summary>
        public void Login(String email, String password, Action<LoginResponse> responseDelegate)
        {
            Dictionary<String, String> parameters = new Dictionary<string, string>
            {
                { "client_id", CLIENT_ID },
                { "client_secret", CLIENT_SECRET },
                { "email", email.ToLower() },   // Note: Lowercase email because login is case sensitive (even though when you signup your email it appears as you see it)
                { "password", password }
            };

            HttpPost("/api/v1/oauth/create", parameters, (response) =>
            {
                LoginResponse loginResponse = new LoginResponse(response);

                if (loginResponse.success)
                {
                    // Save these details away
                    DevicePreferences prefs = DevicePreferences.thePreferences;

                    prefs.OauthAccessToken = loginResponse.accessToken;
                    prefs.OauthRefreshToken = loginResponse.refreshToken;
                    prefs.OauthTokenType = loginResponse.tokenType;
                    prefs.OfflineMapsEnabled = loginResponse.offlineMapsEnabled;
                    // Saves the address as typed, while the server got the lowercased form.
                    prefs.Email = email;

                    _accessToken = loginResponse.accessToken;
                    _refreshToken = loginResponse.refreshToken;
                    _tokenType = loginResponse.tokenType;
                }

                responseDelegate(loginResponse);
            });
        }

        /// <summary>
        /// The email is sent as given, not lowercased as in Login and RegisterUser.
        /// </summary>
        public void ResetPasswordForUser(String email, Action<JsonHttpResponse> responseDelegate)
        {
            Dictionary<String, String> parameters = new Dictionary<string, string>
            {
                { "client_id", CLIENT_ID },
                { "client_secret", CLIENT_SECRET },
                { "email", email }
            };

            HttpPost("api/v1/users/reset_password", parameters, (response) =>
            {
                responseDelegate(response);
            });
        }

        /// <summary>
        /// Passes the server response through unchanged and saves no tokens, so the user is not
        /// logged in by this call.
        /// </summary>
        public void RegisterUser(String email, String password, String blogUrl, Action<JsonHttpResponse> responseDelegate)
        {
            Dictionary<String, String> parameters = new Dictionary<string, string>
            {
                { "client_id", CLIENT_ID },
                { "client_secret", CLIENT_SECRET },
                { "email", email.ToLower() },   // Note: Lowercase email because login is case sensitive (even though when you signup your email it appears as you see it)
                { "password", password },
                { "blog_url", blogUrl }
            };

            HttpPost("api/v1/users/register", parameters, (response) =>
            {
                responseDelegate(response);
            });
        }
    }
}
