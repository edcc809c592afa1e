/*
 * Looks up a sensor by name with a linear scan and returns the first match.
 */
namespace evremex_csharp_driver_rest
{
    public class RealSensorHelper
    {

        public static RealSensor findRealSensorByName(string name, RealSensor[] sensors)
        {
            if (sensors != null)
            {
                foreach (var item in sensors)
                {
                    // String == compares ordinally and is case-sensitive; a null array or no match
                    // ends in null.
                    if (item.getName() == name)
                    {
                        return item;
                    }
                }
            }
            return null;
        }

    }
}
