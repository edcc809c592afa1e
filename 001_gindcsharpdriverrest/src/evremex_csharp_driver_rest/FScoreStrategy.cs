/*
 * Supplies the fixed description of an F-Score deviation detection through the DetectionStrategy
 * members: a name, a description, a dotted class name and a script call for the output dialog. It
 * has no input data and no input script hook.
 */
using fr_ixvitor_evremex_model;
using evremex_csharp_driver_rest;

namespace evremex_csharp_driver_rest
{
    public class FScoreStrategy : DetectionStrategy
    {
        public string getName()
        {
            return "F-Score detection";
        }

        public string getDescription() {
            return "Calcul a simple deviation of models based on F-Score methodology";
        }

        public property[] getData()
        {
            // The result is null, not an empty array, so callers must check for null before
            // iterating.
            return null;
        }

        public string getClass()
        {
            return "fr.ixvitor.gind.monitoring.detection.FScoreDetection";
        }

        public string getInputJavascriptFunctionToCall()
        {
            return null;
        }

        public string getOutputJavascriptFunctionToCall()
        {
            return "this.createFScoreStrategyDetectionFormDialog(options)";
        }
    }
}
