// Part of the Aspose.Email stand-in (not the real library): writes messages to an mbox file.
using System;
using System.IO;
using Aspose.Email.Mail;

namespace Aspose.Email.Formats.Mbox
{
    public abstract class MboxStorageWriter : IDisposable
    {
        public abstract void WriteMessage(MailMessage message);

        public abstract void Dispose();
    }

    public class MboxrdStorageWriter : MboxStorageWriter
    {
        public MboxrdStorageWriter(Stream stream, bool leaveOpen)
        {
        }

        public override void WriteMessage(MailMessage message)
        {
            throw new NotSupportedException();
        }

        public override void Dispose()
        {
        }
    }
}
