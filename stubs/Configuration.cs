// A stand-in for the management pack SDK's Microsoft.EnterpriseManagement.Configuration
// namespace: only the members that MPBUtil calls. A pack is read from its XML; a sealed pack is
// the same XML under a .mp name, and it is not signed.
using Microsoft.EnterpriseManagement.Configuration.IO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.EnterpriseManagement.Configuration
{
    public class ManagementPackElement
    {
        /// <summary>The element's ID.</summary>
        public string Name { get; internal set; }
    }

    /// <summary>Any element of a pack's Resources section; also the class of a plain Resource.</summary>
    public class ManagementPackResource : ManagementPackElement
    {
        public string FileName { get; internal set; }
    }

    public class ManagementPackImage : ManagementPackResource
    {
    }

    public class ManagementPackAssemblyResource : ManagementPackResource
    {
    }

    public class ManagementPackDeployableAssemblyResource : ManagementPackAssemblyResource
    {
    }

    public class ManagementPackDeployableResource : ManagementPackResource
    {
    }

    public class ManagementPackReportResource : ManagementPackDeployableResource
    {
    }

    public class ManagementPackElementCollection<T> : List<T> where T : ManagementPackElement
    {
    }

    public class ManagementPack
    {
        readonly List<ManagementPackResource> resources = new List<ManagementPackResource>();

        /// <summary>
        /// Reads the pack file and resolves each of its references against the store, throwing
        /// when the store does not hold one. A .mp file is a sealed pack.
        /// </summary>
        public ManagementPack(string fileName, IManagementPackStore store)
            : this(File.ReadAllText(fileName), string.Equals(Path.GetExtension(fileName), ".mp", StringComparison.OrdinalIgnoreCase))
        {
            var references = Xml.Root.Element("Manifest")?.Element("References")?.Elements("Reference") ?? Enumerable.Empty<XElement>();
            foreach (string id in references.Select(r => (string)r.Element("ID")))
            {
                if (store.GetManagementPack(id) == null)
                {
                    throw new InvalidOperationException($"Management pack {Name} references management pack {id}, which was not found");
                }
            }
        }

        /// <summary>Reads a pack from its XML text without resolving its references.</summary>
        internal ManagementPack(string xml, bool isSealed)
        {
            Text = xml;
            Xml = XDocument.Parse(xml);
            Sealed = isSealed;
            var identity = Xml.Root.Element("Manifest").Element("Identity");
            Name = (string)identity.Element("ID");
            Version = Version.Parse((string)identity.Element("Version"));
            // The pack's description is its own DisplayString, taken from the default language
            // pack before the others.
            var displayString = Xml.Root.Element("LanguagePacks")?.Elements("LanguagePack")
                .OrderByDescending(lp => (bool?)lp.Attribute("Default") == true)
                .SelectMany(lp => lp.Descendants("DisplayString"))
                .FirstOrDefault(ds => (string)ds.Attribute("ElementID") == Name);
            Description = (string)displayString?.Element("Description");
            foreach (var element in Xml.Root.Element("Resources")?.Elements() ?? Enumerable.Empty<XElement>())
            {
                var resource = NewResource(element.Name.LocalName);
                resource.Name = (string)element.Attribute("ID");
                resource.FileName = (string)element.Attribute("FileName");
                resources.Add(resource);
            }
        }

        static ManagementPackResource NewResource(string elementName)
        {
            switch (elementName)
            {
                case "Image":
                    return new ManagementPackImage();
                case "Assembly":
                    return new ManagementPackAssemblyResource();
                case "DeployableAssembly":
                    return new ManagementPackDeployableAssemblyResource();
                case "DeployableResource":
                    return new ManagementPackDeployableResource();
                case "ReportResource":
                    return new ManagementPackReportResource();
                default:
                    return new ManagementPackResource();
            }
        }

        /// <summary>The pack's XML as it was read.</summary>
        internal string Text { get; }
        XDocument Xml { get; }

        public string Name { get; }
        public Version Version { get; }
        public string Description { get; }
        public bool Sealed { get; }
        /// <summary>The public key token of a signed pack; the stand-in's packs are not signed.</summary>
        public string KeyToken => null;

        public ManagementPackElementCollection<T> GetResources<T>() where T : ManagementPackResource
        {
            var collection = new ManagementPackElementCollection<T>();
            collection.AddRange(resources.OfType<T>());
            return collection;
        }

        public ManagementPackElement FindManagementPackElementByName(string name)
        {
            return resources.FirstOrDefault(r => r.Name == name);
        }
    }
}
