// Stands in for the maker's WSN.Xamarin.Common.YadroHttpClient: an HTTP client for one GCC server
// that builds requests for it and, for authorised ones, signs in at /authorise (HTTP Basic with the
// login and password) to get a token that each request then carries as "Authorization: Bearer".
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace WSN.Xamarin.Common
{
    public class YadroHttpClient : IDisposable
    {
        /// <summary>A request ready to send, or null with the reason in Error.</summary>
        public class AuthorisedRequest
        {
            public HttpRequestMessage HttpRequest { get; set; }
            public string Error { get; set; } = "";
        }

        private readonly string server;
        private readonly string login;
        private string password;
        private volatile string token;
        private readonly HttpClient client = new HttpClient() { Timeout = TimeSpan.FromSeconds(20) };

        public YadroHttpClient(string server, string login, string password)
        {
            this.server = (server ?? "").TrimEnd('/');
            this.login = login ?? "";
            this.password = password ?? "";
        }

        /// <summary>Setting a new password drops the token, so the next authorised request signs in again.</summary>
        public string Password
        {
            get { return password; }
            set { password = value ?? ""; token = null; }
        }

        /// <summary>A request without authorisation.</summary>
        public Task<AuthorisedRequest> GetRequest(HttpMethod method, string path)
        {
            var result = new AuthorisedRequest();
            try
            {
                result.HttpRequest = new HttpRequestMessage(method, server + path);
            }
            catch (Exception ex)
            {
                result.Error = "WRONG_ADDRESS: " + ex.Message;
            }
            return Task.FromResult(result);
        }

        /// <summary>
        /// A request carrying the bearer token; without a token it signs in first. Wrong
        /// credentials give Error "CREDENTIALS_WRONG", other failures another Error; both without a request.
        /// </summary>
        public async Task<AuthorisedRequest> GetAuthorisedRequest(HttpMethod method, string path)
        {
            if (token == null)
            {
                string error = await Authorise();
                if (error != null)
                    return new AuthorisedRequest() { Error = error };
            }

            var result = await GetRequest(method, path);
            string current = token;
            if (result.HttpRequest != null && current != null)
                result.HttpRequest.Headers.Authorization = new AuthenticationHeaderValue("Bearer", current);
            return result;
        }

        // Returns null when a token was obtained, else the error.
        private async Task<string> Authorise()
        {
            var req = (await GetRequest(HttpMethod.Post, "/authorise")).HttpRequest;
            if (req == null)
                return "WRONG_ADDRESS";

            req.Headers.Authorization = new AuthenticationHeaderValue("Basic",
                Convert.ToBase64String(Encoding.UTF8.GetBytes(login + ":" + password)));

            using (req)
            using (HttpResponseMessage resp = await SendAsync(req))
            {
                if (resp == null)
                    return "SERVER_UNREACHABLE";
                if (resp.StatusCode == HttpStatusCode.Unauthorized)
                    return "CREDENTIALS_WRONG";
                if (resp.StatusCode != HttpStatusCode.OK)
                    return "AUTHORISATION_FAILED: " + (int)resp.StatusCode;

                string t = (await resp.Content.ReadAsStringAsync()).Trim();
                if (t == "")
                    return "AUTHORISATION_FAILED: empty token";
                token = t;
                return null;
            }
        }

        /// <summary>Sends the request; null when the server can't be reached.</summary>
        public async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request)
        {
            try
            {
                return await client.SendAsync(request);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>Drops the token, so the next authorised request signs in again.</summary>
        public void ForceAuthorisation()
        {
            token = null;
        }

        public void Dispose()
        {
            client.Dispose();
        }
    }
}
