// Stand-in for the WinController runtime's shared types (WinController.Common): the settings of one
// WinController, as Setupmaker writes them, with only the members that Setupmaker sets.
using System.Collections.Generic;
using WinController.Common.Adapters;
using WinController.Common.Controllers;

namespace WinController.Common
{
    public class WinControllerSetting
    {
        public const string DefaultFileName = "WinControllerSettings.json";

        public int MaxControllers { get; set; }
        public bool PortableConfig { get; set; }
        public bool HttpEnabled { get; set; }
        public string BaseHttpAddress { get; set; }
        public string BaseTcpAddress { get; set; }
        public List<AdapterSettings> Adapters { get; set; }
        public List<ControllerSettings> Controllers { get; set; }
        public List<AdapterSettings> DataAdapters { get; set; }
        public List<ExternalControllerSettings> ExternalControllers { get; set; }
        public string RPCIpAddress { get; set; }
        public int RPCPort { get; set; }
    }
}
