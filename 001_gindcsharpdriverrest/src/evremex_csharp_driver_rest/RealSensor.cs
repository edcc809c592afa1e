/*
 * Wraps a model node as a sensor and reads its name and protocol from the node's properties. It
 * pairs the node with a sensorModel that the constructor never leaves null, although
 * setSensorModel can replace it with any value.
 */
using fr_ixvitor_evremex_model;
using evremex_csharp_utils;
using System;

namespace evremex_csharp_driver_rest
{
    public class RealSensor
    {
        private node node;
        private sensorModel sensorModel;

        int numberOfEventsReceived = 0;

        public RealSensor(node node, sensorModel sensorModel = null)
        {
            this.node = node;
            this.sensorModel = sensorModel;

            // A missing model is replaced by a fresh empty one, so getSensorModel returns non-null
            // until setSensorModel stores null.
            if (this.sensorModel == null)
            {
                this.sensorModel = new sensorModel();
            }
        }

        public string getName()
        {
            return PropertyUtil.findPropertyByName("name", node.property, false).value;
        }

        public Protocol getProtocol()
        {
            // A missing protocol property or a null value yields UNDEFINED instead of a parse
            // error.
            if (PropertyUtil.findPropertyByName("protocol", node.property, true) != null && PropertyUtil.findPropertyByName("protocol", node.property, true).value != null)
            {
                // Spaces become underscores before the enum lookup, so a value "A B" maps to
                // member A_B; a value matching no member makes Enum.Parse throw ArgumentException.
                return (Protocol)Enum.Parse(typeof(Protocol), PropertyUtil.findPropertyByName("protocol", node.property, true).value.Replace(" ", "_"));
            }
            return Protocol.UNDEFINED;
        }

        public node getNode()
        {
            return node;
        }

        public sensorModel getSensorModel()
        {
            return sensorModel;
        }

        public void setSensorModel(sensorModel sensorModel)
        {
            this.sensorModel = sensorModel;
        }
    }
}
