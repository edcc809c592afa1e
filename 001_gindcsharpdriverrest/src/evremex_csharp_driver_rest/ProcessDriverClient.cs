/*
 * Drives two servers over HTTP: process deduction goes to the rioda address, while deployment,
 * runs, supervision, cancellation, exchange queries and deletion go to the rioxo address. Every
 * HTTP call goes through send. send prepares the shared HttpClient from the SystemUser, sends the
 * JSON and turns any answer other than 200 OK into an exception. Request and response bodies pass
 * through JSONMarshaller. runASync returns the instance id that supervise, cancel,
 * exchangesByInstance, subscribeExchangesByInstance and delete all take, and progress arrives
 * either through a callback listener or through a websocket channel.
 */
using fr_ixvitor_evremex_model;
using evremex_csharp_model;
using evremex_csharp_utils;
using evremex_csharp_utils_websocket;
using evremex_csharp_driver_rest_listeners;
using Newtonsoft.Json.Linq;
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace evremex_csharp_driver_rest
{
    /// <summary>
    /// Client for process deduction on the rioda server and for process deployment, execution and
    /// supervision on the rioxo server.
    /// </summary>
    public class ProcessDriverClient
    {
        private string rioda_address = null;
        private string rioxo_address = null;
        private SystemUser user = null;

        /// <summary>
        /// One client per driver, reused by every call; send hands it to
        /// HTTPClientUtil.setHTTPHeader with the user before each request.
        /// </summary>
        private readonly HttpClient client = new HttpClient();

        public ProcessDriverClient(string rioda_address, string rioxo_address, SystemUser user)
        {
            // All three values are required up front, so later calls can build URLs and headers
            // without checking for null.
            if (rioda_address == null)
                throw new Exception("rioda_address cannot be null !!!");

            if (rioxo_address == null)
                throw new Exception("rioxo_address cannot be null !!!");

            if (user == null)
                throw new Exception("user cannot be null !!!");

            this.rioda_address = rioda_address;
            this.rioxo_address = rioxo_address;
            this.user = user;
        }

        /// <summary>
        /// Deduces processes in the user's current collaboration and knowledge space.
        /// </summary>
        public async Task<deductionReport[]> deduce(ProcessStrategy strategy)
        {
            // Collaboration and knowledge space come from the user's most recently added
            // UsecaseContext; if none was added, getUsecaseContext returns null and these lines
            // throw NullReferenceException.
            deduce deduce = new deduce();
            deduce.collaborationName = user.getUsecaseContext().getCollaborationName();
            deduce.knowledgeSpaceName = user.getUsecaseContext().getKnowledgeSpaceName();
            deduce.processGeneratorInstance = strategy.getProcessGeneratorInstance();
            deduce.specificInputs = strategy.getSpecificInputs();

            return JSONMarshaller.unmarshall<deductionReport[]>(await send(HttpMethod.Post, this.rioda_address + "/r-ioga/process/deduce", JSONMarshaller.marshall(deduce)));
        }

        public async Task<DeployResult> deploy(node process)
        {
            return JSONMarshaller.unmarshall<DeployResult>(await send(HttpMethod.Post, this.rioxo_address + "/process/deploy", JSONMarshaller.marshall(process)));
        }

        /// <summary>
        /// Starts the process and returns its instance id; a listener given here receives the
        /// instance's progression notifications at its callbackAddress.
        /// </summary>
        public async Task<string> runASync(RunProcessRequest request, MonitoringExchangeListener listener = null)
        {
            // The callback address is percent-escaped so characters such as ':' and '/' survive
            // inside the query string; without a listener no query is added.
            string uri = this.rioxo_address + "/process/runASync" + (listener != null ? "?callbackAddress=" + Uri.EscapeDataString(listener.callbackAddress) : "");
            // The answer must be a JSON object, and only its processInstanceId field is kept.
            return (string)JObject.Parse(await send(HttpMethod.Post, uri, JSONMarshaller.marshall(request)))["processInstanceId"];
        }

        public async Task supervise(string processInstanceId)
        {
            // An empty string, unlike null, makes send attach an empty application/json body to
            // the POST.
            await send(HttpMethod.Post, this.rioxo_address + "/process/supervise?processInstanceId=" + processInstanceId, "");
        }

        public async Task cancel(string processInstanceId)
        {
            await send(HttpMethod.Post, this.rioxo_address + "/process/cancel?processInstanceId=" + processInstanceId, "");
        }

        public async Task<exchange[]> exchangesByInstance(string processInstanceId)
        {
            // A GET with no body; the answer is read as the instance's exchanges.
            return JSONMarshaller.unmarshall<exchange[]>(await send(HttpMethod.Get, this.rioxo_address + "/process/exchangesByInstance?processInstanceId=" + processInstanceId, null));
        }

        /// <summary>
        /// Opens the instance's exchanges channel; the function receives its progression events.
        /// </summary>
        public Task subscribeExchangesByInstance(string processInstanceId, WSockFunction function)
        {
            // The channel's constructor waits for the connection, so the task returned is already
            // complete; messages then reach the function from the channel's own receive loop.
            new WSockChannel(this.rioxo_address + "/websocket/exchanges?processInstanceId=" + processInstanceId, new WSockFunction[] { function });
            return Task.CompletedTask;
        }

        public async Task delete(string processInstanceId)
        {
            // Here the instance id is a path segment rather than a query parameter.
            await send(HttpMethod.Delete, this.rioxo_address + "/process/" + processInstanceId, null);
        }

        private async Task<string> send(HttpMethod method, string uri, string json)
        {
            HTTPClientUtil.setHTTPHeader(client, this.user);

            HttpRequestMessage request = new HttpRequestMessage(method, uri);
            if (json != null)
                request.Content = new StringContent(json, Encoding.UTF8, "application/json");
            HttpResponseMessage response = await client.SendAsync(request);
            // The body is read before the status check so that an error message can quote it.
            string responseStr = await response.Content.ReadAsStringAsync();

            // Only 200 OK counts as success; 201 or 204 also throw, with a message such as
            // "NotFound: " followed by the body.
            if (response.StatusCode != System.Net.HttpStatusCode.OK)
                throw new Exception(response.StatusCode.ToString() + ": " + responseStr);

            return responseStr;
        }
    }
}
