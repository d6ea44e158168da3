using System;
using System.IO;
using WinRtLibrary;
using Xunit;

namespace NetLibrary.Tests
{
    public class XbfCompilerTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "xbf-" + Guid.NewGuid().ToString("N"));
        private readonly XbfCompiler compiler = new XbfCompiler();

        public XbfCompilerTests()
        {
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "a.xaml"), Page("a"));
            File.WriteAllText(Path.Combine(dir, "b.xaml"), Page("b"));
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        private static string Page(string uid)
        {
            return "<Page xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\" x:Uid=\"" + uid + "\"/>";
        }

        private string In(string name)
        {
            return Path.Combine(dir, name);
        }

        [Fact]
        public void CompileFileWritesTheOutput()
        {
            Assert.True(compiler.CompileFile(In("a.xaml"), In("a.xbf")));
            Assert.Equal(Page("a"), File.ReadAllText(In("a.xbf")));

            File.WriteAllText(In("c.xaml"), "<Page>");
            Assert.False(compiler.CompileFile(In("c.xaml"), In("c.xbf")));
        }

        [Fact]
        public void CompileFilesSkipsMissingInputs()
        {
            Assert.True(compiler.CompileFiles(new[] { In("a.xaml"), In("missing.xaml"), In("b.xaml") }, new[] { In("a.xbf"), In("missing.xbf"), In("b.xbf") }));
            Assert.True(File.Exists(In("a.xbf")));
            Assert.False(File.Exists(In("missing.xbf")));
            Assert.Equal(Page("b"), File.ReadAllText(In("b.xbf")));

            Assert.False(compiler.CompileFiles(new[] { In("missing.xaml") }, new[] { In("missing.xbf") }));
            Assert.False(File.Exists(In("missing.xbf")));
        }

        [Fact]
        public void OutputFolderThatDoesNotExistFails()
        {
            Assert.False(compiler.CompileFile(In("a.xaml"), Path.Combine(dir, "none", "a.xbf")));
        }
    }
}
