using System.Collections.Generic;
using ZalleLor.Global;

namespace ZalleLor.DotNet.XPSetup
{
    // The setup of one virtual XP, saved as its vxpconfiguration.json
    public class VxpConfiguration
    {
        /// <summary>
        /// Equals the XP's number; XP05's configuration gives Address 5 in the tests.
        /// </summary>
        public MGAddress Address { get; set; }
        public XProcessorSetting XProcessor { get; set; }
        public IEnumerable<ChannelSetting> Channels { get; set; }
        public IEnumerable<BoardSetting> Boards { get; set; }
        public MGAddress IoServer { get; set; }
        public IEnumerable<PAL1131SymbolAlias> PAL1131Symbols { get; set; }
        public IEnumerable<PAL1131Binding> Pal1131Bindings { get; set; }
        /// <summary>
        /// Rows whose XProcessorNrTo is this XP; with rows (6, 5) and (7, 5), XP05 receives from 6
        /// and 7.
        /// </summary>
        public IEnumerable<RXPItem> RxItems { get; set; }
        /// <summary>
        /// Rows whose XProcessorNumber is this XP, so XP05 with row (5, 6) sends to 6.
        /// </summary>
        public IEnumerable<RXPItem> TxItems { get; set; }
        public List<IEC1131MemListItem> RxMemItems { get; set; }
        public List<IEC1131MemListItem> TxMemItems { get; set; }
        public IEnumerable<SetupChannelPool> SetupChannelPools { get; set; }
        public List<MulticastGeneral> MulticastTXPriority { get; set; }
    }

    // A row of table XProcessor
    public class XProcessorSetting
    {
        /// <summary>
        /// The JSON keeps the property's name m_XProcessorNumber, which is the key the tests read.
        /// </summary>
        [ColumnName("XProcessorNumber")]
        public int m_XProcessorNumber { get; set; }
        /// <summary>
        /// Zero where the XP is no copy; otherwise it names the XP whose rows and files this one
        /// takes.
        /// </summary>
        [ColumnName("CopyOfNr")]
        public int m_CopyOfNr { get; set; }
    }

    // A row of table "RXP List": an item that XP XProcessorNumber sends to XP XProcessorNrTo
    public class RXPItem
    {
        public int XProcessorNumber { get; set; }
        public int XProcessorNrTo { get; set; }
    }

    // Rows of tables Channels, Boards, "1131 List", "1131_Symbol_Alias", "Chan Limit Bias" and MulticastGeneral
    public class ChannelSetting
    {
    }

    public class BoardSetting
    {
    }

    public class PAL1131Binding
    {
    }

    public class PAL1131SymbolAlias
    {
    }

    public class SetupChannelPool
    {
    }

    public class MulticastGeneral
    {
    }

    public class IEC1131MemListItem
    {
    }
}
