/*
 * Reads use-case definitions and projects from the server at rioda_address and builds
 * UsecaseContext objects for the user. getPredefinedUsecaseDefinitions fetches and caches the
 * catalogue, and findPredefinedUsecaseDefinitionByName searches it. loadUsecase posts a definition
 * so the server creates a project from it, unless a project of that name already exists in the
 * collaboration. getUsecaseContext then looks up the project and its effective domain, and
 * registers the resulting context on the user. A use case's name is used as its knowledge-space
 * name and as its project name.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using NLog;
using System.Threading.Tasks;
using fr_ixvitor_evremex_model;
using evremex_csharp_utils;
using Newtonsoft.Json.Linq;
using evremex_csharp_model;

namespace evremex_csharp_driver_rest
{
    public class MetaModelsDriverClient : IMetaModels
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Each instance has its own HttpClient, so the headers that each call resets from this.user
        /// are never another user's; the header step must stay before each request.
        /// </summary>
        private readonly HttpClient client = new HttpClient();
        /// <summary>
        /// Every request in this class goes to rioda_address; rioxo_address is only handed to each
        /// UsecaseContext created here.
        /// </summary>
        private string rioda_address = null;
        private string rioxo_address = null;
        private SystemUser user = null;

        /// <summary>
        /// Catalogue cache; null until a fetch returns at least one use case.
        /// </summary>
        private List<completeUsecaseDefinition> predefinedUsecaseDefinitions = null;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="rioda_address">IOxO Address</param>
        public MetaModelsDriverClient(string rioda_address, string rioxo_address, SystemUser user)
        {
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
        /// Fetches the catalogue when nothing is cached or update is true; otherwise returns the
        /// cached list without a request.
        /// </summary>
        public async Task<List<completeUsecaseDefinition>> getPredefinedUsecaseDefinitions(bool update = false)
        {
            if (predefinedUsecaseDefinitions == null || update)
            {
                HTTPClientUtil.setHTTPHeader(this.client, this.user);

                try
                {
                    string requestUrl = this.rioda_address + "/generic-application/context/applicationContext";

                    HttpResponseMessage response = await this.client.GetAsync(requestUrl);

                    string responseStr = await response.Content.ReadAsStringAsync();

                    if (response.StatusCode != System.Net.HttpStatusCode.OK)
                        throw new Exception(response.StatusCode.ToString() + ": " + responseStr);

                    JObject jsonNode = JObject.Parse(responseStr);

                    // Each element of the "usecases" array is unmarshalled on its own into a
                    // completeUsecaseDefinition.
                    JArray jsonNodeArray = (JArray)jsonNode["usecases"];

                    // An empty array leaves the cache as it was: null on a first fetch, or the
                    // earlier list when update is true.
                    if (jsonNodeArray.Count > 0)
                    {
                        predefinedUsecaseDefinitions = new List<completeUsecaseDefinition>();

                        foreach (JObject node in jsonNodeArray)
                        {
                            completeUsecaseDefinition currentNode = JSONMarshaller.unmarshall<completeUsecaseDefinition>(node.ToString());

                            // Every resource of every resource type is marked selected, so a
                            // definition loaded later asks for all of its resources.
                            if(currentNode.resourcesByType != null)
                                foreach (completeUsecaseDefinitionResourcesByType resourcesByType in currentNode.resourcesByType)
                                    foreach( ResourceURLType resourceURLType in resourcesByType.resources)
                                        resourceURLType.selected = true;

                            predefinedUsecaseDefinitions.Add(currentNode);
                        }
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }

            return predefinedUsecaseDefinitions;
        }


        /// <summary>
        /// Matches the name exactly and case-sensitively, and returns the first match or null.
        /// </summary>
        public async Task<completeUsecaseDefinition> findPredefinedUsecaseDefinitionByName(string name)
        {
            // Fills the cache on first use; while the catalogue is empty this GET is repeated on
            // every lookup.
            if (this.predefinedUsecaseDefinitions == null)
                this.predefinedUsecaseDefinitions = await getPredefinedUsecaseDefinitions();

            // An empty catalogue leaves the cache null, which finds no use case.
            foreach (completeUsecaseDefinition ucDef in this.predefinedUsecaseDefinitions ?? new List<completeUsecaseDefinition>())
            {
                if (ucDef.name == name)
                {
                    Logger.Debug("Usecase found: " + ucDef.name);
                    return ucDef;
                }
            }

            Logger.Debug("Usecase not found: " + name);

            return null;
        }

        /// <summary>
        /// Makes sure a project exists for the definition, then returns the context built by
        /// getUsecaseContext. With reload true, the definition is posted even if a project already
        /// exists. A null collaboration throws before any request.
        /// </summary>
        public async Task<UsecaseContext> loadUsecase(completeUsecaseDefinition ucDef, string collaborationName, bool reload = false)
        {
            string knowledgeSpaceName = ucDef.name;

            if(collaborationName == null)
            {
                throw new Exception("Collaboration of user cannot be null !!!");
            }


            string json = JSONMarshaller.marshall(ucDef);

            string projectId = null;

            // The existence check runs only when reload is false, because the || stops at the
            // first true.
            if (reload || !await isAlreadyLoadedUsecase(ucDef, collaborationName))
            {
                HTTPClientUtil.setHTTPHeader(this.client, this.user);

                StringContent queryString = new StringContent(json, Encoding.UTF8, "application/json");

                Logger.Debug((reload ? "Reload" : "Load") + " usecase: " + ucDef.name);

                try
                {
                    // The collaboration name is escaped, so reserved URL characters stay in the name.
                    HttpResponseMessage response = await this.client.PostAsync(this.rioda_address + "/r-ioga/projects/loadProjectFromUsecase?collaborationName="+Uri.EscapeDataString(collaborationName), queryString);

                    string responseStr = await response.Content.ReadAsStringAsync();

                    if (response.StatusCode != System.Net.HttpStatusCode.OK)
                        throw new Exception(response.StatusCode.ToString() + ": " + responseStr);

                    JObject jsonNode = JObject.Parse(responseStr);

                    // The id is only logged; the context below finds the project again by name.
                    projectId = (string)jsonNode["projectId"];
                    Logger.Debug("Usecase loaded: " + ucDef.name + " - " + projectId);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                    Logger.Error(ex, "Impossible to load usecase");
                    throw ex;
                }
            }

            // This step runs on both paths, so a project that was already loaded still yields a
            // fresh context.
            return await this.getUsecaseContext(knowledgeSpaceName, collaborationName);
        }

        /// <summary>
        /// True when the server finds a project named after the definition in the collaboration; a
        /// 204 reply means false.
        /// </summary>
        public async Task<bool> isAlreadyLoadedUsecase(completeUsecaseDefinition ucDef, string collaborationName)
        {
            if (await getProjectByNameInCollaboration(ucDef.name, collaborationName) != null)
            {
                Logger.Debug("Usecase already loaded: " + ucDef.name);
                return true;
            }
            Logger.Debug("Usecase not loaded for the moment: " + ucDef.name);
            return false;
        }

        /// <summary>
        /// Makes two requests: it finds the project by name, then fetches that project's effective
        /// domain. The project must exist, as loadUsecase ensures, because getEffectiveDomain reads
        /// its id.
        /// </summary>
        public async Task<UsecaseContext> getUsecaseContext(string knowledgeSpaceName, string collaborationName)
        {
            node project = await getProjectByNameInCollaboration(knowledgeSpaceName, collaborationName);
            effectiveDomain effectiveDomain = await getEffectiveDomain(project);

            UsecaseContext context = new UsecaseContext(knowledgeSpaceName, collaborationName, this.rioxo_address, project, effectiveDomain);
            // The context is added to the user as well as returned to the caller.
            this.user.addUsecaseContext(context);

            return context;
        }

        /// <summary>
        /// Returns null for a 204 reply, before the body is read; any status other than 200 or 204
        /// throws with the body.
        /// </summary>
        private async Task<node> getProjectByNameInCollaboration(string knowledgeSpaceName, string collaborationName)
        {
            node project = null;

            HTTPClientUtil.setHTTPHeader(this.client, this.user);

            try
            {
                string requestUrl = this.rioda_address + "/r-ioga/projects/getProjectByNameInCollaboration?projectName=" + Uri.EscapeDataString(knowledgeSpaceName) + "&collaborationName=" + Uri.EscapeDataString(collaborationName);

                HttpResponseMessage response = await this.client.GetAsync(requestUrl);

                if (response.StatusCode == System.Net.HttpStatusCode.NoContent)
                    return null;

                string responseStr = await response.Content.ReadAsStringAsync();

                if (response.StatusCode != System.Net.HttpStatusCode.OK)
                    throw new Exception(response.StatusCode.ToString() + ": " + responseStr);

                JObject jsonNode = JObject.Parse(responseStr);

                project = JSONMarshaller.unmarshall<node>(responseStr);
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return project;
        }

        /// <summary>
        /// Returns the project's effective domain, after PatchMetaModelHelper converts and patches
        /// the JSON reply.
        /// </summary>
        private async Task<effectiveDomain> getEffectiveDomain(node project, bool forceToRefresh = false)
        {
            HTTPClientUtil.setHTTPHeader(this.client, this.user);

            // The flag is written as bool.ToString gives it, so the default sends
            // "&forceToRefresh=False".
            HttpResponseMessage response = await this.client.GetAsync(this.rioda_address + "/r-ioga/projects/findEffectiveDomainByProjectId?projectId=" + project.id + "&forceToRefresh=" + forceToRefresh);

            string responseStr = await response.Content.ReadAsStringAsync();

            if (response.StatusCode != System.Net.HttpStatusCode.OK)
                throw new Exception(response.StatusCode.ToString() + ": " + responseStr);

            JObject jsonNode = JObject.Parse(responseStr);

            return PatchMetaModelHelper.convertAndPatchEffectiveDomain(jsonNode);
        }
    }
}
