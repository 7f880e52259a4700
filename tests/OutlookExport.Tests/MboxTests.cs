/*
 * Tests the MBOX export: one Inbox.mbox per folder, in mboxrd form, with each message opened by a
 * From_ separator line and body lines beginning with "From " quoted. The test checks the raw text
 * first, then parses the file back with MimeKit's mbox parser and compares the subjects, senders
 * and bodies after undoing the quoting.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using MimeKit;
using Xunit;

namespace OutlookExport.Tests
{
    public class MboxTests
    {
        /// <summary>
        /// The first body has one line starting "From " and one starting "&gt;From ", so that both
        /// levels of quoting are tested.
        /// </summary>
        const string Spec = @"{""folders"": [
            {""name"": ""Inbox"", ""messages"": [
              {""subject"": ""Minutes"", ""from_name"": ""Ann Lee"", ""from"": ""ann@example.com"", ""to"": [{""name"": ""Bob Day"", ""email"": ""bob@example.com""}],
               ""date"": ""2026-11-02T09:30:00Z"", ""body"": ""Notes below.\r\nFrom the desk of Ann\r\n>From an old reply\r\n""},
              {""subject"": ""Lunch"", ""from"": ""dee@example.com"", ""date"": ""2026-11-04T11:15:00Z"", ""body"": ""Lunch at noon?""}]}]}";

        [Fact]
        public void Mbox_format_writes_the_folder_as_mboxrd()
        {
            Aspose.Email.License.TestsBeginBehindCheck = true;
            string output = Pst.Start(Pst.Write(Spec), "MBOX");
            Convertion.Mbox_format();
            string mbox = Path.Combine(output, "Inbox", "Inbox.mbox");
            string text = File.ReadAllText(mbox);
            // The separator is the sender address followed by an asctime-style date, with the day
            // padded by a space: "Nov  2".
            Assert.StartsWith("From ann@example.com Mon Nov  2 09:30:00 2026\n", text);
            Assert.Contains("\n>From the desk of Ann", text);
            // mboxrd adds one '>' to every line matching ">*From ", so ">From an old reply"
            // becomes ">>From an old reply".
            Assert.Contains("\n>>From an old reply", text);
            List<MimeMessage> messages = new List<MimeMessage>();
            using (FileStream stream = File.OpenRead(mbox))
            {
                MimeParser parser = new MimeParser(stream, MimeFormat.Mbox);
                while (!parser.IsEndOfStream) messages.Add(parser.ParseMessage());
            }
            Assert.Equal(2, messages.Count);
            Assert.Equal("Minutes", messages[0].Subject);
            Assert.Equal("ann@example.com", ((MailboxAddress)messages[0].From[0]).Address);
            // This strips one '>' from each line matching ">+From ": ">From the desk" becomes
            // "From the desk", and ">>From an old reply" becomes ">From an old reply".
            string body = Regex.Replace(messages[0].TextBody, "^>(>*From )", "$1", RegexOptions.Multiline);
            Assert.Equal("Notes below.\nFrom the desk of Ann\n>From an old reply\n", body.Replace("\r\n", "\n"));
            Assert.Equal("Lunch", messages[1].Subject);
            Assert.Equal("dee@example.com", ((MailboxAddress)messages[1].From[0]).Address);
            Assert.Equal("Lunch at noon?", messages[1].TextBody.TrimEnd());
        }
    }
}
