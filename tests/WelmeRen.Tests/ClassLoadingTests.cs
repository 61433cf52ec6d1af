/*
 * These tests check class loading and helpers. Each test gets a fresh temporary folder holding a
 * text file, a copy of the probes assembly in a sub folder, and an assembly compiled just then at
 * the root. DirectoryManager is checked for how it lists files, and a ClassLoader subclass exposes
 * loading for the checks. Separate tests check BeanHelper's number and payload parsing and
 * Logger's console line and listeners. Dispose removes the folder after each test.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.CSharp;
using WelmeRen.Beans;
using WelmeRen.ClassLoader;
using WelmeRen.UPnPProbes;
using WelmeRen.Util;
using Xunit;

namespace WelmeRen.Tests
{
    public class ClassLoadingTests : IDisposable
    {
        /// <summary>The container's part: a class loader over some folders.</summary>
        class Loader : WelmeRen.ClassLoader.ClassLoader
        {
            public Loader(string[] paths) : base(paths, "dll") { }
            public LinkedList<Type> All() { return LoadAllClasses(); }
            public List<Type> File(string fileName) { return LoadFile(fileName); }
        }

        /// <summary>
        /// A new Guid per test instance keeps the folders of different tests and runs apart.
        /// </summary>
        readonly string root = Path.Combine(Path.GetTempPath(), "beans-" + Guid.NewGuid());
        readonly string fresh, library;

        public ClassLoadingTests()
        {
            Directory.CreateDirectory(Path.Combine(root, "sub"));
            File.WriteAllText(Path.Combine(root, "notes.txt"), "not an assembly");
            // A copy of the assembly the tests already have loaded, so the loader can be checked
            // for reusing it rather than loading it again.
            library = Path.Combine(root, "sub", "WelmeRen.dll");
            File.Copy(typeof(VoidMethodProbe).Assembly.Location, library);
            // The Guid gives each compiled assembly a name that has not been loaded before in this
            // process.
            fresh = Path.Combine(root, "Fresh" + Guid.NewGuid().ToString("N") + ".dll");
            CompilerParameters parameters = new CompilerParameters();
            parameters.OutputAssembly = fresh;
            // The source uses nothing outside itself, so it compiles without added references, and
            // any error fails the setup.
            CompilerResults results = new CSharpCodeProvider().CompileAssemblyFromSource(parameters, "namespace Fresh { public class Lamp { } }");
            Assert.Empty(results.Errors);
        }

        public void Dispose()
        {
            // Deleting can raise IOException while a file is still in use. That is ignored, so a
            // test's own outcome stands.
            try { Directory.Delete(root, true); } catch (IOException) { }
        }

        [Fact]
        public void FilesAreFoundDepthFirst()
        {
            // The missing folder is skipped. The sub folder's file comes before the root's own
            // file, so folders are searched before sibling files.
            FileInfo[] files = new DirectoryManager(new[] { root, Path.Combine(root, "missing") }, "dll").GetFilesPath();
            Assert.Equal(new[] { library, fresh }, files.Select(f => f.FullName));
            Assert.Equal(new[] { "notes.txt" }, new DirectoryManager(new[] { root }, "txt").GetFilesPath().Select(f => f.Name));
            // A null folder list gives an empty result rather than an exception.
            Assert.Empty(new DirectoryManager(null, "dll").GetFilesPath());
        }

        [Fact]
        public void LoaderLoadsEveryTypeReusingLoadedAssemblies()
        {
            Loader loader = new Loader(new[] { root });
            LinkedList<Type> types = loader.All();
            // The test expects the type object already loaded here, not a second copy from the
            // copied file.
            Assert.Contains(typeof(VoidMethodProbe), types);
            Assert.Contains("Fresh.Lamp", types.Select(t => t.FullName));
            // Loading one file gives only that file's types, here the single class compiled in the
            // constructor.
            Assert.Equal(new[] { "Fresh.Lamp" }, loader.File(fresh).Select(t => t.FullName));
        }

        [Fact]
        public void DefaultRepositoriesAreTheExistingBeansFolders()
        {
            string personal = DirectoryManager.PersonalBeansRepository;
            Assert.EndsWith(Path.Combine("WelmeRen.NET", "Beans"), personal);
            // If a personal repository already exists, the test stops after the name check, so as
            // not to touch that folder.
            if (Directory.Exists(DirectoryManager.PersonalRepository))
                return;
            Assert.Null(DirectoryManager.DefaultBeansRepositories());
            Directory.CreateDirectory(personal);
            try
            {
                Assert.Equal(new[] { personal }, DirectoryManager.DefaultBeansRepositories());
            }
            finally
            {
                // The whole personal repository is deleted, which CreateDirectory made along with
                // its Beans folder.
                Directory.Delete(DirectoryManager.PersonalRepository, true);
            }
        }

        [Fact]
        public void DoublesTakeEitherDecimalMark()
        {
            // The thread's culture is saved and restored in finally, because the tests that follow
            // run on this thread.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                foreach (string name in new[] { "en-US", "fr-FR" })
                {
                    Thread.CurrentThread.CurrentCulture = new CultureInfo(name);
                    // In en-US and in fr-FR alike, both "3.5" and "3,5" give 3.5, so either mark
                    // is accepted whatever the culture.
                    Assert.Equal(3.5, BeanHelper.StringToDouble("3.5"));
                    Assert.Equal(3.5, BeanHelper.StringToDouble("3,5"));
                }
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void SequenceNumbersAreStrippedFromPayloads()
        {
            string payload;
            // Everything up to the first bar is dropped: "7|a|b" gives "a|b" and "7|" gives an
            // empty payload.
            Assert.True(BeanHelper.TryRemoveSequenceNumberFromString("7|a|b", out payload));
            Assert.Equal("a|b", payload);
            Assert.True(BeanHelper.TryRemoveSequenceNumberFromString("7|", out payload));
            Assert.Equal("", payload);
            foreach (string input in new[] { "x", "", null })
            {
                // Input with no bar, an empty string or null returns false, and the payload is set
                // to "".
                Assert.False(BeanHelper.TryRemoveSequenceNumberFromString(input, out payload));
                Assert.Equal("", payload);
            }
        }

        [Fact]
        public void LoggerWritesTheLevelAndCallsItsListeners()
        {
            List<object> heard = new List<object>();
            // The listener records each call as a triple of level, unformatted message and
            // arguments.
            Logger.LogDelegate listener = (level, msg, args) => heard.AddRange(new object[] { level, msg, args });
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            // Console output is captured and then restored in finally, along with removing the
            // listener, even if logging throws.
            Console.SetOut(output);
            Logger.LogEvent += listener;
            try
            {
                Logger.Warn("{0} lamps", 3);
                Logger.Error("plain");
            }
            finally
            {
                Logger.LogEvent -= listener;
                Console.SetOut(console);
            }
            // The level is padded to five characters before the colon, and the message is
            // formatted with its arguments: "WARN : 3 lamps".
            Assert.Equal(new[] { "WARN : 3 lamps", "ERROR: plain" }, output.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries));
            // The listener gets the raw format string and its argument array, and null arguments
            // for Error without arguments.
            Assert.Equal(new object[] { Logger.LogLevel.WARN, "{0} lamps", new object[] { 3 }, Logger.LogLevel.ERROR, "plain", null }, heard);
        }
    }
}
