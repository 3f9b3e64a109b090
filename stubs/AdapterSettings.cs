// Stand-in for the WinController runtime's shared types (WinController.Common): an adapter that a WinController loads.
namespace WinController.Common.Adapters
{
    public class AdapterSettings
    {
        public string DllPath { get; set; }
        public string ClassName { get; set; }
        public string AdapterName { get; set; }
        public string ConfigurationString { get; set; }
        public int AcquireInputsInterval { get; set; }
        public int SynchronizeOutputsInterval { get; set; }
        public bool Active { get; set; }
    }
}
