/*
 * Implements the adapter configuration hook by waiting for a key press on the console.
 */
using System;
using DataAdapter.Common;

namespace ZalleLor.DotNet.XPSetupLoader
{
    class Config : IConfigurableDataAdapter 
    {
        public void OpenConfigWindow(int xpNr, string dcpFilePath)
        {
            Console.WriteLine("Press a key to coninue");
            Console.ReadKey();
            return;
        }
    }
}
