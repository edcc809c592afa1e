/*
 * Handles asynchronous process responses pushed on a user channel: it unpacks the
 * sendASyncResponse payload and passes it to the subclass.
 */
using evremex_csharp_driver_rest_app;
using evremex_csharp_model;
using Newtonsoft.Json.Linq;

namespace evremex_csharp_driver_rest_listeners
{
    /// <summary>
    /// As an AppWSockUserFunction it can be given to AppUser.affectTaskBehaviours, and it then
    /// knows the user it acts for.
    /// </summary>
    public abstract class WSockProcessResponseFunction : AppWSockUserFunction
    {
        public WSockProcessResponseFunction() : base("sendASyncResponse") { }

        public override void Run(fr_ixvitor_evremex_websocket.message message)
        {
            // The response sits at event.sendASyncResponse in the double-encoded getResult.
            onReceiveProcessResponse(JSONMarshaller.unmarshall<fr_ixvitor_evremex_model.sendASyncResponse>(JObject.Parse(JSONMarshaller.unmarshall<fr_ixvitor_evremex_websocket.getResult>(JObject.Parse(message.content)["getResult"].ToString()).jsonResult)["event"][this.MethodNamePath].ToString()));
        }

        public abstract void onReceiveProcessResponse(fr_ixvitor_evremex_model.sendASyncResponse response);
    }
}
