/*
 * Holds one row of the XProcessor table, filled property by property by a reflective table loader.
 * Properties for columns whose names begin with digits carry ColumnName attributes, because C#
 * identifiers cannot start with a digit. Program reads VirtualXP, XProcessorNumber, RunsAtPCName,
 * CopyOfNr and ProtocolList.
 */
using ZalleLor.DotNet.XPSetup;

namespace ZalleLor.DotNet.XPSetupLoader
{
    class XProcessorDbConfig
    {
        public int Number { get; set; }
        public int LinkNumber { set; get; }
        public int XProcessorNumber { set; get; }
        public string Comment { set; get; }
        public int Type { set; get; }
        public int SubType { set; get; }
        public int NumberOfBoards { set; get; }
        public int TypeProtocol { set; get; }
        public bool Disable { set; get; }
        public bool UseOrderPrinter { set; get; }
        public int ComPort { set; get; }
        /// <summary>
        /// Comma-separated data adapter names, matched against the name attribute in
        /// data-adapters.xml; empty items are ignored.
        /// </summary>
        public string ProtocolList { set; get; }
        public bool MasterClockUpdate { set; get; }
        public bool UseLocalTime { set; get; }
        public string IPAddress { set; get; }
        public int Port { set; get; }
        [ColumnName("1131_CycleTime")]
        public int L1131_CycleTime { set; get; }
        /// <summary>
        /// 0 means a standalone XP; otherwise this is the number of the XP whose DCP and 1131 files
        /// this one runs.
        /// </summary>
        public int CopyOfNr { set; get; }
        public string MapName { set; get; }
        public int StatusTextNr { set; get; }
        public string SC_1131_DT { set; get; }
        [ColumnName("1131_UseLocalNr")]
        public bool L1131_UseLocalNr { set; get; }
        public string XPName { set; get; }
        public string CreateAutoTag { set; get; }
        /// <summary>
        /// Program processes only rows with this set.
        /// </summary>
        public bool VirtualXP { set; get; }
        public bool UseRange { set; get; }
        public int RangeFrom { set; get; }
        public int RangeTo { set; get; }
        public int MGNumber { set; get; }
        public bool UseMiniGuard { set; get; }
        public bool AutoDisplayDeviation { set; get; }
        [ColumnName("1131_Lock")]
        public bool L1131_Lock { set; get; }
        public int RetainIntervalTime { set; get; }
        public string LabelText1 { set; get; }
        public string LabelText1_Alt { set; get; }
        public string LabelText2 { set; get; }
        public string LabelText2_Alt { set; get; }
        public string LabelText3 { set; get; }
        public string LabelText3_Alt { set; get; }
        public string LabelText4 { set; get; }
        public string LabelText4_Alt { set; get; }
        [ColumnName("1131_CodeSize")]
        public int L1131CodeSize { set; get; }
        [ColumnName("1131_RAMSIze")]
        public int L1131_RAMSIze { set; get; }
        public int BackupProc { set; get; }
        public bool VLANMode { set; get; }
        public bool Use1131IOSList { set; get; }
        public bool Use1131IOModuleList { set; get; }
        public bool DisableReceiveRetainsXP { set; get; }
        public bool DisableXP { set; get; }
        /// <summary>
        /// Host name used both in the local WinController file name and in the \\name\d$
        /// destination path.
        /// </summary>
        public string RunsAtPCName { set; get; }
    }
}
