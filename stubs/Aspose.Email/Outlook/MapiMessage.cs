// Part of the Aspose.Email stand-in (not the real library): an Outlook item read from the PST through libpff,
// saved as an Outlook .msg through MsgKit.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Aspose.Email.Mail;
using Aspose.Email.Outlook.Pst;

namespace Aspose.Email.Outlook
{
    public interface IMapiMessageItem
    {
    }

    public class MapiMessage : IMapiMessageItem
    {
        internal readonly IntPtr item;

        internal MapiMessage(IntPtr item)
        {
            this.item = item;
        }

        public string Subject
        {
            get { return Pff.String(item, 0, 0x0037); }
        }

        // The HTML body; a message without one gets its text body as HTML.
        public string BodyHtml
        {
            get
            {
                string html = Html;
                if (html != null || Body == null) return html;
                return "<html><body><pre>" + WebUtility.HtmlEncode(Body) + "</pre></body></html>";
            }
        }

        public string SenderEmailAddress
        {
            get { return Pff.String(item, 0, 0x0C1F); }
        }

        public string DisplayTo
        {
            get { return Pff.String(item, 0, 0x0E04) ?? ""; }
        }

        public string MessageClass
        {
            get { return Pff.String(item, 0, 0x001A); }
        }

        public DateTime DeliveryTime
        {
            get { return Pff.Time(item, 0, 0x0E06) ?? Pff.Time(item, 0, 0x0039) ?? DateTime.MinValue; }
        }

        internal string SenderName
        {
            get { return Pff.String(item, 0, 0x0C1A); }
        }

        internal string Body
        {
            get { return Pff.String(item, 0, 0x1000); }
        }

        // PidTagHtml is bytes in the message's internet code page (PidTagInternetCodepage), UTF-8 when unset.
        internal string Html
        {
            get
            {
                byte[] html = Pff.Value(item, 0, 0x1013, out uint type);
                if (html == null) return null;
                return Encoding.GetEncoding(Pff.Int32(item, 0, 0x3FDE) ?? 65001).GetString(html).TrimEnd('\0');
            }
        }

        // Recipients: display name, address and PidTagRecipientType (1 To, 2 Cc, 3 Bcc).
        internal List<Tuple<string, string, int>> Recipients
        {
            get
            {
                List<Tuple<string, string, int>> recipients = new List<Tuple<string, string, int>>();
                IntPtr table = Pff.Recipients(item);
                if (table == IntPtr.Zero) return recipients;
                int count = Pff.RecordSets(table);
                for (int i = 0; i < count; i++)
                {
                    recipients.Add(Tuple.Create(Pff.String(table, i, 0x3001), Pff.String(table, i, 0x39FE) ?? Pff.String(table, i, 0x3003),
                        Pff.Int32(table, i, 0x0C15) ?? 1));
                }
                return recipients;
            }
        }

        internal MapiAttachmentCollection Attachments
        {
            get
            {
                MapiAttachmentCollection attachments = new MapiAttachmentCollection();
                int count = Pff.AttachmentCount(item);
                for (int i = 0; i < count; i++)
                {
                    IntPtr attachment = Pff.Attachment(item, i);
                    attachments.Add(new MapiAttachment(Pff.String(attachment, 0, 0x3707) ?? Pff.String(attachment, 0, 0x3704),
                        Pff.AttachmentData(attachment)));
                }
                return attachments;
            }
        }

        public void Save(string path)
        {
            using (MsgKit.Email msg = new MsgKit.Email(new MsgKit.Sender(SenderEmailAddress ?? "", SenderName ?? ""), Subject ?? ""))
            {
                foreach (Tuple<string, string, int> recipient in Recipients)
                {
                    if (recipient.Item3 == 2) msg.Recipients.AddCc(recipient.Item2, recipient.Item1);
                    else if (recipient.Item3 == 3) msg.Recipients.AddBcc(recipient.Item2, recipient.Item1);
                    else msg.Recipients.AddTo(recipient.Item2, recipient.Item1);
                }
                msg.BodyText = Body;
                msg.BodyHtml = Html;
                msg.SentOn = DeliveryTime;
                foreach (MapiAttachment attachment in Attachments)
                {
                    msg.Attachments.Add(new MemoryStream(attachment.data), attachment.LongFileName);
                }
                msg.Save(path);
            }
        }

        // A contact or an appointment as such; any other item as it is.
        public IMapiMessageItem ToMapiMessageItem()
        {
            string messageClass = MessageClass ?? "";
            if (messageClass.StartsWith("IPM.Contact")) return new MapiContact(item);
            if (messageClass.StartsWith("IPM.Appointment")) return new MapiCalendar(item);
            return this;
        }
    }

    public class MapiAttachment
    {
        internal readonly byte[] data;

        internal MapiAttachment(string longFileName, byte[] data)
        {
            LongFileName = longFileName;
            this.data = data;
        }

        public string LongFileName { get; }

        public void Save(string path)
        {
            File.WriteAllBytes(path, data);
        }
    }

    public class MapiAttachmentCollection : List<MapiAttachment>
    {
    }

    public class MailMessageInterpretor
    {
        // The item as a mail message: sender, recipients, subject, date, text and HTML body, attachments.
        public MailMessage Interpret(MapiMessage message)
        {
            MailMessage mail = new MailMessage();
            mail.Subject = message.Subject;
            mail.From = string.IsNullOrEmpty(message.SenderEmailAddress) ? null : new MailAddress(message.SenderEmailAddress, message.SenderName);
            foreach (Tuple<string, string, int> recipient in message.Recipients)
            {
                if (recipient.Item3 != 3) (recipient.Item3 == 2 ? mail.CC : mail.To).Add(new MailAddress(recipient.Item2, recipient.Item1));
            }
            mail.Date = message.DeliveryTime;
            mail.TextBody = message.Body;
            mail.HtmlBody = message.Html;
            mail.IsBodyHtml = mail.HtmlBody != null;
            mail.Attachments.AddRange(message.Attachments);
            return mail;
        }
    }

    public class MailMessageInterpretorFactory
    {
        public static MailMessageInterpretorFactory Instance { get; } = new MailMessageInterpretorFactory();

        public MailMessageInterpretor GetIntepretor(string messageClass)
        {
            return new MailMessageInterpretor();
        }
    }
}
