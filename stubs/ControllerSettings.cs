// Stand-in for the WinController runtime's shared types (WinController.Common): a controller of a WinController.
using System.Collections.Generic;

namespace WinController.Common.Controllers
{
    public enum ControllerTypes
    {
        VXP
    }

    public class ControllerSettings
    {
        public string ControllerName { get; set; }
        public ControllerTypes ControllerType { get; set; }
        public List<string> NativeLibraries { get; set; }
        public bool Stopped { get; set; }
        public string DCPFilePath { get; set; }
    }

    public class ExternalControllerSettings
    {
    }
}
