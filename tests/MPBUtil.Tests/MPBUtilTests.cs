/*
 * Tests the MPBUtil command line end to end. Each test runs the built MPBUtil.dll through dotnet
 * as a child process, then checks its exit code, its standard output and the files it leaves
 * behind. The constructor lays out a fresh temporary folder holding a sealed library pack, an
 * application pack that references it and lists an Image and a Resource, and the two resource
 * files, and Dispose deletes that folder. Most tests first build test.mpb through Create and then
 * list or extract it. The server tests either point MANAGEMENT_GROUP_PACKS at the packs folder or
 * leave it unset.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace MPBUtil.Tests
{
    /// <summary>
    /// Runs the built MPBUtil.dll as a child process in a temporary folder that holds a sealed
    /// library pack, an application pack that references it with an Image and a Resource, and
    /// the two resource files.
    /// </summary>
    public class MPBUtilTests : IDisposable
    {
        /// <summary>
        /// A new GUID per instance gives each test its own folder, so bundles and extracted files
        /// never carry over between tests.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "mpbutil-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Seeded with 7 in the constructor, so the bytes are the same on every run; the verbose
        /// listing expects its length as "300 bytes".
        /// </summary>
        readonly byte[] icon = new byte[300];

        public MPBUtilTests()
        {
            Directory.CreateDirectory(Path.Combine(folder, "packs"));
            Directory.CreateDirectory(Path.Combine(folder, "res"));
            // The .mp extension makes the library sealed and the .xml extension leaves the
            // application unsealed. The application's reference to Test.Library can only be
            // resolved from a store that holds this packs folder.
            WritePack("packs/Test.Library.mp", "Test.Library", "1.0.0.0", "Classes shared by the test packs", "", "");
            WritePack("packs/Test.App.xml", "Test.App", "2.1.0.5", "Monitors the test application",
                "<References><Reference Alias=\"Lib\"><ID>Test.Library</ID><Version>1.0.0.0</Version></Reference></References>",
                "<Resources><Image ID=\"Test.App.Icon\" FileName=\"icon.png\" /><Resource ID=\"Test.App.Script\" FileName=\"check.ps1\" /></Resources>");
            new Random(7).NextBytes(icon);
            File.WriteAllBytes(Path.Combine(folder, "res/icon.png"), icon);
            // This text is 14 bytes ("Write-Host" 10, space 1, "ok" 2, newline 1), which is the
            // size the verbose listing expects.
            File.WriteAllText(Path.Combine(folder, "res/check.ps1"), "Write-Host ok\n");
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// An empty references or resources string leaves that section out. The default language
        /// pack's DisplayString for the pack's own ID carries the description that the listing
        /// prints.
        /// </summary>
        void WritePack(string fileName, string id, string version, string description, string references, string resources)
        {
            File.WriteAllText(Path.Combine(folder, fileName),
                $"<ManagementPack><Manifest><Identity><ID>{id}</ID><Version>{version}</Version></Identity>{references}</Manifest>{resources}" +
                $"<LanguagePacks><LanguagePack ID=\"ENU\" Default=\"true\"><DisplayStrings><DisplayString ElementID=\"{id}\">" +
                $"<Name>{id}</Name><Description>{description}</Description></DisplayString></DisplayStrings></LanguagePack></LanguagePacks></ManagementPack>");
        }

        (int Code, string Output) Run(string managementGroupPacks, params string[] args)
        {
            // The working directory is the test folder, so relative paths such as
            // packs/Test.App.xml resolve inside it. Only standard output is captured.
            var start = new ProcessStartInfo("dotnet") { WorkingDirectory = folder, RedirectStandardOutput = true };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "MPBUtil.dll"));
            foreach (var arg in args)
            {
                start.ArgumentList.Add(arg);
            }
            // The inherited variable is removed first so that the runner's environment cannot
            // reach the program. Passing null therefore means that no management group is
            // available.
            start.Environment.Remove("MANAGEMENT_GROUP_PACKS");
            if (managementGroupPacks != null)
            {
                start.Environment["MANAGEMENT_GROUP_PACKS"] = managementGroupPacks;
            }
            using (var process = Process.Start(start))
            {
                // The output is read to its end before waiting, so a full pipe cannot block the
                // child while the test waits for it to exit.
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return (process.ExitCode, output);
            }
        }

        (int Code, string Output) Create(params string[] resources)
        {
            // -Resources comes last so that every resource file passed in follows it. -MPfolder
            // packs is where the reference to Test.Library is resolved.
            var args = new[] { "-Create", "test.mpb", "-MPfolder", "packs", "-Managementpacks", "packs/Test.App.xml", "packs/Test.Library.mp", "-Resources" };
            return Run(null, [.. args, .. resources]);
        }

        [Fact]
        public void CreateWithFolderWritesTheBundle()
        {
            Assert.Equal(0, Create("res/icon.png", "res/check.ps1").Code);
            Assert.True(File.Exists(Path.Combine(folder, "test.mpb")));
        }

        [Fact]
        public void ListShowsPacksAndResources()
        {
            Create("res/icon.png", "res/check.ps1");

            var plain = Run(null, "-List", "test.mpb");
            Assert.Equal(0, plain.Code);
            Assert.Equal("Test.App\n  Test.App.Icon\n  Test.App.Script\nTest.Library\n", plain.Output);

            var verbose = Run(null, "-List", "-Verbose", "test.mpb");
            Assert.Equal(0, verbose.Code);
            // The empty field between the commas is the key token, which the stub's unsigned packs
            // leave null.
            Assert.Equal("test.mpb\nManagement Packs:\n" +
                "Test.App (Unsealed), , 2.1.0.5: Monitors the test application\nResources:\n" +
                "Image      Test.App.Icon 300 bytes (icon.png)\nResource   Test.App.Script 14 bytes (check.ps1)\n" +
                "Test.Library (Sealed), , 1.0.0.0: Classes shared by the test packs\n", verbose.Output);
        }

        [Fact]
        public void ExtractWritesTheInputsAndOverwritesOnlyWithForce()
        {
            Create("res/icon.png", "res/check.ps1");

            Assert.Equal(0, Run(null, "-Extract", "test.mpb").Code);
            var extracted = Path.Combine(folder, "test");
            // The output folder is named after the bundle without its extension. The sealed
            // library comes back as Test.Library.xml with the same text that was read from
            // Test.Library.mp.
            Assert.Equal(File.ReadAllText(Path.Combine(folder, "packs/Test.App.xml")), File.ReadAllText(Path.Combine(extracted, "Test.App.xml")));
            Assert.Equal(File.ReadAllText(Path.Combine(folder, "packs/Test.Library.mp")), File.ReadAllText(Path.Combine(extracted, "Test.Library.xml")));
            Assert.Equal(icon, File.ReadAllBytes(Path.Combine(extracted, "icon.png")));
            Assert.Equal("Write-Host ok\n", File.ReadAllText(Path.Combine(extracted, "check.ps1")));

            File.WriteAllText(Path.Combine(extracted, "icon.png"), "changed");
            // Without -Force an existing file makes the run exit with 4 and leaves the changed
            // content in place.
            Assert.Equal(4, Run(null, "-Extract", "test.mpb").Code);
            Assert.Equal("changed", File.ReadAllText(Path.Combine(extracted, "icon.png")));
            Assert.Equal(0, Run(null, "-Extract", "-Force", "test.mpb").Code);
            Assert.Equal(icon, File.ReadAllBytes(Path.Combine(extracted, "icon.png")));
        }

        [Fact]
        public void CreateWithServerResolvesFromTheManagementGroup()
        {
            // Here the management group's folder is the packs folder, so the reference resolves
            // without -MPfolder. The bundle holds only Test.App because only that pack was named.
            var result = Run(Path.Combine(folder, "packs"), "-Create", "server.mpb", "-Server", "ms01", "-Managementpacks", "packs/Test.App.xml");
            Assert.Equal(0, result.Code);
            Assert.Equal("Test.App\n", Run(null, "-List", "server.mpb").Output);
        }

        [Theory]
        [InlineData("")]
        [InlineData("-Bundle test.mpb")]
        [InlineData("-List test.mpb extra")]
        [InlineData("-Create new.mpb -MPfolder res -Managementpacks packs/Test.App.xml")]
        [InlineData("-Create new.mpb -MPfolder packs")]
        [InlineData("-Create new.mpb -MPfolder packs -Managementpacks nothere/*.xml")]
        public void CommandLineErrorsPrintTheUsage(string args)
        {
            // The empty case yields no arguments at all. The other cases are an unknown flag, an
            // extra argument, a folder that lacks the referenced library, a missing pack list and
            // a wildcard that matches nothing.
            var result = Run(null, args.Split(' ', StringSplitOptions.RemoveEmptyEntries));
            Assert.Equal(1, result.Code);
            Assert.Contains("MPBUtil is used to create, examine, or extract the contents of an MPB file.", result.Output);
            Assert.False(File.Exists(Path.Combine(folder, "new.mpb")));
        }

        [Fact]
        public void FlagsMayBeAbbreviatedAndPackListsTakeWildcards()
        {
            var result = Run(null, "-c", "-v", "test.mpb", "-mp", "packs", "-m", "packs/*.xml", "packs/*.mp");
            Assert.Equal(0, result.Code);
            Assert.Contains("packs/Test.App.xml added.", result.Output);
            Assert.Contains("packs/Test.Library.mp added.", result.Output);
        }

        [Fact]
        public void UnreferencedResourceStillWritesTheBundle()
        {
            File.WriteAllText(Path.Combine(folder, "res/extra.txt"), "extra");
            // extra.txt is named by no pack's Resources section. The run exits with 7 but still
            // writes the bundle, and check.ps1 is absent because it was not passed.
            var result = Create("res/icon.png", "res/extra.txt");
            Assert.Equal(7, result.Code);
            Assert.Contains("not referenced in any MP: res/extra.txt", result.Output);
            Assert.Equal("Test.App\n  Test.App.Icon\nTest.Library\n", Run(null, "-List", "test.mpb").Output);
        }

        [Fact]
        public void FileThatIsNotABundleIsRefused()
        {
            // Random bytes are not a zip archive. Only a name not ending in .mpb gets the
            // "Probably not an MPB file" hint, though both runs exit with 2.
            File.WriteAllBytes(Path.Combine(folder, "icon.bin"), icon);
            File.WriteAllBytes(Path.Combine(folder, "icon.mpb"), icon);

            var other = Run(null, "-List", "icon.bin");
            Assert.Equal(2, other.Code);
            Assert.Contains("Unable to open icon.bin. Probably not an MPB file.", other.Output);
            var named = Run(null, "-Extract", "icon.mpb");
            Assert.Equal(2, named.Code);
            Assert.DoesNotContain("Probably not", named.Output);
        }

        [Fact]
        public void ServerWithoutManagementGroupPacksCannotBeReached()
        {
            // With the variable unset, the stub group throws when it is constructed, which MPBUtil
            // reports with exit code 6.
            var result = Run(null, "-Create", "server.mpb", "-Server", "ms01", "-Managementpacks", "packs/Test.App.xml");
            Assert.Equal(6, result.Code);
            Assert.Contains("Unable to connect to management server ms01.", result.Output);
        }
    }
}
