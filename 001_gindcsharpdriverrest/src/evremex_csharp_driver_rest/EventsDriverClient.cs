/*
 * Wraps the sensor-manager REST service for one user. findSensorsByProtocol reads confirmed
 * data-source nodes from the model store through modelsClient, then asks the sensor manager for
 * the sensor models in the user's collaboration and knowledge space, and pairs the two by node id.
 * startSensor and stopSensor post to the sensor manager and store the sensor model it returns on
 * the RealSensor. sendEventOnJSONConnector posts an event straight to the sensor's external URL.
 * stopSensor and sendEventOnJSONConnector read that stored model, so a sensor needs one, from a
 * match or from startSensor, before they are called.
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
using System.Xml;

namespace evremex_csharp_driver_rest
{
    public class EventsDriverClient : IEvents
    {
        private string address = null;
        private SystemUser user = null;
        /// <summary>
        /// Used only by findSensorsByProtocol to read nodes; every other request goes to address or
        /// to a sensor's own URL.
        /// </summary>
        private ModelsDriverClient modelsClient = null;

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Shared by every request of this instance; each method calls HTTPClientUtil.setHTTPHeader
        /// on it with user just before sending.
        /// </summary>
        private readonly HttpClient client = new HttpClient();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="address">base address the server (ex: http://localhost:8380)</param>
        public EventsDriverClient(string address, SystemUser user, ModelsDriverClient modelsClient)
        {
            // All three arguments are required; a null one throws before any field is set.
            if (address == null)
                throw new Exception("address cannot be null !!!");

            if (user == null)
                throw new Exception("user cannot be null !!!");

            if (modelsClient == null)
                throw new Exception("modelsClient cannot be null !!!");

            this.address = address;
            this.user = user;
            this.modelsClient = modelsClient;
        }

        /// <summary>
        /// Returns exactly one RealSensor per data-source node, in node order, whether or not the
        /// sensor manager knows a model for it. An empty node list still makes the sensor-manager
        /// request and yields an empty array.
        /// </summary>
        public async Task<RealSensor[]> findSensorsByProtocol(Protocol protocol)
        {
            string evremexNamespace = "http://fr.ixvitor.evremex/core-model";

            XmlQualifiedName[] types = new XmlQualifiedName[] { new XmlQualifiedName("Data_Source", evremexNamespace) };

            // The enum name is turned into the stored property text, for example
            // Protocol.JSON_Connector becomes "JSON Connector"; the same text is used in the URI
            // below.
            property[] properties = new property[] { new property() { name = "protocol", value = protocol.ToString().Replace("_", " ") } };
            // Only nodes with confirmed status and a matching protocol property are returned.
            node[]  dataSources = await this.modelsClient.getNodesByTypesAndOrProperties(types, properties, statusType.confirmed);

            RealSensor[] sensors = new RealSensor[dataSources.Length];

            int index = 0;


            
            HTTPClientUtil.setHTTPHeader(client, this.user);

            // The path ends with the protocol text, then the collaboration and knowledge-space
            // names of the user's current use-case context, each passed through
            // RegExpHelper.toRegexFriendlyName.
            string uri = this.address + "/sensorManager/findSensorByProtocol/"+ protocol.ToString().Replace("_", " ") + "/" + RegExpHelper.toRegexFriendlyName(user.getUsecaseContext().getCollaborationName()) + "/" + RegExpHelper.toRegexFriendlyName(user.getUsecaseContext().getKnowledgeSpaceName());
            HttpResponseMessage response = await client.GetAsync(uri);

            string responseStr = await response.Content.ReadAsStringAsync();
            // The body is read first so that a non-OK status throws with both the status and the
            // server's message.
            if (response.StatusCode != System.Net.HttpStatusCode.OK)
                throw new Exception(response.StatusCode.ToString() + ": " + responseStr);

            findSensorByProtocolResponse responseSensor = JSONMarshaller.unmarshall<findSensorByProtocolResponse>(responseStr);

            foreach (node dataSource in dataSources)
            {
                RealSensor realSensor = null;

                // The inner loop does not stop at a match, so if two models carry the same node
                // id, the later one is attached.
                if (responseSensor.sensorModel != null && responseSensor.sensorModel.Length != 0)
                    foreach (sensorModel sensorModelTmp in responseSensor.sensorModel)
                        if (dataSource.id == sensorModelTmp.node.id)
                            realSensor = new RealSensor(dataSource, sensorModelTmp);

                // A node with no model gets a RealSensor built from the node alone.
                if (realSensor == null)
                    realSensor = new RealSensor(dataSource);

                sensors[index] = realSensor;
                index++;
            }

            Logger.Debug("number of sensors found: " + sensors.Length);
            return sensors;
        }

        /// <summary>
        /// True only when the current use-case context has a project whose "mode" property is
        /// exactly "Simulate" (case-sensitive); no project or no such property gives false.
        /// </summary>
        public bool isSimulation()
        {
            if (user.getUsecaseContext().getProject() != null)
            {
                property mode = PropertyUtil.findPropertyByName("mode", user.getUsecaseContext().getProject().property);
                if (mode != null && mode.value == "Simulate")
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Starts sensors one at a time in array order. A false result does not stop the loop, and
        /// the method returns false if any sensor failed to start; an exception stops it at that
        /// sensor. An empty array returns true.
        /// </summary>
        public async Task<bool> startSensors(RealSensor[] sensors)
        {
            bool res = true;

            foreach (RealSensor sensor in sensors)
            {
                if (!await this.startSensor(sensor))
                    res = false;
            }


            return res;
        }

        public async Task<bool> stopSensors(RealSensor[] sensors)
        {
            bool res = true;

            foreach (RealSensor sensor in sensors)
            {
                if (!await this.stopSensor(sensor))
                    res = false;
            }

            return res;
        }


        /// <summary>
        /// Asks the sensor manager to create and start the sensor for its node. Returns true only
        /// when the returned model's status is started.
        /// </summary>
        public async Task<bool> startSensor(RealSensor sensor)
        {
            createSensor createSensor = new createSensor();
            createSensor.node = sensor.getNode();
            createSensor.startSensor = true;
            // Geolocation is cleared on the node object before marshalling, so the request carries
            // none.
            createSensor.node.geolocation = null;

            HTTPClientUtil.setHTTPHeader(client, this.user);

            StringContent queryString = new StringContent(JSONMarshaller.marshall(createSensor), Encoding.UTF8, "application/json");

            try
            {
                HttpResponseMessage response = await client.PostAsync(this.address + "/sensorManager/createSensor", queryString);
                string responseStr = await response.Content.ReadAsStringAsync();
                if (response.StatusCode != System.Net.HttpStatusCode.OK)
                    throw new Exception(response.StatusCode.ToString() + ": " + responseStr);

                createSensorResponse createResponse = JSONMarshaller.unmarshall<createSensorResponse>(responseStr);

                // The returned model replaces the sensor's model even when its status is not
                // started, so later calls see the server's state.
                sensor.setSensorModel(createResponse.sensorModel);

                if (sensor.getSensorModel().status == StatusType.started)
                    return true;
                else
                    return false;

            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex);
                // Errors are written to the console and thrown on to the caller.
                throw ex;
            }

        }

        /// <summary>
        /// A sensor whose model is not started returns false without any request. Otherwise the
        /// sensor manager is asked to stop it, and the method returns true only if the returned
        /// model says stopped.
        /// </summary>
        public async Task<bool> stopSensor(RealSensor sensor)
        {
            if (sensor.getSensorModel().status != StatusType.started)
                return false;
            else
            {
                stopSensor stopSensor = new stopSensor();
                // The running sensor is identified by the internal URL from its current model.
                stopSensor.url = sensor.getSensorModel().internalUrl;

                HTTPClientUtil.setHTTPHeader(client, this.user);

                StringContent queryString = new StringContent(JSONMarshaller.marshall(stopSensor), Encoding.UTF8, "application/json");

                try
                {
                    HttpResponseMessage response = await client.PostAsync(this.address + "/sensorManager/stopSensor", queryString);
                    string responseStr = await response.Content.ReadAsStringAsync();
                    if (response.StatusCode != System.Net.HttpStatusCode.OK)
                        throw new Exception(response.StatusCode.ToString() + ": " + responseStr);

                    stopSensorResponse stopResponse = JSONMarshaller.unmarshall<stopSensorResponse>(responseStr);

                    sensor.setSensorModel(stopResponse.sensorModel);

                    if (sensor.getSensorModel().status == StatusType.stopped)
                        return true;
                    else
                        return false;

                }
                catch (Exception ex)
                {
                    System.Console.WriteLine(ex);
                    throw ex;
                }


            }

        }



        /// <summary>
        /// Posts one event to a JSON connector sensor's external URL. At most one of bodyEvent,
        /// presenceEvent and smokeEvent may be given. With none, data is null and the type stays
        /// Body_sensor. Returns true on success; every failure throws, so it never returns false.
        /// </summary>
        public async Task<bool> sendEventOnJSONConnector(RealSensor sensor, fr_ixvitor_evremex_model.position1 position = null, dataBody bodyEvent = null, dataPresence presenceEvent = null, dataSmoke smokeEvent = null)
        {
            if(sensor.getProtocol() != Protocol.JSON_Connector)
            {
                throw new Exception("The sensor must be a JSON Connector");
            }

            SensorType type = SensorType.Body_sensor;
            object eventObject = null;
            JObject eventData = null;

            if(bodyEvent != null)
            {
                // The three checks run in order, so passing both a body and a smoke event throws
                // when the smoke event is reached.
                if (eventObject != null)
                    throw new Exception("Event must be defined once time");

                eventObject = bodyEvent;
                // The event is wrapped under a key named for its kind, for example a smoke event
                // gives {"smoke": {...}} with type Smoke_sensor.
                eventData = JObject.Parse("{ \"body\": " + JSONMarshaller.marshall<dataBody>((dataBody)eventObject) + "}");
                type = SensorType.Body_sensor;
            }

            if (presenceEvent != null)
            {
                if (eventObject != null)
                    throw new Exception("Event must be defined once time");

                eventObject = presenceEvent;
                eventData = JObject.Parse("{ \"presence\": " + JSONMarshaller.marshall<dataPresence>((dataPresence)eventObject) + "}");
                type = SensorType.Presence_sensor;
            }


            if (smokeEvent != null)
            {
                if (eventObject != null)
                    throw new Exception("Event must be defined once time");

                eventObject = smokeEvent;
                eventData = JObject.Parse("{ \"smoke\": " + JSONMarshaller.marshall<dataSmoke>((dataSmoke)eventObject) + "}");
                type = SensorType.Smoke_sensor;
            }

            // The envelope holds the local time, the sensor's node id, the chosen type and the
            // optional position; the wrapped event data is added after it as "data".
            JObject jsonevent = JObject.Parse(JSONMarshaller.marshall<sensorEvent>(new sensorEvent() {
                date = DateTime.Now,
                sensorId = sensor.getNode().id,
                sensorType = type,
                position = position
            }));
            jsonevent["data"] = eventData;

            // Without an external URL from the sensor manager there is nowhere to post. This check
            // comes after the envelope is built, so that building work is done even when it
            // throws.
            if (sensor.getSensorModel().externalUrl == null)
                throw new Exception("sensor.getAgentHandler().externalUrl is null !!! The project is not in real mode !!!");

            HTTPClientUtil.setHTTPHeader(client, this.user);

            StringContent queryString = new StringContent(jsonevent.ToString(), Encoding.UTF8, "application/json");

            string sensorUrl = sensor.getSensorModel().externalUrl;
            if (!sensorUrl.StartsWith("http://") && !sensorUrl.StartsWith("https://"))
                sensorUrl = "http://" + sensorUrl;

            try
            {
                HttpResponseMessage response = await client.PostAsync(sensorUrl, queryString);
                string responseStr = await response.Content.ReadAsStringAsync();
                if (response.StatusCode != System.Net.HttpStatusCode.OK)
                    throw new Exception(response.StatusCode.ToString() + ": " + responseStr);

                // The reply must be JSON: a non-JSON body makes JObject.Parse throw, and that
                // exception is printed and rethrown like any other.
                JObject resp = JObject.Parse(responseStr);

                return true;
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex);
                throw ex;
            }
        }
    }
}
