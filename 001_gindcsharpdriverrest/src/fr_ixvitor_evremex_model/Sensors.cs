/*
 * Sensor messages: create, stop and find-by-protocol requests and responses built around
 * sensorModel, which pairs a node with its started or stopped status and an internal and an
 * external URL. A sensorEvent carries a date, a sensor id, a SensorType and a position whose Item
 * is a latitude and longitude point. dataBody and dataPresence have no members, and dataSmoke
 * holds one bool.
 */
using System;

namespace fr_ixvitor_evremex_model
{
    /// <summary>
    /// UNDEFINED is 0, the value of a Protocol that is never set.
    /// </summary>
    public enum Protocol { UNDEFINED, JSON_Connector }

    /// <summary>
    /// stopped first, so that the empty model of a sensor never started reads as not started.
    /// </summary>
    public enum StatusType { stopped, started }

    public enum SensorType { Body_sensor, Presence_sensor, Smoke_sensor }

    public class sensorModel
    {
        public node node { get; set; }
        public StatusType status { get; set; }
        public string internalUrl { get; set; }
        public string externalUrl { get; set; }
    }

    public class findSensorByProtocolResponse
    {
        public sensorModel[] sensorModel { get; set; }
    }

    public class createSensor
    {
        public node node { get; set; }
        public bool startSensor { get; set; }
    }

    public class createSensorResponse
    {
        public sensorModel sensorModel { get; set; }
    }

    public class stopSensor
    {
        public string url { get; set; }
    }

    public class stopSensorResponse
    {
        public sensorModel sensorModel { get; set; }
    }

    public class dataBody { }

    public class dataPresence { }

    public class dataSmoke
    {
        public bool value { get; set; }
    }

    public class position1
    {
        public point Item { get; set; }
    }

    public class point
    {
        public float latitude { get; set; }
        public float longitude { get; set; }
    }

    public class sensorEvent
    {
        public DateTime date { get; set; }
        public string sensorId { get; set; }
        public SensorType sensorType { get; set; }
        public position1 position { get; set; }
    }
}
