/*
 * Keeps one shared object holding dataset, workspace, gateway and schedule lists for the whole
 * process.
 */
using System.Collections.Generic;

namespace PowerAutomateFlowGenerator.Models
{
    public class SharedData
    {
        private static SharedData _instance;

        public static SharedData Instance
        {
            get
            {
                // The instance is created on the first read of Instance and reused after that; its
                // lists stay null until a caller assigns them.
                if (_instance == null)
                {
                    _instance = new SharedData();
                }
                return _instance;
            }
        }

        public List<Datasets> datasetlist { get; set; }
        public List<Workspace> WorkspaceList { get; set; }
        public List<Gateway> GatewayList { get; set; }
        public List<ScheduledDatasets> SchList { get; set; }
    }
}
