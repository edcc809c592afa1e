using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using evremex_csharp_driver_rest;
using evremex_csharp_utils;
using Xunit;

namespace tests
{
    /// <summary>
    /// Starts the platform stand-in in the test process on four free loopback ports.
    /// </summary>
    public class StandInFixture : IAsyncLifetime
    {
        /// <summary>
        /// Picked once at construction, in the order rioda, riose, rioxo, riota that LoadUsecase
        /// and ProgramTests rely on.
        /// </summary>
        public int[] Ports { get; } = Enumerable.Range(0, 4).Select(i => FreePort()).ToArray();
        private WebApplication standIn;

        /// <summary>
        /// Binding port 0 lets the operating system choose a free port. The listener is stopped
        /// after reading the port so that the caller can bind it.
        /// </summary>
        public static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public async Task InitializeAsync()
        {
            // Passing --urls makes Create skip its default ports. The four addresses are joined
            // with ';' so that one setting lists all of them.
            standIn = PlatformStandIn.Program.Create(new[] { "--urls", string.Join(";", Ports.Select(p => "http://127.0.0.1:" + p)) });
            await standIn.StartAsync();
        }

        public async Task DisposeAsync()
        {
            await standIn.StopAsync();
        }

        /// <summary>
        /// A driver on the stand-in with the use case loaded in a collaboration of the tests' own.
        /// </summary>
        public async Task<RestDriver> LoadUsecase(string name, SystemUser user)
        {
            RestDriver driver = RestDriver.createRestDriver("127.0.0.1", Ports[0], Ports[1], Ports[2], Ports[3], user);
            // The definition is looked up by its display name, such as "Aude Flooding", and loaded
            // into the collaboration "Tests".
            await driver.metaModelDriver.loadUsecase(await driver.metaModelDriver.findPredefinedUsecaseDefinitionByName(name), "Tests", true);
            return driver;
        }

        /// <summary>
        /// Runs the program as built, with a time limit; returns its exit code and what it printed.
        /// </summary>
        public static async Task<(int exitCode, string output)> RunProgram(params string[] args)
        {
            // Trimming the trailing separator makes Name the last folder. For example, for
            // …/bin/Debug/<target>/, Name is <target> and Parent.Name is Debug.
            DirectoryInfo build = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            DirectoryInfo root = build;
            // Walks up from the tests' build folder to the folder that holds the program's project
            // directory.
            while (!Directory.Exists(Path.Combine(root.FullName, "002_elvenex")))
                root = root.Parent;
            ProcessStartInfo start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
            // The program's dll is taken from the same configuration and target folders as the
            // tests' own build.
            start.ArgumentList.Add(Path.Combine(root.FullName, "002_elvenex", "bin", build.Parent.Name, build.Name, "driver-examples-cmd-test.dll"));
            foreach (string arg in args)
                start.ArgumentList.Add(arg);
            using (Process process = Process.Start(start))
            using (CancellationTokenSource limit = new CancellationTokenSource(TimeSpan.FromSeconds(120)))
            {
                // Both streams are read before waiting, so the child cannot stall on a full output
                // pipe while the test waits for it to exit.
                Task<string> output = process.StandardOutput.ReadToEndAsync();
                Task<string> errors = process.StandardError.ReadToEndAsync();
                try
                {
                    await process.WaitForExitAsync(limit.Token);
                }
                catch (OperationCanceledException)
                {
                    // Kill(true) also ends the child's own child processes before the timeout is
                    // reported with the arguments.
                    process.Kill(true);
                    throw new TimeoutException("the program did not end within 120 s: " + string.Join(" ", args));
                }
                // stdout comes first and stderr after it, so a Contains check finds text from
                // either stream.
                return (process.ExitCode, await output + await errors);
            }
        }
    }

    [CollectionDefinition("stand-in")]
    public class StandInCollection : ICollectionFixture<StandInFixture> { }
}
