/*
 * Tests the mail exports (MSG, EML and EMLX) for fields, bodies, attachments and dates, reading
 * the results with MsgReader and MimeKit. It also covers the deleted-items option, name
 * collisions, a subject too long for a file name and the stop flag. Each test goes Pst.Write, then
 * Pst.Start, then one Convertion method, then reads files under output/<folder>/<subject>.<ext>.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using MimeKit;
using Xunit;

namespace OutlookExport.Tests
{
    public class MailTests
    {
        /// <summary>
        /// Seven messages spread over five folders. The first Inbox message carries every field and
        /// an attachment, the second repeats its subject, and the third has a '/' in its subject.
        /// </summary>
        public const string Spec = @"{""folders"": [
            {""name"": ""Inbox"", ""messages"": [{""subject"": ""Quarterly report"", ""from_name"": ""Ann Lee"", ""from"": ""ann@example.com"",
                ""to"": [{""name"": ""Bob Day"", ""email"": ""bob@example.com""}], ""cc"": [{""name"": ""Cy Fox"", ""email"": ""cy@example.com""}],
                ""date"": ""2026-11-02T09:30:00Z"", ""body"": ""Figures attached.\r\n"", ""html"": ""<html><body><p>Figures <b>attached</b>.</p></body></html>"",
                ""attachments"": [{""name"": ""report.csv"", ""text"": ""q,total\n3,42\n""}]},
              {""subject"": ""Quarterly report"", ""from"": ""ann@example.com"", ""body"": ""again""},
              {""subject"": ""Q3/Q4 plan"", ""from"": ""cy@example.com"", ""body"": ""plan""}]},
            {""name"": ""Sent Items"", ""messages"": [{""subject"": ""Sent one"", ""from"": ""bob@example.com""}]},
            {""name"": ""Drafts"", ""messages"": [{""subject"": ""Draft one""}]},
            {""name"": ""Outbox"", ""messages"": [{""subject"": ""Out one"", ""from"": ""bob@example.com""}]},
            {""name"": ""Deleted Items"", ""messages"": [{""subject"": ""Deleted one"", ""from"": ""eve@example.com""}]}]}";

        public MailTests()
        {
            Aspose.Email.License.TestsBeginBehindCheck = true;
        }

        /// <summary>
        /// EML and EMLX both hold an RFC 822 message, so both checks share this assertion. It
        /// expects exactly one From, one To and one Cc, both text and HTML bodies, and exactly one
        /// attachment.
        /// </summary>
        static void AssertQuarterlyReport(MimeMessage message)
        {
            Assert.Equal("Quarterly report", message.Subject);
            Assert.Equal("ann@example.com", message.From.Mailboxes.Single().Address);
            Assert.Equal("bob@example.com", message.To.Mailboxes.Single().Address);
            Assert.Equal("cy@example.com", message.Cc.Mailboxes.Single().Address);
            Assert.Contains("Figures attached.", message.TextBody);
            Assert.Contains("<b>attached</b>", message.HtmlBody);
            MimePart attachment = message.Attachments.OfType<MimePart>().Single();
            Assert.Equal("report.csv", attachment.FileName);
            using (MemoryStream data = new MemoryStream())
            {
                // DecodeTo undoes the transfer encoding (such as base64), so the raw bytes can be
                // compared with the attachment text in the spec.
                attachment.Content.DecodeTo(data);
                Assert.Equal("q,total\n3,42\n", Encoding.UTF8.GetString(data.ToArray()));
            }
        }

        [Fact]
        public void Msg_format_writes_the_messages_as_msg()
        {
            string output = Pst.Start(Pst.Write(Spec), "MSG");
            Convertion.Msg_format();
            using (MsgReader.Outlook.Storage.Message msg = new MsgReader.Outlook.Storage.Message(Path.Combine(output, "Inbox", "Quarterly report.msg")))
            {
                Assert.Equal("Quarterly report", msg.Subject);
                Assert.Equal("ann@example.com", msg.Sender.Email);
                // In the MSG the recipients are listed in order: To first, then Cc.
                Assert.Equal(new[] { "bob@example.com", "cy@example.com" }, msg.Recipients.Select(r => r.Email).ToArray());
                Assert.Contains("Figures attached.", msg.BodyText);
                Assert.Contains("<b>attached</b>", msg.BodyHtml);
                // SentOn is nullable, so .Value throws if the MSG has no sent date; the comparison
                // is made in UTC.
                Assert.Equal(new DateTime(2026, 11, 2, 9, 30, 0, DateTimeKind.Utc), msg.SentOn.Value.UtcDateTime);
                MsgReader.Outlook.Storage.Attachment attachment = msg.Attachments.OfType<MsgReader.Outlook.Storage.Attachment>().Single();
                Assert.Equal("report.csv", attachment.FileName);
                Assert.Equal("q,total\n3,42\n", Encoding.UTF8.GetString(attachment.Data));
            }
            // Seven is every message in all five folders, because the default del_emails is "All".
            Assert.Equal(7, global_var.tot_done);
        }

        [Fact]
        public void Eml_format_writes_the_messages_as_rfc822()
        {
            string output = Pst.Start(Pst.Write(Spec), "EML");
            Convertion.Eml_format();
            AssertQuarterlyReport(MimeMessage.Load(Path.Combine(output, "Inbox", "Quarterly report.eml")));
        }

        [Fact]
        public void Emlx_format_writes_the_byte_count_the_message_and_its_plist()
        {
            string output = Pst.Start(Pst.Write(Spec), "EMLX");
            Convertion.Emlx_format();
            byte[] file = File.ReadAllBytes(Path.Combine(output, "Inbox", "Quarterly report.emlx"));
            // The EMLX layout is a first line holding the message length in ASCII digits, then
            // that many message bytes, then an XML plist. For example, "512\n" puts the newline at
            // index 3, the message at bytes 4 to 515 and the plist from byte 516.
            int newline = Array.IndexOf(file, (byte)'\n');
            int count = int.Parse(Encoding.ASCII.GetString(file, 0, newline));
            AssertQuarterlyReport(MimeMessage.Load(new MemoryStream(file, newline + 1, count)));
            Assert.StartsWith("<?xml", Encoding.UTF8.GetString(file, newline + 1 + count, file.Length - newline - 1 - count));
        }

        [Theory]
        [InlineData("All", "Inbox,Sent Items,Drafts,Outbox,Deleted Items")]
        [InlineData("Except", "Inbox,Sent Items,Drafts,Outbox")]
        [InlineData("Only", "Deleted Items")]
        public void Deleted_items_option_picks_the_folders(string del_emails, string folders)
        {
            string output = Pst.Start(Pst.Write(Spec), "MSG", del_emails);
            Convertion.Msg_format();
            // Only folders that hold at least one file count, so an empty folder created along the
            // way does not make the check fail.
            string[] written = Directory.GetDirectories(output).Where(d => Directory.GetFiles(d).Length > 0).Select(Path.GetFileName).OrderBy(n => n).ToArray();
            Assert.Equal(folders.Split(',').OrderBy(n => n).ToArray(), written);
        }

        [Fact]
        public void Repeated_and_unsafe_subjects_get_their_own_file_names()
        {
            string output = Pst.Start(Pst.Write(Spec), "MSG", "Except");
            Convertion.Msg_format();
            // The second "Quarterly report" gets "(1)", and the '/' is removed from "Q3/Q4 plan".
            Assert.True(File.Exists(Path.Combine(output, "Inbox", "Quarterly report(1).msg")));
            Assert.True(File.Exists(Path.Combine(output, "Inbox", "Q3Q4 plan.msg")));
        }

        [Theory]
        [InlineData("MSG")]
        [InlineData("EML")]
        [InlineData("EMLX")]
        public void A_subject_too_long_for_a_file_name_loses_no_other_message(string format)
        {
            // Each repeat is 53 characters, so six of them make a 318-character subject. The test
            // only asks that the message after it is still written, not what happens to the long
            // one.
            string subject = string.Concat(Enumerable.Repeat("Fwd: minutes of the planning meeting and its actions ", 6));
            string output = Pst.Start(Pst.Write(@"{""folders"": [{""name"": ""Inbox"", ""messages"": [{""subject"": """ + subject + @"""}, {""subject"": ""After it""}]}]}"), format);
            if (format == "MSG") Convertion.Msg_format();
            else if (format == "EML") Convertion.Eml_format();
            else Convertion.Emlx_format();
            Assert.True(File.Exists(Path.Combine(output, "Inbox", "After it." + format.ToLowerInvariant())));
        }

        [Fact]
        public void Stop_before_the_call_converts_nothing()
        {
            string output = Pst.Start(Pst.Write(Spec), "MSG");
            // This must come after Pst.Start, which resets stp_all to false.
            global_var.stp_all = true;
            Convertion.Msg_format();
            Assert.Equal(0, global_var.tot_done);
            // Directory.GetFiles throws if the folder is missing, so this test also needs
            // Msg_format to leave the output folder in place while writing no file into it.
            Assert.Empty(Directory.GetFiles(output, "*", SearchOption.AllDirectories));
        }
    }
}
