/*
 * Checks the errors the driver raises from its own argument and configuration checks, plus one
 * connection failure. Every client points at NO_SERVER, so a test passes only if the driver
 * refuses before any answer is needed, or reports the failed connection to its caller.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using fr_ixvitor_evremex_model;
using evremex_csharp_driver_rest;
using evremex_csharp_utils;
using Xunit;

namespace tests
{
    /// <summary>
    /// The driver's refusals that need no server; the address below has no server behind it.
    /// </summary>
    public class ErrorPathTests
    {
        /// <summary>
        /// This is loopback port 1, where the tests expect no listener.
        /// </summary>
        private const string NO_SERVER = "http://127.0.0.1:1";
        private readonly SystemUser user = new SystemUser("admin", "admin", "admin");

        private static RealSensor Sensor(string protocol)
        {
            return new RealSensor(new node { id = "sensor", property = new[] { new property { name = "name", value = "sensor" }, new property { name = "protocol", value = protocol } } });
        }

        [Fact]
        public void ConfigFileMissingAKeyIsRefused()
        {
            string config = Path.GetTempFileName();
            // The file gives the host and three of the four port keys; the missing r-iota key is
            // the one the message must name.
            File.WriteAllLines(config, new[] { "host = 127.0.0.1", "r-ioda...port = 9102", "r-iose...port = 9110", "r-ioxo...port = 9126" });
            // Throws<Exception> requires exactly Exception, not a subclass; the same holds for the
            // ThrowsAsync checks below.
            Exception refused = Assert.Throws<Exception>(() => RestDriver.createRestDriverFromConfigFile(config, user));
            Assert.Equal("Impossible to find this property in config file: r-iota...port", refused.Message);
        }

        [Fact]
        public async Task JSONConnectorTakesOneEventKindFromAJSONConnectorSensor()
        {
            EventsDriverClient events = new EventsDriverClient(NO_SERVER, user, new ModelsDriverClient(NO_SERVER, user));
            // A sensor whose protocol is JSON Connector, but given two kinds of data (a body and a
            // smoke value), is refused for defining its event more than once.
            Exception twoKinds = await Assert.ThrowsAsync<Exception>(() => events.sendEventOnJSONConnector(Sensor("JSON Connector"), null, new dataBody(), null, new dataSmoke { value = true }));
            Assert.Equal("Event must be defined once time", twoKinds.Message);
            // With a single kind of data but another protocol, the sensor is refused on its
            // protocol instead.
            Exception otherProtocol = await Assert.ThrowsAsync<Exception>(() => events.sendEventOnJSONConnector(Sensor("UNDEFINED"), null, null, null, new dataSmoke()));
            Assert.Equal("The sensor must be a JSON Connector", otherProtocol.Message);
        }

        [Fact]
        public async Task DetectionNeedsAStrategy()
        {
            Exception refused = await Assert.ThrowsAsync<Exception>(() => new DetectDriverClient(NO_SERVER, user).detect(null, "instance"));
            Assert.Equal("None strategy defined", refused.Message);
        }

        [Fact]
        public async Task PushWithNoServerFailsToItsCaller()
        {
            user.addUsecaseContext(new UsecaseContext("Aude Flooding", "Tests", NO_SERVER, null, new effectiveDomain { name = "flooding" }));
            // With a use-case context added, the push attempts a connection, and the failure
            // reaches the caller as HttpRequestException.
            await Assert.ThrowsAsync<HttpRequestException>(() => new ModelsDriverClient(NO_SERVER, user).push(new genericModel()));
        }

        [Fact]
        public async Task StopSensorOfASensorNeverStartedSendsNothing()
        {
            EventsDriverClient events = new EventsDriverClient(NO_SERVER, user, new ModelsDriverClient(NO_SERVER, user));
            // Stopping a sensor that was never started returns false and needs no server.
            Assert.False(await events.stopSensor(Sensor("JSON Connector")));
        }
    }
}
