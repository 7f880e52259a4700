/*
 * With TestsBeginBehindCheck false, Msg_format must convert no message and must not even create
 * the output folder. The flag is set inside the test because this class has no constructor, and
 * the other test classes set it to true in theirs.
 */
using System.IO;
using Xunit;

namespace OutlookExport.Tests
{
    public class LicenceTests
    {
        [Fact]
        public void Without_a_licence_nothing_is_converted()
        {
            Aspose.Email.License.TestsBeginBehindCheck = false;
            string output = Pst.Start(Pst.Write(@"{""folders"": [{""name"": ""Inbox"", ""messages"": [{""subject"": ""a"", ""from"": ""a@b.c""}]}]}"), "MSG");
            Convertion.Msg_format();
            Assert.Equal(0, global_var.tot_done);
            Assert.False(Directory.Exists(output));
        }
    }
}
