using gind_csharp_driver_rest_app;
using gind_csharp_model;
using Newtonsoft.Json.Linq;

namespace gind_csharp_driver_rest_listeners
{
    public abstract class WSockProcessCancelFunction : AppWSockUserFunction
    {

        public abstract void onCancel(fr_ixvitor_gind_model.cancel cancel);

        public WSockProcessCancelFunction() : base("cancelTask") { }

        public override void Run(fr_ixvitor_gind_websocket.message message)
        {
            // Same double-encoded getResult layout; the cancel object sits at event.cancel.
            fr_ixvitor_gind_model.cancel cancel = JSONMarshaller.unmarshall<fr_ixvitor_gind_model.cancel>(JObject.Parse(((JObject)JObject.Parse(JSONMarshaller.unmarshall<fr_ixvitor_gind_websocket.getResult>(JObject.Parse(message.content)["getResult"].ToString()).jsonResult)["event"]).ToString())["cancel"].ToString());
            onCancel(cancel);
        }
    }
}
