// Part of the Aspose.Email stand-in (not the real library): appends messages to an mbox file in mboxrd form.
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Aspose.Email.Mail;
using MimeKit;

namespace Aspose.Email.Formats.Mbox
{
    public abstract class MboxStorageWriter : IDisposable
    {
        public abstract void WriteMessage(MailMessage message);

        public abstract void Dispose();
    }

    public class MboxrdStorageWriter : MboxStorageWriter
    {
        // Latin-1 maps every byte to one char and back, so the message's bytes pass through the quoting unchanged.
        static readonly Encoding Bytes = Encoding.GetEncoding(28591);
        readonly Stream stream;
        readonly bool leaveOpen;

        public MboxrdStorageWriter(Stream stream, bool leaveOpen)
        {
            this.stream = stream;
            this.leaveOpen = leaveOpen;
        }

        // A "From <sender> <asctime date>" line, the message with each line matching ^>*From given one more '>',
        // then a blank line.
        public override void WriteMessage(MailMessage message)
        {
            string sender = message.From == null || message.From.Address.Length == 0 ? "MAILER-DAEMON" : message.From.Address;
            string date = string.Format(CultureInfo.InvariantCulture, "{0:ddd MMM} {1,2} {0:HH:mm:ss yyyy}", message.Date, message.Date.Day);
            string text = Regex.Replace(Bytes.GetString(message.ToRfc822(NewLineFormat.Unix)), "^(>*From )", ">$1", RegexOptions.Multiline);
            byte[] entry = Bytes.GetBytes("From " + sender + " " + date + "\n" + text + (text.EndsWith("\n") ? "" : "\n") + "\n");
            stream.Write(entry, 0, entry.Length);
        }

        public override void Dispose()
        {
            stream.Flush();
            if (!leaveOpen) stream.Dispose();
        }
    }
}
