/*
 * Payloads of node add and remove events, each carrying the affected node.
 */
using fr_ixvitor_evremex_model;

namespace evremex_csharp_driver_rest_listeners_models
{
    public class addNodeEvent
    {
        public node node { get; set; }
    }

    public class removeNodeEvent
    {
        public node node { get; set; }
    }
}
