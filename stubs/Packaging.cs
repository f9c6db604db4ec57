// A stand-in for the management pack SDK's Microsoft.EnterpriseManagement.Packaging namespace:
// only the members that MPBUtil calls. Its .mpb file is a container of its own, not the SDK's
// format: a zip with one entry per pack, ID.xml or ID.mp after its sealedness and holding the
// pack's XML, and one entry per resource stream, ID/resource ID, holding its bytes.
using Microsoft.EnterpriseManagement.Configuration;
using Microsoft.EnterpriseManagement.Configuration.IO;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace Microsoft.EnterpriseManagement.Packaging
{
    public static class ManagementPackBundleFactory
    {
        public static ManagementPackBundle CreateBundle()
        {
            return new ManagementPackBundle();
        }

        public static ManagementPackBundleReader CreateBundleReader()
        {
            return new ManagementPackBundleReader();
        }

        public static ManagementPackBundleWriter CreateBundleWriter(string folder)
        {
            return new ManagementPackBundleWriter(folder);
        }
    }

    public class ManagementPackBundleStreamSignature
    {
        ManagementPackBundleStreamSignature()
        {
        }

        public static ManagementPackBundleStreamSignature Empty { get; } = new ManagementPackBundleStreamSignature();
    }

    public class ManagementPackBundle
    {
        readonly Dictionary<ManagementPack, IDictionary<string, Stream>> streams = new Dictionary<ManagementPack, IDictionary<string, Stream>>();

        internal ManagementPackBundle()
        {
        }

        public IList<ManagementPack> ManagementPacks { get; } = new List<ManagementPack>();

        public void AddManagementPack(ManagementPack managementPack)
        {
            ManagementPacks.Add(managementPack);
        }

        public void AddResourceStream(ManagementPack managementPack, string resourceId, Stream stream, ManagementPackBundleStreamSignature signature)
        {
            if (!streams.TryGetValue(managementPack, out var packStreams))
            {
                streams[managementPack] = packStreams = new Dictionary<string, Stream>();
            }
            packStreams[resourceId] = stream;
        }

        /// <summary>The pack's resource streams keyed by resource ID.</summary>
        public IDictionary<string, Stream> GetStreams(ManagementPack managementPack)
        {
            return streams.TryGetValue(managementPack, out var packStreams) ? packStreams : new Dictionary<string, Stream>();
        }
    }

    public class ManagementPackBundleWriter
    {
        readonly string folder;

        internal ManagementPackBundleWriter(string folder)
        {
            this.folder = folder;
        }

        /// <summary>Writes folder/name.mpb, overwriting it, and returns its path.</summary>
        public string Write(ManagementPackBundle bundle, string name)
        {
            var fileName = Path.Combine(folder, name + ".mpb");
            using (var zip = new ZipArchive(File.Create(fileName), ZipArchiveMode.Create))
            {
                foreach (var mp in bundle.ManagementPacks)
                {
                    using (var writer = new StreamWriter(zip.CreateEntry(mp.Name + (mp.Sealed ? ".mp" : ".xml")).Open()))
                    {
                        writer.Write(mp.Text);
                    }
                    foreach (var kv in bundle.GetStreams(mp))
                    {
                        using (var entry = zip.CreateEntry(mp.Name + "/" + kv.Key).Open())
                        {
                            kv.Value.CopyTo(entry);
                        }
                    }
                }
            }
            return fileName;
        }
    }

    public class ManagementPackBundleReader
    {
        internal ManagementPackBundleReader()
        {
        }

        /// <summary>
        /// Reads a bundle's packs, without resolving their references against the store, and
        /// each of their resource streams as a MemoryStream.
        /// </summary>
        public ManagementPackBundle Read(string fileName, IManagementPackStore store)
        {
            var bundle = new ManagementPackBundle();
            using (var zip = ZipFile.OpenRead(fileName))
            {
                var packs = new Dictionary<string, ManagementPack>();
                foreach (var entry in zip.Entries.Where(e => !e.FullName.Contains('/')))
                {
                    using (var reader = new StreamReader(entry.Open()))
                    {
                        var mp = new ManagementPack(reader.ReadToEnd(), entry.Name.EndsWith(".mp", StringComparison.OrdinalIgnoreCase));
                        bundle.AddManagementPack(mp);
                        packs.Add(mp.Name, mp);
                    }
                }
                foreach (var entry in zip.Entries.Where(e => e.FullName.Contains('/')))
                {
                    var slash = entry.FullName.IndexOf('/');
                    var stream = new MemoryStream();
                    using (var entryStream = entry.Open())
                    {
                        entryStream.CopyTo(stream);
                    }
                    bundle.AddResourceStream(packs[entry.FullName.Substring(0, slash)], entry.FullName.Substring(slash + 1), stream, ManagementPackBundleStreamSignature.Empty);
                }
            }
            return bundle;
        }
    }
}
