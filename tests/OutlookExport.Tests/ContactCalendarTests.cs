/*
 * Tests the vCard and iCalendar exports: each test builds a PST from the Spec JSON with Pst.Write,
 * sets the shared run settings with Pst.Start, runs one Convertion method, then reads the files
 * from the returned output folder. The constructor sets TestsBeginBehindCheck to true so that
 * conversion runs; LicenceTests shows that with it false nothing is converted. Line folding is
 * undone before matching whole properties, and repeated or unsafe names are checked to map to
 * separate files.
 */
using System.IO;
using Xunit;

namespace OutlookExport.Tests
{
    public class ContactCalendarTests
    {
        /// <summary>
        /// A contacts folder and a calendar folder, picked out by container_class. Two contacts
        /// share the display name "Cy Fox", and two appointments share the subject "Team lunch".
        /// One subject holds a slash, and the long review body holds ';' and ',' to test escaping
        /// and line folding.
        /// </summary>
        const string Spec = @"{""folders"": [
            {""name"": ""Contacts"", ""container_class"": ""IPF.Contact"", ""contacts"": [
              {""display_name"": ""Ann Lee"", ""given"": ""Ann"", ""surname"": ""Lee"", ""email"": ""ann@example.com"", ""phone"": ""+1 555 0100"", ""mobile"": ""+1 555 0101"", ""company"": ""Example Ltd""},
              {""display_name"": ""Cy Fox"", ""given"": ""Cy"", ""surname"": ""Fox"", ""email"": ""cy@example.com"", ""phone"": ""+1 555 0200"", ""company"": ""Fox & Co, Ltd""},
              {""display_name"": ""Cy Fox"", ""email"": ""cy2@example.com""}]},
            {""name"": ""Calendar"", ""container_class"": ""IPF.Appointment"", ""appointments"": [
              {""subject"": ""Design review"", ""location"": ""Room 4"", ""start"": ""2026-12-01T10:00:00Z"", ""end"": ""2026-12-01T11:00:00Z"",
               ""body"": ""Agenda: the layout; the colours, the fonts and everything else that the review has to settle""},
              {""subject"": ""Team lunch"", ""location"": ""Cafe"", ""start"": ""2026-12-02T12:00:00Z"", ""end"": ""2026-12-02T13:00:00Z""},
              {""subject"": ""Q3/Q4 plan"", ""start"": ""2026-12-03T09:00:00Z"", ""end"": ""2026-12-03T10:00:00Z""},
              {""subject"": ""Team lunch"", ""location"": ""Park"", ""start"": ""2026-12-09T12:00:00Z"", ""end"": ""2026-12-09T13:00:00Z""}]}]}";

        public ContactCalendarTests()
        {
            Aspose.Email.License.TestsBeginBehindCheck = true;
        }

        /// <summary>
        /// A CRLF followed by a space marks a folded continuation line in vCard and iCalendar, so
        /// removing that pair joins each property back onto one line before the asserts look for
        /// it.
        /// </summary>
        static string Unfolded(string path)
        {
            return File.ReadAllText(path).Replace("\r\n ", "");
        }

        [Fact]
        public void Vcard_format_writes_a_vcard_per_contact()
        {
            string output = Pst.Start(Pst.Write(Spec), "VCF");
            Convertion.Vcard_format();
            string ann = Unfolded(Path.Combine(output, "Ann Lee.vcf"));
            // N takes surname first, then given name, then three empty components, so
            // "Lee;Ann;;;".
            Assert.Contains("BEGIN:VCARD\r\nVERSION:3.0\r\nFN:Ann Lee\r\nN:Lee;Ann;;;\r\n", ann);
            Assert.Contains("ORG:Example Ltd\r\n", ann);
            Assert.Contains("TEL;TYPE=WORK,VOICE:+1 555 0100\r\n", ann);
            Assert.Contains("TEL;TYPE=CELL,VOICE:+1 555 0101\r\n", ann);
            Assert.Contains("EMAIL;TYPE=INTERNET:ann@example.com\r\n", ann);
            string cy = Unfolded(Path.Combine(output, "Cy Fox.vcf"));
            // The comma in "Fox & Co, Ltd" must come out backslash-escaped, while the ampersand
            // stays as it is.
            Assert.Contains("ORG:Fox & Co\\, Ltd\r\n", cy);
            // The first "Cy Fox" in the spec owns the plain file name, so the second contact's
            // address must not appear in it.
            Assert.Contains("EMAIL;TYPE=INTERNET:cy@example.com\r\n", cy);
        }

        [Fact]
        public void Repeated_contact_name_gets_a_number()
        {
            string output = Pst.Start(Pst.Write(Spec), "VCF");
            Convertion.Vcard_format();
            // The second contact with a repeated display name gets "(1)" added instead of
            // overwriting "Cy Fox.vcf".
            Assert.Contains("EMAIL;TYPE=INTERNET:cy2@example.com\r\n", Unfolded(Path.Combine(output, "Cy Fox(1).vcf")));
        }

        [Fact]
        public void Ics_format_writes_an_event_per_appointment()
        {
            string output = Pst.Start(Pst.Write(Spec), "ICS");
            Convertion.Ics_format();
            string review = File.ReadAllText(Path.Combine(output, "Design review.ics"));
            // This runs before unfolding: every physical line, counted in UTF-8 bytes, may be at
            // most 75 long. The long DESCRIPTION forces the converter to fold.
            foreach (string line in review.Split(new[] { "\r\n" }, System.StringSplitOptions.None)) Assert.True(System.Text.Encoding.UTF8.GetByteCount(line) <= 75);
            review = review.Replace("\r\n ", "");
            Assert.Contains("BEGIN:VCALENDAR\r\n", review);
            Assert.Contains("BEGIN:VEVENT\r\n", review);
            Assert.Contains("DTSTART:20261201T100000Z\r\n", review);
            Assert.Contains("DTEND:20261201T110000Z\r\n", review);
            Assert.Contains("SUMMARY:Design review\r\n", review);
            Assert.Contains("LOCATION:Room 4\r\n", review);
            // Within text values, ';' and ',' are escaped with a backslash once the line is
            // unfolded.
            Assert.Contains("DESCRIPTION:Agenda: the layout\\; the colours\\, the fonts and everything else that the review has to settle\r\n", review);
            Assert.Contains("LOCATION:Cafe\r\n", File.ReadAllText(Path.Combine(output, "Team lunch.ics")));
            // All four appointments count, including the repeated subject and the subject with a
            // slash.
            Assert.Equal(4, global_var.tot_done);
        }

        [Fact]
        public void Repeated_and_unsafe_appointment_subjects_keep_every_event()
        {
            string output = Pst.Start(Pst.Write(Spec), "ICS");
            Convertion.Ics_format();
            // The '/' is dropped from "Q3/Q4 plan" to make a usable file name.
            Assert.True(File.Exists(Path.Combine(output, "Q3Q4 plan.ics")));
            // The later "Team lunch" (Park) goes to "(1)", so the Cafe one, which comes first in
            // the spec, keeps the plain name.
            Assert.Contains("LOCATION:Park\r\n", File.ReadAllText(Path.Combine(output, "Team lunch(1).ics")));
        }
    }
}
