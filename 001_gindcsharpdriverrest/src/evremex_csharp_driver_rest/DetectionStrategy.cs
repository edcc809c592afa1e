using fr_ixvitor_evremex_model;

namespace evremex_csharp_driver_rest
{
    /// <summary>
    /// A detection strategy: the detector the server runs, its description and inputs.
    /// </summary>
    public interface DetectionStrategy
    {
        string getName();

        string getDescription();

        property[] getData();

        string getClass();

        string getInputJavascriptFunctionToCall();

        string getOutputJavascriptFunctionToCall();
    }
}
