/*
 * Maps rows of an Access table, read over ODBC, onto objects of a given type by reflection. For
 * the named table, LoadAllEntries runs SELECT * and creates one T per row. Each public property is
 * filled from the column with the same name, or with the name in its ColumnName attribute, and
 * properties marked NoDbField are skipped. The connection string names a fixed Config.mdb path.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Linq;
using ZalleLor.DotNet.XPSetup;

namespace ZalleLor.DotNet.XPSetupLoader
{
    public class WinControllerSetupLoader
    {
        const string MULTICASTGENERAL = "MulticastGeneral";
        string dbPath;

        string connectionString =
            @"Driver={Microsoft Access Driver (*.mdb)}; " +
            @"Dbq=D:\Software\System\Setup\Config.mdb;" +
            @"Uid=;" +
            @"Pwd=;";

        public WinControllerSetupLoader() { }

        public WinControllerSetupLoader(string dbPath)
        {
            this.dbPath = dbPath;
        }

        private IEnumerable<T> LoadAllEntries<T>(string table) where T : new()
        {
            List<T> entries = new List<T>();

            using (var connection = new OdbcConnection(connectionString))
            {
                // The table name is bracketed with any ] doubled, so it reads as a single
                // identifier, e.g. a]b becomes [a]]b].
                var command = new OdbcCommand("SELECT * FROM [" + (table ?? "").Replace("]", "]]") + "];", connection);
                connection.Open();

                var reader = command.ExecuteReader();
                while (reader.Read())
                {
                    var entity = new T();

                    foreach (var p in typeof(T).GetProperties())
                    {
                        //If we find an NoDbField attribute on the prop we should not try to read it from db
                        var attributes = p.GetCustomAttributes(true);
                        bool isNoDbField = attributes.Where(attr => attr is NoDbFieldAttribute).Any();
                        if (isNoDbField) continue;

                        //We have found a db col field -> check if we have a column attribute with custom name
                        string columnName = p.Name;

                        // The first ColumnName attribute wins; without one, the property name is
                        // the column name. A column missing from the result set makes the reader
                        // indexer throw.
                        foreach (object o in p.GetCustomAttributes(true))
                        {
                            var columnAttribute = o as ColumnNameAttribute;

                            if (columnAttribute != null)
                            {
                                columnName = columnAttribute.Value;
                                break;
                            }
                        }

                        // NULL columns give value types their default (0, false) and reference
                        // types null. Other values are assigned without conversion, so the
                        // column's .NET type must match the property type or SetValue throws
                        // ArgumentException.
                        if (reader[columnName] == DBNull.Value)
                        {
                            var t = p.PropertyType;
                            if (t.IsValueType)
                            {
                                p.SetValue(entity, Activator.CreateInstance(t));
                            }
                            else
                            {
                                p.SetValue(entity, null);
                            }
                        }
                        else
                        {
                            object value = reader[columnName];
                            if (value is DBNull)
                            {
                                p.SetValue(entity, null);
                            }
                            else
                            {
                                p.SetValue(entity, value);
                            }
                        }
                    }

                    entries.Add(entity);
                }
            }
            return entries;
        }
    }
}
