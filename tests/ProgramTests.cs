using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace tests
{
    /// <summary>
    /// The program's verbs, run as built.
    /// </summary>
    [Collection("stand-in")]
    public class ProgramTests
    {
        /// <summary>
        /// Used only for its ports, which the verbs that reach the platform must be given.
        /// </summary>
        private readonly StandInFixture standIn;

        public ProgramTests(StandInFixture standIn)
        {
            this.standIn = standIn;
        }

        [Fact]
        public async Task InfoPrintsVersionDateAndUsecases()
        {
            (int exitCode, string output) = await StandInFixture.RunProgram("info");
            Assert.Equal(0, exitCode);
            Assert.Contains("Drivers version: 1.0.0", output);
            Assert.Contains("Comptatible Unity version: NOT DEFINED", output);
            Assert.Contains("Creation date: 2026-12-14", output);
            // Use-case names are printed one per line, tab-indented, in lower-case underscore
            // form.
            Assert.Contains("\tsynchronized_terrorist_attack_albi", output);
        }

        [Fact]
        public async Task ExamplesPrintsUsageAndUsecases()
        {
            (int exitCode, string output) = await StandInFixture.RunProgram("examples");
            Assert.Equal(0, exitCode);
            Assert.Contains("driver-examples-cmd-test can be used like this: ", output);
            Assert.Contains("\taude_flooding", output);
        }

        [Fact]
        public async Task BadCommandLineIsRefused()
        {
            (int exitCode, string output) = await StandInFixture.RunProgram("local", "--host", "127.0.0.1", "welvirel_pribenia_crisis");
            Assert.Equal(1, exitCode);
            Assert.Contains("Impossible to read command line !!!", output);
            Assert.DoesNotContain("Run example", output);

            // A usecase name in another case matches no scenario.
            (exitCode, output) = await StandInFixture.RunProgram("remote", "--dns", "http://127.0.0.1:" + standIn.Ports[0], "Aude_Flooding");
            Assert.Equal(1, exitCode);
            Assert.Contains("Impossible to read command line !!!", output);
        }

        [Fact]
        public async Task WelvirelRunsToItsLastStepThroughLocal()
        {
            (int exitCode, string output) = await StandInFixture.RunProgram("local", "--host", "127.0.0.1", "--rioda-port", "" + standIn.Ports[0], "--riose-port", "" + standIn.Ports[1], "--rioxo-port", "" + standIn.Ports[2], "--riota-port", "" + standIn.Ports[3], "welvirel_pribenia_crisis");
            Assert.Equal(0, exitCode);
            Assert.Contains("process response received !!!", output);
            Assert.Contains("WELVIREL PRIBENIA CRISIS FINISHED !!!", output);
            Assert.Contains("example 'WELVIREL PRIBENIA Crisis' successfully !!!", output);
        }

        [Fact]
        public async Task AudeIsCancelledOnDivergenceThroughConfigFile()
        {
            string config = Path.GetTempFileName();
            // The same keys as the incomplete file in ErrorPathTests, but with all four ports
            // present.
            File.WriteAllLines(config, new[] { "host = 127.0.0.1", "r-ioda...port = " + standIn.Ports[0], "r-iose...port = " + standIn.Ports[1], "r-ioxo...port = " + standIn.Ports[2], "r-iota...port = " + standIn.Ports[3] });
            (int exitCode, string output) = await StandInFixture.RunProgram("configFile", "-f", config, "aude_flooding");
            Assert.Equal(0, exitCode);
            Assert.Contains("detection achieved !!!", output);
            Assert.Contains("divergenceIndice = 0.6666667", output);
            Assert.Contains("process cancel received !!!", output);
            Assert.Contains("example 'Aude Flooding' successfully !!!", output);
        }

        [Fact]
        public async Task TerroristAttackIsCancelledOnDivergenceThroughRemote()
        {
            (int exitCode, string output) = await StandInFixture.RunProgram("remote", "--dns", "http://127.0.0.1:" + standIn.Ports[0], "synchronized_terrorist_attack_albi");
            Assert.Equal(0, exitCode);
            Assert.Contains("divergenceIndice = 0.5", output);
            Assert.Contains("process cancel received !!!", output);
            Assert.Contains("example 'Synchronized terrorist attack Albi' successfully !!!", output);
        }
    }
}
