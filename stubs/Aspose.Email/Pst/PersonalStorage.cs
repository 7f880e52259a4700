// Part of the Aspose.Email stand-in (not the real library): the PST file and its folders, read through libpff.
using System;
using System.Collections.Generic;
using Aspose.Email.Outlook;

namespace Aspose.Email.Outlook.Pst
{
    public class PersonalStorage : IDisposable
    {
        readonly IntPtr file;

        PersonalStorage(IntPtr file)
        {
            this.file = file;
        }

        public static PersonalStorage FromFile(string path)
        {
            return new PersonalStorage(Pff.Open(path));
        }

        public void Dispose()
        {
            Pff.Close(file);
        }

        // The IPM subtree ("Top of Personal Folders"): its node id ends the store's PidTagIpmSubTreeEntryId.
        public FolderInfo RootFolder
        {
            get
            {
                byte[] entryId = Pff.Value(Pff.MessageStore(file), 0, 0x35E0, out uint type);
                return new FolderInfo(Pff.ItemById(file, BitConverter.ToUInt32(entryId, entryId.Length - 4)));
            }
        }

        public MapiMessage ExtractMessage(MessageInfo messageInfo)
        {
            return ExtractMessage(messageInfo.EntryId);
        }

        public MapiMessage ExtractMessage(byte[] entryId)
        {
            return new MapiMessage(Pff.ItemById(file, BitConverter.ToUInt32(entryId, 0)));
        }

        public MapiAttachmentCollection ExtractAttachments(MessageInfo messageInfo)
        {
            return ExtractMessage(messageInfo).Attachments;
        }
    }

    public class FolderInfo
    {
        readonly IntPtr item;

        internal FolderInfo(IntPtr item)
        {
            this.item = item;
        }

        public string DisplayName
        {
            get { return Pff.String(item, 0, 0x3001); }
        }

        public int ContentCount
        {
            get { return Pff.Int32(item, 0, 0x3602) ?? 0; }
        }

        public FolderInfoCollection GetSubFolders()
        {
            FolderInfoCollection folders = new FolderInfoCollection();
            int count = Pff.SubFolderCount(item);
            for (int i = 0; i < count; i++)
            {
                folders.Add(new FolderInfo(Pff.SubFolder(item, i)));
            }
            return folders;
        }

        public FolderInfo GetSubFolder(string name)
        {
            return GetSubFolders().Find(f => f.DisplayName == name);
        }

        public MessageInfoCollection GetContents()
        {
            MessageInfoCollection messages = new MessageInfoCollection();
            int count = Pff.SubMessageCount(item);
            for (int i = 0; i < count; i++)
            {
                messages.Add(new MessageInfo(BitConverter.GetBytes(Pff.Identifier(Pff.SubMessage(item, i)))));
            }
            return messages;
        }
    }

    public class FolderInfoCollection : List<FolderInfo>
    {
    }

    public class MessageInfo
    {
        internal MessageInfo(byte[] entryId)
        {
            EntryId = entryId;
        }

        // The message's node id, which ExtractMessage takes back.
        public byte[] EntryId { get; }
    }

    public class MessageInfoCollection : List<MessageInfo>
    {
    }
}
