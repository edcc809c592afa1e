/*
 * Builds one client per remote service, and each client gets its service address and the same
 * SystemUser. Addresses come from four explicit arguments, from one shared address, from the
 * static defaults, or from a key=value config file. Every constructor sets the addresses first and
 * then calls InitializeDriver.
 */
using System;
using System.IO;
using System.Linq;
using evremex_csharp_driver_rest_app;
using evremex_csharp_utils;

namespace evremex_csharp_driver_rest
{
    public class RestDriver
    {

        /// <summary>
        /// Defaults used only by the user-only constructor, through the field initializers below.
        /// </summary>
        public static string DEFAULT_RIODA_SERVER_ADDRESS = "http://localhost:9102/r-ioda";
        public static string DEFAULT_RIOSE_SERVER_ADDRESS = "http://localhost:9110/r-iose";
        public static string DEFAULT_RIOXO_SERVER_ADDRESS = "http://localhost:9126/r-ioxo";
        public static string DEFAULT_RIOTA_SERVER_ADDRESS = "http://localhost:9108/r-iota";

        private string rioda_server_address = DEFAULT_RIODA_SERVER_ADDRESS;
        private string riose_server_address = DEFAULT_RIOSE_SERVER_ADDRESS;
        private string rioxo_server_address = DEFAULT_RIOXO_SERVER_ADDRESS;
        private string riota_server_address = DEFAULT_RIOTA_SERVER_ADDRESS;


        public EventsDriverClient eventDriver
        {
            get; set;
        }

        public MetaModelsDriverClient metaModelDriver
        {
            get; set;
        }
        public ModelsDriverClient modelDriver
        {
            get; set;
        }
        public ProcessDriverClient processDriver
        {
            get; set;
        }
        public AppUserTaskDriverClient appUserTaskDriver
        {
            get; set;
        }

        private UsersDriverClient usersDriver;

        private TasksDriverClient tasksDriver;

        public DetectDriverClient detectionDriver
        {
            get; set;
        }

        /**
        * 
        * <param name="rioda_addr"> add http:// to the address</param>
        * <param name="riose_addr"> add http:// to the address</param>
        * <param name="user"></param>
        */
        public RestDriver(string rioda_addr, string riose_addr, string rioxo_addr, string riota_addr, SystemUser user)
        {
            // The addresses must be assigned before InitializeDriver, because each client takes
            // its address when it is constructed.
            this.rioda_server_address = rioda_addr;
            this.riose_server_address = riose_addr;
            this.rioxo_server_address = rioxo_addr;
            this.riota_server_address = riota_addr;
            this.InitializeDriver(user);
        }

        /// <summary>
        /// Sends every service to the same base address, for example a single gateway that routes
        /// all four paths.
        /// </summary>
        public RestDriver(string rio_dns_address, SystemUser user)
        {
            this.rioda_server_address = rio_dns_address;
            this.riose_server_address = rio_dns_address;
            this.rioxo_server_address = rio_dns_address;
            this.riota_server_address = rio_dns_address;
            this.InitializeDriver(user);
        }

        public RestDriver(SystemUser user)
        {
            this.InitializeDriver(user);
        }

        /// <summary>
        /// The order matters: modelDriver is built before eventDriver, which receives it, and
        /// usersDriver and tasksDriver are built before appUserTaskDriver, which wraps them.
        /// </summary>
        private void InitializeDriver(SystemUser user)
        {
            this.metaModelDriver = new MetaModelsDriverClient(rioda_server_address, rioxo_server_address, user);
            this.modelDriver = new ModelsDriverClient(rioda_server_address, user);
            this.eventDriver = new EventsDriverClient(riose_server_address, user, this.modelDriver);
            this.processDriver = new ProcessDriverClient(rioda_server_address, rioxo_server_address, user);
            this.usersDriver = new UsersDriverClient(rioxo_server_address, user);
            this.tasksDriver = new TasksDriverClient(rioxo_server_address, user);
            this.appUserTaskDriver = new AppUserTaskDriverClient(this.usersDriver, this.tasksDriver);
            this.detectionDriver = new DetectDriverClient(this.riota_server_address, user);
        }

        /// <summary>
        /// Echoes the path and every line to the console, then reads host and four port keys. A
        /// missing key throws from getConfigValue, and a non-numeric port throws FormatException
        /// from Int32.Parse.
        /// </summary>
        public static RestDriver createRestDriverFromConfigFile(string path, SystemUser user) {
            Console.WriteLine("read configuration file from: "+path);
            String[] lines = File.ReadAllLines(path);
            foreach (var item in lines)
            {
                Console.WriteLine(item);
            }
            return createRestDriver(getConfigValue("host", lines), Int32.Parse(getConfigValue("r-ioda...port", lines)), Int32.Parse(getConfigValue("r-iose...port", lines)),
                Int32.Parse(getConfigValue("r-ioxo...port", lines)), Int32.Parse(getConfigValue("r-iota...port", lines)), user);
        }

        public static RestDriver createRestDriver(string host, int rioda_port, int riose_port, int rioxo_port, int riota_port, SystemUser user) {
            String rioda_server_addr = "http://" + host + ":" + rioda_port+"/r-ioda";
            String riose_server_addr = "http://" + host + ":" + riose_port+"/r-iose";
            String rioxo_server_addr = "http://" + host + ":" + rioxo_port+"/r-ioxo";
            String riota_server_addr = "http://" + host + ":" + riota_port + "/r-iota";
            return new RestDriver(rioda_server_addr, riose_server_addr, rioxo_server_addr, riota_server_addr, user);
        }

        /// <summary>
        /// Scans the lines in order and returns the first whose trimmed key equals propertyName.
        /// Lines without '=' are skipped. For "host = h", the key is "host" and the value is "h".
        /// </summary>
        private static string getConfigValue(string propertyName, string[] lines)
        {
            foreach (var items in lines)
            {
                if (items.Contains("="))
                {

                    String key = items.Split('=')[0].Trim();
                    // The value is the trimmed text between the first '=' and any following '='.
                    String val = items.Split('=')[1].Trim();
                    if (key.Equals(propertyName)) {
                        return val;
                    }
                }
            }
            throw new Exception("Impossible to find this property in config file: "+propertyName);
        }

        /// <summary>
        /// Reads the "gind-version" app setting and returns "NOT DEFINED" when it is absent; the
        /// two methods below work the same way with their own keys.
        /// </summary>
        public string getVersion()
        {
            string version = "NOT DEFINED";
            if (System.Configuration.ConfigurationManager.AppSettings.Get("gind-version") != null)
            {
                version = System.Configuration.ConfigurationManager.AppSettings.Get("gind-version");
            }
            return version;
        }

        public string getCreationDate()
        {
            string version = "NOT DEFINED";
            if (System.Configuration.ConfigurationManager.AppSettings.Get("gind-date") != null)
            {
                version = System.Configuration.ConfigurationManager.AppSettings.Get("gind-date");
            }
            return version;
        }

        public string getUnityVersion()
        {
            string version = "NOT DEFINED";
            if (System.Configuration.ConfigurationManager.AppSettings.Get("gind-unity-version") != null)
            {
                version = System.Configuration.ConfigurationManager.AppSettings.Get("gind-unity-version");
            }
            return version;
        }


    }
}
