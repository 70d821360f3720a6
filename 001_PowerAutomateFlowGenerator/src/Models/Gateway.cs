/*
 * Describes a gateway by id, name, contact, machine and status; GatewayID holds a list of ids
 * separate from the single GateID string.
 */
using System.Collections.Generic;

namespace PowerAutomateFlowGenerator.Models
{
    public class Gateway
    {
        public string GateID { get; set; }
        public string GatewayName { get; set; }
        public string GatewayContact { get; set; }
        public string GatewayMachine { get; set; }
        public string GatewayStatus { get; set; }
        public List<string> GatewayID { get; set; }

    }
}
