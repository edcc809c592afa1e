/*
 * Sends a detection strategy to the server and returns the server's verdict. The constructor
 * stores the server address and the user. Each detect call copies the strategy into a generator
 * instance and adds the collaboration and knowledge space names from the user's current use case
 * context. It then resets the request headers from the user and posts the request as JSON. A 200
 * reply is parsed into a detectResponse, and any other status throws.
 */
using fr_ixvitor_evremex_model;
using evremex_csharp_model;
using evremex_csharp_utils;
using Newtonsoft.Json.Linq;
using NLog;
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace evremex_csharp_driver_rest
{
    /// <summary>
    /// Client that runs a detection strategy on the current use case context.
    /// </summary>
    public class DetectDriverClient : IDetect
    {
        private string address = null;
        private SystemUser user = null;

        /// <summary>
        /// One client per instance, reused by every detect call, so headers set on it carry over
        /// between calls until reset.
        /// </summary>
        private readonly HttpClient client = new HttpClient();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="address">base address the server (ex: http://localhost:8380)</param>
        public DetectDriverClient(string address, SystemUser user)
        {
            if (address == null)
                throw new Exception("address cannot be null !!!");

            if (user == null)
                throw new Exception("user cannot be null !!!");

            this.address = address;
            this.user = user;
        }

        /// <summary>
        /// strat must be non-null, or "None strategy defined" is thrown; processInstanceId is
        /// passed on unchanged.
        /// </summary>
        public async Task<detectResponse> detect(DetectionStrategy strat, string processInstanceId)
        {

            DetectionStrategy concretStrategy = null;

            if (strat != null)
                if (concretStrategy == null)
                    concretStrategy = strat;
                else
                    throw new Exception("Strategy alreday defined !!!");

            if (concretStrategy == null)
                throw new Exception("None strategy defined");

            detectionGeneratorInstance detectionGeneratorInstance = new detectionGeneratorInstance();

            // The strategy's class, name, description and JavaScript function names travel with
            // the request as the generator's description.
            detectionGeneratorInstance.clazz = concretStrategy.getClass();
            detectionGeneratorInstance.name = concretStrategy.getName();
            detectionGeneratorInstance.description = concretStrategy.getDescription();
            detectionGeneratorInstance.inputNgClickFunction = concretStrategy.getInputJavascriptFunctionToCall();
            detectionGeneratorInstance.outputNgClickFunction = concretStrategy.getOutputJavascriptFunctionToCall();

            detect detect = new detect();

            // Needs a current use case context on the user, or this dereferences null.
            detect.currentCollaborationName = user.getUsecaseContext().getCollaborationName();
            detect.currentKnowledgeSpaceName = user.getUsecaseContext().getKnowledgeSpaceName();
            detect.detectionGeneratorInstance = detectionGeneratorInstance;

            detect.inputData = concretStrategy.getData();
            // Comparison models are always sent as null from this client.
            detect.modelsComparison = null;
            detect.processInstanceId = processInstanceId;

            // Runs before every post so the headers reflect this.user at call time.
            HTTPClientUtil.setHTTPHeader(client, this.user);

            StringContent queryString = new StringContent(JSONMarshaller.marshall(detect), Encoding.UTF8, "application/json");
            HttpResponseMessage response = await client.PostAsync(this.address + "/r-iota/detection/detect", queryString);
            // Read before the status check so a failure message can include the server's body.
            string responseStr = await response.Content.ReadAsStringAsync();

            if (response.StatusCode != System.Net.HttpStatusCode.OK)
                throw new Exception(response.StatusCode.ToString()+": "+ responseStr);


            return JSONMarshaller.unmarshall<detectResponse>(responseStr);
        }
    }
}
