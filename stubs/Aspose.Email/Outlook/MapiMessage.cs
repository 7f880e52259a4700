// Part of the Aspose.Email stand-in (not the real library): an Outlook item read from the PST.
using System;

namespace Aspose.Email.Outlook
{
    public class MapiMessage
    {
        public string Subject { get { throw new NotSupportedException(); } }
        public string BodyHtml { get { throw new NotSupportedException(); } }
        public string SenderEmailAddress { get { throw new NotSupportedException(); } }
        public string DisplayTo { get { throw new NotSupportedException(); } }
        public string MessageClass { get { throw new NotSupportedException(); } }
        public DateTime DeliveryTime { get { throw new NotSupportedException(); } }

        public void Save(string path)
        {
            throw new NotSupportedException();
        }

        public IMapiMessageItem ToMapiMessageItem()
        {
            throw new NotSupportedException();
        }
    }

    public interface IMapiMessageItem
    {
    }

    public enum ContactSaveFormat
    {
        VCard
    }

    public class MapiContactNameInfo
    {
        public string DisplayName { get { throw new NotSupportedException(); } }
    }

    public class MapiContact : IMapiMessageItem
    {
        public MapiContactNameInfo NameInfo { get { throw new NotSupportedException(); } }

        public void Save(string path, ContactSaveFormat format)
        {
            throw new NotSupportedException();
        }
    }

    public class MapiCalendar : IMapiMessageItem
    {
        public string Subject { get { throw new NotSupportedException(); } }

        public void Save(string path, Aspose.Email.Mail.AppointmentSaveFormat format)
        {
            throw new NotSupportedException();
        }
    }

    public class MapiAttachment
    {
        public string LongFileName { get { throw new NotSupportedException(); } }

        public void Save(string path)
        {
            throw new NotSupportedException();
        }
    }

    public class MapiAttachmentCollection : System.Collections.Generic.List<MapiAttachment>
    {
    }

    public class MailMessageInterpretor
    {
        public Aspose.Email.Mail.MailMessage Interpret(MapiMessage message)
        {
            throw new NotSupportedException();
        }
    }

    public class MailMessageInterpretorFactory
    {
        public static MailMessageInterpretorFactory Instance { get; } = new MailMessageInterpretorFactory();

        public MailMessageInterpretor GetIntepretor(string messageClass)
        {
            throw new NotSupportedException();
        }
    }
}
