/*
 * Fetches the platform's user list from the rioxo users connector with one GET and unmarshals the
 * JSON array into user records; any status other than 200 OK raises an exception carrying the
 * status and the body.
 */
using fr_ixvitor_evremex_model;
using evremex_csharp_model;
using evremex_csharp_utils;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace evremex_csharp_driver_rest
{
    /// <summary>
    /// Client for the users connector on the rioxo server.
    /// </summary>
    public class UsersDriverClient
    {
        private string rioxo_address = null;
        private SystemUser user = null;

        private readonly HttpClient client = new HttpClient();

        public UsersDriverClient(string rioxo_address, SystemUser user)
        {
            if (rioxo_address == null)
                throw new Exception("rioxo_address cannot be null !!!");

            if (user == null)
                throw new Exception("user cannot be null !!!");

            this.rioxo_address = rioxo_address;
            this.user = user;
        }

        public async Task<user[]> getUsers()
        {
            // Headers are prepared from the driver's SystemUser before the GET, on a client that
            // this driver owns.
            HTTPClientUtil.setHTTPHeader(client, this.user);

            HttpResponseMessage response = await client.GetAsync(this.rioxo_address + "/connector/users/getUsers");
            string responseStr = await response.Content.ReadAsStringAsync();

            // Only 200 OK is accepted, the same as in ProcessDriverClient.send.
            if (response.StatusCode != System.Net.HttpStatusCode.OK)
                throw new Exception(response.StatusCode.ToString() + ": " + responseStr);

            return JSONMarshaller.unmarshall<user[]>(responseStr);
        }
    }
}
