using evremex_csharp_utils;
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;

namespace evremex_csharp_driver_rest
{
    public class HTTPClientUtil
    {
        /// <summary>
        /// Mutates the client of one user's instance: infinite timeout, and Accept is reset each call so it never
        /// accumulates duplicates.
        /// </summary>
        public static void setHTTPHeader(HttpClient client, SystemUser user) {
            // Timeout can only be changed before the first request, so it is only assigned when it
            // differs.
            if (client.Timeout != Timeout.InfiniteTimeSpan) {
                client.Timeout = Timeout.InfiniteTimeSpan;
            }

            client.DefaultRequestHeaders.Accept.Clear();
            // The token is sent as-is under the Basic scheme, so it must already be encoded.
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", user.getToken());
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));


            if (!client.DefaultRequestHeaders.Contains("User-Agent"))
            {
                client.DefaultRequestHeaders.Add("User-Agent", "Gind");
            }
        }
    }
}
