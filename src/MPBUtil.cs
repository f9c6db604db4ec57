/*
 * Lists, extracts or builds management pack bundle (MPB) files from the command line with the
 * Microsoft.EnterpriseManagement SDK. Main creates an instance holding the raw arguments, and Run
 * calls ParseCommandLine, which fills the shared properties (Command, MpbFileName, Verbose, Force,
 * folders and the two file lists). Run then dispatches to DoList, DoExtract or DoCreate, and
 * whichever Error comes back becomes the process exit code. DoList and DoExtract both open the
 * bundle through GetManagementPackBundle. DoCreate loads each listed pack against a server or
 * folder store, attaches matching resource files and writes a new bundle. The Do methods depend on
 * ParseCommandLine having run first.
 */
using Microsoft.EnterpriseManagement;
using Microsoft.EnterpriseManagement.Configuration;
using Microsoft.EnterpriseManagement.Configuration.IO;
using Microsoft.EnterpriseManagement.Packaging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace MPBUtil
{
    public class MPBUtil
    {
        /// <summary>
        /// Run ends the process through Environment.Exit, so control never returns here normally.
        /// </summary>
        static public void Main(string[] args)
        {
            new MPBUtil(args).Run();
        }

        /// <summary>
        /// Filled during parsing by -Managementpacks, with wildcards already expanded; DoCreate
        /// loads packs in this order.
        /// </summary>
        List<string> MpFileNames { get; } = new List<string>();
        /// <summary>
        /// DoCreate removes each entry once it is attached to a pack, so whatever is left
        /// afterwards is reported as unreferenced.
        /// </summary>
        List<string> ResourceFileNames { get; } = new List<string>();

        MPBUtil(IEnumerable<string> args)
        {
            // Copied into a list so the parser can index ahead and consume option values.
            Arguments = new List<string>(args);
        }

        void Run()
        {
            // A parse failure sets Parsing, which skips the dispatch below and goes straight to
            // exit.
            var code = Error.None;

            if (!ParseCommandLine())
            {
                // Echoes the full command line before the usage text so the rejected input can be
                // seen.
                Console.WriteLine(Environment.CommandLine);
                Console.WriteLine(
@"
MPBUtil -List    [-Verbose] mpbFileName
        -Extract [-Verbose] [-Force] mpbFileName [-Outputfolder folderName]
        -Xtract  [-Verbose] [-Force] mpbFileName [-Outputfolder folderName]
        -Create  [-Verbose] [-Force] mpbFileName
                 {-Server managementGroup | -MPfolder folderName}
                 -Managementpacks mpFileName ...
                 [-Resources resourceFile1 ... ]

MPBUtil is used to create, examine, or extract the contents of an MPB file.
Copyright © 2004-2018, Obnoria Software, Inc.

The -Verbose flag can be used to produce more output.
The -Force flag can be used to overwrite existing files.
The -Outputfolder flag can be used to specify the folder to write the extracted
  files to. If not specified, a subfolder will be created (if needed) in the
  same folder as the MPB file, using the MPB file name for the folder.

The lists of management pack and resource files can consist of one or more
file names and they can contain wildcards (* and ?) to select multiple files.
");
                code = Error.Parsing;
            }

            if (code == Error.None)
            {
                // A successful parse never leaves Command at None, so the default case only
                // catches enum values without a handler.
                switch (Command)
                {
                    case Verb.List:
                        code = DoList();
                        break;
                    case Verb.Extract:
                        code = DoExtract();
                        break;
                    case Verb.Create:
                        code = DoCreate();
                        break;
                    default:
                        Console.WriteLine($"Unknown command: {Command}. Internal error.");
                        code = Error.Internal;
                        break;
                }
            }

            // Pauses only under a debugger, so the console output stays visible before the window
            // closes.
            if (Debugger.IsAttached)
            {
                Console.WriteLine("Press any key to continue...");
                Console.ReadKey(true);
            }
            // The enum value becomes the exit code in declaration order, for example None is 0,
            // FileExists is 4 and Unreferenced is 7.
            Environment.Exit((int)code);
        }

        List<string> Arguments { get; }
        bool Verbose { get; set; }
        bool Force { get; set; }
        string MpbFileName { get; set; }
        string OutputFolder { get; set; }
        string Server { get; set; }
        string MPFolder { get; set; }

        /// <summary>
        /// Stays None until the first verb flag is seen; the parser uses None to decide whether the
        /// current argument must be a verb.
        /// </summary>
        Verb Command { get; set; }

        /// <summary>
        /// Makes one pass over the arguments. Verbose and Force are accepted anywhere, the first
        /// other argument must be a verb, and the first non-flag after the verb becomes
        /// MpbFileName. Everything else is parsed by verb-specific rules. Options that take values
        /// can come before the file name, so "-Create -Server srv x.mpb" sets Server to srv and
        /// MpbFileName to x.mpb. Cross-argument checks run after the loop.
        /// </summary>
        bool ParseCommandLine()
        {
            // MPBUtil -verb mpbFileName [-flag]* {...}

            for (int i = 0; i < Arguments.Count; i++)
            {
                string arg = Arguments[i];
                // Verbose and Force are tested before the verbs, so an abbreviation such as "-f"
                // is always taken as Force.
                if (TestFlag(arg, "Verbose"))
                {
                    Verbose = true;
                }
                else if (TestFlag(arg, "Force"))
                {
                    Force = true;
                }
                else if (Command == Verb.None)
                {
                    // Only reached while no verb is set, so a second verb later falls into the
                    // per-verb switch and is rejected as an unexpected argument.
                    if (TestFlag(arg, "List"))
                    {
                        Command = Verb.List;
                    }
                    else if (TestFlag(arg, "Extract") || TestFlag(arg, "Xtract"))
                    {
                        Command = Verb.Extract;
                    }
                    else if (TestFlag(arg, "Create"))
                    {
                        Command = Verb.Create;
                    }
                    else
                    {
                        Console.WriteLine("Missing -List, -Extract or -Create command.");
                        return false;
                    }
                }
                else if (Command != Verb.None && string.IsNullOrEmpty(MpbFileName) && !IsFlag(arg))
                {
                    MpbFileName = arg;
                }
                else
                {
                    switch (Command)
                    {
                        case Verb.List:
                            Console.WriteLine($"Unexpected argument: {arg}");
                            return false;
                        case Verb.Extract:
                            if (TestFlag(arg, "Outputfolder"))
                            {
                                // The pre-increment consumes the next argument as the value even
                                // when it starts with '-'.
                                if (++i < Arguments.Count)
                                {
                                    OutputFolder = Arguments[i];
                                }
                                else
                                {
                                    Console.WriteLine("Missing output folder name.");
                                    return false;
                                }
                            }
                            else
                            {
                                Console.WriteLine($"Unexpected argument: {arg}");
                                return false;
                            }
                            break;
                        case Verb.Create:
                            if (TestFlag(arg, "Server"))
                            {
                                if (++i < Arguments.Count)
                                {
                                    Server = Arguments[i];
                                }
                                else
                                {
                                    Console.WriteLine("Missing management group server name.");
                                    return false;
                                }
                            }
                            else if (TestFlag(arg, "MPfolder"))
                            {
                                if (++i < Arguments.Count)
                                {
                                    MPFolder = Arguments[i];
                                    if (!Directory.Exists(MPFolder))
                                    {
                                        Console.WriteLine($"Management pack folder does not exist: {MPFolder}.");
                                        return false;
                                    }
                                    // GetFiles searches only the top level of the folder, so the
                                    // packs must sit directly inside it.
                                    if (Directory.GetFiles(MPFolder, "*.mp").Length == 0)
                                    {
                                        Console.WriteLine($"Management pack folder does not contain management packs: {MPFolder}.");
                                        return false;
                                    }
                                }
                                else
                                {
                                    Console.WriteLine("Missing management pack folder name.");
                                    return false;
                                }
                            }
                            else if (TestFlag(arg, "Managementpacks"))
                            {
                                if (++i < Arguments.Count)
                                {
                                    // Collects consecutive non-flag arguments until the next flag
                                    // or the end; each one may be a wildcard pattern that adds
                                    // several files.
                                    for (; i < Arguments.Count && !IsFlag(arg = Arguments[i]); i++)
                                    {
                                        if (!AddExistingFileNames(MpFileNames, arg))
                                        {
                                            Console.WriteLine($"Management pack file name {arg} does not exist.");
                                            return false;
                                        }
                                    }
                                    // The loop leaves i on the next flag (or on Count), and the
                                    // outer for will increment it, so stepping back lets that flag
                                    // be parsed. With "-Managementpacks a.mp -Resources r.dll" the
                                    // loop stops at -Resources, i-- moves back one, and the outer
                                    // i++ lands on -Resources again.
                                    i--;
                                }
                                else
                                {
                                    Console.WriteLine("Missing management pack file name.");
                                    return false;
                                }
                            }
                            else if (TestFlag(arg, "Resources"))
                            {
                                if (++i < Arguments.Count)
                                {
                                    for (; i < Arguments.Count && !IsFlag(arg = Arguments[i]); i++)
                                    {
                                        if (!AddExistingFileNames(ResourceFileNames, arg))
                                        {
                                            Console.WriteLine($"Resource file name {arg} does not exist.");
                                            return false;
                                        }
                                    }
                                    i--;
                                }
                                else
                                {
                                    Console.WriteLine("Missing resource file name.");
                                    return false;
                                }
                            }
                            else
                            {
                                Console.WriteLine($"Unexpected argument: {arg}");
                                return false;
                            }
                            break;
                        case Verb.None:
                            Console.WriteLine($"Unexpected command type: {Command}");
                            return false;
                        default:
                            Console.WriteLine($"Unknown command type: {Command}");
                            return false;
                    }
                }
            }

            // Reached with zero arguments, or with only -Verbose and -Force.
            if (Command == Verb.None)
            {
                Console.WriteLine("Missing -Create, -List or -Extract flag.");
                return false;
            }

            if (string.IsNullOrEmpty(MpbFileName))
            {
                Console.WriteLine("Missing MPB file name.");
                return false;
            }

            // Create needs pack names and a store source but not an existing MPB; List and Extract
            // need the MPB to exist.
            if (Command == Verb.Create)
            {
                if (!MpFileNames.Any())
                {
                    Console.WriteLine("Missing MP file name (required with -Create).");
                    return false;
                }

                // Both may be given; DoCreate then uses Server.
                if (string.IsNullOrEmpty(Server) && string.IsNullOrEmpty(MPFolder))
                {
                    Console.WriteLine("Missing management group server name or management pack folder name (required with -Create).");
                    return false;
                }
            }
            else
            {
                if (!File.Exists(MpbFileName))
                {
                    Console.WriteLine("MPB file does not exist.");
                    return false;
                }
            }

            return true;
        }

        static bool AddExistingFileNames(ICollection<string> fileNames, string fileName)
        {
            bool added = false;
            // Without '*' or '?', the name is added only if that exact file exists. With a
            // wildcard, the directory part must be literal and the pattern may appear only in the
            // final name segment, which goes to Directory.GetFiles. A pattern matching nothing, or
            // a directory part that does not exist, gives false, just like a missing file.
            int w = fileName.IndexOfAny(new[] { '*', '?' });
            if (w < 0)
            {
                if (File.Exists(fileName))
                {
                    fileNames.Add(fileName);
                    added = true;
                }
            }
            else
            {
                // Wildcard pathspec.
                var path = Path.GetDirectoryName(fileName);
                // Strips the directory and its separator so that only the pattern reaches
                // GetFiles, for example "mps\*.mp" gives path "mps" and pattern "*.mp".
                var pathspec = string.IsNullOrEmpty(path) ? fileName : fileName.Substring(path.Length + 1);
                if (string.IsNullOrEmpty(path))
                {
                    // A bare pattern searches the current directory; GetFiles then returns names
                    // rooted there, while literal names are stored as typed.
                    path = Environment.CurrentDirectory;
                }
                if (Directory.Exists(path))
                {
                    foreach (string f in Directory.GetFiles(path, pathspec))
                    {
                        // Nothing filters duplicates, so a file matched by two arguments is added
                        // twice.
                        fileNames.Add(f);
                        added = true;
                    }
                }
            }
            return added;
        }

        /// <summary>
        /// Any argument beginning with '-' counts as a flag, which ends the file-name lists.
        /// </summary>
        static bool IsFlag(string arg)
        {
            return arg.StartsWith("-");
        }

        /// <summary>
        /// Accepts any case-insensitive prefix of pattern as long as the unmatched rest holds no
        /// uppercase letter, so capitals in pattern mark letters that must be typed. "-m" matches
        /// Managementpacks (rest "anagementpacks") but not MPfolder (rest "Pfolder" has P), while
        /// "-mp" matches MPfolder (rest "folder"). A bare "-" or a flag longer than the pattern
        /// never matches.
        /// </summary>
        static bool TestFlag(string arg, string pattern)
        {
            if (IsFlag(arg))
            {
                var flag = arg.Substring(1);
                if (flag.Length >= 1 && flag.Length <= pattern.Length)
                {
                    var beg = pattern.Substring(0, flag.Length);
                    var end = pattern.Substring(flag.Length);
                    if (0 == string.Compare(flag, beg, StringComparison.OrdinalIgnoreCase))
                    {
                        if (!end.Any(char.IsUpper))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Prints each pack's name and the keys of its resource streams. Verbose adds the pack's
        /// sealed state, key token, version and description, and for each stream a type label, its
        /// byte length and the resource's file name.
        /// </summary>
        Error DoList()
        {
            var bundle = GetManagementPackBundle();

            if (bundle == null)
            {
                return Error.MPBFile;
            }

            if (Verbose)
            {
                Console.WriteLine(MpbFileName);
            }

            IList<ManagementPack> mps = bundle.ManagementPacks;

            // An empty bundle prints at most the file name and still succeeds.
            if (!mps.Any())
            {
                return Error.None;
            }

            if (Verbose)
            {
                Console.WriteLine("Management Packs:");
            }

            foreach (var mp in mps)
            {
                if (Verbose)
                {
                    string sealedness = mp.Sealed ? "Sealed" : "Unsealed";
                    Console.WriteLine($"{mp.Name} ({sealedness}), {mp.KeyToken}, {mp.Version}: {mp.Description}");
                }
                else
                {
                    Console.WriteLine(mp.Name);
                }
                // Resource streams are keyed by the resource element's name, which is how DoCreate
                // adds them.
                var mpStreams = bundle.GetStreams(mp);
                if (Verbose && mpStreams.Any()) Console.WriteLine("Resources:");
                foreach (var kv in mpStreams)
                {
                    if (Verbose)
                    {
                        string name = null;
                        string resType;
                        // Finds the element named by the stream key so its type and file name can
                        // be shown. The tests below run in order, and the first match decides the
                        // label.
                        var element = mp.FindManagementPackElementByName(kv.Key);
                        var image = element as ManagementPackImage;
                        var deployable = element as ManagementPackDeployableResource;
                        var deployableAssembly = element as ManagementPackDeployableAssemblyResource;
                        var assembly = element as ManagementPackAssemblyResource;
                        var resource = element as ManagementPackResource;
                        if (element is ManagementPackReportResource report)
                        {
                            name = report.FileName;
                            resType = "Report    ";
                        }
                        else if (image != null)
                        {
                            name = image.FileName;
                            resType = "Image     ";
                        }
                        else if (deployableAssembly != null)
                        {
                            name = deployableAssembly.FileName;
                            resType = "D.Assembly";
                        }
                        else if (deployable != null)
                        {
                            name = deployable.FileName;
                            resType = "Deployable";
                        }
                        else if (assembly != null)
                        {
                            name = assembly.FileName;
                            resType = "Assembly  ";
                        }
                        else if (resource != null)
                        {
                            name = resource.FileName;
                            resType = "Resource  ";
                        }
                        else
                        {
                            // Elements that match none of the known types are marked with "***"
                            // and their runtime type name.
                            resType = "*** " + element.GetType().Name;
                        }
                        if (!string.IsNullOrEmpty(name))
                        {
                            name = " (" + name + ")";
                        }
                        // Length is the stream's size in bytes; the file name, when present, is
                        // appended in parentheses.
                        Console.WriteLine($"{resType} {kv.Key} {kv.Value.Length} bytes{name}");
                    }
                    else
                    {
                        // Without -Verbose, resource keys are indented under their pack name.
                        Console.WriteLine("  " + kv.Key);
                    }
                }
            }
            return Error.None;
        }

        /// <summary>
        /// Writes each pack as XML into the output folder, and each resource stream as a file under
        /// the resource's FileName. Problems with one file are reported and recorded in the
        /// returned code while the remaining files are still written, so the result is the last
        /// error met.
        /// </summary>
        Error DoExtract()
        {
            var bundle = GetManagementPackBundle();

            if (bundle == null)
            {
                return Error.MPBFile;
            }

            var folder = OutputFolder;
            if (string.IsNullOrEmpty(folder))
            {
                // Defaults to the MPB path without its extension: "C:\x\pack.mpb" becomes
                // "C:\x\pack." and then "C:\x\pack" after the trailing dot is trimmed.
                folder = Path.ChangeExtension(MpbFileName, "").TrimEnd('.');
            }
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            var code = Error.None;
            foreach (var mp in bundle.ManagementPacks)
            {
                var fileName = Path.Combine(folder, mp.Name + ".xml");
                // Existence is checked on mp.Name + ".xml" in the folder; without -Force an
                // existing file is kept and FileExists is recorded.
                if (File.Exists(fileName) && !Force)
                {
                    Console.WriteLine($"File {fileName} already exists. Use -Force to overwrite.");
                    code = Error.FileExists;
                }
                else
                {
                    if (Verbose)
                    {
                        Console.WriteLine(fileName);
                    }
                    ManagementPackWriter mpWriter = new ManagementPackXmlWriter(folder);
                    mpWriter.WriteManagementPack(mp);
                }
                // Resources are still extracted when the pack's XML was skipped.
                var mpStreams = bundle.GetStreams(mp);
                foreach (var kv in mpStreams)
                {
                    var resource = mp.FindManagementPackElementByName(kv.Key) as ManagementPackResource;
                    if (resource != null)
                    {
                        var resFileName = resource.FileName;
                        // Rejects resource file names that resolve outside the output folder, such
                        // as "..\x.dll" or an absolute path.
                        if (!IsInsideFolder(folder, Path.Combine(folder, resFileName)))
                        {
                            Console.WriteLine($"Resource {kv.Key} file name {resFileName} is outside of the output folder.");
                            code = Error.Resource;
                            continue;
                        }
                        // Make sure the path to the resource exists.
                        int s = resFileName.IndexOfAny(new[] { '/', '\\' });
                        while (s > 0)
                        {
                            var resFolder = Path.Combine(folder, resFileName.Substring(0, s));
                            if (!Directory.Exists(resFolder))
                            {
                                Directory.CreateDirectory(resFolder);
                            }
                            s = resFileName.IndexOfAny(new[] { '/', '\\' }, s + 1);
                        }
                        resFileName = Path.Combine(folder, resFileName);
                        if (File.Exists(resFileName) && !Force)
                        {
                            Console.WriteLine($"File {resFileName} already exists. Use -Force to overwrite.");
                            code = Error.FileExists;
                        }
                        else
                        {
                            if (Verbose)
                            {
                                Console.WriteLine(resFileName);
                            }
                            using (var resFile = File.Create(resFileName))
                            {
                                // MemoryStream.WriteTo copies the whole buffer whatever the
                                // stream's current position is.
                                if (kv.Value is MemoryStream mStream)
                                {
                                    mStream.WriteTo(resFile);
                                }
                                else
                                {
                                    Console.WriteLine($"Stream {kv.Key} is not a MemoryStream. Internal error.");
                                    code = Error.Internal;
                                }
                            }
                        }
                    }
                    else
                    {
                        // A stream whose key names no ManagementPackResource has no file name to
                        // write to, so it is skipped and counted as a Resource error.
                        Console.WriteLine($"Unable to determine file name for resource {kv.Key}.");
                        code = Error.Resource;
                    }
                }
            }
            return code;
        }

        /// <summary>
        /// Both paths are made absolute, and the base gets exactly one trailing separator so that a
        /// sibling folder sharing the prefix is not accepted. For folder C:\out, the path
        /// C:\output\x is compared with "C:\out\" and gives false. The comparison ignores case.
        /// </summary>
        static bool IsInsideFolder(string folder, string path)
        {
            var basePath = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Loads every listed pack, attaches each resource file whose bare file name matches a
        /// resource FileName declared by that pack, writes the bundle, and then reports any
        /// resource files no pack claimed.
        /// </summary>
        Error DoCreate()
        {
            if (File.Exists(MpbFileName) && !Force)
            {
                Console.WriteLine($"File {MpbFileName} already exists. Use -Force to overwrite.");
                return Error.FileExists;
            }

            // The writer gets the target folder and the base name separately, and the path it
            // returns is printed.
            string folder = Path.GetDirectoryName(MpbFileName);
            string fileName = Path.GetFileNameWithoutExtension(MpbFileName);
            // A bare MPB name is written in the current directory.
            if (string.IsNullOrEmpty(folder))
            {
                folder = Environment.CurrentDirectory;
            }

            IManagementPackStore mpStore;
            // Server wins when both sources were given; the chosen store is passed to each
            // ManagementPack constructor below.
            if (!string.IsNullOrEmpty(Server))
            {
                try
                {
                    // Any exception while connecting is reported and returned as Server.
                    mpStore = new EnterpriseManagementGroup(Server);
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"Unable to connect to management server {Server}. Detail: {ex.Message}.");
                    return Error.Server;
                }
            }
            else if (!string.IsNullOrEmpty(MPFolder))
            {
                mpStore = new ManagementPackFileStore(new[] { MPFolder });
            }
            else
            {
                Console.WriteLine("MPBUtil -Create specified, but neither -Server or -MPfolder have values when required.");
                return Error.Internal;
            }

            var writer = ManagementPackBundleFactory.CreateBundleWriter(folder);
            var bundle = ManagementPackBundleFactory.CreateBundle();
            foreach (string mpFileName in MpFileNames)
            {
                // Exceptions from loading a pack are not caught here.
                ManagementPack mp = new ManagementPack(mpFileName, mpStore);
                ManagementPackElementCollection<ManagementPackResource> mpResources = mp.GetResources<ManagementPackResource>();
                bundle.AddManagementPack(mp);
                if (Verbose)
                {
                    Console.WriteLine(mpFileName + " added.");
                }
                // Enumerates a snapshot because matched names are removed from the list inside the
                // loop. Matching ignores the directory and case. Once removed, a file attaches
                // only to the first pack (in MpFileNames order) that declares it, and to that
                // pack's first matching resource.
                foreach (string resFileName in ResourceFileNames.ToArray())
                {
                    string resFile = Path.GetFileName(resFileName);
                    foreach (var mpres in mpResources)
                    {
                        if (string.Equals(resFile, mpres.FileName, StringComparison.OrdinalIgnoreCase))
                        {
                            // The stream stays open here, because Write runs only after every pack
                            // and stream has been added.
                            FileStream stream = new FileStream(resFileName, FileMode.Open, FileAccess.Read);
                            // Keyed by the resource's Name rather than its file name; DoList and
                            // DoExtract look streams up by this key.
                            bundle.AddResourceStream(mp, mpres.Name, stream, ManagementPackBundleStreamSignature.Empty);
                            if (Verbose)
                            {
                                Console.WriteLine(resFileName + " added.");
                            }
                            ResourceFileNames.Remove(resFileName);
                            break;
                        }
                    }
                }
            }
            string mpbFile = writer.Write(bundle, fileName);
            if (Verbose)
            {
                Console.WriteLine(mpbFile + " written.");
            }

            // The bundle has already been written; leftover names only change the exit code to
            // Unreferenced.
            if (ResourceFileNames.Any())
            {
                Console.WriteLine("The following resource file names were not referenced in any MP: " + string.Join(",", ResourceFileNames));
                return Error.Unreferenced;
            }

            return Error.None;
        }

        /// <summary>
        /// Reads MpbFileName with a ManagementPackFileStore built with no folders. Any exception is
        /// printed and turns into null, which the callers map to MPBFile.
        /// </summary>
        ManagementPackBundle GetManagementPackBundle()
        {
            ManagementPackBundleReader reader = ManagementPackBundleFactory.CreateBundleReader();
            ManagementPackBundle bundle;

            try
            {
                bundle = reader.Read(MpbFileName, new ManagementPackFileStore());
            }
            catch (Exception ex)
            {
                // The hint is added only when the name lacks the .mpb extension, so a failure on
                // "pack.zip" also prints "Probably not an MPB file."
                var hint = MpbFileName.EndsWith(".mpb", StringComparison.OrdinalIgnoreCase) ? "" : " Probably not an MPB file.";
                Console.WriteLine($"Unable to open {MpbFileName}.{hint} Detail: {ex.Message}.");
                return null;
            }

            return bundle;
        }
        /// <summary>
        /// None means no verb flag has been parsed yet.
        /// </summary>
        enum Verb
        {
            None,
            List,
            Extract,
            Create,
        }

        /// <summary>
        /// Each value is used directly as the process exit code, counting from 0 in this order.
        /// </summary>
        enum Error
        {
            None,
            Parsing,
            MPBFile,
            Resource,
            FileExists,
            Internal,
            Server,
            Unreferenced,
        }
    }
}
