/*
 * Generates configuration for virtual XPs and for the WinController hosts that run them, then
 * copies the files to each workstation with xcopy; with /Config it instead opens a data adapter's
 * configuration window. In normal mode, Main reads the virtual XProcessor rows.
 * MakeProcessorConfigurations writes a vxpconfiguration.json into each XP's local XPnn folder and
 * copies that folder to the PC named in RunsAtPCName. MakeWinControllerSetup groups the same rows
 * by PC, writes one WinController settings JSON per PC and copies it too. Folder locations come
 * from the registry and a PATHS.ini file, resolved once in static field initializers that the path
 * format strings depend on.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Reflection;
using DataAdapter.Common;
using IniParser;
using Libs.PraxisLogger;
using ZalleLor.DotNet.XPSetup;
using Microsoft.Win32;
using Newtonsoft.Json;
using WinController.Common;
using WinController.Common.Controllers;
using MGAddress = ZalleLor.Global.MGAddress;
using WinController.Common.Adapters;
using System.Xml.Linq;
using ZalleLor.DotNet.XPSetupLoader.Models;

namespace ZalleLor.DotNet.XPSetupLoader
{
    class Program
    {
        private static readonly IPraxisLogger log =  PraxisLogger.Instance;

        /// <summary>
        /// Static initializers run in textual order, so MG_ES_FOLDER and SETUP_FOLDER must stay
        /// above PLUGIN_FOLDER and the format strings built from them; moving them below would
        /// build those paths from null values.
        /// </summary>
        static string MG_ES_FOLDER = FindSystemFolder();
        static string SETUP_FOLDER = FindSetupFolder();
        static string PLUGIN_FOLDER = FindPluginsFolder();
        static string WINC_SETTING_FILE_NAME = WinControllerSetting.DefaultFileName;

        static string DATA_ADAPTER_FILE_NAME_FROM_PLUGIN_FOLDER = "\\data-adapters\\data-adapters.xml";
        
        /// <summary>
        /// {0} is a PC name; the path reaches that machine's d$ administrative share.
        /// </summary>
        static string REMOTE_SETUP_FOLDER = @"\\{0}\d$\Software\System\Setup\";

        /// <summary>
        /// {0:00} pads the XP number to two digits: XP 5 gives ...\XP\XP05\vxpconfiguration.json
        /// here and ...\XP\XP05\PAL1131_XP05.dcp in DCP_FILE_FORMAT.
        /// </summary>
        static string VXP_CONFIG_FILE_FORMAT = SETUP_FOLDER + "\\XP\\XP{0:00}\\vxpconfiguration.json";
        static string DCP_FILE_FORMAT = SETUP_FOLDER + "\\XP\\XP{0:00}\\PAL1131_XP{0:00}.dcp";
        /// <summary>
        /// {0} is the PC name, so each WinController host gets its own file in Sysconfig, e.g. WS1_
        /// followed by the default settings file name.
        /// </summary>
        static string WINC_CONFIG_FILE_FORMAT = SETUP_FOLDER + "\\Sysconfig\\{0}_" + WINC_SETTING_FILE_NAME;

        /// <summary>
        /// Takes two arguments: {0} is the PC name used by REMOTE_SETUP_FOLDER and {1} is the
        /// two-digit XP number, e.g. PC WS1 and XP 7 give a folder under
        /// \\WS1\d$\Software\System\Setup ending in XP\XP07\.
        /// </summary>
        static string VXP_REMOTE_CONFIG_FOLDER = REMOTE_SETUP_FOLDER + "\\XP\\XP{1:00}\\";
        static string VXP_LOCAL_CONFIG_FOLDER = SETUP_FOLDER + "\\XP\\XP{0:00}\\";
        
        private const string XP_ARGUMENT = "/XP";
        private const string CONFIG_ARGUMENT = "/Config";

        static void Main(string[] args)
        {
            // Config mode expects exactly "/Config <xp> <dll>"; only the first run of digits in
            // the XP argument is parsed, so "XP07" gives 7.
            if (args.Length == 3 && args[0] == CONFIG_ARGUMENT)
            {
                // Parse args..
                int xp = int.Parse(Regex.Match(args[1], @"\d+").Value);
                string dll = args[2];

                // Sanety checks
                if (!File.Exists(dll))
                {
                    log.Error($"Error opnening config file for dll: {dll} does not exist on disk!");
                    return;
                }

                // Config mode hands this XP's DCP path to the adapter and returns without querying
                // the database or writing any configuration.
                string dcpFile = string.Format(DCP_FILE_FORMAT, xp);

                LoadIConfigInterfaceFromDll(dll, xp, dcpFile);

                return;
            }

            // Query db
            var allConfigs = SetupLoader.LOADALLENTRIES<XProcessorDbConfig>("XProcessor").Where(c => c.VirtualXP);

            int singleXP;
            // With "/XP <n>", only that XP's vxpconfiguration is regenerated. The WinController
            // setup below is still built from all virtual XPs, so each PC's controller list stays
            // complete. Any other set of arguments regenerates every virtual XP.
            if (args.Length == 2 && args[0] == XP_ARGUMENT && int.TryParse(args[1], out singleXP))
            {
                // Geniue the requested config
                var config = allConfigs.Where(c => c.XProcessorNumber == singleXP).FirstOrDefault();
                // An unknown XP number stops the run before any file is written.
                if (config == null)
                {
                    log.ErrorFormat("No VXP entry was found for XP number: {0} in config.mdb", singleXP);
                    return;
                }

                MakeProcessorConfigurations(new List<XProcessorDbConfig>() { config });
            }
            else
            {
                MakeProcessorConfigurations(allConfigs);
            }

            // Make winc configurations
            MakeWinControllerSetup(allConfigs);
        }

        /// <summary>
        /// Builds one WinController settings file per distinct RunsAtPCName. Each file holds a VXP
        /// controller entry for every XP on that PC and one data adapter entry per distinct
        /// protocol name those XPs list; it is saved locally and then copied to the PC.
        /// </summary>
        private static void MakeWinControllerSetup(IEnumerable<XProcessorDbConfig> configs)
        {
            // Gather all the pc names
            var distinctPCNames = configs.Select(c => c.RunsAtPCName).Distinct();

            // Gather all the availeble data adapters
            var dataAdaptersSettings = XElement.Load(PLUGIN_FOLDER + DATA_ADAPTER_FILE_NAME_FROM_PLUGIN_FOLDER).Elements("data-adapter")
                .Select(p => new DataAdapterConfig
                {
                    Name = p.Attribute("name").Value,
                    HasConfig = bool.Parse(p.Attribute("hasConfig").Value),
                    Path = p.Attribute("path").Value,
                    Version = p.Attribute("version").Value,
                    ClassName = p.Attribute("className").Value
                })
                .ToList();

            // The adapter catalog above is read once from plugins\data-adapters\data-adapters.xml.
            // Every data-adapter element needs name, hasConfig, path, version and className
            // attributes, and hasConfig must be parseable by bool.Parse; otherwise loading throws
            // before any PC is processed.
            foreach (var wincontroller in distinctPCNames)
            {
                var configsForWinController = configs.Where(x => x.RunsAtPCName == wincontroller);

                // Create setup
                var setup = new WinControllerSetting
                {
                    MaxControllers = 256,
                    PortableConfig = true,
                    HttpEnabled = false,
                    BaseHttpAddress = "http://localhost:8000/CPDev/WinController",
                    BaseTcpAddress = "net.tcp://localhost:8092/CPDev/WinController",
                    Adapters = new List<AdapterSettings>(),
                    Controllers = new List<ControllerSettings>(),
                    DataAdapters = new List<AdapterSettings>(),
                    ExternalControllers = new List<ExternalControllerSettings>(),
                    RPCIpAddress = "127.0.0.1",
                    RPCPort = 8080
                };

                // Collect the data adapters needed by the controllers
                List<string> collectedAdapters = new List<string>();

                foreach (var clientConfig in configsForWinController)
                {
                    int xpNr = clientConfig.XProcessorNumber;
                    // A copy XP (CopyOfNr non-zero) runs the original's program: XP 12 with
                    // CopyOfNr 3 gets ControllerName VXP12 but DCPFilePath
                    // ...\XP\XP03\PAL1131_XP03.dcp.
                    var cs = new ControllerSettings()
                    {
                        ControllerName = string.Format("VXP{0:00}", xpNr),
                        ControllerType = ControllerTypes.VXP,
                        NativeLibraries = new List<string>(),
                        Stopped = false,
                        DCPFilePath = clientConfig.CopyOfNr == 0 ? string.Format(DCP_FILE_FORMAT, xpNr) : string.Format(DCP_FILE_FORMAT, clientConfig.CopyOfNr)
                    };

                    // Add the needed dataadapters
                    var protocolList = clientConfig.ProtocolList?.Split(',').Where(s => !string.IsNullOrEmpty(s)).ToList();
                    // ProtocolList is comma separated and empty items are dropped, so "A,,B"
                    // yields A and B; a null or empty list adds no adapters.
                    if (protocolList != null && protocolList.Count > 0)
                        collectedAdapters.AddRange(protocolList);

                    setup.Controllers.Add(cs);
                }

                // Distinct the adapters
                collectedAdapters = collectedAdapters.Distinct().ToList();
                foreach (var plugin in collectedAdapters)
                {
                    // First throws InvalidOperationException when a protocol name has no catalog
                    // entry, and a missing DLL throws FileNotFoundException. Either one ends the
                    // run, leaving this PC's settings file unwritten and any later PCs
                    // unprocessed.
                    var dataAdapter = dataAdaptersSettings.Where(a => a.Name == plugin).First();
                    
                    // The catalog path is combined with the plugins folder; a rooted catalog path
                    // replaces that folder entirely.
                    string path = Path.Combine(PLUGIN_FOLDER, dataAdapter.Path);

                    if (!File.Exists(path))
                        throw new FileNotFoundException("The given data adapter cannot be found: " + path);

                    setup.DataAdapters.Add(new AdapterSettings()
                    {
                        DllPath = path,
                        ClassName = dataAdapter.ClassName,
                        AdapterName = dataAdapter.Name,
                        ConfigurationString = "",
                        AcquireInputsInterval = 0,
                        SynchronizeOutputsInterval = 0,
                        Active = true
                    });
                }

                // Save the setup
                var json = JsonConvert.SerializeObject(setup);
                string winFilename = string.Format(WINC_CONFIG_FILE_FORMAT, wincontroller);
                File.WriteAllText(winFilename, json);

                // The file is written to the local Sysconfig folder first, then copied to the same
                // Sysconfig path on the PC's d$ share.
                TryCopyFileToWorkstation(winFilename, "\\\\" + wincontroller + @"\d$\Software\System\Setup\Sysconfig");
            }
        }

        /// <summary>
        /// For each XP, builds a VxpConfiguration from a SetupLoader bound to that XP number,
        /// writes it as indented JSON into the local XPnn folder and copies that folder's files to
        /// the XP's PC.
        /// </summary>
        private static void MakeProcessorConfigurations(IEnumerable<XProcessorDbConfig> configs)
        {
            foreach (var conf in configs)
            {
                // Create vxp setting file
                int xp = conf.XProcessorNumber;

                Console.WriteLine($"Creating vxpconfiguration for XP{xp :00}");
                
                var loader = new SetupLoader(xp);

                // Rx and Tx split one item list by destination: items with XProcessorNrTo equal to
                // this XP are received, and all others are transmitted. Both memory lists start
                // empty.
                var vxpSetup = new VxpConfiguration
                {
                    Address = (MGAddress)xp,
                    XProcessor = loader.GetXProcessor(),
                    Channels = loader.GetChannels(),
                    Boards = loader.GetBoards(),
                    IoServer = (MGAddress)253,
                    PAL1131Symbols = loader.GetSymbolAlias(),
                    Pal1131Bindings = loader.Get1131Bindings(),
                    RxItems = loader.GetRxpItems().Where(r => r.XProcessorNrTo == xp),
                    TxItems = loader.GetRxpItems().Where(r => r.XProcessorNrTo != xp),
                    RxMemItems = new List<IEC1131MemListItem>(),
                    TxMemItems = new List<IEC1131MemListItem>(),
                    SetupChannelPools = loader.GetSetupChannelPools(),
                    MulticastTXPriority = loader.GetMulticastGeneral()
                };

                // Save 
                string filename = string.Format(VXP_CONFIG_FILE_FORMAT, xp);
                var json = JsonConvert.SerializeObject(vxpSetup, Newtonsoft.Json.Formatting.Indented);
                File.WriteAllText(filename, json);

                // Copy files to remote
                List<string> filesToCopy = Directory.GetFiles(string.Format(VXP_LOCAL_CONFIG_FOLDER, xp)).ToList();
                // Every file in the local XPnn folder is copied, including the JSON just written,
                // so the write must come before the copy.
                foreach (var file in filesToCopy)
                {
                    TryCopyFileToWorkstation(file, string.Format(VXP_REMOTE_CONFIG_FOLDER, conf.RunsAtPCName, xp));
                }

                // Copy only 1131 files if the XP is run as a copy
                if (conf.CopyOfNr != 0)
                {
                    // A copy XP's controller loads the original's DCP (see
                    // MakeWinControllerSetup). Files whose path contains "1131" are therefore
                    // copied from the original's local folder into the original's XP folder on
                    // this PC; CopyOfNr 3 copies into XP03. The test matches "1131" anywhere in
                    // the full path.
                    var originalFiles = Directory.GetFiles(string.Format(VXP_LOCAL_CONFIG_FOLDER, conf.CopyOfNr));

                    var toCopy = originalFiles.Where(s => s.Contains("1131"));
                    foreach (var file in toCopy)
                    {
                        TryCopyFileToWorkstation(file, string.Format(VXP_REMOTE_CONFIG_FOLDER, conf.RunsAtPCName, conf.CopyOfNr));
                    }
                }
                
            }
        }

        /// <summary>
        /// Loads the DLL, creates the first type in it that is assignable to
        /// IConfigurableDataAdapter and calls OpenConfigWindow with the XP number and DCP path.
        /// Failures in loading, reflection or the window are logged and rethrown.
        /// </summary>
        static void LoadIConfigInterfaceFromDll(string dll, int xp, string dcpFile)
        {
            try
            {
                Assembly precompiledAssembly = Assembly.LoadFrom(dll);
                Type toLoad = typeof(IConfigurableDataAdapter);
                Type iConfigType = precompiledAssembly.GetTypes().Where(t => toLoad.IsAssignableFrom(t)).FirstOrDefault();

                if (iConfigType == null)
                {
                    log.Error($"DLL: {dll} does not contain a type that implements IConfigurableDataAdapter!");
                    return;
                }

                // CreateInstance looks the type up by its full name and needs a public
                // parameterless constructor.
                object instance = precompiledAssembly.CreateInstance(iConfigType.ToString());

                ((IConfigurableDataAdapter)instance).OpenConfigWindow(xp, dcpFile);
            }
            catch (Exception e)
            {
                log.Error("Failed to load " + dll + ". \n Error: " + e.Message);
                log.Error(e);
                throw e;
            }
        }

        /// <summary>
        /// Runs xcopy hidden and waits for it to finish; /Y overwrites without prompting and /C
        /// continues past errors. The exit code is only printed, and the method returns true once
        /// xcopy exits.
        /// </summary>
        static bool TryCopyFileToWorkstation(string srcFilePath, string dstFolder)
        {
            Console.WriteLine("Copying from " + srcFilePath + " to " + dstFolder);

            Process process = new Process();
            process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            process.StartInfo.FileName = "xcopy";
            process.StartInfo.Arguments = QuoteArgument(srcFilePath) + " " + QuoteArgument(dstFolder) + " /Y /C";
            process.Start();
            process.WaitForExit();

            Console.WriteLine("XCOPY exit code: {0}", process.ExitCode);

            return true;
        }

        /// <summary>
        /// Quotes a path for the command line. Embedded quotes are removed and trailing backslashes
        /// are doubled so the closing quote is not read as escaped, e.g. C:\dir\ becomes
        /// "C:\dir\\". Null is treated as empty.
        /// </summary>
        static string QuoteArgument(string value)
        {
            string cleaned = (value ?? "").Replace("\"", "");
            int trailingBackslashes = cleaned.Length - cleaned.TrimEnd('\\').Length;
            return "\"" + cleaned + new string('\\', trailingBackslashes) + "\"";
        }

        static string FindSetupFolder()
        {
            return FindFolderForPathsFileKey(FindPathsFile(), "SETUP");
        }

        static string FindPluginsFolder()
        {
            return Path.Combine(MG_ES_FOLDER, "plugins");
        }

        /// <summary>
        /// Reads the key from the [PATH] section of the INI file, skipping invalid lines. Returns
        /// null when pathsFile is null or empty, and also on any read or parse error after printing
        /// its stack trace.
        /// </summary>
        static string FindFolderForPathsFileKey(string pathsFile, string key)
        {
            string path = null;
            var parser = new FileIniDataParser();
            if (!string.IsNullOrEmpty(pathsFile))
            {
                try
                {
                    var text = File.ReadAllText(pathsFile);
                    text.Split(Environment.NewLine.ToCharArray(), 2).Skip(1).First();
                    parser.Parser.Configuration.SkipInvalidLines = true;
                    path = parser.ReadFile(pathsFile)["PATH"][key];
                }
                catch (Exception es)
                {
                    Console.WriteLine(es.StackTrace);
                }
            }
            return path;
        }

        /// <summary>
        /// Registry.GetValue returns null when the key or value is absent; PLUGIN_FOLDER then
        /// passes null to Path.Combine, which throws during type initialization.
        /// </summary>
        private static string FindSystemFolder()
        {
            return (String)Registry.GetValue(@"HKEY_CURRENT_USER\Software\Praxis", "MEGA_ES-PathRoot", null);
        }
        
        /// <summary>
        /// Uses the Pathini_ES value if present, otherwise &lt;MEGA_ES-PathRoot&gt;\PATHS.ini. If
        /// the Praxis key itself is missing, GetValue returns null instead of that default.
        /// </summary>
        static string FindPathsFile()
        {
            var masterFolder = (String)Registry.GetValue(@"HKEY_CURRENT_USER\Software\Praxis", "MEGA_ES-PathRoot", null);
            return (String)Registry.GetValue(@"HKEY_CURRENT_USER\Software\Praxis", "Pathini_ES", masterFolder + @"\PATHS.ini");
        }

    }
}
