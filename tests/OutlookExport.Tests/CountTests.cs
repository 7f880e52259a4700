/*
 * Checks that Tot_Email sets global_var.tot_count for the selected format. In this spec, MSG
 * expects 6, although the six mail folders hold seven messages. VCF expects 3 and ICS expects 1,
 * which match the items in the contacts folder and the calendar folder.
 */
using Xunit;

namespace OutlookExport.Tests
{
    public class CountTests
    {
        const string Spec = @"{""display_name"": ""Count"", ""folders"": [
            {""name"": ""Inbox"", ""messages"": [{""subject"": ""a""}, {""subject"": ""b""}]},
            {""name"": ""Sent Items"", ""messages"": [{""subject"": ""c""}]},
            {""name"": ""Drafts"", ""messages"": [{""subject"": ""d""}]},
            {""name"": ""Outbox"", ""messages"": [{""subject"": ""e""}]},
            {""name"": ""Deleted Items"", ""messages"": [{""subject"": ""f""}]},
            {""name"": ""Junk Email"", ""messages"": [{""subject"": ""g""}]},
            {""name"": ""Contacts"", ""container_class"": ""IPF.Contact"", ""contacts"": [{""display_name"": ""Ann""}, {""display_name"": ""Bo""}, {""display_name"": ""Cy""}]},
            {""name"": ""Calendar"", ""container_class"": ""IPF.Appointment"", ""appointments"": [{""subject"": ""x"", ""start"": ""2026-12-01T10:00:00Z""}]}]}";

        [Theory]
        [InlineData("MSG", 6)]
        [InlineData("VCF", 3)]
        [InlineData("ICS", 1)]
        public void Tot_Email_counts_the_folders_of_the_format(string format, int expected)
        {
            // Pst.Start resets tot_done but not tot_count, so the value read below comes only from
            // Tot_Email.
            Pst.Start(Pst.Write(Spec), format);
            Convertion.Tot_Email();
            Assert.Equal(expected, global_var.tot_count);
        }
    }
}
