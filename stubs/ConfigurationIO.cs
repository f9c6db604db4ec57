// A stand-in for the management pack SDK's Microsoft.EnterpriseManagement.Configuration.IO
// namespace: only the members that MPBUtil calls.
using System.IO;

namespace Microsoft.EnterpriseManagement.Configuration.IO
{
    /// <summary>Where the packs that another pack references are found.</summary>
    public interface IManagementPackStore
    {
        /// <summary>The pack with this ID, or null when the store does not hold it.</summary>
        ManagementPack GetManagementPack(string id);
    }

    /// <summary>Finds a pack as ID.mp, else ID.xml, directly in one of its folders.</summary>
    public class ManagementPackFileStore : IManagementPackStore
    {
        readonly string[] folders;

        public ManagementPackFileStore(params string[] folders)
        {
            this.folders = folders;
        }

        public ManagementPack GetManagementPack(string id)
        {
            foreach (var folder in folders)
            {
                foreach (var extension in new[] { ".mp", ".xml" })
                {
                    var fileName = Path.Combine(folder, id + extension);
                    if (File.Exists(fileName))
                    {
                        return new ManagementPack(fileName, this);
                    }
                }
            }
            return null;
        }
    }

    public abstract class ManagementPackWriter
    {
        public abstract void WriteManagementPack(ManagementPack managementPack);
    }

    /// <summary>Writes a pack's XML to Name.xml in its folder.</summary>
    public class ManagementPackXmlWriter : ManagementPackWriter
    {
        readonly string folder;

        public ManagementPackXmlWriter(string folder)
        {
            this.folder = folder;
        }

        public override void WriteManagementPack(ManagementPack managementPack)
        {
            File.WriteAllText(Path.Combine(folder, managementPack.Name + ".xml"), managementPack.Text);
        }
    }
}
