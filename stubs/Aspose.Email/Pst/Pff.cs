// Part of the Aspose.Email stand-in (not the real library): reads PST files through Debian's libpff (libpff1).
// Every libpff_item_t ** and libpff_error_t ** out-parameter is a fresh ref IntPtr set to IntPtr.Zero:
// libpff refuses one that already holds a value.
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Aspose.Email.Outlook.Pst
{
    internal static class Pff
    {
        const string Lib = "libpff.so.1";

        [DllImport(Lib)] static extern int libpff_file_initialize(ref IntPtr file, ref IntPtr error);
        [DllImport(Lib)] static extern int libpff_file_open(IntPtr file, byte[] filename, int flags, ref IntPtr error);
        [DllImport(Lib)] static extern int libpff_file_close(IntPtr file, ref IntPtr error);
        [DllImport(Lib)] static extern int libpff_file_get_message_store(IntPtr file, ref IntPtr item, ref IntPtr error);
        [DllImport(Lib)] static extern int libpff_file_get_item_by_identifier(IntPtr file, uint id, ref IntPtr item, ref IntPtr error);
        [DllImport(Lib)] static extern int libpff_item_get_identifier(IntPtr item, out uint id, ref IntPtr error);
        [DllImport(Lib)] static extern int libpff_item_get_number_of_record_sets(IntPtr item, out int count, ref IntPtr error);
        [DllImport(Lib)] static extern int libpff_item_get_record_set_by_index(IntPtr item, int index, ref IntPtr set, ref IntPtr error);
        [DllImport(Lib)] static extern int libpff_record_set_free(ref IntPtr set, ref IntPtr error);
        [DllImport(Lib)] static extern int libpff_record_set_get_entry_by_type(IntPtr set, uint type, uint valueType, ref IntPtr entry, byte flags, ref IntPtr error);
        [DllImport(Lib)] static extern int libpff_record_entry_free(ref IntPtr entry, ref IntPtr error);
        [DllImport(Lib)] static extern int libpff_record_entry_get_value_type(IntPtr entry, out uint valueType, ref IntPtr error);
        [DllImport(Lib)] static extern int libpff_record_entry_get_data_size(IntPtr entry, out UIntPtr size, ref IntPtr error);
        [DllImport(Lib)] static extern int libpff_record_entry_get_data(IntPtr entry, byte[] data, UIntPtr size, ref IntPtr error);
        [DllImport(Lib)] static extern int libpff_folder_get_number_of_sub_folders(IntPtr folder, out int count, ref IntPtr error);
        [DllImport(Lib)] static extern int libpff_folder_get_sub_folder(IntPtr folder, int index, ref IntPtr item, ref IntPtr error);
        [DllImport(Lib)] static extern int libpff_folder_get_number_of_sub_messages(IntPtr folder, out int count, ref IntPtr error);
        [DllImport(Lib)] static extern int libpff_folder_get_sub_message(IntPtr folder, int index, ref IntPtr item, ref IntPtr error);
        [DllImport(Lib)] static extern int libpff_message_get_recipients(IntPtr message, ref IntPtr item, ref IntPtr error);
        [DllImport(Lib)] static extern int libpff_message_get_number_of_attachments(IntPtr message, out int count, ref IntPtr error);
        [DllImport(Lib)] static extern int libpff_message_get_attachment(IntPtr message, int index, ref IntPtr item, ref IntPtr error);
        [DllImport(Lib)] static extern int libpff_attachment_get_data_size(IntPtr attachment, out ulong size, ref IntPtr error);
        [DllImport(Lib)] static extern IntPtr libpff_attachment_data_read_buffer(IntPtr attachment, byte[] buffer, UIntPtr size, ref IntPtr error);
        [DllImport(Lib)] static extern int libpff_error_sprint(IntPtr error, byte[] text, UIntPtr size);
        [DllImport(Lib)] static extern void libpff_error_free(ref IntPtr error);

        // 1: done, 0: not there; -1 throws libpff's own message.
        static bool Ok(int rc, IntPtr error)
        {
            if (rc >= 0) return rc > 0;
            byte[] text = new byte[1024];
            libpff_error_sprint(error, text, (UIntPtr)text.Length);
            libpff_error_free(ref error);
            throw new InvalidOperationException("libpff: " + Encoding.UTF8.GetString(text).TrimEnd('\0'));
        }

        internal static IntPtr Open(string path)
        {
            IntPtr file = IntPtr.Zero, error = IntPtr.Zero;
            Ok(libpff_file_initialize(ref file, ref error), error);
            error = IntPtr.Zero;
            Ok(libpff_file_open(file, Encoding.UTF8.GetBytes(path + "\0"), 1, ref error), error);
            return file;
        }

        // Releases the PST file; libpff's close gives 0 when done.
        internal static void Close(IntPtr file)
        {
            IntPtr error = IntPtr.Zero;
            Ok(libpff_file_close(file, ref error), error);
        }

        internal static IntPtr MessageStore(IntPtr file)
        {
            IntPtr item = IntPtr.Zero, error = IntPtr.Zero;
            Ok(libpff_file_get_message_store(file, ref item, ref error), error);
            return item;
        }

        internal static IntPtr ItemById(IntPtr file, uint id)
        {
            IntPtr item = IntPtr.Zero, error = IntPtr.Zero;
            return Ok(libpff_file_get_item_by_identifier(file, id, ref item, ref error), error) ? item : IntPtr.Zero;
        }

        internal static uint Identifier(IntPtr item)
        {
            IntPtr error = IntPtr.Zero;
            Ok(libpff_item_get_identifier(item, out uint id, ref error), error);
            return id;
        }

        internal static int RecordSets(IntPtr item)
        {
            IntPtr error = IntPtr.Zero;
            Ok(libpff_item_get_number_of_record_sets(item, out int count, ref error), error);
            return count;
        }

        internal static int SubFolderCount(IntPtr folder)
        {
            IntPtr error = IntPtr.Zero;
            Ok(libpff_folder_get_number_of_sub_folders(folder, out int count, ref error), error);
            return count;
        }

        internal static IntPtr SubFolder(IntPtr folder, int index)
        {
            IntPtr item = IntPtr.Zero, error = IntPtr.Zero;
            Ok(libpff_folder_get_sub_folder(folder, index, ref item, ref error), error);
            return item;
        }

        internal static int SubMessageCount(IntPtr folder)
        {
            IntPtr error = IntPtr.Zero;
            Ok(libpff_folder_get_number_of_sub_messages(folder, out int count, ref error), error);
            return count;
        }

        internal static IntPtr SubMessage(IntPtr folder, int index)
        {
            IntPtr item = IntPtr.Zero, error = IntPtr.Zero;
            Ok(libpff_folder_get_sub_message(folder, index, ref item, ref error), error);
            return item;
        }

        internal static IntPtr Recipients(IntPtr message)
        {
            IntPtr item = IntPtr.Zero, error = IntPtr.Zero;
            return Ok(libpff_message_get_recipients(message, ref item, ref error), error) ? item : IntPtr.Zero;
        }

        internal static int AttachmentCount(IntPtr message)
        {
            IntPtr error = IntPtr.Zero;
            Ok(libpff_message_get_number_of_attachments(message, out int count, ref error), error);
            return count;
        }

        internal static IntPtr Attachment(IntPtr message, int index)
        {
            IntPtr item = IntPtr.Zero, error = IntPtr.Zero;
            Ok(libpff_message_get_attachment(message, index, ref item, ref error), error);
            return item;
        }

        internal static byte[] AttachmentData(IntPtr attachment)
        {
            IntPtr error = IntPtr.Zero;
            if (!Ok(libpff_attachment_get_data_size(attachment, out ulong size, ref error), error)) return new byte[0];
            byte[] data = new byte[size];
            error = IntPtr.Zero;
            long read = (long)libpff_attachment_data_read_buffer(attachment, data, (UIntPtr)data.Length, ref error);
            Ok(read < 0 ? -1 : 1, error);
            return data;
        }

        // The raw value of a MAPI property in one record set, and its value type; null when the item lacks it.
        // Ids from 0x8000 up are named properties: libpff resolves them through the name-to-id map.
        internal static byte[] Value(IntPtr item, int set, uint id, out uint valueType)
        {
            valueType = 0;
            IntPtr records = IntPtr.Zero, entry = IntPtr.Zero, error = IntPtr.Zero;
            if (!Ok(libpff_item_get_record_set_by_index(item, set, ref records, ref error), error)) return null;
            try
            {
                error = IntPtr.Zero;
                // flag 1: any value type (ASCII or Unicode strings alike)
                if (!Ok(libpff_record_set_get_entry_by_type(records, id, 0, ref entry, 1, ref error), error)) return null;
                error = IntPtr.Zero;
                Ok(libpff_record_entry_get_value_type(entry, out valueType, ref error), error);
                error = IntPtr.Zero;
                Ok(libpff_record_entry_get_data_size(entry, out UIntPtr size, ref error), error);
                byte[] data = new byte[(long)size];
                error = IntPtr.Zero;
                if (data.Length > 0) Ok(libpff_record_entry_get_data(entry, data, size, ref error), error);
                return data;
            }
            finally
            {
                error = IntPtr.Zero;
                if (entry != IntPtr.Zero) libpff_record_entry_free(ref entry, ref error);
                error = IntPtr.Zero;
                libpff_record_set_free(ref records, ref error);
            }
        }

        internal static string String(IntPtr item, int set, uint id)
        {
            byte[] data = Value(item, set, id, out uint type);
            if (data == null) return null;
            string text = type == 0x001F ? Encoding.Unicode.GetString(data) : type == 0x001E ? Encoding.UTF8.GetString(data) : null;
            return text?.TrimEnd('\0');
        }

        internal static int? Int32(IntPtr item, int set, uint id)
        {
            byte[] data = Value(item, set, id, out uint type);
            return data != null && data.Length >= 4 ? BitConverter.ToInt32(data, 0) : (int?)null;
        }

        internal static DateTime? Time(IntPtr item, int set, uint id)
        {
            byte[] data = Value(item, set, id, out uint type);
            return data != null && data.Length == 8 ? DateTime.FromFileTimeUtc(BitConverter.ToInt64(data, 0)) : (DateTime?)null;
        }
    }
}
