using System;
using System.Net.Sockets;
using System.Threading.Tasks;
using CommandLine;
using CommandLine.Text;
using fr_ixvitor_evremex_model;
using evremex_csharp_utils;
using elvenex;
using evremex_csharp_driver_rest;
using evremex_csharp_utils_websocket;
using evremex_csharp_driver_rest_app;
using evremex_csharp_driver_rest_listeners_models;
using evremex_csharp_driver_rest_listeners;

namespace vellafen
{
    public class Program
    {

        private static IUCExample selectedUsecase = null;

        [STAThread]
        static async Task Main(string[] args)
        {
            // Each verb maps to an exit code. The three scenario verbs only store the chosen
            // scenario and return 0, and the run happens after parsing. A parse error, a help
            // request or a usecase name that matches no scenario returns 1.
            int result = Parser.Default.ParseArguments<InfoOptions, ExampleOptions, LocalOptions, RemoteOptions, ConfigFileOptions>(args)
              .MapResult(
                (InfoOptions opts) => InfoAndReturnExitCode(opts),
                (ExampleOptions opts) => ExamplesAndReturnExitCode(opts),
                (LocalOptions opts) => SelectUsecaseAndReturnExitCodeAsync(opts),
                (RemoteOptions opts) => SelectUsecaseAndReturnExitCodeAsync(opts),
                (ConfigFileOptions opts) => SelectUsecaseAndReturnExitCodeAsync(opts),
                errs => 1);
            // A result of 1 comes from the error branch or from a usecase name that matches no
            // scenario; it is the process's exit code.
            if (result == 1)
            {
                Console.WriteLine("Impossible to read command line !!!");
                Environment.ExitCode = result;
                return;
            }

            // This stays null for the info and examples verbs, so those verbs end here without
            // running anything.
            if (selectedUsecase != null)
            {
                Console.WriteLine("Run example: " + selectedUsecase.getKnowledgeSpaceName());
                // Exceptions from the run are not caught here, so a failing scenario ends the
                // process with an unhandled exception instead of an exit code.
                await selectedUsecase.run();
                Console.WriteLine("example '" + selectedUsecase.getKnowledgeSpaceName() + "' successfully !!!");
            }
        }

        /// <summary>
        /// The member names must match the positional usecase argument exactly, case included,
        /// because Enum.Parse below is called without ignoreCase.
        /// </summary>
        private enum Usecase
        {
            welvirel_pribenia_crisis,
            aude_flooding,
            synchronized_terrorist_attack_albi
        }

        /// <summary>
        /// All three scenario verbs implement this so that createUsecase can read the scenario name
        /// whatever the connection mode is.
        /// </summary>
        public interface IOptions
        {
            [Value(0, MetaName = "input usecase",
            HelpText = "Input usecase to be processed.", Required = true)]
            string Usecase { get; set; }
        }

        [Verb("remote", false, HelpText = "Set rio dns server")]
        public class RemoteOptions : IOptions
        {
            public string Usecase { get; set; }
            [Option("dns", Required = true, HelpText = "Set rio dns addres.")]
            public string Adress { get; set; }
        }

        [Verb("local", false, HelpText = "Set rio dns server")]
        public class LocalOptions : IOptions
        {
            public string Usecase { get; set; }

            [Option("host", Required = true, HelpText = "Set rio ip addres.")]
            public string Host { get; set; }
            [Option("rioda-port", Required = true, HelpText = "Set rioda-port.")]
            public string RiodaPort { get; set; }
            [Option("riose-port", Required = true, HelpText = "Set riose-port.")]
            public string RiosePort { get; set; }
            [Option("rioxo-port", Required = true, HelpText = "Set rioxo-port.")]
            public string RioxoPort { get; set; }
            [Option("riota-port", Required = true, HelpText = "Set riota-port.")]
            public string RiotaPort { get; set; }
        }

        [Verb("configFile", false, HelpText = "Set config file")]
        public class ConfigFileOptions : IOptions
        {
            public string Usecase { get; set; }
            [Option('f', "configFile", Required = true, HelpText = "Set configFile.")]
            public string ConfigFile { get; set; }
        }

        [Verb("info", false, HelpText = "Get information about driver")]
        class InfoOptions
        {
        }

        [Verb("examples", false, HelpText = "Get examples about driver usage")]
        class ExampleOptions
        {
        }
        static int ExamplesAndReturnExitCode(ExampleOptions opts)
        {
            Console.WriteLine("driver-examples-cmd-test can be used like this: ");
            Console.WriteLine("\tdriver-examples-cmd-test.exe remote --dns \"https://r-iosuite-builds.example/\" welvirel_pribenia_crisis");
            Console.WriteLine("\tdriver-examples-cmd-test.exe local --host 127.0.0.1 --rioda-port 9102 --riose-port 9110 --rioxo-port 9126 --riota-port 9108 welvirel_pribenia_crisis");
            Console.WriteLine("\tdriver-examples-cmd-test.exe configFile --f \"./unified_config.properties\" welvirel_pribenia_crisis");

            usecasesList();
            return 0;
        }

        static int InfoAndReturnExitCode(InfoOptions opts)
        {
            // Each line creates a fresh RestDriver just to read one piece of static information.
            Console.WriteLine("Drivers version: " + new RestDriver(SystemUser.DEFAULT_ADMIN).getVersion());
            Console.WriteLine("Comptatible Unity version: " + new RestDriver(SystemUser.DEFAULT_ADMIN).getUnityVersion());
            Console.WriteLine("Creation date: " + new RestDriver(SystemUser.DEFAULT_ADMIN).getCreationDate());
            usecasesList();
            return 0;
        }

        static void usecasesList()
        {
            Console.WriteLine("List of available usecases: ");
            foreach (Usecase uc in Enum.GetValues(typeof(Usecase)))
            {
                Console.WriteLine("\t" + uc.ToString("G"));
            }
        }

        /// <summary>
        /// Despite the name, this is synchronous. It only records the scenario, so that Main can
        /// await the run after parsing; a scenario that can't be made from the options returns 1.
        /// </summary>
        static int SelectUsecaseAndReturnExitCodeAsync(IOptions opts)
        {
            try
            {
                selectedUsecase = createUsecase(opts);
            }
            catch (Exception)
            {
                return 1;
            }
            return 0;
        }

        private static IUCExample createUsecase(IOptions opts)
        {
            // An unknown name throws ArgumentException here, before the switch is reached. A
            // numeric string that Enum.Parse accepts but that matches no member falls through to
            // the exception below. The caller reports both as a bad command line.
            object o = Enum.Parse(typeof(Usecase), opts.Usecase);
            if (o is Usecase)
            {
                switch ((Usecase)o)
                {
                    case Usecase.welvirel_pribenia_crisis:
                        return new WELVIREL_PRIBENIA_Crisis_Example(opts);
                    case Usecase.aude_flooding:
                        return new Aude_Flooding_Example(opts);
                    case Usecase.synchronized_terrorist_attack_albi:
                        return new Terrorist_Attack_Example(opts);
                }
            }
            throw new Exception("Usecase not implemented: " + opts.Usecase);
        }
    }

}
