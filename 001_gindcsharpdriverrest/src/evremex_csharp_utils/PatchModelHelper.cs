/*
 * Turns already-parsed JSON objects into model nodes, edges, generic models and effective domains
 * by writing them back to text and reading that text through JSONMarshaller, so enum names and
 * "{namespace}local" types are read the same way as everywhere else.
 */
using fr_ixvitor_evremex_model;
using evremex_csharp_model;
using Newtonsoft.Json.Linq;

namespace evremex_csharp_utils
{
    public class PatchModelHelper
    {
        public static node convertAndPatchNode(JObject json)
        {
            return JSONMarshaller.unmarshall<node>(json.ToString());
        }

        public static edge convertAndPatchEdge(JObject json)
        {
            return JSONMarshaller.unmarshall<edge>(json.ToString());
        }

        public static genericModel convertAndPatchGenericModel(JObject json)
        {
            return JSONMarshaller.unmarshall<genericModel>(json.ToString());
        }
    }

    public class PatchMetaModelHelper
    {
        public static effectiveDomain convertAndPatchEffectiveDomain(JObject json)
        {
            return JSONMarshaller.unmarshall<effectiveDomain>(json.ToString());
        }
    }
}
