/*
 * Turns an ordered list of objective nodes into the inputs of a satisfaction-based process
 * deduction. It also describes the generator instance, giving its name, class name and favorite
 * domain.
 */
using fr_ixvitor_evremex_model;
using evremex_csharp_driver_rest;
using evremex_csharp_model;
using evremex_csharp_utils;
using Newtonsoft.Json.Linq;

namespace evremex_csharp_driver_rest
{
    public class SatisfactionStrategy : ProcessStrategy
    {
        public node[] objectives_order { get; }

        public SatisfactionStrategy(node[] objectives_order)
        {
            this.objectives_order = objectives_order;
        }

        public string getName()
        {
            return "Satisfaction Strategy Process Deduction";
        }

        public processGeneratorInstance getProcessGeneratorInstance()
        {
            return new processGeneratorInstance { name = this.getName(), @class = "fr.ixvitor.gind.workflow.deduction.SimpleSatisfactionStrategyDeduction", favorite_domains = "collaborative" };
        }

        /// <summary>
        /// Returns exactly three properties: the objective order map, the planning solver
        /// "Default", and a potentialities setting with an empty potentiality list. A null
        /// objectives_order makes the foreach throw.
        /// </summary>
        public property[] getSpecificInputs()
        {
            property[] props = new property[3];
            JArray jarray = new JArray();
            foreach (var item in objectives_order)
            {
                // Each objective is reduced to its id, its type and its name property alone, so
                // other properties never reach the request.
                node n = new node()
                {
                    id = item.id,
                    type = item.type,
                    property = new property[]            {
                                                    new property() { name = "name", value = PropertyUtil.findPropertyByName("name",item.property,true).value}
                                                    }
                };
                jarray.Add(JObject.Parse(JSONMarshaller.marshall(n)));
            }
            JObject jo = new JObject();
            // All objectives go under the single key "0" in their list order; two objectives A and
            // B give {"0":[A', B']}, where A' and B' are the reduced nodes.
            jo.Add("0",jarray);
            property objectiveOrderMap = new property() { name = "objectivesOrderMap", value = jo.ToString()};
            props[0] = objectiveOrderMap;
            props[1] = new property() { name = "selectedPlanningSolver", value = "Default"};
            props[2] = new property() { name = "potentialitiesManagement", value = "{\"simplePotentialitiesManagement\":{\"potentiality\":[]}}" };
            return props;
        }
    }
}
