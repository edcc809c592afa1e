/*
 * Data carriers for a process run: the sampled process, an endpoint address, and a header context
 * holding only the withoutThread flag.
 */
using fr_ixvitor_evremex_model;

namespace evremex_csharp_driver_rest
{
    public class RunProcessRequest
    {
        public sampledProcess sampledProcess
        {
            get;set;
        }

        public string endpointAddress
        {
            get; set;
        }

        public RequestHeaderContext requestHeaderContext
        {
            get;set;
        }
    }

    public class RequestHeaderContext {
        public bool withoutThread
        {
            get;set;
        }
    }
}
