// Stand-in for the WinController runtime's shared types (DataAdapter.Common): a data adapter plugin
// whose configuration Setupmaker opens.
namespace DataAdapter.Common
{
    public interface IConfigurableDataAdapter
    {
        void OpenConfigWindow(int xpNr, string dcpFilePath);
    }
}
