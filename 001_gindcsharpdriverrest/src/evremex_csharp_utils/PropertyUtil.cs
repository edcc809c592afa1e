using System;
using System.Collections.Generic;
using System.Linq;
using fr_ixvitor_evremex_model;
using Newtonsoft.Json.Linq;

namespace evremex_csharp_utils
{
    public class PropertyUtil
    {
        /// <summary>
        /// The first property with that name, or null when none or when properties is null.
        /// </summary>
        public static property findPropertyByName(string name, property[] properties, bool ignoreCase = false)
        {
            if (properties == null)
                return null;
            return properties.FirstOrDefault(p => string.Equals(p.name, name, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal));
        }

        /// <summary>
        /// One row per JSON object of the array, one property per field, its value as text.
        /// </summary>
        public static List<List<property>> convertJSONArrayToTable(JArray array)
        {
            return array.Select(row => ((JObject)row).Properties().Select(field => new property { name = field.Name, value = field.Value.ToString() }).ToList()).ToList();
        }
    }
}
