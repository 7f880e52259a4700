// Part of the Aspose.Email stand-in (not the real library): contacts written as vCard 3.0 and appointments as
// iCalendar, read from the PST through libpff.
using System;
using System.IO;
using System.Text;
using Aspose.Email.Mail;
using Aspose.Email.Outlook.Pst;

namespace Aspose.Email.Outlook
{
    public enum ContactSaveFormat
    {
        VCard
    }

    public class MapiContactNameInfo
    {
        internal MapiContactNameInfo(string displayName)
        {
            DisplayName = displayName;
        }

        public string DisplayName { get; }
    }

    public class MapiContact : IMapiMessageItem
    {
        readonly IntPtr item;

        internal MapiContact(IntPtr item)
        {
            this.item = item;
        }

        public MapiContactNameInfo NameInfo
        {
            get { return new MapiContactNameInfo(Pff.String(item, 0, 0x3001)); }
        }

        public void Save(string path, ContactSaveFormat format)
        {
            StringBuilder card = new StringBuilder();
            ContentLines.Add(card, "BEGIN", "VCARD");
            ContentLines.Add(card, "VERSION", "3.0");
            ContentLines.Add(card, "FN", ContentLines.Escape(NameInfo.DisplayName ?? ""));
            ContentLines.Add(card, "N", ContentLines.Escape(Pff.String(item, 0, 0x3A11) ?? "") + ";" + ContentLines.Escape(Pff.String(item, 0, 0x3A06) ?? "") + ";;;");
            ContentLines.AddText(card, "ORG", Pff.String(item, 0, 0x3A16));
            ContentLines.AddText(card, "TEL;TYPE=WORK,VOICE", Pff.String(item, 0, 0x3A08));
            ContentLines.AddText(card, "TEL;TYPE=CELL,VOICE", Pff.String(item, 0, 0x3A1C));
            // PidLidEmail1EmailAddress, a named property that libpff resolves through the name-to-id map
            ContentLines.AddText(card, "EMAIL;TYPE=INTERNET", Pff.String(item, 0, 0x8083));
            ContentLines.Add(card, "END", "VCARD");
            File.WriteAllText(path, card.ToString(), new UTF8Encoding(false));
        }
    }

    public class MapiCalendar : IMapiMessageItem
    {
        readonly IntPtr item;

        internal MapiCalendar(IntPtr item)
        {
            this.item = item;
        }

        public string Subject
        {
            get { return Pff.String(item, 0, 0x0037); }
        }

        public void Save(string path, AppointmentSaveFormat format)
        {
            StringBuilder calendar = new StringBuilder();
            ContentLines.Add(calendar, "BEGIN", "VCALENDAR");
            ContentLines.Add(calendar, "VERSION", "2.0");
            ContentLines.Add(calendar, "PRODID", "-//OutlookExport//Aspose.Email stand-in//EN");
            ContentLines.Add(calendar, "BEGIN", "VEVENT");
            ContentLines.Add(calendar, "UID", Pff.Identifier(item).ToString("X8") + "@pst");
            ContentLines.Add(calendar, "DTSTAMP", Utc(DateTime.UtcNow));
            // PidLidAppointmentStartWhole / EndWhole, else PidTagStartDate / PidTagEndDate
            DateTime? start = Pff.Time(item, 0, 0x820D) ?? Pff.Time(item, 0, 0x0060);
            DateTime? end = Pff.Time(item, 0, 0x820E) ?? Pff.Time(item, 0, 0x0061);
            if (start.HasValue) ContentLines.Add(calendar, "DTSTART", Utc(start.Value));
            if (end.HasValue) ContentLines.Add(calendar, "DTEND", Utc(end.Value));
            ContentLines.AddText(calendar, "SUMMARY", Subject);
            ContentLines.AddText(calendar, "LOCATION", Pff.String(item, 0, 0x8208));
            ContentLines.AddText(calendar, "DESCRIPTION", Pff.String(item, 0, 0x1000));
            ContentLines.Add(calendar, "END", "VEVENT");
            ContentLines.Add(calendar, "END", "VCALENDAR");
            File.WriteAllText(path, calendar.ToString(), new UTF8Encoding(false));
        }

        static string Utc(DateTime time)
        {
            return time.ToUniversalTime().ToString("yyyyMMdd'T'HHmmss'Z'");
        }
    }

    // Content lines as vCard (RFC 6350) and iCalendar (RFC 5545) write them: text escaped, lines folded at
    // 75 octets with CRLF and a space.
    internal static class ContentLines
    {
        internal static string Escape(string text)
        {
            return text.Replace("\\", "\\\\").Replace(";", "\\;").Replace(",", "\\,").Replace("\r\n", "\\n").Replace("\n", "\\n");
        }

        internal static void AddText(StringBuilder lines, string name, string text)
        {
            if (!string.IsNullOrEmpty(text)) Add(lines, name, Escape(text));
        }

        internal static void Add(StringBuilder lines, string name, string value)
        {
            string line = name + ":" + value;
            int octets = 0;
            for (int i = 0; i < line.Length; i++)
            {
                int chars = char.IsHighSurrogate(line[i]) && i + 1 < line.Length ? 2 : 1;
                int size = Encoding.UTF8.GetByteCount(line.ToCharArray(i, chars));
                if (octets + size > 75)
                {
                    lines.Append("\r\n ");
                    octets = 1;
                }
                lines.Append(line, i, chars);
                octets += size;
                i += chars - 1;
            }
            lines.Append("\r\n");
        }
    }
}
