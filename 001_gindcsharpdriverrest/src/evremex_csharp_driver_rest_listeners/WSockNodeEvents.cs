/*
 * Base handlers for node add and remove messages on a websocket channel. Each handler registers
 * under its event name, unpacks the node payload from the message and passes it to the subclass's
 * abstract callback.
 */
using evremex_csharp_driver_rest_listeners_models;
using evremex_csharp_model;
using evremex_csharp_utils_websocket;
using Newtonsoft.Json.Linq;

namespace evremex_csharp_driver_rest_listeners
{
    public abstract class WSockAddNodeEvent : WSockFunction
    {
        public WSockAddNodeEvent() : base("addNodeEvent") { }

        public override void Run(fr_ixvitor_evremex_websocket.message message)
        {
            // The getResult in content is unmarshalled, its jsonResult text is parsed again, and
            // event.addNodeEvent is taken; a missing key throws, and WSockChannel catches and
            // prints the exception.
            onAddNodeEvent(JSONMarshaller.unmarshall<addNodeEvent>(JObject.Parse(JSONMarshaller.unmarshall<fr_ixvitor_evremex_websocket.getResult>(JObject.Parse(message.content)["getResult"].ToString()).jsonResult)["event"][this.MethodNamePath].ToString()));
        }

        public abstract void onAddNodeEvent(addNodeEvent response);
    }

    public abstract class WSockRemoveNodeEvent : WSockFunction
    {
        public WSockRemoveNodeEvent() : base("removeNodeEvent") { }

        public override void Run(fr_ixvitor_evremex_websocket.message message)
        {
            onRemoveNodeEvent(JSONMarshaller.unmarshall<removeNodeEvent>(JObject.Parse(JSONMarshaller.unmarshall<fr_ixvitor_evremex_websocket.getResult>(JObject.Parse(message.content)["getResult"].ToString()).jsonResult)["event"][this.MethodNamePath].ToString()));
        }

        public abstract void onRemoveNodeEvent(removeNodeEvent response);
    }
}
