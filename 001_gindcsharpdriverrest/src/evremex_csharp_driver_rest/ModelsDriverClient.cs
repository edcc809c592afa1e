using fr_ixvitor_evremex_model;
using evremex_csharp_model;
using evremex_csharp_utils;
using Newtonsoft.Json.Linq;
using NLog;
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.Xml;

namespace evremex_csharp_driver_rest
{
    /// <summary>
    /// Each instance has its own HttpClient, so headers set per call apply to this user's requests
    /// alone.
    /// </summary>
    public class ModelsDriverClient : IModels
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
        private string rioda_address;
        private readonly HttpClient client = new HttpClient();
        private SystemUser user;


        /// <summary>
        /// Null address or user is rejected here so later calls never build URLs from null.
        /// </summary>
        public ModelsDriverClient(string rioda_address, SystemUser user)
        {
            if (rioda_address == null)
            {
                throw new System.Exception("address cannot be null !!!");
            }

            if (user == null)
            {
                throw new System.Exception("user cannot be null !!!");
            }

            this.rioda_address = rioda_address;
            this.user = user;
        }

        /// <summary>
        /// Find all nodes corresponding to given types and given properties.
        /// </summary>
        /// <param name="types">is the list of types to retrieve with their namespace QName if any present. (namespace can be add through namespace map var and it will be match to TYPE name</param>
        /// <param name="properties">are the properties the node must contains</param>
        /// <returns></returns>
        public async Task<node[]> getNodesByTypesAndOrProperties(XmlQualifiedName[] types, property[] properties = null, statusType node_status = statusType.all)
        {
            ///Set up http request
            HTTPClientUtil.setHTTPHeader(client, user);


            ///Generate json request
            JArray jsonProperties = new JArray();

            // Null or empty properties both send an empty JSON array.
            if (properties != null && properties.Length > 0)
            {
                foreach (var property in properties)
                {
                    JObject jsonProperty = JObject.Parse(JSONMarshaller.marshall(property));
                    jsonProperties.Add(jsonProperty);
                }
            }

            // A null types array throws here; types is required.
            String[] nameWithNs = new String[types.Length];
                int i = 0;
                foreach (XmlQualifiedName q in types)
                {
                    
                    // XmlQualifiedName keeps an empty namespace as an empty string, not null, so
                    // this branch also runs for unqualified names and produces "{}Name".
                    if (q.Namespace != null)
                    {
                        nameWithNs[i] = "{" + q.Namespace + "}" + q.Name;
                    }
                    else
                    {
                        nameWithNs[i] = q.Name;
                    }

                    i++;

                }

            // The status enum is sent by its name, for example "all".
            JObject jsonQuery = new JObject(new JProperty("types", nameWithNs), new JProperty("properties",jsonProperties),new JProperty("status",node_status.ToString()));


            StringContent content = new StringContent(jsonQuery.ToString(), Encoding.UTF8, "application/json");

            ///Send querry and get response
            HttpResponseMessage response = await client.PostAsync(rioda_address + "/generic-application/core/nodes/findNodesByTypesAndOrProperties", content);

            String result = await response.Content.ReadAsStringAsync();

            // Any status other than 200 is an error, including other 2xx codes.
            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                throw new System.Exception(response.StatusCode.ToString() + ": " + result);
            }

            JArray respContentArray = JArray.Parse(result);

            node[] retNodes = new node[respContentArray.Count];
            int index = 0;
            foreach (var res in respContentArray)
            {
                // Each array element must be a JSON object, otherwise the cast throws.
                node convertedNode = PatchModelHelper.convertAndPatchNode((JObject)res);
                retNodes[index] = convertedNode;
                index++;
            }
            Logger.Debug("number of nodes found: " + retNodes.Length);
            return retNodes;

        }

        /// <summary>
        /// Launch a synchronization process to save the model in the remote server.
        /// </summary>
        /// <param name="model"></param>
        public async Task push(genericModel model)
        {
            synchronizeRequest syncReq = new synchronizeRequest();
            syncReq.extractionStatus = statusType.all;
            syncReq.publish = true;
            syncReq.extract = false;
            syncReq.domain = this.user.getUsecaseContext().getEffectiveDomain().name;
            syncReq.effectivePackage = null;
            syncReq.optionalParameters = new optionalParameters
            {
                publication = new optionalParametersPublication
                {
                    mode = ConnexionModeType.CLIENT_POLLING,
                    publishOptions = new publishOptions()
                    {
                        desactivateNotification = false,
                        desactivatePreAndPostTreament = false
                    }
                }
            };
            syncReq.label = new string[] { "instance" };
            // Unlike pushpull, the model is wrapped under a "genericModel" key here.
            syncReq.jsonModel = "{ \"genericModel\": " + JSONMarshaller.marshall(model) + " }";

            ///Set up http request
            HTTPClientUtil.setHTTPHeader(client, user);


            StringContent content = new StringContent(JSONMarshaller.marshall(syncReq), Encoding.UTF8, "application/json");
            // Publish only, with extract false, so the server returns no model to read back.
            HttpResponseMessage response = await client.PostAsync(rioda_address + "/generic-application/models/synchronize", content);

            string result = await response.Content.ReadAsStringAsync();
            ///ANSWER < SyncResponse > 
            ///< Item > { "code":"", "message":"", "forDisplay":false}
            ///</ Item >
            ///</ SyncResponse >
            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                throw new System.Exception(response.StatusCode + ": " + result);
            }

            return;

        }

        /// <summary>
        ///  Launch a synchronization process to save the model in the remote server and reload the model from the server. The reloaded model is updated through the current (object) reference.
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public async Task<genericModel> pushpull(genericModel model, XmlQualifiedName packageQName = null)
        {
            // Publish and extract in one request, so the server saves the model and returns the
            // result.
            synchronizeRequest syncReq = new synchronizeRequest();
            syncReq.extractionStatus = statusType.all;
            syncReq.publish = true;
            syncReq.extract = true;
            syncReq.domain = this.user.getUsecaseContext().getEffectiveDomain().name;
            syncReq.effectivePackage = packageQName;
            syncReq.optionalParameters = null;
            syncReq.label = new string[] { "instance" };
            syncReq.jsonModel = JSONMarshaller.marshall(model);

            ///Set up http request
            HTTPClientUtil.setHTTPHeader(client, user);


            StringContent content = new StringContent(JSONMarshaller.marshall(syncReq), Encoding.UTF8, "application/json");
            HttpResponseMessage response = await client.PostAsync(rioda_address + "/generic-application/models/synchronize", content);

            string result = await response.Content.ReadAsStringAsync();
            ///ANSWER < SyncResponse > 
            ///< Item > { "code":"", "message":"", "forDisplay":false}
            ///</ Item >
            ///</ SyncResponse >
            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                throw new System.Exception(response.StatusCode + ": " + result);
            }

            genericModel retVal = null;
            // An empty body yields null rather than a parse error.
            if (result.Length > 0) { 
                JObject json = JObject.Parse(result);
            
                // Either a "syncResponse" or an "Item" root is accepted; if neither is present the
                // next access throws NullReferenceException.
                JObject syncRespChoice = (JObject)json.GetValue("syncResponse");
                if (syncRespChoice == null)
                {
                    syncRespChoice = (JObject)json.GetValue("Item");
                }

                retVal = PatchModelHelper.convertAndPatchGenericModel((JObject)((JObject)syncRespChoice.GetValue("extractSyncModelResponse")).GetValue("genericModel"));
            }
            Console.Write(retVal);

            return retVal;

        }
        /// <summary>
        /// reload the model from the server. The reloaded model is updated through the current (object) reference.
        /// </summary>
        public async Task<genericModel> reload(XmlQualifiedName packageQName = null)
        {
            synchronizeRequest syncReq = new synchronizeRequest();
            syncReq.extractionStatus = statusType.all;
            // Extract only, with no jsonModel, so nothing is published.
            syncReq.publish = false;
            syncReq.extract = true;
            syncReq.domain = this.user.getUsecaseContext().getEffectiveDomain().name;
            syncReq.effectivePackage = packageQName;
            syncReq.optionalParameters = null;
            syncReq.label = new string[] { "instance" };

            ///Set up http request
            HTTPClientUtil.setHTTPHeader(client, user);


            StringContent content = new StringContent(JSONMarshaller.marshall(syncReq), Encoding.UTF8, "application/json");
            HttpResponseMessage response = await client.PostAsync(rioda_address + "/generic-application/models/synchronize", content);

            string result = await response.Content.ReadAsStringAsync();
            ///ANSWER < SyncResponse > 
            ///< Item > { "code":"", "message":"", "forDisplay":false}
            ///</ Item >
            ///</ SyncResponse >
            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                throw new System.Exception(response.StatusCode + ": " + result);
            }

            // Unlike pushpull, an empty body is not handled here and JObject.Parse throws.
            JObject json = JObject.Parse(result);
            JObject syncRespChoice = (JObject)json.GetValue("syncResponse");
            if (syncRespChoice == null) {
                syncRespChoice = (JObject)json.GetValue("Item");
            }

            genericModel retVal = PatchModelHelper.convertAndPatchGenericModel((JObject)((JObject)syncRespChoice.GetValue("extractSyncModelResponse")).GetValue("genericModel"));
            Console.Write(retVal);
            return retVal;

        }

        /// <summary>
        /// return a model containing all nodes and edges matching the query
        /// </summary>
        /// <param name="cypherQuery"></param>
        /// <returns></returns>
        public async Task<genericModel> query(string cypherQuery)
        {
            ///Set up http request
            HTTPClientUtil.setHTTPHeader(client, user);

            // A null query is sent as an empty string; the value is URL-escaped so that Cypher
            // syntax survives the query string.
            HttpResponseMessage response = await client.GetAsync(rioda_address + "/generic-application/models/query?query=" + Uri.EscapeDataString(cypherQuery ?? ""));

            string result = await response.Content.ReadAsStringAsync();
            ///ANSWER < genericModel > 
            ///< nodes > […]</ nodes >
            ///</ genericModel >
            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                throw new System.Exception(response.StatusCode + ": " + result);
            }

            genericModel model = PatchModelHelper.convertAndPatchGenericModel(JObject.Parse(result));

            Console.Write(model);
            return model;
        }

        /// <summary>
        /// Retrieve a node by its ID.
        /// </summary>
        /// <param name="id">is the node id</param>
        /// <returns></returns>
        public async Task<node> getNodeById(string id)
        {
            ///Set up http request
            HTTPClientUtil.setHTTPHeader(client, user);


            StringContent content = new StringContent(JSONMarshaller.marshall(new getNode { id = id }), Encoding.UTF8, "application/json");
            HttpResponseMessage response = await client.PostAsync(rioda_address + "/generic-application/core/nodes/getNode", content);

            string result = await response.Content.ReadAsStringAsync();
            ///ANSWER < getNodeResponse > 
            ///< node > {…}</ node >
            ///</ getNodeResponse >
            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                throw new System.Exception(response.StatusCode + ": " + result);
            }

            // Returns null when the response has no object-valued "node" field.
            JObject jsonNode = JObject.Parse(result).GetValue("node") as JObject;
            if (jsonNode != null)
            {
                node n = PatchModelHelper.convertAndPatchNode(jsonNode);
                Console.Write(n);
                return n;
            }

            return null;
        }

        /// <summary>
        /// Retrieve an edge by its ID.
        /// </summary>
        /// <param name="id">is the node id</param>
        /// <returns></returns>
        public async Task<edge> getEdgeById(string id)
        {
            ///Set up http request
            HTTPClientUtil.setHTTPHeader(client, user);


            StringContent content = new StringContent(JSONMarshaller.marshall(new getEdge { id = id }), Encoding.UTF8, "application/json");
            HttpResponseMessage response = await client.PostAsync(rioda_address + "/generic-application/core/edges/getEdge", content);

            string result = await response.Content.ReadAsStringAsync();
            ///ANSWER < getEdgeResponse > 
            ///< edge > {…}</ edge >
            ///</ getEdgeResponse >
            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                throw new System.Exception(response.StatusCode + ": " + result);
            }

            JObject jsonEdge = JObject.Parse(result).GetValue("edge") as JObject;
            if (jsonEdge != null)
            {
                edge n = PatchModelHelper.convertAndPatchEdge(jsonEdge);
                Console.Write(n);
                return n;
            }

            return null;
        }

        /// <summary>
        /// Remove a node by its ID.
        /// </summary>
        /// <param name="id">is the node id</param>
        /// <returns></returns>
        public async Task<node> removeNodeById(string id)
        {
            ///Set up http request
            HTTPClientUtil.setHTTPHeader(client, user);


            // The id is appended to the path without escaping, so it must already be URL-safe.
            HttpResponseMessage response = await client.DeleteAsync(rioda_address + "/generic-application/core/nodes/" + id);

            string result = await response.Content.ReadAsStringAsync();
            ///ANSWER < node > 
            ///< node > {…}</ node >
            ///</ node >
            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                throw new System.Exception(response.StatusCode + ": " + result);
            }

            node n = PatchModelHelper.convertAndPatchNode(JObject.Parse(result));
            Console.Write(n);
            return n;

        }

        /// <summary>
        /// Remove an edge by its ID.
        /// </summary>
        /// <param name="id">is the node id</param>
        /// <returns></returns>
        public async Task<edge> removeEdgeById(string id)
        {
            ///Set up http request
            HTTPClientUtil.setHTTPHeader(client, user);


            HttpResponseMessage response = await client.DeleteAsync(rioda_address + "/generic-application/core/edges/" + id);

            string result = await response.Content.ReadAsStringAsync();
            ///ANSWER < edge > 
            ///< edge > {…}</ edge >
            ///</ edge >

            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                throw new System.Exception(response.StatusCode + ": " + result);
            }


            edge e = PatchModelHelper.convertAndPatchEdge(JObject.Parse(result));
            Console.Write(e);
            return e;
        }
    }
}
