// A plain stand-in for the management pack SDK's connection to a management server; the server
// itself is not rebuilt. The packs imported into the group are read from the folder that the
// environment variable MANAGEMENT_GROUP_PACKS names.
using Microsoft.EnterpriseManagement.Configuration;
using Microsoft.EnterpriseManagement.Configuration.IO;
using System;
using System.IO;

namespace Microsoft.EnterpriseManagement
{
    public class EnterpriseManagementGroup : IManagementPackStore
    {
        readonly ManagementPackFileStore importedPacks;

        public EnterpriseManagementGroup(string serverName)
        {
            var folder = Environment.GetEnvironmentVariable("MANAGEMENT_GROUP_PACKS");
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
            {
                throw new InvalidOperationException($"The management server {serverName} cannot be reached");
            }
            importedPacks = new ManagementPackFileStore(folder);
        }

        public ManagementPack GetManagementPack(string id)
        {
            return importedPacks.GetManagementPack(id);
        }
    }
}
