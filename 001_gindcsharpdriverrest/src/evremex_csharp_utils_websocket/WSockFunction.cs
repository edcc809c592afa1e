namespace evremex_csharp_utils_websocket
{
    /// <summary>
    /// Called by a websocket channel for each message whose method is MethodNamePath.
    /// </summary>
    public abstract class WSockFunction
    {
        public string MethodNamePath { get; }

        public WSockFunction(string methodNamePath)
        {
            this.MethodNamePath = methodNamePath;
        }

        public abstract void Run(fr_ixvitor_evremex_websocket.message message);
    }
}
