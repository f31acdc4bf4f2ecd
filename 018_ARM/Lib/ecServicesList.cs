/*
 * Builds the default service descriptions of the suite, each pointing at a program in this
 * application's folder.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ecServicesManager
{
    /// <summary>The suite's own services, installed side by side with this program.</summary>
    public static class ecServicesList
    {
        public static List<ecServiceDescr> GetList()
        {
            return new List<ecServiceDescr>
            {
                Item("EC_FileService", "aldaRo.exe", "Служба обновления ZalveNia"),
                Item("calriVexService", "calriVex.exe", "calriVex"),
                Item("ecHaspManagerService", "HaspManager.exe", "HaspManager"),
                Item("ecServiceInspector", "ecServicesManager.exe", "ecServicesManager")
            };
        }

        private static ecServiceDescr Item(string name, string exe, string description)
        {
            // Each call creates new objects, so callers may change them freely. The path is full,
            // which lets later lookups resolve it regardless of the working folder.
            return new ecServiceDescr { ServiceName = name, FileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exe), Description = description, Active = true };
        }
    }
}
