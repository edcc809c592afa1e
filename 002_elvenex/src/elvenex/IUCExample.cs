/*
 * Base class for runnable use case examples. One of four constructors stores how to reach the
 * server, and createRestDriver turns whichever setting is present into a RestDriver. Subclasses
 * supply the collaboration and knowledge space names and the run logic. The shared
 * detectCriticalDivergenceOnNodeAsync runs detection when an Actuality node is added or removed,
 * and cancels the process instance when the first report's divergence index is below 1.
 */
using fr_ixvitor_evremex_model;
using vellafen;
using evremex_csharp_driver_rest;
using evremex_csharp_utils;
using System;
using System.Threading.Tasks;
using System.Xml;

namespace elvenex
{
    public abstract class IUCExample
    {
        private string dns_address;
        private string host;
        private int rioda_port;
        private int riose_port;
        private int rioxo_port;
        private int riota_port;
        private string config_properties_file;
        /// <summary>
        /// Only the first matching option type is applied. Local port strings go through int.Parse,
        /// which throws on non-numeric text. Any other options type leaves every setting null, so
        /// createRestDriver later throws.
        /// </summary>
        public IUCExample(Program.IOptions options)
        {
            if (options is Program.RemoteOptions)
            {
                Program.RemoteOptions remoteOptions = (Program.RemoteOptions)options;
                this.dns_address = remoteOptions.Adress;
                return;
            }
            if (options is Program.LocalOptions)
            {
                Program.LocalOptions localOptions = (Program.LocalOptions)options;
                this.host = localOptions.Host;
                this.rioda_port = int.Parse(localOptions.RiodaPort);
                this.riose_port = int.Parse(localOptions.RiosePort);
                this.rioxo_port = int.Parse(localOptions.RioxoPort);
                this.riota_port = int.Parse(localOptions.RiotaPort);
                return;
            }
            if (options is Program.ConfigFileOptions)
            {
                Program.ConfigFileOptions configOptions = (Program.ConfigFileOptions)options;
                this.config_properties_file = configOptions.ConfigFile;
            }
        }
        public IUCExample(string dns_address)
        {
            this.dns_address = dns_address;
        }

        public IUCExample(string host, int rioda_port, int riose_port, int rioxo_port, int riota_port)
        {
            this.host = host;
            this.rioda_port = rioda_port;
            this.riose_port = riose_port;
            this.rioxo_port = rioxo_port;
            this.riota_port = riota_port;
        }

        /// <summary>
        /// The int parameter only tells this overload apart from the string dns_address constructor
        /// and is not stored.
        /// </summary>
        public IUCExample(string configFile, int ignore)
        {
            this.config_properties_file = configFile;
        }

        /// <summary>
        /// Precedence is dns address, then host with ports, then config file; the first non-null
        /// setting wins, and with none set it throws.
        /// </summary>
        public RestDriver createRestDriver(SystemUser user)
        {
            if (this.dns_address != null)
            {
                return new RestDriver(this.dns_address, user);
            }
            else if (this.host != null)
            {
                return RestDriver.createRestDriver(this.host, this.rioda_port, this.riose_port, this.rioxo_port, this.riota_port, user);
            }
            else if (this.config_properties_file != null)
            {
                return RestDriver.createRestDriverFromConfigFile(this.config_properties_file, user);
            }
            throw new Exception("Impossible to create rest driver");
        }


        public abstract string getCollaborationName();

        public abstract string getKnowledgeSpaceName();

        public abstract Task<bool> run();

        public enum Action
        {
            ADD, UPDATE, REMOVE
        }

        public async Task detectCriticalDivergenceOnNodeAsync(node added_removed_node, Action action, RestDriver driver, string processInstanceId)
        {
            // UPDATE events do nothing.
            if (action == Action.ADD || action == Action.REMOVE)
            {
                //verify request node
                string id = added_removed_node.id;
                // Keeps only the text after the last "##", e.g. "a##b##n42" becomes "n42"; an id
                // starting with "##" and holding no later one is used whole, since the index must
                // be above 0.
                if (added_removed_node.id.LastIndexOf("##") > 0)
                {
                    id = added_removed_node.id.Substring(added_removed_node.id.LastIndexOf("##") + "##".Length);
                }
                node anode = await driver.modelDriver.getNodeById(id);

                // Detection runs only for existing Actuality nodes and only once a process
                // instance id has been supplied.
                if (anode != null && anode.type.Equals(new XmlQualifiedName("Actuality", "http://fr.ixvitor.evremex/collaborative-model")) && processInstanceId != null)
                {
                    detectResponse response = await driver.detectionDriver.detect(new FScoreStrategy(), processInstanceId);
                    Console.WriteLine("detection achieved !!!");
                    if (response.detectionReports != null && response.detectionReports.Length > 0)
                    {
                        // Only the first detection report is read.
                        AnalyticDetectionReportType report = response.detectionReports[0].Item;
                        Console.WriteLine("divergenceIndice = " + report.divergenceIndice);
                        // Example: a divergenceIndice of 0.8 cancels the instance, while 1.0
                        // leaves it running.
                        if (report.divergenceIndice < 1f)
                        {
                            await driver.processDriver.cancel(processInstanceId);
                        }
                    }
                }
            }
        }
    }
}
