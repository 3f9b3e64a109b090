/*
 * Reads setup records for one processor from an Access database over ODBC and maps each row onto a
 * model object by reflection. Each public getter names a table, and most add a filter on
 * XProcessorNumber, then pass the work to LoadAllEntries. LoadAllEntries builds a parameterised
 * SELECT, fills a new T for each row and returns a complete list. The processor number behind
 * those filters is shared state: it starts as the number given to the constructor and changes to
 * the record's CopyOfNr once GetXProcessor has run, so the order of calls decides which
 * processor's rows later getters return. A static twin, LOADALLENTRIES, does the same mapping
 * without an instance.
 */
using ZalleLor.DotNet.XPSetup;
using Newtonsoft.Json;
using Libs.PraxisLogger;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Linq;
using System.Reflection;

namespace ZalleLor.DotNet.XPSetupLoader
{
    public class SetupLoader
    {
        /// <summary>
        /// Static, so every instance and LOADALLENTRIES open the same database.
        /// </summary>
        private static string connectionString = @"Driver={Microsoft Access Driver (*.mdb)}; Dbq=D:\Software\System\Setup\Config.mdb;Uid=;Pwd=;";

        private const string XPROCESSOR_TABLE = "XProcessor";
        private const string BOARDS_TABLE = "Boards";
        private const string CHANNELS_TABLE = "Channels";
        /// <summary>
        /// The quotes delimit table names that contain a space or start with a digit, so SQL reads
        /// each as one identifier.
        /// </summary>
        private const string LIST_1131_TABLE = "\"1131 List\"";
        private const string LIST_RXP_TABLE = "\"RXP List\"";
        private const string PAL1131_SYMBOL_ALIAS = "\"1131_Symbol_Alias\"";
        private const string SETUP_CHANNEL_POOL_TABLE = "\"Chan Limit Bias\"";
        private const string MULTICASTGENERAL = "MulticastGeneral";
        /// <summary>
        /// Zero means no copy number has been read; only GetXProcessor sets it.
        /// </summary>
        int copyOfNr = 0;
        private string dbPath;
        int realXp;
        /// <summary>
        /// Example: constructed with 5, then GetXProcessor reads a row whose CopyOfNr is 3, so
        /// every later filter uses 3; a CopyOfNr of 0 keeps 5.
        /// </summary>
        private int xp { get { if (copyOfNr != 0) return copyOfNr; else return realXp; } }
        public SetupLoader(int xp)
        {
            this.realXp = xp;
        }

        public SetupLoader(int xp, string dbPath)
        {
            this.realXp = xp;
            this.dbPath = dbPath;
        }
        public IEnumerable<ChannelSetting> GetChannels()
        {
            return LoadAllEntries<ChannelSetting>(CHANNELS_TABLE, new Dictionary<string, object>
            {
                { "XProcessorNumber", xp },
            });
        }

        public IEnumerable<PAL1131Binding> Get1131Bindings()
        {
            return LoadAllEntries<PAL1131Binding>(LIST_1131_TABLE, new Dictionary<string, object>
            {
                { "XProcessorNumber", xp },
            });
        }

        public IEnumerable<PAL1131SymbolAlias> GetSymbolAlias()
        {
            return LoadAllEntries<PAL1131SymbolAlias>(PAL1131_SYMBOL_ALIAS, new Dictionary<string, object>
            {
                { "XProcessorNumber", xp },
            });
        }

        public IEnumerable<RXPItem> GetRxpItems()
        {
            // Loads the whole table unfiltered and keeps rows where this processor is either end.
            // Where is deferred and captures this, so xp is read when the result is enumerated,
            // and a GetXProcessor call in between changes which rows pass.
            return LoadAllEntries<RXPItem>(LIST_RXP_TABLE)
                .Where(c => c.XProcessorNumber == xp || c.XProcessorNrTo == xp);
        }

        public IEnumerable<BoardSetting> GetBoards()
        {
            return LoadAllEntries<BoardSetting>(BOARDS_TABLE, new Dictionary<string, object>
            {
                { "XProcessorNumber", xp },
            });
        }

        public XProcessorSetting GetXProcessor()
        {
            // This query itself uses xp, so a second call after a non-zero CopyOfNr looks up the
            // copy's number rather than the constructor's.
            var xpr = LoadAllEntries<XProcessorSetting>(XPROCESSOR_TABLE, new Dictionary<string, object>
                        {
                            { "XProcessorNumber", xp },
                        }).FirstOrDefault(b => b.m_XProcessorNumber == xp);

            // For the other getters to filter on the copy number, this must run before them.
            copyOfNr = xpr.m_CopyOfNr;
            return xpr;
        }

        public IEnumerable<SetupChannelPool> GetSetupChannelPools()
        {
            return LoadAllEntries<SetupChannelPool>(SETUP_CHANNEL_POOL_TABLE, new Dictionary<string, object>
            {
                { "XProcessorNumber", xp },
            });
        }
        public List<MulticastGeneral> GetMulticastGeneral()
        {
            // Null conditions leave only "where 1=1", so every row in the table is returned.
            return LoadAllEntries<MulticastGeneral>(MULTICASTGENERAL, null).ToList();
        }

        /// <summary>
        /// Rows are copied into a list before the connection is disposed, so the result can be
        /// enumerated after the method returns. Values are assigned without conversion, so each
        /// property's type must match the type the ODBC reader returns for its column.
        /// </summary>
        private IEnumerable<T> LoadAllEntries<T>(string table, Dictionary<string, object> conditions = null) where T : new()
        {
            List<T> eList = new List<T>();
            using (OdbcConnection connection = new OdbcConnection(connectionString))
            {
                // "1=1" lets every condition be appended with a leading AND, whether there are
                // none or many. With one condition the text becomes "SELECT * FROM Boards where
                // 1=1 AND XProcessorNumber = ? ".
                string sql = $"SELECT * FROM {table} where 1=1 ";
                if (conditions != null)
                {
                    foreach (KeyValuePair<string, object> item in conditions)
                    {
                        // ODBC binds ? placeholders by position, not by name, so the parameters
                        // below must be added in this same order. Enumerating the same unchanged
                        // dictionary twice gives that order.
                        sql += $"AND {item.Key} = ? ";
                    }
                }
                OdbcCommand command = new OdbcCommand(sql, connection);
                if (conditions != null)
                {
                    foreach (KeyValuePair<string, object> item in conditions)
                    {
                        command.Parameters.AddWithValue(item.Key, item.Value);
                    }
                }
                connection.Open();
                var dataReader = command.ExecuteReader();

                while (dataReader.Read())
                {
                    var e = new T();

                    // Only public properties are visited; a property marked NoDbFieldAttribute is
                    // left at whatever the constructor of T set.
                    foreach (var propinfo in typeof(T).GetProperties())
                    {
                        var hasNoDbAttr = propinfo.GetCustomAttributes(true).Where(attr => attr is NoDbFieldAttribute).Any();
                        if (hasNoDbAttr)
                            continue;

                        var colName = propinfo.Name;
                        // The first ColumnNameAttribute found wins; without one, the property name
                        // is the column name.
                        foreach (var attr in propinfo.GetCustomAttributes(true))
                        {
                            var colNameAttr = attr as ColumnNameAttribute;
                            if (colNameAttr != null)
                            {
                                colName = colNameAttr.Value;
                                break;
                            }
                        }
                        try
                        {
                            // A NULL column gives the default for value types, for example 0 for
                            // int, and null for reference types.
                            if (dataReader[colName] == DBNull.Value)
                            {
                                var pType = propinfo.PropertyType;

                                if (pType.IsValueType)
                                    propinfo.SetValue(e, Activator.CreateInstance(pType));
                                else
                                    propinfo.SetValue(e, null);
                            }
                            else
                            {
                                object value = dataReader[colName];
                                if (value is DBNull)
                                {
                                    propinfo.SetValue(e, null);
                                }
                                else
                                {
                                    propinfo.SetValue(e, value);
                                }
                            }

                        }
                        catch
                        {
                            // Reached when the reader has no column of that name, and also when
                            // SetValue throws, for example on a type mismatch. In both cases the
                            // property gets its default, the same warning is printed, and the row
                            // is still added.
                            var pType = propinfo.PropertyType;
                            if (pType.IsValueType)
                                propinfo.SetValue(e, Activator.CreateInstance(pType));
                            else
                                propinfo.SetValue(e, null);

                            Console.WriteLine($"Warning!!!, No have {colName} column in {table} table");
                        }
                    }

                    eList.Add(e);
                }
            }

            return eList;
        }

        public static IEnumerable<T> LOADALLENTRIES<T>(string table, Dictionary<string, object> conditions = null) where T : new()
        {
            List<T> eList = new List<T>();
            using (OdbcConnection connection = new OdbcConnection(connectionString))
            {
                string sql = $"SELECT * FROM {table} where 1=1 ";
                if (conditions != null)
                {
                    foreach (KeyValuePair<string, object> item in conditions)
                    {
                        sql += $"AND {item.Key} = @{item.Key} ";
                    }
                }
                OdbcCommand command = new OdbcCommand(sql, connection);
                if (conditions != null)
                {
                    foreach (KeyValuePair<string, object> item in conditions)
                    {
                        command.Parameters.AddWithValue(item.Key, item.Value);
                    }
                }
                connection.Open();
                var dataReader = command.ExecuteReader();
                while (dataReader.Read())
                {
                    var e = new T();

                    foreach (var propinfo in typeof(T).GetProperties())
                    {
                        var hasNoDbAttr = propinfo.GetCustomAttributes(true).Where(attr => attr is NoDbFieldAttribute).Any();
                        if (hasNoDbAttr)
                            continue;

                        var colName = propinfo.Name;
                        foreach (var attr in propinfo.GetCustomAttributes(true))
                        {
                            var colNameAttr = attr as ColumnNameAttribute;
                            if (colNameAttr != null)
                            {
                                colName = colNameAttr.Value;
                                break;
                            }
                        }
                        try
                        {
                            if (dataReader[colName] == DBNull.Value)
                            {
                                var pType = propinfo.PropertyType;

                                if (pType.IsValueType)
                                    propinfo.SetValue(e, Activator.CreateInstance(pType));
                                else
                                    propinfo.SetValue(e, null);
                            }
                            else
                            {
                                object value = dataReader[colName];
                                if (value is DBNull)
                                {
                                    propinfo.SetValue(e, null);
                                }
                                else
                                {
                                    propinfo.SetValue(e, value);
                                }
                            }

                        }
                        catch
                        {
                            var pType = propinfo.PropertyType;
                            if (pType.IsValueType)
                                propinfo.SetValue(e, Activator.CreateInstance(pType));
                            else
                                propinfo.SetValue(e, null);

                            Console.WriteLine($"Warning!!!, No have {colName} column in {table} table");
                        }
                    }

                    eList.Add(e);
                }
            }

            return eList;
        }

    }

}

namespace ZalleLor.DotNet.XPSetupLoader.Models
{
    /// <summary>
    /// Plain settable properties with no behavior of their own.
    /// </summary>
    public class DataAdapterConfig
    {
        public string Name { get; set; }
        public string Path { get; set; }
        public bool HasConfig { get; set; }
        public string Version { get; set; }
        public string ClassName { get; set; }
    }
}
