/*
 * Tests the PDF export done by create_html, checking the files with the pdftotext, pdfdetach and
 * pdfinfo command-line tools run through Run. The default mode writes one PDF per message with its
 * attachments embedded. The attachments option saves attachments to an Attachments folder instead
 * of embedding them, and the merge option writes one PDF per folder, afterwards removing the
 * per-message and Attachments folders.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace OutlookExport.Tests
{
    public class PdfTests
    {
        /// <summary>
        /// Quarterly report has three attachments, but only two are expected to be embedded, so
        /// fwd.msg is not. Lunch's attachment name carries a Windows path. The two Sent Items
        /// messages both attach "report.csv", to test name collisions.
        /// </summary>
        const string Spec = @"{""folders"": [
            {""name"": ""Inbox"", ""messages"": [
              {""subject"": ""Quarterly report"", ""from_name"": ""Ann Lee"", ""from"": ""ann@example.com"", ""to"": [{""name"": ""Bob Day"", ""email"": ""bob@example.com""}],
               ""date"": ""2026-11-02T09:30:00Z"", ""body"": ""Figures attached."", ""html"": ""<html><body><p>Figures attached for Q3.</p></body></html>"",
               ""attachments"": [{""name"": ""report.csv"", ""text"": ""q,total\n3,42\n""}, {""name"": ""logo.bin"", ""text"": ""GIF89a""}, {""name"": ""fwd.msg"", ""text"": ""x""}]},
              {""subject"": ""Lunch"", ""from"": ""dee@example.com"", ""to"": [{""name"": ""Bob Day"", ""email"": ""bob@example.com""}], ""body"": ""Lunch at noon?"", ""attachments"": [{""name"": ""C:\\Users\\dee\\menu.txt"", ""text"": ""soup""}]}]},
            {""name"": ""Sent Items"", ""messages"": [
              {""subject"": ""Weekly figures"", ""from"": ""bob@example.com"", ""body"": ""Week 1"", ""attachments"": [{""name"": ""report.csv"", ""text"": ""w,1""}]},
              {""subject"": ""Weekly figures"", ""from"": ""bob@example.com"", ""body"": ""Week 2"", ""attachments"": [{""name"": ""report.csv"", ""text"": ""w,2""}]}]}]}";

        public PdfTests()
        {
            Aspose.Email.License.TestsBeginBehindCheck = true;
        }

        /// <summary>
        /// Standard output is read to the end before WaitForExit, so a tool that fills the pipe
        /// cannot block. The exit code and standard error are not looked at.
        /// </summary>
        static string Run(string tool, string arguments)
        {
            ProcessStartInfo start = new ProcessStartInfo(tool, arguments);
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            using (Process process = Process.Start(start))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        // The bytes of the PDF's embedded file number n, saved by pdfdetach.
        static string Embedded(string pdf, int n = 1)
        {
            // pdfdetach numbers embedded files from 1, and each one is saved next to the PDF under
            // its own suffix.
            string saved = pdf + ".embedded" + n;
            Run("pdfdetach", "-save " + n + " -o \"" + saved + "\" \"" + pdf + "\"");
            return File.ReadAllText(saved);
        }

        [Fact]
        public void Create_html_writes_a_pdf_per_message_with_its_attachment_embedded()
        {
            string output = Pst.Start(Pst.Write(Spec), "PDF");
            Convertion.create_html();
            string pdf = Path.Combine(output, "Inbox", "Quarterly report.pdf");
            string text = Run("pdftotext", "-raw \"" + pdf + "\" -");
            Assert.Contains("This pdf contains attachments", text);
            Assert.Contains("Quarterly report", text);
            Assert.Contains("ann@example.com", text);
            Assert.Contains("Figures attached for Q3.", text);
            Assert.Contains("2 embedded files", Run("pdfdetach", "-list \"" + pdf + "\""));
            // The embedding order is not fixed by the test, so both contents are sorted ordinally
            // first; "GIF89a" comes before "q,..." because 'G' sorts before 'q'.
            Assert.Equal(new[] { "GIF89a", "q,total\n3,42\n" }, new[] { Embedded(pdf, 1), Embedded(pdf, 2) }.OrderBy(bytes => bytes, StringComparer.Ordinal).ToArray());
            string lunch = Path.Combine(output, "Inbox", "Lunch.pdf");
            Assert.Contains("Lunch at noon?", Run("pdftotext", "-raw \"" + lunch + "\" -"));
            // The path in "C:\Users\dee\menu.txt" is dropped, and the file is embedded as
            // menu.txt.
            Assert.Equal("soup", Embedded(lunch));
        }

        [Fact]
        public void Attachments_option_saves_them_in_a_folder_and_embeds_nothing()
        {
            string output = Pst.Start(Pst.Write(Spec), "PDF", attachments: true);
            Convertion.create_html();
            Assert.Equal("q,total\n3,42\n", File.ReadAllText(Path.Combine(output, "Attachments", "report.csv")));
            // Five files are expected. fwd.msg is not saved, menu.txt loses its path, and the
            // three report.csv files become report.csv, report(1).csv and report(2).csv.
            Assert.Equal(new[] { "logo.bin", "menu.txt", "report(1).csv", "report(2).csv", "report.csv" }, Directory.GetFiles(Path.Combine(output, "Attachments")).Select(Path.GetFileName).OrderBy(n => n).ToArray());
            Assert.Contains("0 embedded files", Run("pdfdetach", "-list \"" + Path.Combine(output, "Inbox", "Quarterly report.pdf") + "\""));
        }

        [Fact]
        public void Merge_with_attachments_option_keeps_the_folder_and_embeds_no_other_folders_files()
        {
            string output = Pst.Start(Pst.Write(Spec), "PDF", merge: true, attachments: true);
            Convertion.create_html();
            Assert.Equal(new[] { "logo.bin", "menu.txt", "report(1).csv", "report(2).csv", "report.csv" }, Directory.GetFiles(Path.Combine(output, "Attachments")).Select(Path.GetFileName).OrderBy(n => n).ToArray());
            Assert.Contains("0 embedded files", Run("pdfdetach", "-list \"" + Path.Combine(output, "Sent Items.pdf") + "\""));
        }

        [Fact]
        public void Merge_goes_on_past_an_empty_folder_when_an_attachments_folder_is_left()
        {
            string output = Pst.Start(Pst.Write(@"{""folders"": [{""name"": ""Inbox"", ""messages"": []},
                {""name"": ""Sent Items"", ""messages"": [{""subject"": ""Sent figures"", ""from"": ""bob@example.com"", ""body"": ""Sent.""}]}]}"), "PDF", merge: true);
            // The Attachments folder is made by hand although the attachments option is off, and
            // Inbox is empty; Sent Items must still be merged.
            Directory.CreateDirectory(Path.Combine(output, "Attachments"));
            Convertion.create_html();
            Assert.Contains("Sent.", Run("pdftotext", "-raw \"" + Path.Combine(output, "Sent Items.pdf") + "\" -"));
        }

        [Fact]
        public void Merge_option_makes_one_pdf_per_folder_with_its_attachments()
        {
            string output = Pst.Start(Pst.Write(Spec), "PDF", merge: true);
            Convertion.create_html();
            string pdf = Path.Combine(output, "Inbox.pdf");
            // Inbox's two messages make a two-page merged PDF here.
            Assert.Contains("Pages:           2", Run("pdfinfo", "\"" + pdf + "\""));
            string text = Run("pdftotext", "-raw \"" + pdf + "\" -");
            Assert.Contains("Figures attached for Q3.", text);
            Assert.Contains("Lunch at noon?", text);
            string embedded = Run("pdfdetach", "-list \"" + pdf + "\"");
            Assert.Contains("3 embedded files", embedded);
            Assert.Contains("Quarterly report of report.csv", embedded);
            Assert.Contains("Lunch of menu.txt", embedded);
            Assert.Contains("2 embedded files", Run("pdfdetach", "-list \"" + Path.Combine(output, "Sent Items.pdf") + "\""));
            // After merging, neither the per-message Inbox folder nor the Attachments folder is
            // left behind.
            Assert.False(Directory.Exists(Path.Combine(output, "Inbox")));
            Assert.False(Directory.Exists(Path.Combine(output, "Attachments")));
        }
    }
}
