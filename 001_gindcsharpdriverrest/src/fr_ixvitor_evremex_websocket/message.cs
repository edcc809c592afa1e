/*
 * A method name with its content string, and a getResult holding a JSON string.
 */
namespace fr_ixvitor_evremex_websocket
{
    public class message
    {
        public string method { get; set; }
        public string content { get; set; }
    }

    public class getResult
    {
        public string jsonResult { get; set; }
    }
}
