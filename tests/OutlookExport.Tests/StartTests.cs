/*
 * Builds a one-message store, runs Main from its folder with relative paths, and checks that the
 * converted message lands under that folder's output directory.
 */
using System;
using System.IO;
using Xunit;

namespace OutlookExport.Tests
{
    public class StartTests
    {
        [Fact]
        public void Main_converts_into_an_output_folder_given_relative_to_the_current_one()
        {
            Aspose.Email.License.TestsBeginBehindCheck = true;
            string pst = Pst.Write(@"{""folders"": [{""name"": ""Inbox"", ""messages"": [{""subject"": ""Hello"", ""from"": ""a@b.c""}]}]}");
            Pst.Start(pst, "MSG");
            string current = Environment.CurrentDirectory;
            // Main receives relative names, so they resolve against the store's folder.
            Environment.CurrentDirectory = Path.GetDirectoryName(pst);
            try
            {
                Program.Main(new[] { "test.pst", "out", "msg" });
            }
            finally
            {
                // Restored even if Main throws, so other tests keep the original directory.
                Environment.CurrentDirectory = current;
            }
            Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(pst), "out", "MSG", "test", "Inbox", "Hello.msg")));
        }
    }
}
