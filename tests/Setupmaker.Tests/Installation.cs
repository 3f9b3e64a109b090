/*
 * Builds a separate installation for each test under a unique temporary folder. It copies the
 * repository's plugins, writes a PATHS.ini that points at the setup folder, and creates the XP
 * folders. It then creates a PostgreSQL database named after the folder and fills it from
 * config.sql plus the test's rows. Every process it starts, Setupmaker included, gets HOME,
 * MEGA_ES_ROOT, WORKSTATIONS and PGDATABASE set to paths and names inside this installation.
 * Dispose drops the database and deletes the folder, so tests hold it in a using block.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;

namespace Setupmaker.Tests
{
    // A temporary installation, made as the README says: a MEGA_ES root with PATHS.ini and a copy of the plugins
    // folder, a setup folder with XP\XPnn and Sysconfig, a HOME for the registry and a Config database of its own
    public class Installation : IDisposable
    {
        /// <summary>
        /// The repository root is two levels above the folder this source file was compiled in,
        /// found through CallerFilePath, so it does not depend on the working directory.
        /// </summary>
        public static readonly string Repository = Path.GetFullPath(Path.Combine(SourceFolder(), "..", ".."));

        public readonly string Folder = Path.Combine(Path.GetTempPath(), "setupmaker_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The database takes the folder's name, such as setupmaker_ followed by 32 hex digits, so
        /// each installation gets a database of its own.
        /// </summary>
        string Database => Path.GetFileName(Folder);
        public string Root => Path.Combine(Folder, "root");
        public string SetupFolder => Path.Combine(Folder, "setup");
        public string Workstations => Path.Combine(Folder, "workstations");
        public string Plugin => Path.Combine(Root, "plugins", "data-adapters", "ADFWrapper", "bin", "ADFWrapper.dll");

        public Installation(string rows, params int[] xps)
        {
            CopyFolder(Path.Combine(Repository, "src", "VXPprocessorproject", "plugins"), Path.Combine(Root, "plugins"));
            File.WriteAllText(Path.Combine(Root, "PATHS.ini"), "[PATH]\nSETUP=" + SetupFolder + "\n");
            Directory.CreateDirectory(Path.Combine(SetupFolder, "Sysconfig"));
            foreach (int xp in xps)
                Directory.CreateDirectory(XPFolder(xp));
            Run("createdb", Database, null);
            string sql = File.ReadAllText(Path.Combine(Repository, "stubs", "config.sql")) + rows;
            // ON_ERROR_STOP makes psql exit with a nonzero code at the first failing statement, so
            // bad rows throw here with psql's error text.
            var psql = Run("psql", "-q -v ON_ERROR_STOP=1 -d " + Database, sql);
            if (psql.ExitCode != 0)
                throw new Exception(psql.Error);
        }

        /// <summary>
        /// The number is padded to two digits, so 5 gives setup/XP/XP05.
        /// </summary>
        public string XPFolder(int xp) => Path.Combine(SetupFolder, "XP", $"XP{xp:00}");

        public (int ExitCode, string Output, string Error) Setupmaker(string input, params string[] args)
        {
            // The arguments are joined with single spaces, and input is sent to the process's
            // standard input.
            return Run(Path.Combine(Repository, "stubs", "setupmaker"), string.Join(" ", args), input);
        }

        public JObject VxpConfiguration(int xp) => JObject.Parse(File.ReadAllText(Path.Combine(XPFolder(xp), "vxpconfiguration.json")));

        public JObject WinControllerSetting(string pc) => JObject.Parse(File.ReadAllText(Path.Combine(SetupFolder, "Sysconfig", pc + "_WinControllerSettings.json")));

        // The files below a folder, as sorted paths relative to it
        public static string[] Files(string folder)
        {
            if (!Directory.Exists(folder))
                return new string[0];
            // Substring strips the folder and its separator, and the ordinal sort makes the order
            // independent of culture, so tests can compare against fixed arrays.
            return Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Select(f => f.Substring(folder.Length + 1)).OrderBy(f => f, StringComparer.Ordinal).ToArray();
        }

        (int ExitCode, string Output, string Error) Run(string file, string arguments, string input)
        {
            var start = new ProcessStartInfo(file, arguments)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            // HOME points inside the installation, where the registry is kept.
            start.EnvironmentVariables["HOME"] = Path.Combine(Folder, "home");
            start.EnvironmentVariables["MEGA_ES_ROOT"] = Root;
            start.EnvironmentVariables["WORKSTATIONS"] = Workstations;
            start.EnvironmentVariables["PGDATABASE"] = Database;
            using (var process = Process.Start(start))
            {
                // Standard error is read asynchronously while standard output is read to its end,
                // so a child that fills one pipe cannot block on it while the other is being
                // drained.
                var error = process.StandardError.ReadToEndAsync();
                process.StandardInput.Write(input ?? "");
                // Closing standard input gives the child end of input; a null input sends nothing
                // before the close.
                process.StandardInput.Close();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return (process.ExitCode, output, error.Result);
            }
        }

        static void CopyFolder(string from, string to)
        {
            foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                // Recreates the file's path relative to the source folder below the target folder.
                string copy = Path.Combine(to, file.Substring(from.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
        }

        static string SourceFolder([CallerFilePath] string file = "") => Path.GetDirectoryName(file);

        public void Dispose()
        {
            // The database is dropped before the folder is deleted, and the result of dropdb is
            // not checked.
            Run("dropdb", Database, null);
            Directory.Delete(Folder, true);
        }
    }
}
