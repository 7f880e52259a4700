/*
 * Exports the mail, contact and calendar items of the PST file at global_var.pst_path into
 * per-format folders under global_var.output + global_var.output_name: MSG, EML, EMLX, MBOX and
 * PDF for the five standard mail folders, VCF for Contacts and ICS for Calendar. Each format
 * method opens the store, sums the ContentCount of the matching root-level folders into
 * global_var.tot_count, creates the target directories and walks each folder. It raises tot_done
 * and lowers tot_count per saved item, spins while global_var.pause is set and skips items once
 * global_var.stp_all is set. global_var.del_emails picks the folders: "All" exports all five,
 * "Except" leaves out Deleted Items, "Only" exports just Deleted Items. In the file-per-item
 * formats a name already taken gets a "(n)" suffix, and an item whose save throws is retried under
 * a filtered copy of its name; an exception escaping a format method sets error.pass to false.
 */
using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Windows.Forms;
using Aspose.Email.Outlook;
using Aspose.Email.Outlook.Pst;
using Aspose.Email.Mail;
using NReco.PdfGenerator;
using iTextSharp.text.pdf; 
using iTextSharp.text;
using Aspose.Email.Formats.Mbox;

namespace OutlookExport
{
    /// <summary>
    /// Every member is static, so these methods keep no per-call object; what they share lives in
    /// the static fields below, in global_var and in error.pass.
    /// </summary>
    public class Convertion
    {
        /// <summary>
        /// The temp directory with a backslash appended, so a file name can be concatenated
        /// straight onto it. The EML, EMLX and PDF exports stage intermediate .msg, .html and
        /// attachment files here, and attachment() and mrg_attch reuse the fixed name
        /// attachment.pdf in it.
        /// </summary>
        public static string tmp = Path.GetTempPath()+"\\";
        /// <summary>
        /// Recipient text carried between the two attempts of the PDF export. Each first attempt
        /// stores the message's DisplayTo here before adding it to To, and each filtered-name retry
        /// builds its To address from whatever value this field then holds.
        /// </summary>
        public static string e_mail;
        public static error err = new error();
              
        /// <summary>
        /// Exports the selected mail folders as MSG files, one per message, into
        /// MSG\&lt;pst_name&gt;\&lt;folder&gt;\ under the output root. The folder blocks run in the
        /// order Inbox, Outbox, Sent Items, Drafts, Deleted Items and differ only in the folder
        /// name and target path. A message becomes &lt;subject&gt;.msg, &lt;subject&gt;(n).msg when
        /// that name is taken, or &lt;filtered subject&gt;.msg when the save throws, and the
        /// counters move only after a save succeeds.
        /// </summary>
        public static void Msg_format()
        {
            // This outer try catches only what escapes the per-folder catches: licensing, opening
            // the store, listing the root, creating directories or fetching a subfolder.
            try
            {                
                // The Aspose.Email license is applied from the file Aspose.Email.lic before the
                // store is opened; an exception from this step lands in the outer catch and sets
                // error.pass to false.
                Aspose.Email.License l = new Aspose.Email.License();
                l.SetLicense("Aspose.Email.lic");
                using PersonalStorage pst = PersonalStorage.FromFile(global_var.pst_path);
                // Only the direct children of the root are listed, and the matching below compares
                // DisplayName with an exact, case-sensitive string test, so a folder nested deeper
                // or named differently is neither counted nor exported. The store opened above is
                // disposed when the method returns.
                FolderInfoCollection folderInfoCollection = pst.RootFolder.GetSubFolders();
                // Example: Inbox 120, Sent Items 40, Drafts 3, Outbox 0, Deleted Items 7 gives cnt
                // = 170. All five folders are summed whatever del_emails selects, so with "Except"
                // the total includes those 7 deleted items.
                int cnt = 0;
                foreach (FolderInfo folderInfo in folderInfoCollection)
                {
                    // Each root folder is tested against the five names in turn and adds its
                    // ContentCount on the first match; a folder whose name matches none of them
                    // adds nothing.
                    if (folderInfo.DisplayName == "Inbox") { cnt += folderInfo.ContentCount; }
                    else if (folderInfo.DisplayName == "Sent Items") { cnt += folderInfo.ContentCount; }
                    else if (folderInfo.DisplayName == "Drafts") { cnt += folderInfo.ContentCount; }
                    else if (folderInfo.DisplayName == "Outbox") { cnt += folderInfo.ContentCount; }
                    else if (folderInfo.DisplayName == "Deleted Items") { cnt += folderInfo.ContentCount; }
                }
                // An empty selection ends here, before any directory is created and before
                // tot_count, tot_done or error.pass are touched, so those keep the values they had
                // before the call.
                if (cnt == 0)
                {
                    // MessageBox.Show is modal, so the method waits for the user to dismiss the
                    // box and then returns without exporting.
                    MessageBox.Show("The PST file(s) you have selected has no emails" + System.Environment.NewLine + "Please select any other PST file(s)!", "Outlook Export", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
                // tot_count starts at the total and drops by one per saved message, so it reads as
                // the number still to do, while tot_done counts up from zero. Only this export
                // also stores the starting total in total_emails.
                global_var.tot_count = cnt;
                global_var.total_emails = cnt;
                global_var.tot_done = 0;
                // CreateDirectory builds every missing parent and does nothing for a directory
                // that already exists, so a rerun reuses the tree. output and output_name are
                // joined with nothing between them, so output has to end in a separator: output
                // D:\Export\ with output_name Run1 gives D:\Export\Run1\MSG\<pst_name>.
                Directory.CreateDirectory(global_var.output + global_var.output_name + @"\MSG" + @"\" + global_var.pst_name);
                // All five folder directories are created up front, including ones del_emails will
                // skip, so an "Except" run still leaves an empty Deleted Items directory behind.
                Directory.CreateDirectory(global_var.output + global_var.output_name + @"\MSG" + @"\" + global_var.pst_name + @"\Inbox");
                Directory.CreateDirectory(global_var.output + global_var.output_name + @"\MSG" + @"\" + global_var.pst_name + @"\Sent Items");
                Directory.CreateDirectory(global_var.output + global_var.output_name + @"\MSG" + @"\" + global_var.pst_name + @"\Drafts");
                Directory.CreateDirectory(global_var.output + global_var.output_name + @"\MSG" + @"\" + global_var.pst_name + @"\Outbox");
                Directory.CreateDirectory(global_var.output + global_var.output_name + @"\MSG" + @"\" + global_var.pst_name + @"\Deleted Items");
                // Each target path ends in a backslash so the file name can be appended directly:
                // path1 + "Budget" + ".msg" gives ...\MSG\<pst_name>\Inbox\Budget.msg.
                string path1 = global_var.output + global_var.output_name + @"\MSG" + @"\" + global_var.pst_name + @"\Inbox" + @"\";
                string path2 = global_var.output + global_var.output_name + @"\MSG" + @"\" + global_var.pst_name + @"\Sent Items" + @"\";
                string path3 = global_var.output + global_var.output_name + @"\MSG" + @"\" + global_var.pst_name + @"\Drafts" + @"\";
                string path4 = global_var.output + global_var.output_name + @"\MSG" + @"\" + global_var.pst_name + @"\Outbox" + @"\";
                string path5 = global_var.output + global_var.output_name + @"\MSG" + @"\" + global_var.pst_name + @"\Deleted Items" + @"\";
                // One counter serves all five folders; every probe below sets it back to 1 before
                // searching, so no value carries over from the previous message.
                int dup_cnt = 0;
                // del_emails decides which blocks run: "All" runs all five, "Except" runs Inbox,
                // Outbox, Sent Items and Drafts, and "Only" runs just Deleted Items. Any other
                // value exports nothing but still reaches the final reset of tot_count.
                if (global_var.del_emails == "All" || global_var.del_emails == "Except")
                {
                    // GetSubFolder sits outside this folder's try, so an exception from it goes to
                    // the method's outer catch and skips all remaining folders, while a failure
                    // inside the try ends only this folder.
                    FolderInfo folderInfo = pst.RootFolder.GetSubFolder("Inbox");
                    try
                    {
                        // Listing and walking the folder sit in a try with an empty catch: an
                        // exception there silently ends the Inbox pass and control moves on to the
                        // Outbox block.
                        MessageInfoCollection messageInfoCollection = folderInfo.GetContents();
                        // Each MessageInfo is an entry from the folder listing; ExtractMessage
                        // below loads the full message it identifies.
                        foreach (MessageInfo messageInfo in messageInfoCollection)
                        {
                            // Once stp_all turns true the loop keeps iterating but does no work,
                            // so the rest of this folder is passed over without extraction, and
                            // the later folders' loops pass over their items the same way.
                            if (global_var.stp_all==false)
                            {
                                // While pause is true the export spins here, calling
                                // Application.DoEvents on each pass to process pending window
                                // messages, and continues with this same message once the flag is
                                // cleared.
                                while (global_var.pause)
                                {
                                    Application.DoEvents();
                                }
                                // Extraction is outside the per-message try, so a message that
                                // cannot be extracted throws to the folder-level catch and ends
                                // the rest of this folder rather than being skipped alone.
                                MapiMessage email = pst.ExtractMessage(messageInfo);
                                try
                                {
                                    // File.Exists returns false instead of throwing for a path it
                                    // cannot check, so an unusable subject reaches the save, and
                                    // an exception there sends the message to the filtering
                                    // fallback below.
                                    if (File.Exists(path1 + email.Subject + ".msg"))
                                    {
                                        // Setting the counter to 1 makes the search start at
                                        // "(1)", which is the first suffix used once the bare name
                                        // is taken.
                                        dup_cnt = 1;
                                        // Trace: with Budget.msg and Budget(1).msg already
                                        // present, dup_cnt starts at 1, finds Budget(1).msg, rises
                                        // to 2, finds no Budget(2).msg and stops, so the message
                                        // is saved as Budget(2).msg.
                                        while (File.Exists(path1 + email.Subject + "(" + dup_cnt + ")" + ".msg"))
                                        {
                                            dup_cnt++;
                                        }
                                        // The counters change only after Save returns, so a failed
                                        // save leaves tot_done and tot_count as they were until
                                        // the fallback succeeds.
                                        email.Save(path1 + email.Subject + "(" + dup_cnt + ")" + ".msg");
                                        global_var.tot_done += 1;
                                        global_var.tot_count -= 1;
                                    }
                                    else
                                    {
                                        // The bare <subject>.msg name is used only when no file of
                                        // that name exists yet in the Inbox directory.
                                        email.Save(path1 + email.Subject + ".msg");
                                        global_var.tot_done += 1;
                                        global_var.tot_count -= 1;
                                    }
                                }
                                catch (Exception ex1)
                                {
                                    // Fallback for any exception from the saves above: the subject
                                    // is filtered down to ASCII letters, digits, dot, underscore,
                                    // space and hyphen. Example: "RE: Q3 <final>?" becomes "RE Q3
                                    // final".
                                    StringBuilder builder = new StringBuilder();
                                    foreach (char c in email.Subject)
                                    {
                                        // The ranges are plain ASCII, so accented and non-Latin
                                        // letters are dropped too: "Café menu" becomes "Caf menu".
                                        if ((c >= '0' && c <= '9') || (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || c == '.' || c == '_'||c==' '||c=='-')
                                        {
                                            builder.Append(c);
                                        }
                                    }
                                    try
                                    {
                                        // The filtered name gets no existence check and no (n)
                                        // suffix, and an exception here is swallowed, leaving the
                                        // counters unchanged for this message.
                                        email.Save(path1 + builder.ToString() + ".msg");
                                        global_var.tot_done += 1;
                                        global_var.tot_count -= 1;
                                    }
                                    catch (Exception ex) { }
                                }
                            }
                        }
                    }
                    catch (Exception ex) { }
                }

                //OUTBOX
                if (global_var.del_emails == "All" || global_var.del_emails == "Except")
                {
                    // Outbox is the second folder in this method and writes into path4; its loop,
                    // pause handling, duplicate naming and fallback work as in the Inbox pass.
                    FolderInfo folderInfo = pst.RootFolder.GetSubFolder("Outbox");
                    try
                    {
                        // An exception while listing or walking Outbox ends only this folder's
                        // pass; Sent Items and the later folders are still attempted.
                        MessageInfoCollection messageInfoCollection = folderInfo.GetContents();
                        foreach (MessageInfo messageInfo in messageInfoCollection)
                        {
                            // stp_all is checked before each message, so setting it takes effect
                            // at the next message; a save already under way completes first.
                            if (global_var.stp_all == false)
                            {
                                // The pause is seen only between messages, so the message being
                                // saved when the flag is set finishes before the loop holds.
                                while (global_var.pause)
                                {
                                    Application.DoEvents();
                                }
                                // Each Outbox message is loaded from the same open store as the
                                // Inbox ones; this call is again outside the per-message try.
                                MapiMessage email = pst.ExtractMessage(messageInfo);
                                try
                                {
                                    // Trace: an Outbox message titled "Weekly" with no Weekly.msg
                                    // yet in ...\Outbox\ takes the else branch and is saved as
                                    // Weekly.msg.
                                    if (File.Exists(path4 + email.Subject + ".msg"))
                                    {
                                        dup_cnt = 1;
                                        // The probe checks only this folder's directory, so the
                                        // same subject in Inbox and Outbox is saved as Weekly.msg
                                        // in both.
                                        while (File.Exists(path4 + email.Subject + "(" + dup_cnt + ")" + ".msg"))
                                        {
                                            dup_cnt++;
                                        }
                                        email.Save(path4 + email.Subject + "(" + dup_cnt + ")" + ".msg");
                                        global_var.tot_done += 1;
                                        // tot_count counts across folders: with 170 to do and 120
                                        // Inbox messages saved, it stands at 50 when Outbox
                                        // starts.
                                        global_var.tot_count -= 1;
                                    }
                                    else
                                    {
                                        email.Save(path4 + email.Subject + ".msg");
                                        global_var.tot_done += 1;
                                        global_var.tot_count -= 1;
                                    }
                                }
                                catch (Exception ex1)
                                {
                                    // Same filter as in the Inbox fallback. Example: "Invoice
                                    // #42/7" becomes "Invoice 427".
                                    StringBuilder builder = new StringBuilder();
                                    foreach (char c in email.Subject)
                                    {
                                        if ((c >= '0' && c <= '9') || (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || c == '.' || c == '_' || c == ' ' || c == '-')
                                        {
                                            builder.Append(c);
                                        }
                                    }
                                    try
                                    {
                                        // Only a successful retry updates the counters; if it
                                        // throws too, the message never reaches tot_done and
                                        // tot_count still counts it until the final reset.
                                        email.Save(path4 + builder.ToString() + ".msg");
                                        global_var.tot_done += 1;
                                        global_var.tot_count -= 1;
                                    }
                                    catch (Exception ex) { }
                                }
                            }
                        }
                    }
                    catch (Exception ex) { }
                }

                //Sent Items
                if (global_var.del_emails == "All" || global_var.del_emails == "Except")
                {
                    // Sent Items runs third here; no item type is checked, so every entry the
                    // folder lists is extracted and saved as MSG.
                    FolderInfo folderInfo = pst.RootFolder.GetSubFolder("Sent Items");
                    try
                    {
                        // This folder's catch has no exception variable but acts like the others:
                        // a listing or iteration failure ends only the Sent Items pass.
                        MessageInfoCollection messageInfoCollection = folderInfo.GetContents();
                        foreach (MessageInfo messageInfo in messageInfoCollection)
                        {
                            // The stop check runs per message; skipped messages are not counted,
                            // so tot_done stays below the starting total when a run is stopped.
                            if (global_var.stp_all==false)
                            {
                                // DoEvents lets the UI's message loop run while the export is held
                                // here, so the control that clears pause can react.
                                while (global_var.pause)
                                {
                                    Application.DoEvents();
                                }
                                // The extracted MapiMessage is what gets saved; nothing is
                                // converted for the MSG format.
                                MapiMessage email = pst.ExtractMessage(messageInfo);
                                try
                                {
                                    // The probe uses path2, the Sent Items directory, with the raw
                                    // subject and the .msg extension.
                                    if (File.Exists(path2 + email.Subject + ".msg"))
                                    {
                                        dup_cnt = 1;
                                        // Trace with three sent messages titled "Status": they
                                        // land as Status.msg, Status(1).msg and Status(2).msg,
                                        // each probe starting again from 1 and stepping past the
                                        // names already used.
                                        while (File.Exists(path2 + email.Subject + "(" + dup_cnt + ")" + ".msg"))
                                        {
                                            dup_cnt++;
                                        }
                                        // The chosen suffix is placed before the extension, e.g.
                                        // Status(2).msg.
                                        email.Save(path2 + email.Subject + "(" + dup_cnt + ")" + ".msg");
                                        global_var.tot_done += 1;
                                        global_var.tot_count -= 1;
                                    }
                                    else
                                    {
                                        // First message with a given subject in Sent Items: saved
                                        // under its subject alone.
                                        email.Save(path2 + email.Subject + ".msg");
                                        global_var.tot_done += 1;
                                        global_var.tot_count -= 1;
                                    }
                                }
                                catch (Exception ex1)
                                {
                                    // The hyphen and underscore survive the filter, so "Q-4_draft:
                                    // v2" becomes "Q-4_draft v2".
                                    StringBuilder builder = new StringBuilder();
                                    foreach (char c in email.Subject)
                                    {
                                        if ((c >= '0' && c <= '9') || (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || c == '.' || c == '_' || c == ' ' || c == '-')
                                        {
                                            builder.Append(c);
                                        }
                                    }
                                    try
                                    {
                                        // The retry writes the filtered name into path2, the Sent
                                        // Items directory.
                                        email.Save(path2 + builder.ToString() + ".msg");
                                        global_var.tot_done += 1;
                                        global_var.tot_count -= 1;
                                    }
                                    catch (Exception ex) { }
                                }
                            }
                        }
                    }
                    catch { }
                }
                //Draft
                if (global_var.del_emails == "All" || global_var.del_emails == "Except")
                {
                    // Drafts runs fourth; like the three blocks before it, it is passed over
                    // entirely when del_emails is "Only".
                    FolderInfo folderInfo = pst.RootFolder.GetSubFolder("Drafts");
                    try
                    {
                        // An exception while listing Drafts ends this folder's pass through the
                        // empty catch; Deleted Items is still attempted.
                        MessageInfoCollection messageInfoCollection = folderInfo.GetContents();
                        foreach (MessageInfo messageInfo in messageInfoCollection)
                        {
                            // A stopped run still iterates the remaining Drafts entries without
                            // saving them.
                            if (global_var.stp_all==false)
                            {
                                // Pause is checked before extraction, so nothing is read from the
                                // store while the export is held.
                                while (global_var.pause)
                                {
                                    Application.DoEvents();
                                }
                                // A draft is extracted and saved like any other message; the
                                // empty-subject and missing-recipient cases get no special
                                // handling here.
                                MapiMessage email = pst.ExtractMessage(messageInfo);
                                try
                                {
                                    // Probe against path3, the Drafts directory.
                                    if (File.Exists(path3 + email.Subject + ".msg"))
                                    {
                                        dup_cnt = 1;
                                        // Trace: with Plan.msg present and Plan(1).msg absent, the
                                        // loop does not run and the draft is saved as Plan(1).msg.
                                        while (File.Exists(path3 + email.Subject + "(" + dup_cnt + ")" + ".msg"))
                                        {
                                            dup_cnt++;
                                        }
                                        // Both counters change together, keeping tot_done +
                                        // tot_count equal to the starting total while no save has
                                        // failed.
                                        email.Save(path3 + email.Subject + "(" + dup_cnt + ")" + ".msg");
                                        global_var.tot_done += 1;
                                        global_var.tot_count -= 1;
                                    }
                                    else
                                    {
                                        // No clash in Drafts: saved as <subject>.msg.
                                        email.Save(path3 + email.Subject + ".msg");
                                        global_var.tot_done += 1;
                                        global_var.tot_count -= 1;
                                    }
                                }
                                catch (Exception ex1)
                                {
                                    // Fallback filter for a draft whose save threw, e.g. "To do:
                                    // A/B" becomes "To do AB".
                                    StringBuilder builder = new StringBuilder();
                                    foreach (char c in email.Subject)
                                    {
                                        if ((c >= '0' && c <= '9') || (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || c == '.' || c == '_' || c == ' ' || c == '-')
                                        {
                                            builder.Append(c);
                                        }
                                    }
                                    try
                                    {
                                        // Filtered retry into path3; a second failure is swallowed
                                        // and the draft is left uncounted.
                                        email.Save(path3 + builder.ToString() + ".msg");
                                        global_var.tot_done += 1;
                                        global_var.tot_count -= 1;
                                    }
                                    catch (Exception ex) { }
                                }
                            }
                        }
                    }
                    catch (Exception ex) { }
                }
                //Deleted Items
                if (global_var.del_emails == "All" || global_var.del_emails == "Only")
                {
                    // Deleted Items runs for "All" and "Only", the one gate that differs from the
                    // four blocks above.
                    FolderInfo folderInfo = pst.RootFolder.GetSubFolder("Deleted Items");
                    try
                    {
                        // If Deleted Items cannot be listed, the empty catch ends its pass and the
                        // method goes on to the final reset.
                        MessageInfoCollection messageInfoCollection = folderInfo.GetContents();
                        foreach (MessageInfo messageInfo in messageInfoCollection)
                        {
                            // With stp_all set, the remaining deleted items are iterated and
                            // passed over.
                            if (global_var.stp_all==false)
                            {
                                // The pause spin behaves as in the other folders, holding the
                                // export between messages.
                                while (global_var.pause)
                                {
                                    Application.DoEvents();
                                }
                                // Extraction again sits outside the per-message try, so a failure
                                // here ends the Deleted Items pass.
                                MapiMessage email = pst.ExtractMessage(messageInfo);
                                try
                                {
                                    // Probe against path5, the Deleted Items directory.
                                    if (File.Exists(path5 + email.Subject + ".msg"))
                                    {
                                        dup_cnt = 1;
                                        // Trace: Old.msg, Old(1).msg, Old(2).msg present gives
                                        // dup_cnt 3 and the file Old(3).msg.
                                        while (File.Exists(path5 + email.Subject + "(" + dup_cnt + ")" + ".msg"))
                                        {
                                            dup_cnt++;
                                        }
                                        // The deleted message is saved with its numbered name.
                                        email.Save(path5 + email.Subject + "(" + dup_cnt + ")" + ".msg");
                                        global_var.tot_done += 1;
                                        global_var.tot_count -= 1;
                                    }
                                    else
                                    {
                                        // No clash in Deleted Items: the message is saved as
                                        // <subject>.msg.
                                        email.Save(path5 + email.Subject + ".msg");
                                        global_var.tot_done += 1;
                                        global_var.tot_count -= 1;
                                    }
                                }
                                catch (Exception ex1)
                                {
                                    // Fallback filter for a deleted message whose save threw, e.g.
                                    // "Fwd: [ext] news" becomes "Fwd ext news".
                                    StringBuilder builder = new StringBuilder();
                                    foreach (char c in email.Subject)
                                    {
                                        if ((c >= '0' && c <= '9') || (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || c == '.' || c == '_' || c == ' ' || c == '-')
                                        {
                                            builder.Append(c);
                                        }
                                    }
                                    try
                                    {
                                        // Filtered retry into path5; its failure leaves the
                                        // counters unchanged.
                                        email.Save(path5 + builder.ToString() + ".msg");
                                        global_var.tot_done += 1;
                                        global_var.tot_count -= 1;
                                    }
                                    catch (Exception ex) { }
                                }
                            }
                        }
                    }
                    catch (Exception ex) { }
                }
                // tot_count is forced to zero at the end whether every message was saved, some
                // failed their fallback, or stp_all passed over the rest, so a progress reader
                // sees nothing pending once the method returns.
                global_var.tot_count = 0;
            }
            catch (Exception ex)
            {
                // Reached for exceptions outside the per-folder catches. error.pass is set to
                // false and the method returns normally; tot_count then keeps whatever value it
                // had when the exception was thrown.
                error.pass = false;
            }
        }
        /// <summary>
        /// Exports the selected mail folders as EML files into
        /// EML\&lt;pst_name&gt;\&lt;folder&gt;\. Each message is saved as a temporary MSG under
        /// tmp, loaded back as a MailMessage, written as EML and the temporary file deleted. The
        /// folder order here is Inbox, Sent Items, Drafts, Outbox, Deleted Items; naming, (n)
        /// suffixes and the filtered-name fallback work as in the MSG export.
        /// </summary>
        public static void Eml_format()
        {
            try
            {
                // The license step is the same as in the other exports; an exception from it goes
                // to the outer catch.
                Aspose.Email.License l = new Aspose.Email.License();
                l.SetLicense("Aspose.Email.lic");
                using PersonalStorage pst = PersonalStorage.FromFile(global_var.pst_path);
                // Counting looks at the same five root folders as the MSG export and sums them
                // regardless of del_emails.
                FolderInfoCollection folderInfoCollection = pst.RootFolder.GetSubFolders();
                int cnt = 0;
                foreach (FolderInfo folderInfo in folderInfoCollection)
                {
                    // Example: Inbox 10 and Drafts 2 with the other folders empty gives cnt = 12.
                    if (folderInfo.DisplayName == "Inbox") { cnt += folderInfo.ContentCount; }
                    else if (folderInfo.DisplayName == "Sent Items") { cnt += folderInfo.ContentCount; }
                    else if (folderInfo.DisplayName == "Drafts") { cnt += folderInfo.ContentCount; }
                    else if (folderInfo.DisplayName == "Outbox") { cnt += folderInfo.ContentCount; }
                    else if (folderInfo.DisplayName == "Deleted Items") { cnt += folderInfo.ContentCount; }
                }
                // An empty store shows the message and returns before the EML directory is
                // created.
                if (cnt == 0)
                {
                    MessageBox.Show("The PST file(s) you have selected has no emails" + System.Environment.NewLine + "Please select any other PST file(s)!", "Outlook Export", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
                // Only tot_count and tot_done are set here; total_emails is left as it was.
                global_var.tot_count = cnt;
                global_var.tot_done = 0;

                // Same layout as the MSG tree under an EML branch, e.g.
                // D:\Export\Run1\EML\<pst_name>\Inbox.
                Directory.CreateDirectory(global_var.output + global_var.output_name + @"\EML" + @"\" + global_var.pst_name);
                Directory.CreateDirectory(global_var.output + global_var.output_name + @"\EML" + @"\" + global_var.pst_name + @"\Inbox");
                Directory.CreateDirectory(global_var.output + global_var.output_name + @"\EML" + @"\" + global_var.pst_name + @"\Sent Items");
                Directory.CreateDirectory(global_var.output + global_var.output_name + @"\EML" + @"\" + global_var.pst_name + @"\Drafts");
                Directory.CreateDirectory(global_var.output + global_var.output_name + @"\EML" + @"\" + global_var.pst_name + @"\Outbox");
                Directory.CreateDirectory(global_var.output + global_var.output_name + @"\EML" + @"\" + global_var.pst_name + @"\Deleted Items");
                // The temporary MSG copies go to tmp, not here, so these directories receive only
                // .eml files.
                string path1 = global_var.output + global_var.output_name + @"\EML" + @"\" + global_var.pst_name + @"\Inbox" + @"\";
                string path2 = global_var.output + global_var.output_name + @"\EML" + @"\" + global_var.pst_name + @"\Sent Items" + @"\";
                string path3 = global_var.output + global_var.output_name + @"\EML" + @"\" + global_var.pst_name + @"\Drafts" + @"\";
                string path4 = global_var.output + global_var.output_name + @"\EML" + @"\" + global_var.pst_name + @"\Outbox" + @"\";
                string path5 = global_var.output + global_var.output_name + @"\EML" + @"\" + global_var.pst_name + @"\Deleted Items" + @"\";
                //INBOX
                int dup_cnt = 0;
                // Inbox is exported for "All" and "Except".
                if (global_var.del_emails == "All" || global_var.del_emails == "Except")
                {
                    // As in the MSG export, fetching the subfolder is outside the folder's try, so
                    // its failure reaches the outer catch.
                    FolderInfo folderInfo = pst.RootFolder.GetSubFolder("Inbox");
                    try
                    {
                        // Listing the folder or walking it can fail only into the empty catch
                        // below, which ends the Inbox pass.
                        MessageInfoCollection messageInfoCollection = folderInfo.GetContents();
                        foreach (MessageInfo messageInfo in messageInfoCollection)
                        {
                            // After a stop request the remaining Inbox entries are iterated and
                            // passed over.
                            if (global_var.stp_all==false)
                            {
                                // The export holds here between messages while pause is set.
                                while (global_var.pause)
                                {
                                    Application.DoEvents();
                                }
                                // The message is extracted outside the per-message try; an
                                // extraction failure ends the Inbox pass.
                                MapiMessage email = pst.ExtractMessage(messageInfo);
                                try
                                {
                                    // The duplicate probe looks for .eml names in the target
                                    // folder; the temporary .msg reuses the chosen stem so each
                                    // temp file matches its final file.
                                    if (File.Exists(path1 + email.Subject + ".eml"))
                                    {
                                        dup_cnt = 1;
                                        // Trace: Budget.eml present and Budget(1).eml absent gives
                                        // dup_cnt = 1, so the temp file is tmp\Budget(1).msg and
                                        // the output Inbox\Budget(1).eml.
                                        while (File.Exists(path1 + email.Subject + "(" + dup_cnt + ")" + ".eml"))
                                        {
                                            dup_cnt++;
                                        }
                                        // The MapiMessage is written to disk first and read back
                                        // as a MailMessage, the type whose Save takes
                                        // EmlSaveOptions in this code.
                                        email.Save(tmp + email.Subject + "(" + dup_cnt + ")" + ".msg");
                                        // Loading from the temp file gives a MailMessage that
                                        // carries the content of the saved MSG.
                                        MailMessage mm = MailMessage.Load(tmp + email.Subject + "(" + dup_cnt + ")" + ".msg");
                                        // EmlFormat selects plain EML output; the EMLX export uses
                                        // the same options class with EmlxFormat.
                                        EmlSaveOptions options = new EmlSaveOptions(MailMessageSaveType.EmlFormat);
                                        mm.Save(path1 + email.Subject + "(" + dup_cnt + ")" + ".eml", options);
                                        // The temporary MSG is deleted after the EML exists, so a
                                        // fully successful run leaves none of these files in tmp.
                                        File.Delete(tmp + email.Subject + "(" + dup_cnt + ")" + ".msg");
                                        global_var.tot_done += 1;
                                        global_var.tot_count -= 1;
                                    }
                                    else
                                    {
                                        // First copy of a subject: temp file tmp\<subject>.msg,
                                        // output path1 + <subject>.eml.
                                        email.Save(tmp + email.Subject + ".msg");
                                        MailMessage mm = MailMessage.Load(tmp + email.Subject + ".msg");
                                        EmlSaveOptions options = new EmlSaveOptions(MailMessageSaveType.EmlFormat);
                                        mm.Save(path1 + email.Subject + ".eml", options);
                                        File.Delete(tmp + email.Subject + ".msg");
                                        global_var.tot_done += 1;
                                        global_var.tot_count -= 1;
                                    }
                                }
                                catch (Exception ex1)
                                {
                                    // Fallback: the filtered subject names the temp file, the EML
                                    // and the delete, so all three refer to the same stem.
                                    StringBuilder builder = new StringBuilder();
                                    foreach (char c in email.Subject)
                                    {
                                        // Example for the filter: "Re: Budget (v2)" becomes "Re
                                        // Budget v2".
                                        if ((c >= '0' && c <= '9') || (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || c == '.' || c == '_' || c == ' ' || c == '-')
                                        {
                                            builder.Append(c);
                                        }
                                    }
                                    try
                                    {
                                        // The retry repeats the MSG-to-EML round trip under the
                                        // filtered name; if any step throws, the exception is
                                        // swallowed and the message is left uncounted.
                                        email.Save(tmp + builder.ToString() + ".msg");
                                        MailMessage mm = MailMessage.Load(tmp + builder.ToString() + ".msg");
                                        EmlSaveOptions options = new EmlSaveOptions(MailMessageSaveType.EmlFormat);
                                        mm.Save(path1 + builder.ToString() + ".eml", options);
                                        File.Delete(tmp + builder.ToString() + ".msg");
                                        global_var.tot_done += 1;
                                        global_var.tot_count -= 1;
                                    }
                                    catch (Exception ex) { }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        
                    }
                }

                //SENT ITEMS
                if (global_var.del_emails == "All" || global_var.del_emails == "Except")
                {
                    // Sent Items is the second folder in this method and writes into path2.
                    FolderInfo folderInfo = pst.RootFolder.GetSubFolder("Sent Items");
                    try
                    {
                        // A failure while listing Sent Items ends only this pass.
                        MessageInfoCollection messageInfoCollection = folderInfo.GetContents();
                        foreach (MessageInfo messageInfo in messageInfoCollection)
                        {
                            // The stop check runs once per message.
                            if (global_var.stp_all==false)
                            {
                                // Paused exports wait here before extracting the next sent
                                // message.
                                while (global_var.pause)
                                {
                                    Application.DoEvents();
                                }
                                // Extraction outside the per-message try: its failure ends the
                                // Sent Items pass.
                                MapiMessage email = pst.ExtractMessage(messageInfo);
                                try
                                {
                                    // Probe for <subject>.eml in the Sent Items directory.
                                    if (File.Exists(path2 + email.Subject + ".eml"))
                                    {
                                        dup_cnt = 1;
                                        // Trace: two sent messages titled "Quote" give Quote.eml
                                        // and then Quote(1).eml.
                                        while (File.Exists(path2 + email.Subject + "(" + dup_cnt + ")" + ".eml"))
                                        {
                                            dup_cnt++;
                                        }
                                        // The temp MSG takes the numbered stem, e.g.
                                        // tmp\Quote(1).msg.
                                        email.Save(tmp + email.Subject + "(" + dup_cnt + ")" + ".msg");
                                        MailMessage mm = MailMessage.Load(tmp + email.Subject + "(" + dup_cnt + ")" + ".msg");
                                        EmlSaveOptions options = new EmlSaveOptions(MailMessageSaveType.EmlFormat);
                                        // The EML is written to path2 under the numbered name.
                                        mm.Save(path2 + email.Subject + "(" + dup_cnt + ")" + ".eml", options);
                                        // The numbered temp copy is removed once the EML is saved.
                                        File.Delete(tmp + email.Subject + "(" + dup_cnt + ")" + ".msg");
                                        global_var.tot_done += 1;
                                        global_var.tot_count -= 1;
                                    }
                                    else
                                    {
                                        // No clash: temp file and output share the bare subject.
                                        email.Save(tmp + email.Subject + ".msg");
                                        MailMessage mm = MailMessage.Load(tmp + email.Subject + ".msg");
                                        EmlSaveOptions options = new EmlSaveOptions(MailMessageSaveType.EmlFormat);
                                        mm.Save(path2 + email.Subject + ".eml", options);
                                        File.Delete(tmp + email.Subject + ".msg");
                                        global_var.tot_done += 1;
                                        global_var.tot_count -= 1;
                                    }
                                }
                                catch (Exception ex1)
                                {
                                    // Filter for the Sent Items fallback, e.g. "Offer #7 / final"
                                    // becomes "Offer 7  final", keeping both spaces.
                                    StringBuilder builder = new StringBuilder();
                                    foreach (char c in email.Subject)
                                    {
                                        if ((c >= '0' && c <= '9') || (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || c == '.' || c == '_' || c == ' ' || c == '-')
                                        {
                                            builder.Append(c);
                                        }
                                    }
                                    try
                                    {
                                        // The filtered retry goes through the same temp round trip
                                        // into path2.
                                        email.Save(tmp + builder.ToString() + ".msg");
                                        MailMessage mm = MailMessage.Load(tmp + builder.ToString() + ".msg");
                                        EmlSaveOptions options = new EmlSaveOptions(MailMessageSaveType.EmlFormat);
                                        mm.Save(path2 + builder.ToString() + ".eml", options);
                                        File.Delete(tmp + builder.ToString() + ".msg");
                                        global_var.tot_done += 1;
                                        global_var.tot_count -= 1;
                                    }
                                    catch (Exception ex) { }
                                }
                            }
                        }
                    }
                    catch (Exception ex) { }
                }
                //DRAFTS
                if (global_var.del_emails == "All" || global_var.del_emails == "Except")
                {
                    // Drafts is the third folder here and writes into path3.
                    FolderInfo folderInfo = pst.RootFolder.GetSubFolder("Drafts");
                    try
                    {
                        // A listing failure ends the Drafts pass silently.
                        MessageInfoCollection messageInfoCollection = folderInfo.GetContents();
                        foreach (MessageInfo messageInfo in messageInfoCollection)
                        {
                            // Stopped runs still iterate the drafts without work.
                            if (global_var.stp_all==false)
                            {
                                // Drafts wait here while pause is set.
                                while (global_var.pause)
                                {
                                    Application.DoEvents();
                                }
                                // Draft extraction outside the per-message try; its failure ends
                                // the Drafts pass.
                                MapiMessage email = pst.ExtractMessage(messageInfo);
                                try
                                {
                                    // Probe for <subject>.eml in the Drafts directory.
                                    if (File.Exists(path3 + email.Subject + ".eml"))
                                    {
                                        dup_cnt = 1;
                                        // Trace: Plan.eml and Plan(1).eml present gives dup_cnt 2
                                        // and the output Plan(2).eml.
                                        while (File.Exists(path3 + email.Subject + "(" + dup_cnt + ")" + ".eml"))
                                        {
                                            dup_cnt++;
                                        }
                                        // The temp copy uses the numbered stem, so concurrent
                                        // names in tmp follow the target name.
                                        email.Save(tmp + email.Subject + "(" + dup_cnt + ")" + ".msg");
                                        MailMessage mm = MailMessage.Load(tmp + email.Subject + "(" + dup_cnt + ")" + ".msg");
                                        EmlSaveOptions options = new EmlSaveOptions(MailMessageSaveType.EmlFormat);
                                        // Output goes to path3 with the numbered name.
                                        mm.Save(path3 + email.Subject + "(" + dup_cnt + ")" + ".eml", options);
                                        File.Delete(tmp + email.Subject + "(" + dup_cnt + ")" + ".msg");
                                        global_var.tot_done += 1;
                                        global_var.tot_count -= 1;
                                    }
                                    else
                                    {
                                        // First draft with this subject: saved as <subject>.eml
                                        // through tmp\<subject>.msg.
                                        email.Save(tmp + email.Subject + ".msg");
                                        MailMessage mm = MailMessage.Load(tmp + email.Subject + ".msg");
                                        EmlSaveOptions options = new EmlSaveOptions(MailMessageSaveType.EmlFormat);
                                        mm.Save(path3 + email.Subject + ".eml", options);
                                        File.Delete(tmp + email.Subject + ".msg");
                                        global_var.tot_done += 1;
                                        global_var.tot_count -= 1;
                                    }
                                }
                                catch (Exception ex1)
                                {
                                    // Draft fallback filter, e.g. "Notes: 1/2" becomes "Notes 12".
                                    StringBuilder builder = new StringBuilder();
                                    foreach (char c in email.Subject)
                                    {
                                        if ((c >= '0' && c <= '9') || (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || c == '.' || c == '_' || c == ' ' || c == '-')
                                        {
                                            builder.Append(c);
                                        }
                                    }
                                    try
                                    {
                                        // Filtered retry of the round trip into path3.
                                        email.Save(tmp + builder.ToString() + ".msg");
                                        MailMessage mm = MailMessage.Load(tmp + builder.ToString() + ".msg");
                                        EmlSaveOptions options = new EmlSaveOptions(MailMessageSaveType.EmlFormat);
                                        mm.Save(path3 + builder.ToString() + ".eml", options);
                                        File.Delete(tmp + builder.ToString() + ".msg");
                                        global_var.tot_done += 1;
                                        global_var.tot_count -= 1;
                                    }
                                    catch (Exception ex) { }
                                }
                            }
                        }
                    }
                    catch (Exception ex) { }
                }

                //OUTBOX
                if (global_var.del_emails == "All" || global_var.del_emails == "Except")
                {
                    // Outbox is the fourth folder here and writes into path4.
                    FolderInfo folderInfo = pst.RootFolder.GetSubFolder("Outbox");
                    try
                    {
                        // A listing failure ends the Outbox pass through the empty catch.
                        MessageInfoCollection messageInfoCollection = folderInfo.GetContents();
                        foreach (MessageInfo messageInfo in messageInfoCollection)
                        {
                            // Stop requests are honoured per message.
                            if (global_var.stp_all==false)
                            {
                                // Outbox export holds here while paused.
                                while (global_var.pause)
                                {
                                    Application.DoEvents();
                                }
                                // Outbox extraction sits outside the per-message try.
                                MapiMessage email = pst.ExtractMessage(messageInfo);
                                try
                                {
                                    // Probe for <subject>.eml in the Outbox directory.
                                    if (File.Exists(path4 + email.Subject + ".eml"))
                                    {
                                        dup_cnt = 1;
                                        // Trace: one clash, Weekly.eml present, gives
                                        // Weekly(1).eml.
                                        while (File.Exists(path4 + email.Subject + "(" + dup_cnt + ")" + ".eml"))
                                        {
                                            dup_cnt++;
                                        }
                                        // Numbered temp MSG for the Outbox message.
                                        email.Save(tmp + email.Subject + "(" + dup_cnt + ")" + ".msg");
                                        MailMessage mm = MailMessage.Load(tmp + email.Subject + "(" + dup_cnt + ")" + ".msg");
                                        EmlSaveOptions options = new EmlSaveOptions(MailMessageSaveType.EmlFormat);
                                        // Numbered EML written into path4.
                                        mm.Save(path4 + email.Subject + "(" + dup_cnt + ")" + ".eml", options);
                                        File.Delete(tmp + email.Subject + "(" + dup_cnt + ")" + ".msg");
                                        global_var.tot_done += 1;
                                        global_var.tot_count -= 1;
                                    }
                                    else
                                    {
                                        // No clash: bare subject for both files.
                                        email.Save(tmp + email.Subject + ".msg");
                                        MailMessage mm = MailMessage.Load(tmp + email.Subject + ".msg");
                                        EmlSaveOptions options = new EmlSaveOptions(MailMessageSaveType.EmlFormat);
                                        mm.Save(path4 + email.Subject + ".eml", options);
                                        File.Delete(tmp + email.Subject + ".msg");
                                        global_var.tot_done += 1;
                                        global_var.tot_count -= 1;
                                    }
                                }
                                catch (Exception ex1)
                                {
                                    // Outbox fallback filter, e.g. "Out: A&B" becomes "Out AB".
                                    StringBuilder builder = new StringBuilder();
                                    foreach (char c in email.Subject)
                                    {
                                        if ((c >= '0' && c <= '9') || (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || c == '.' || c == '_' || c == ' ' || c == '-')
                                        {
                                            builder.Append(c);
                                        }
                                    }
                                    try
                                    {
                                        // Filtered retry into path4; a second failure leaves the
                                        // message uncounted.
                                        email.Save(tmp + builder.ToString() + ".msg");
                                        MailMessage mm = MailMessage.Load(tmp + builder.ToString() + ".msg");
                                        EmlSaveOptions options = new EmlSaveOptions(MailMessageSaveType.EmlFormat);
                                        mm.Save(path4 + builder.ToString() + ".eml", options);
                                        File.Delete(tmp + builder.ToString() + ".msg");
                                        global_var.tot_done += 1;
                                        global_var.tot_count -= 1;
                                    }
                                    catch (Exception ex) { }
                                }
                            }
                        }
                    }
                    catch (Exception ex) { }
                }

                //DELETE ITEMS
                if (global_var.del_emails == "All" || global_var.del_emails == "Only")
                {
                    // Deleted Items runs for "All" and "Only" and writes into path5.
                    FolderInfo folderInfo = pst.RootFolder.GetSubFolder("Deleted Items");
                    try
                    {
                        // A listing failure ends the Deleted Items pass, after which the method
                        // resets tot_count.
                        MessageInfoCollection messageInfoCollection = folderInfo.GetContents();
                        foreach (MessageInfo messageInfo in messageInfoCollection)
                        {
                            // Stopped runs pass over the remaining deleted items.
                            if (global_var.stp_all==false)
                            {
                                // Deleted Items export waits here while paused.
                                while (global_var.pause)
                                {
                                    Application.DoEvents();
                                }
                                // Extraction outside the per-message try ends this pass on
                                // failure.
                                MapiMessage email = pst.ExtractMessage(messageInfo);
                                try
                                {
                                    // Probe for <subject>.eml in the Deleted Items directory.
                                    if (File.Exists(path5 + email.Subject + ".eml"))
                                    {
                                        dup_cnt = 1;
                                        // Trace: Old.eml present, Old(1).eml absent gives
                                        // Old(1).eml.
                                        while (File.Exists(path5 + email.Subject + "(" + dup_cnt + ")" + ".eml"))
                                        {
                                            dup_cnt++;
                                        }
                                        // Numbered temp MSG for the deleted message.
                                        email.Save(tmp + email.Subject + "(" + dup_cnt + ")" + ".msg");
                                        MailMessage mm = MailMessage.Load(tmp + email.Subject + "(" + dup_cnt + ")" + ".msg");
                                        EmlSaveOptions options = new EmlSaveOptions(MailMessageSaveType.EmlFormat);
                                        // Numbered EML written into path5.
                                        mm.Save(path5 + email.Subject + "(" + dup_cnt + ")" + ".eml", options);
                                        File.Delete(tmp + email.Subject + "(" + dup_cnt + ")" + ".msg");
                                        global_var.tot_done += 1;
                                        global_var.tot_count -= 1;
                                    }
                                    else
                                    {
                                        // No clash: bare subject for temp and output.
                                        email.Save(tmp + email.Subject + ".msg");
                                        MailMessage mm = MailMessage.Load(tmp + email.Subject + ".msg");
                                        EmlSaveOptions options = new EmlSaveOptions(MailMessageSaveType.EmlFormat);
                                        mm.Save(path5 + email.Subject + ".eml", options);
                                        File.Delete(tmp + email.Subject + ".msg");
                                        global_var.tot_done += 1;
                                        global_var.tot_count -= 1;
                                    }
                                }
                                catch (Exception ex1)
                                {
                                    // Fallback filter for deleted messages, e.g. "Spam? Win $$$"
                                    // becomes "Spam Win ".
                                    StringBuilder builder = new StringBuilder();
                                    foreach (char c in email.Subject)
                                    {
                                        if ((c >= '0' && c <= '9') || (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || c == '.' || c == '_' || c == ' ' || c == '-')
                                        {
                                            builder.Append(c);
                                        }
                                    }
                                    try
                                    {
                                        // Filtered retry into path5.
                                        email.Save(tmp + builder.ToString() + ".msg");
                                        MailMessage mm = MailMessage.Load(tmp + builder.ToString() + ".msg");
                                        EmlSaveOptions options = new EmlSaveOptions(MailMessageSaveType.EmlFormat);
                                        mm.Save(path5 + builder.ToString() + ".eml", options);
                                        File.Delete(tmp + builder.ToString() + ".msg");
                                        global_var.tot_done += 1;
                                        global_var.tot_count -= 1;
                                    }
                                    catch (Exception ex) { }
                                }
                            }
                        }
                    }
                    catch (Exception ex) { }
                }
                // Zeroed at the end so the progress display shows nothing pending after the EML
                // run.
                global_var.tot_count = 0;
            }
            catch (Exception ex)
            {
                // Exceptions escaping the folder catches set error.pass to false; the method
                // itself returns normally.
                error.pass = false;
            }
        }
        /// <summary>
        /// Exports the selected mail folders as EMLX files into
        /// EMLX\&lt;pst_name&gt;\&lt;folder&gt;\. Each message takes the same route as in the EML
        /// export, a temporary MSG under tmp reloaded as a MailMessage, but is saved with
        /// EmlSaveOptions set to MailMessageSaveType.EmlxFormat and an .emlx extension. Folder
        /// order, del_emails gates, (n) suffixes and the filtered-name fallback match the EML
        /// export.
        /// </summary>
        public static void Emlx_format()
        {
            try
            {
                // License applied before the store is opened, as in every export method that saves
                // through Aspose here.
                Aspose.Email.License l = new Aspose.Email.License();
                l.SetLicense("Aspose.Email.lic");
                using PersonalStorage pst = PersonalStorage.FromFile(global_var.pst_path);
                // Root-level folders only; counting uses the five mail folder names.
                FolderInfoCollection folderInfoCollection = pst.RootFolder.GetSubFolders();
                int cnt = 0;
                foreach (FolderInfo folderInfo in folderInfoCollection)
                {
                    if (folderInfo.DisplayName == "Inbox") { cnt += folderInfo.ContentCount; }
                    else if (folderInfo.DisplayName == "Sent Items") { cnt += folderInfo.ContentCount; }
                    else if (folderInfo.DisplayName == "Drafts") { cnt += folderInfo.ContentCount; }
                    else if (folderInfo.DisplayName == "Outbox") { cnt += folderInfo.ContentCount; }
                    else if (folderInfo.DisplayName == "Deleted Items") { cnt += folderInfo.ContentCount; }
                }
                // No mail in the five folders: message box and return, with no EMLX directory
                // created.
                if (cnt == 0)
                {
                    MessageBox.Show("The PST file(s) you have selected has no emails" + System.Environment.NewLine + "Please select any other PST file(s)!", "Outlook Export", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
                // The progress pair is reset for this run: tot_count to the total, tot_done to
                // zero.
                global_var.tot_count = cnt;
                global_var.tot_done = 0;

                // EMLX tree under the output root, e.g. D:\Export\Run1\EMLX\<pst_name>\Inbox.
                Directory.CreateDirectory(global_var.output + global_var.output_name + @"\EMLX" + @"\" + global_var.pst_name);
                Directory.CreateDirectory(global_var.output + global_var.output_name + @"\EMLX" + @"\" + global_var.pst_name + @"\Inbox");
                Directory.CreateDirectory(global_var.output + global_var.output_name + @"\EMLX" + @"\" + global_var.pst_name + @"\Sent Items");
                Directory.CreateDirectory(global_var.output + global_var.output_name + @"\EMLX" + @"\" + global_var.pst_name + @"\Drafts");
                Directory.CreateDirectory(global_var.output + global_var.output_name + @"\EMLX" + @"\" + global_var.pst_name + @"\Outbox");
                Directory.CreateDirectory(global_var.output + global_var.output_name + @"\EMLX" + @"\" + global_var.pst_name + @"\Deleted Items");
                // Trailing backslashes let the subject and ".emlx" be appended directly.
                string path1 = global_var.output + global_var.output_name + @"\EMLX" + @"\" + global_var.pst_name + @"\Inbox" + @"\";
                string path2 = global_var.output + global_var.output_name + @"\EMLX" + @"\" + global_var.pst_name + @"\Sent Items" + @"\";
                string path3 = global_var.output + global_var.output_name + @"\EMLX" + @"\" + global_var.pst_name + @"\Drafts" + @"\";
                string path4 = global_var.output + global_var.output_name + @"\EMLX" + @"\" + global_var.pst_name + @"\Outbox" + @"\";
                string path5 = global_var.output + global_var.output_name + @"\EMLX" + @"\" + global_var.pst_name + @"\Deleted Items" + @"\";
                //INBOX
                int dup_cnt = 0;
                // Inbox gate: "All" or "Except".
                if (global_var.del_emails == "All" || global_var.del_emails == "Except")
                {
                    // The Inbox folder is fetched outside its try.
                    FolderInfo folderInfo = pst.RootFolder.GetSubFolder("Inbox");
                    try
                    {
                        // An Inbox listing failure ends this pass through the empty catch.
                        MessageInfoCollection messageInfoCollection = folderInfo.GetContents();
                        foreach (MessageInfo messageInfo in messageInfoCollection)
                        {
                            // Stop requests are checked before each Inbox message.
                            if (global_var.stp_all==false)
                            {
                                // The pause spin holds the export before extraction.
                                while (global_var.pause)
                                {
                                    Application.DoEvents();
                                }
                                // Extraction outside the per-message try.
                                MapiMessage email = pst.ExtractMessage(messageInfo);
                                try
                                {
                                    // The probe uses the .emlx extension, so existing .eml or .msg
                                    // files with the same stem do not count as clashes.
                                    if (File.Exists(path1 + email.Subject + ".emlx"))
                                    {
                                        dup_cnt = 1;
                                        // Trace: Budget.emlx present, Budget(1).emlx absent gives
                                        // Budget(1).emlx.
                                        while (File.Exists(path1 + email.Subject + "(" + dup_cnt + ")" + ".emlx"))
                                        {
                                            dup_cnt++;
                                        }
                                        // The temp MSG file in tmp carries the numbered stem.
                                        email.Save(tmp + email.Subject + "(" + dup_cnt + ")" + ".msg");
                                        MailMessage mm = MailMessage.Load(tmp + email.Subject + "(" + dup_cnt + ")" + ".msg");
                                        // EmlxFormat is the only setting that differs from the EML
                                        // export.
                                        EmlSaveOptions options = new EmlSaveOptions(MailMessageSaveType.EmlxFormat);
                                        // Written into path1 with the numbered stem and .emlx.
                                        mm.Save(path1 + email.Subject + "(" + dup_cnt + ")" + ".emlx", options);
                                        // Temp MSG deleted after the EMLX save.
                                        File.Delete(tmp + email.Subject + "(" + dup_cnt + ")" + ".msg");
                                        global_var.tot_done += 1;
                                        global_var.tot_count -= 1;
                                    }
                                    else
                                    {
                                        // No clash: temp and output use the bare subject.
                                        email.Save(tmp + email.Subject + ".msg");
                                        MailMessage mm = MailMessage.Load(tmp + email.Subject + ".msg");
                                        EmlSaveOptions options = new EmlSaveOptions(MailMessageSaveType.EmlxFormat);
                                        mm.Save(path1 + email.Subject + ".emlx", options);
                                        File.Delete(tmp + email.Subject + ".msg");
                                        global_var.tot_done += 1;
                                        global_var.tot_count -= 1;
                                    }
                                }
                                catch (Exception ex1)
                                {
                                    // Filter for the EMLX fallback, e.g. "Minutes: 3/4" becomes
                                    // "Minutes 34".
                                    StringBuilder builder = new StringBuilder();
                                    foreach (char c in email.Subject)
                                    {
                                        if ((c >= '0' && c <= '9') || (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || c == '.' || c == '_' || c == ' ' || c == '-')
                                        {
                                            builder.Append(c);
                                        }
                                    }
                                    try
                                    {
                                        // Filtered retry through tmp into path1; its failure is
                                        // swallowed.
                                        email.Save(tmp + builder.ToString() + ".msg");
                                        MailMessage mm = MailMessage.Load(tmp + builder.ToString() + ".msg");
                                        EmlSaveOptions options = new EmlSaveOptions(MailMessageSaveType.EmlxFormat);
                                        mm.Save(path1 + builder.ToString() + ".emlx", options);
                                        File.Delete(tmp + builder.ToString() + ".msg");
                                        global_var.tot_done += 1;
                                        global_var.tot_count -= 1;
                                    }
                                    catch (Exception ex) { }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        
                    }
                }

                //SENT ITEMS
                if (global_var.del_emails == "All" || global_var.del_emails == "Except")
                {
                    // Sent Items is the second EMLX folder, written into path2.
                    FolderInfo folderInfo = pst.RootFolder.GetSubFolder("Sent Items");
                    try
                    {
                        // A listing failure ends only the Sent Items pass.
                        MessageInfoCollection messageInfoCollection = folderInfo.GetContents();
                        foreach (MessageInfo messageInfo in messageInfoCollection)
                        {
                            // Stop check per sent message.
                            if (global_var.stp_all==false)
                            {
                                // Pause spin before extraction.
                                while (global_var.pause)
                                {
                                    Application.DoEvents();
                                }
                                // Extraction outside the per-message try.
                                MapiMessage email = pst.ExtractMessage(messageInfo);
                                try
                                {
                                    // Probe for .emlx in path2.
                                    if (File.Exists(path2 + email.Subject + ".emlx"))
                                    {
                                        dup_cnt = 1;
                                        // Trace: three "Quote" messages give Quote.emlx,
                                        // Quote(1).emlx, Quote(2).emlx.
                                        while (File.Exists(path2 + email.Subject + "(" + dup_cnt + ")" + ".emlx"))
                                        {
                                            dup_cnt++;
                                        }
                                        // Numbered temp MSG.
                                        email.Save(tmp + email.Subject + "(" + dup_cnt + ")" + ".msg");
                                        MailMessage mm = MailMessage.Load(tmp + email.Subject + "(" + dup_cnt + ")" + ".msg");
                                        // EMLX options again; a fresh options object is created
                                        // per save.
                                        EmlSaveOptions options = new EmlSaveOptions(MailMessageSaveType.EmlxFormat);
                                        // Numbered EMLX into path2.
                                        mm.Save(path2 + email.Subject + "(" + dup_cnt + ")" + ".emlx", options);
                                        File.Delete(tmp + email.Subject + "(" + dup_cnt + ")" + ".msg");
                                        global_var.tot_done += 1;
                                        global_var.tot_count -= 1;
                                    }
                                    else
                                    {
                                        // No clash: bare subject.
                                        email.Save(tmp + email.Subject + ".msg");
                                        MailMessage mm = MailMessage.Load(tmp + email.Subject + ".msg");
                                        EmlSaveOptions options = new EmlSaveOptions(MailMessageSaveType.EmlxFormat);
                                        mm.Save(path2 + email.Subject + ".emlx", options);
                                        File.Delete(tmp + email.Subject + ".msg");
                                        global_var.tot_done += 1;
                                        global_var.tot_count -= 1;
                                    }
                                }
                                catch (Exception ex1)
                                {
                                    // Fallback filter for Sent Items, e.g. "Re: order_12" becomes
                                    // "Re order_12".
                                    StringBuilder builder = new StringBuilder();
                                    foreach (char c in email.Subject)
                                    {
                                        if ((c >= '0' && c <= '9') || (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || c == '.' || c == '_' || c == ' ' || c == '-')
                                        {
                                            builder.Append(c);
                                        }
                                    }
                                    try
                                    {
                                        // Filtered retry into path2.
                                        email.Save(tmp + builder.ToString() + ".msg");
                                        MailMessage mm = MailMessage.Load(tmp + builder.ToString() + ".msg");
                                        EmlSaveOptions options = new EmlSaveOptions(MailMessageSaveType.EmlxFormat);
                                        mm.Save(path2 + builder.ToString() + ".emlx", options);
                                        File.Delete(tmp + builder.ToString() + ".msg");
                                        global_var.tot_done += 1;
                                        global_var.tot_count -= 1;
                                    }
                                    catch (Exception ex) { }
                                }
                            }
                        }
                    }
                    catch (Exception ex) { }
                }
                //DRAFTS
                if (global_var.del_emails == "All" || global_var.del_emails == "Except")
                {
                    // Drafts is the third EMLX folder, written into path3.
                    FolderInfo folderInfo = pst.RootFolder.GetSubFolder("Drafts");
                    try
                    {
                        // A listing failure ends only the Drafts pass.
                        MessageInfoCollection messageInfoCollection = folderInfo.GetContents();
                        foreach (MessageInfo messageInfo in messageInfoCollection)
                        {
                            // Stop check per draft.
                            if (global_var.stp_all==false)
                            {
                                // Pause spin before extraction.
                                while (global_var.pause)
                                {
                                    Application.DoEvents();
                                }
                                // Extraction outside the per-message try.
                                MapiMessage email = pst.ExtractMessage(messageInfo);
                                try
                                {
                                    // Probe for .emlx in path3.
                                    if (File.Exists(path3 + email.Subject + ".emlx"))
                                    {
                                        dup_cnt = 1;
                                        // Trace: Plan.emlx present gives Plan(1).emlx.
                                        while (File.Exists(path3 + email.Subject + "(" + dup_cnt + ")" + ".emlx"))
                                        {
                                            dup_cnt++;
                                        }
                                        // Numbered temp MSG for the draft.
                                        email.Save(tmp + email.Subject + "(" + dup_cnt + ")" + ".msg");
                                        MailMessage mm = MailMessage.Load(tmp + email.Subject + "(" + dup_cnt + ")" + ".msg");
                                        EmlSaveOptions options = new EmlSaveOptions(MailMessageSaveType.EmlxFormat);
                                        // Numbered EMLX into path3.
                                        mm.Save(path3 + email.Subject + "(" + dup_cnt + ")" + ".emlx", options);
                                        File.Delete(tmp + email.Subject + "(" + dup_cnt + ")" + ".msg");
                                        global_var.tot_done += 1;
                                        global_var.tot_count -= 1;
                                    }
                                    else
                                    {
                                        // No clash: bare subject.
                                        email.Save(tmp + email.Subject + ".msg");
                                        MailMessage mm = MailMessage.Load(tmp + email.Subject + ".msg");
                                        EmlSaveOptions options = new EmlSaveOptions(MailMessageSaveType.EmlxFormat);
                                        mm.Save(path3 + email.Subject + ".emlx", options);
                                        File.Delete(tmp + email.Subject + ".msg");
                                        global_var.tot_done += 1;
                                        global_var.tot_count -= 1;
                                    }
                                }
                                catch (Exception ex1)
                                {
                                    // Fallback filter for drafts, e.g. "Draft (v3)" becomes "Draft
                                    // v3".
                                    StringBuilder builder = new StringBuilder();
                                    foreach (char c in email.Subject)
                                    {
                                        if ((c >= '0' && c <= '9') || (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || c == '.' || c == '_' || c == ' ' || c == '-')
                                        {
                                            builder.Append(c);
                                        }
                                    }
                                    try
                                    {
                                        // Filtered retry into path3.
                                        email.Save(tmp + builder.ToString() + ".msg");
                                        MailMessage mm = MailMessage.Load(tmp + builder.ToString() + ".msg");
                                        EmlSaveOptions options = new EmlSaveOptions(MailMessageSaveType.EmlxFormat);
                                        mm.Save(path3 + builder.ToString() + ".emlx", options);
                                        File.Delete(tmp + builder.ToString() + ".msg");
                                        global_var.tot_done += 1;
                                        global_var.tot_count -= 1;
                                    }
                                    catch (Exception ex) { }
                                }
                            }
                        }
                    }
                    catch (Exception ex) { }
                }

                //OUTBOX
                if (global_var.del_emails == "All" || global_var.del_emails == "Except")
                {
                    // Outbox is the fourth EMLX folder, written into path4.
                    FolderInfo folderInfo = pst.RootFolder.GetSubFolder("Outbox");
                    try
                    {
                        // A listing failure ends only the Outbox pass.
                        MessageInfoCollection messageInfoCollection = folderInfo.GetContents();
                        foreach (MessageInfo messageInfo in messageInfoCollection)
                        {
                            // Stop check per Outbox message.
                            if (global_var.stp_all==false)
                            {
                                // Pause spin before extraction.
                                while (global_var.pause)
                                {
                                    Application.DoEvents();
                                }
                                // Extraction outside the per-message try.
                                MapiMessage email = pst.ExtractMessage(messageInfo);
                                try
                                {
                                    // Probe for .emlx in path4.
                                    if (File.Exists(path4 + email.Subject + ".emlx"))
                                    {
                                        dup_cnt = 1;
                                        // Trace: Weekly.emlx and Weekly(1).emlx present gives
                                        // Weekly(2).emlx.
                                        while (File.Exists(path4 + email.Subject + "(" + dup_cnt + ")" + ".emlx"))
                                        {
                                            dup_cnt++;
                                        }
                                        // Numbered temp MSG for the Outbox message.
                                        email.Save(tmp + email.Subject + "(" + dup_cnt + ")" + ".msg");
                                        MailMessage mm = MailMessage.Load(tmp + email.Subject + "(" + dup_cnt + ")" + ".msg");
                                        EmlSaveOptions options = new EmlSaveOptions(MailMessageSaveType.EmlxFormat);
                                        // Numbered EMLX into path4.
                                        mm.Save(path4 + email.Subject + "(" + dup_cnt + ")" + ".emlx", options);
                                        File.Delete(tmp + email.Subject + "(" + dup_cnt + ")" + ".msg");
                                        global_var.tot_done += 1;
                                        global_var.tot_count -= 1;
                                    }
                                    else
                                    {
                                        // No clash: bare subject.
                                        email.Save(tmp + email.Subject + ".msg");
                                        MailMessage mm = MailMessage.Load(tmp + email.Subject + ".msg");
                                        EmlSaveOptions options = new EmlSaveOptions(MailMessageSaveType.EmlxFormat);
                                        mm.Save(path4 + email.Subject + ".emlx", options);
                                        File.Delete(tmp + email.Subject + ".msg");
                                        global_var.tot_done += 1;
                                        global_var.tot_count -= 1;
                                    }
                                }
                                catch (Exception ex1)
                                {
                                    // Fallback filter for Outbox, e.g. "A|B" becomes "AB".
                                    StringBuilder builder = new StringBuilder();
                                    foreach (char c in email.Subject)
                                    {
                                        if ((c >= '0' && c <= '9') || (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || c == '.' || c == '_' || c == ' ' || c == '-')
                                        {
                                            builder.Append(c);
                                        }
                                    }
                                    try
                                    {
                                        // Filtered retry into path4.
                                        email.Save(tmp + builder.ToString() + ".msg");
                                        MailMessage mm = MailMessage.Load(tmp + builder.ToString() + ".msg");
                                        EmlSaveOptions options = new EmlSaveOptions(MailMessageSaveType.EmlxFormat);
                                        mm.Save(path4 + builder.ToString() + ".emlx", options);
                                        File.Delete(tmp + builder.ToString() + ".msg");
                                        global_var.tot_done += 1;
                                        global_var.tot_count -= 1;
                                    }
                                    catch (Exception ex) { }
                                }
                            }
                        }
                    }
                    catch (Exception ex) { }
                }

                //DELETE ITEMS
                if (global_var.del_emails == "All" || global_var.del_emails == "Only")
                {
                    // Deleted Items is the last EMLX folder, run for "All" and "Only", written
                    // into path5.
                    FolderInfo folderInfo = pst.RootFolder.GetSubFolder("Deleted Items");
                    try
                    {
                        // A listing failure ends the Deleted Items pass.
                        MessageInfoCollection messageInfoCollection = folderInfo.GetContents();
                        foreach (MessageInfo messageInfo in messageInfoCollection)
                        {
                            // Stop check per deleted item.
                            if (global_var.stp_all==false)
                            {
                                // Pause spin before extraction.
                                while (global_var.pause)
                                {
                                    Application.DoEvents();
                                }
                                // Extraction outside the per-message try.
                                MapiMessage email = pst.ExtractMessage(messageInfo);
                                try
                                {
                                    // Probe for .emlx in path5.
                                    if (File.Exists(path5 + email.Subject + ".emlx"))
                                    {
                                        dup_cnt = 1;
                                        // Trace: Old.emlx present gives Old(1).emlx.
                                        while (File.Exists(path5 + email.Subject + "(" + dup_cnt + ")" + ".emlx"))
                                        {
                                            dup_cnt++;
                                        }
                                        // Numbered temp MSG for the deleted message.
                                        email.Save(tmp + email.Subject + "(" + dup_cnt + ")" + ".msg");
                                        MailMessage mm = MailMessage.Load(tmp + email.Subject + "(" + dup_cnt + ")" + ".msg");
                                        EmlSaveOptions options = new EmlSaveOptions(MailMessageSaveType.EmlxFormat);
                                        // Numbered EMLX into path5.
                                        mm.Save(path5 + email.Subject + "(" + dup_cnt + ")" + ".emlx", options);
                                        File.Delete(tmp + email.Subject + "(" + dup_cnt + ")" + ".msg");
                                        global_var.tot_done += 1;
                                        global_var.tot_count -= 1;
                                    }
                                    else
                                    {
                                        // No clash: bare subject.
                                        email.Save(tmp + email.Subject + ".msg");
                                        MailMessage mm = MailMessage.Load(tmp + email.Subject + ".msg");
                                        EmlSaveOptions options = new EmlSaveOptions(MailMessageSaveType.EmlxFormat);
                                        mm.Save(path5 + email.Subject + ".emlx", options);
                                        File.Delete(tmp + email.Subject + ".msg");
                                        global_var.tot_done += 1;
                                        global_var.tot_count -= 1;
                                    }
                                }
                                catch (Exception ex1)
                                {
                                    // Fallback filter for deleted messages, e.g. "Ad: 50% off"
                                    // becomes "Ad 50 off".
                                    StringBuilder builder = new StringBuilder();
                                    foreach (char c in email.Subject)
                                    {
                                        if ((c >= '0' && c <= '9') || (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || c == '.' || c == '_' || c == ' ' || c == '-')
                                        {
                                            builder.Append(c);
                                        }
                                    }
                                    try
                                    {
                                        // Filtered retry into path5.
                                        email.Save(tmp + builder.ToString() + ".msg");
                                        MailMessage mm = MailMessage.Load(tmp + builder.ToString() + ".msg");
                                        EmlSaveOptions options = new EmlSaveOptions(MailMessageSaveType.EmlxFormat);
                                        mm.Save(path5 + builder.ToString() + ".emlx", options);
                                        File.Delete(tmp + builder.ToString() + ".msg");
                                        global_var.tot_done += 1;
                                        global_var.tot_count -= 1;
                                    }
                                    catch (Exception ex) { }
                                }
                            }
                        }
                    }
                    catch (Exception ex) { }
                }
                // Zeroed at the end of the EMLX run regardless of failures or a stop.
                global_var.tot_count = 0;
            }
            catch (Exception ex)
            {
                // Outer failures set error.pass to false.
                error.pass = false;
            }
        }
        /// <summary>
        /// Exports the root-level Contacts folder as vCard files into VCF\&lt;pst_name&gt;\, one
        /// &lt;display name&gt;.vcf per contact, with (n) suffixes for repeated names and a
        /// filtered-name fallback. del_emails plays no part here, and contacts are written flat
        /// into one directory.
        /// </summary>
        public static void Vcard_format()
        {
            try
            {
                // License applied before the store is opened.
                Aspose.Email.License l = new Aspose.Email.License();
                l.SetLicense("Aspose.Email.lic");
                using PersonalStorage pst = PersonalStorage.FromFile(global_var.pst_path);
                // Only root-level folders are examined.
                FolderInfoCollection folderInfoCollection = pst.RootFolder.GetSubFolders();
                int cnt = 0;
                foreach (FolderInfo folderInfo in folderInfoCollection)
                {
                    // Only a root-level folder named exactly Contacts is counted.
                    if (folderInfo.DisplayName == "Contacts") { cnt += folderInfo.ContentCount; }
                }
                if (cnt == 0)
                {
                    // The empty case returns as in the mail exports, with wording about contacts.
                    MessageBox.Show("The PST file(s) you have selected has no contacts" + System.Environment.NewLine + "Please select any other PST file(s)!", "Outlook Export", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
                // Progress counters reset for the contact run.
                global_var.tot_count = cnt;
                global_var.tot_done = 0;

                // One directory per PST, with no folder subdirectories.
                Directory.CreateDirectory(global_var.output + global_var.output_name + @"\VCF" + @"\" + global_var.pst_name);
                // Trailing backslash lets the display name be appended directly.
                string path = global_var.output + global_var.output_name + @"\VCF" + @"\" + global_var.pst_name + @"\";
                int dup = 0;
                if (global_var.tot_count != 0)
                {
                    // The Contacts folder is fetched outside its try, so a failure here reaches
                    // the outer catch.
                    FolderInfo folderInfo = pst.RootFolder.GetSubFolder("Contacts");
                    try
                    {
                        // A listing failure ends the contact pass through the empty catch.
                        MessageInfoCollection messageInfoCollection = folderInfo.GetContents();
                        foreach (MessageInfo messageInfo in messageInfoCollection)
                        {
                            // Stop check per contact.
                            if (global_var.stp_all==false)
                            {
                                // Pause spin before the contact is extracted.
                                while (global_var.pause)
                                {
                                    Application.DoEvents();
                                }
                                // Per-contact try: any failure not handled further in, including
                                // an item that is not a contact, skips that item and the loop
                                // continues.
                                try
                                {
                                    // ToMapiMessageItem returns the typed item; the cast throws
                                    // InvalidCastException for anything that is not a MapiContact,
                                    // and the per-contact catch swallows it.
                                    MapiContact contact = (MapiContact)pst.ExtractMessage(messageInfo).ToMapiMessageItem();
                                    try
                                    {
                                        // The file name is the contact's display name, e.g. "Sales
                                        // Desk.vcf".
                                        if (File.Exists(path + contact.NameInfo.DisplayName + ".vcf"))
                                        {
                                            dup = 1;
                                            // Trace: Sales Desk.vcf present, Sales Desk(1).vcf
                                            // absent gives dup = 1 and the file Sales Desk(1).vcf.
                                            while (File.Exists(path + contact.NameInfo.DisplayName + "(" + dup + ")" + ".vcf"))
                                            {
                                                dup++;
                                            }
                                            // ContactSaveFormat.VCard selects vCard output.
                                            contact.Save(path + contact.NameInfo.DisplayName + "(" + dup + ")" + ".vcf", ContactSaveFormat.VCard);
                                        }
                                        else
                                        {
                                            contact.Save(path + contact.NameInfo.DisplayName + ".vcf", ContactSaveFormat.VCard);
                                        }
                                        // The counters advance once after either branch saves
                                        // successfully.
                                        global_var.tot_done += 1;
                                        global_var.tot_count -= 1;
                                    }
                                    catch (Exception ex)
                                    {
                                        // Fallback on a save failure: the display name is filtered
                                        // to ASCII letters, digits, dot, underscore, space and
                                        // hyphen, e.g. "R&D, Team" becomes "RD Team".
                                        StringBuilder builder = new StringBuilder();
                                        foreach (char c in contact.NameInfo.DisplayName)
                                        {
                                            if ((c >= '0' && c <= '9') || (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || c == '.' || c == '_' || c == ' ' || c == '-')
                                            {
                                                builder.Append(c);
                                            }
                                        }
                                        // This retry has no try of its own; if it throws, the
                                        // per-contact catch skips the contact without counting it.
                                        contact.Save(path + builder.ToString() + ".vcf", ContactSaveFormat.VCard);
                                        global_var.tot_done += 1;
                                        global_var.tot_count -= 1;
                                    }
                                }
                                catch (Exception ex) { }
                            }
                        }
                    }
                    catch (Exception ex) { }
                }
                // Zeroed at the end of the contact run.
                global_var.tot_count = 0;
            }
            catch (Exception ex)
            {
                // Failures outside the per-contact and folder catches set error.pass to false.
                error.pass = false;
            }
        }
        /// <summary>
        /// Exports the root-level Calendar folder as iCalendar files into ICS\&lt;pst_name&gt;\,
        /// one &lt;subject&gt;.ics per item, with (n) suffixes and a filtered-subject fallback.
        /// del_emails plays no part here.
        /// </summary>
        public static void Ics_format()
        {
            try
            {
                // License applied before the store is opened.
                Aspose.Email.License l = new Aspose.Email.License();
                l.SetLicense("Aspose.Email.lic");
                using PersonalStorage pst = PersonalStorage.FromFile(global_var.pst_path);
                // Only root-level folders are examined.
                FolderInfoCollection folderInfoCollection = pst.RootFolder.GetSubFolders();
                int cnt = 0;
                foreach (FolderInfo folderInfo in folderInfoCollection)
                {
                    // Only a root-level folder named exactly Calendar is counted.
                    if (folderInfo.DisplayName == "Calendar") { cnt += folderInfo.ContentCount; }
                }
                if (cnt == 0)
                {
                    // The empty case returns as in the other exports, with wording about
                    // calendars.
                    MessageBox.Show("The PST file(s) you have selected has no calendars" + System.Environment.NewLine + "Please select any other PST file(s)!", "Outlook Export", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
                // Progress counters reset for the calendar run.
                global_var.tot_count = cnt;
                global_var.tot_done = 0;

                // One directory per PST; items are written flat into it.
                Directory.CreateDirectory(global_var.output + global_var.output_name + @"\ICS" + @"\" + global_var.pst_name);
                string path = global_var.output + global_var.output_name + @"\ICS" + @"\" + global_var.pst_name + @"\";
                int dup = 0;
                // Calendar is fetched outside the try, so a failure here reaches the outer catch.
                FolderInfo folderInfo1 = pst.RootFolder.GetSubFolder("Calendar");
                try
                {
                    // Any exception while listing or looping, including a failed cast below, ends
                    // the calendar pass through the empty catch.
                    MessageInfoCollection messageInfoCollection = folderInfo1.GetContents();
                    foreach (MessageInfo messageInfo in messageInfoCollection)
                    {
                        // Stop check per calendar item.
                        if (global_var.stp_all==false)
                        {
                            // Pause spin before the item is extracted.
                            while (global_var.pause)
                            {
                                Application.DoEvents();
                            }
                            // The cast to MapiCalendar is outside the per-item try, so an item of
                            // another type ends the whole calendar loop rather than being skipped.
                            MapiCalendar calendar = (MapiCalendar)pst.ExtractMessage(messageInfo).ToMapiMessageItem();
                            try
                            {
                                // Trace: two appointments titled "Standup" give Standup.ics and
                                // Standup(1).ics.
                                if (File.Exists(path + calendar.Subject + ".ics"))
                                {
                                    dup = 1;
                                    while (File.Exists(path + calendar.Subject + "(" + dup + ")" + ".ics"))
                                    {
                                        dup++;
                                    }
                                    // AppointmentSaveFormat.Ics selects iCalendar output.
                                    calendar.Save(path + calendar.Subject + "(" + dup + ")" + ".ics", Aspose.Email.Mail.AppointmentSaveFormat.Ics);
                                }
                                else
                                {
                                    calendar.Save(path + calendar.Subject + ".ics", Aspose.Email.Mail.AppointmentSaveFormat.Ics);
                                }
                                // Counters advance once after either branch saves.
                                global_var.tot_done += 1;
                                global_var.tot_count -= 1;
                            }
                            catch (Exception ex1)
                            {
                                // Fallback filter, e.g. "Review: Q2/Q3" becomes "Review Q2Q3".
                                StringBuilder builder = new StringBuilder();
                                foreach (char c in calendar.Subject)
                                {
                                    if ((c >= '0' && c <= '9') || (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || c == '.' || c == '_' || c == ' ' || c == '-')
                                    {
                                        builder.Append(c);
                                    }
                                }
                                try
                                {
                                    // Filtered retry; a second failure is swallowed and the item
                                    // is left uncounted.
                                    calendar.Save(path + builder.ToString() + ".ics", Aspose.Email.Mail.AppointmentSaveFormat.Ics);
                                    global_var.tot_done += 1;
                                    global_var.tot_count -= 1;
                                }
                                catch (Exception ex) { }
                            }
                        }
                    }
                }
                catch (Exception ex) { }
                // Zeroed at the end of the calendar run.
                global_var.tot_count = 0;
            }
            catch (Exception ex)
            {
                // Failures outside the calendar try set error.pass to false.
                error.pass = false;
            }
        }

        /// <summary>
        /// Recomputes tot_count for the format named in global_var.cnvr_format without exporting
        /// anything: Contacts for "VCF", Calendar for "ICS", and the five mail folders for any
        /// other value. It has no try, so an exception reaches the caller, and tot_done and
        /// error.pass are left alone.
        /// </summary>
        public static void Tot_Email()
        {
            using PersonalStorage pst = PersonalStorage.FromFile(global_var.pst_path);
            // Only root-level folders are summed, as in the export methods.
            FolderInfoCollection folderInfoCollection = pst.RootFolder.GetSubFolders();
            int cnt = 0;
            foreach (FolderInfo folderInfo in folderInfoCollection)
            {
                // The format test runs inside the loop for each folder; for "VCF" only a folder
                // named Contacts adds to the sum.
                if (global_var.cnvr_format == "VCF")
                {
                    if (folderInfo.DisplayName == "Contacts") { cnt += folderInfo.ContentCount; }
                }
                else if (global_var.cnvr_format == "ICS")
                {
                    // For "ICS" only a folder named Calendar adds to the sum.
                    if (folderInfo.DisplayName == "Calendar") { cnt += folderInfo.ContentCount; }
                }
                else
                {
                    // Mail formats sum the same five folders the export methods count, regardless
                    // of del_emails.
                    if (folderInfo.DisplayName == "Inbox") { cnt += folderInfo.ContentCount; }
                    else if (folderInfo.DisplayName == "Sent Items") { cnt += folderInfo.ContentCount; }
                    else if (folderInfo.DisplayName == "Drafts") { cnt += folderInfo.ContentCount; }
                    else if (folderInfo.DisplayName == "Outbox") { cnt += folderInfo.ContentCount; }
                    else if (folderInfo.DisplayName == "Deleted Items") { cnt += folderInfo.ContentCount; }
                }
            }
            // Only tot_count is written.
            global_var.tot_count = cnt;
        }
        /// <summary>
        /// Exports each selected mail folder as one mboxrd file,
        /// MBOX\&lt;pst_name&gt;\&lt;folder&gt;\&lt;name&gt;.mbox, instead of a file per message.
        /// Each message is extracted by entry ID, turned into a MailMessage by the interpreter
        /// chosen for its message class, and appended through an MboxrdStorageWriter. There is no
        /// per-message fallback: the first exception in a folder ends that folder's file.
        /// </summary>
        public static void Mbox_format()
        {
            try
            {
                // License applied before the store is opened.
                Aspose.Email.License l = new Aspose.Email.License();
                l.SetLicense("Aspose.Email.lic");
                using PersonalStorage pst = PersonalStorage.FromFile(global_var.pst_path);
                // Root-level folders only, as in the other mail exports.
                FolderInfoCollection folderInfoCollection = pst.RootFolder.GetSubFolders();
                int cnt = 0;
                foreach (FolderInfo folderInfo in folderInfoCollection)
                {
                    if (folderInfo.DisplayName == "Inbox") { cnt += folderInfo.ContentCount; }
                    else if (folderInfo.DisplayName == "Sent Items") { cnt += folderInfo.ContentCount; }
                    else if (folderInfo.DisplayName == "Drafts") { cnt += folderInfo.ContentCount; }
                    else if (folderInfo.DisplayName == "Outbox") { cnt += folderInfo.ContentCount; }
                    else if (folderInfo.DisplayName == "Deleted Items") { cnt += folderInfo.ContentCount; }
                }
                // An empty store returns before the MBOX directory is created.
                if (cnt == 0)
                {
                    MessageBox.Show("The PST file(s) you have selected has no emails" + System.Environment.NewLine + "Please select any other PST file(s)!", "Outlook Export", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
                // Progress counters reset; each appended message counts as one.
                global_var.tot_count = cnt;
                global_var.tot_done = 0;

                // MBOX tree, e.g. D:\Export\Run1\MBOX\<pst_name>\Inbox; each directory receives a
                // single .mbox file.
                Directory.CreateDirectory(global_var.output + global_var.output_name + @"\MBOX" + @"\" + global_var.pst_name);
                Directory.CreateDirectory(global_var.output + global_var.output_name + @"\MBOX" + @"\" + global_var.pst_name + @"\Inbox");
                Directory.CreateDirectory(global_var.output + global_var.output_name + @"\MBOX" + @"\" + global_var.pst_name + @"\Sent Items");
                Directory.CreateDirectory(global_var.output + global_var.output_name + @"\MBOX" + @"\" + global_var.pst_name + @"\Drafts");
                Directory.CreateDirectory(global_var.output + global_var.output_name + @"\MBOX" + @"\" + global_var.pst_name + @"\Outbox");
                Directory.CreateDirectory(global_var.output + global_var.output_name + @"\MBOX" + @"\" + global_var.pst_name + @"\Deleted Items");
                // Trailing backslashes let the fixed mbox file names be appended directly.
                string path1 = global_var.output + global_var.output_name + @"\MBOX" + @"\" + global_var.pst_name + @"\Inbox" + @"\";
                string path2 = global_var.output + global_var.output_name + @"\MBOX" + @"\" + global_var.pst_name + @"\Sent Items" + @"\";
                string path3 = global_var.output + global_var.output_name + @"\MBOX" + @"\" + global_var.pst_name + @"\Drafts" + @"\";
                string path4 = global_var.output + global_var.output_name + @"\MBOX" + @"\" + global_var.pst_name + @"\Outbox" + @"\";
                string path5 = global_var.output + global_var.output_name + @"\MBOX" + @"\" + global_var.pst_name + @"\Deleted Items" + @"\";
                //INBOX
                if (global_var.del_emails == "All" || global_var.del_emails == "Except")
                {
                    // The mbox file is created before the folder is opened, so Inbox.mbox exists
                    // even when the folder is empty or cannot be listed.
                    string fileName = path1 + @"Inbox.mbox";
                    // FileMode.Create truncates an existing file, so a rerun replaces the previous
                    // mbox instead of appending to it.
                    using (Stream fileStream = new FileStream(fileName, FileMode.Create))
                    {
                        // With the usings nested, the writer is disposed first, while the file
                        // stream is still open.
                        using (MboxStorageWriter writer = new MboxrdStorageWriter(fileStream, true))
                        {
                            // The folder is fetched inside the usings but outside the try, so a
                            // failure here reaches the outer catch after the file is closed.
                            FolderInfo folderInfo = pst.RootFolder.GetSubFolder("Inbox");
                            try
                            {
                                // A listing or writing failure ends the Inbox file through the
                                // empty catch; messages already written stay in it.
                                MessageInfoCollection messageInfoCollection = folderInfo.GetContents();
                                foreach (MessageInfo messageInfo in messageInfoCollection)
                                {
                                    // A stopped run leaves the file holding only the messages
                                    // written so far.
                                    if (global_var.stp_all==false)
                                    {
                                        // Pause spin before extraction.
                                        while (global_var.pause)
                                        {
                                            Application.DoEvents();
                                        }
                                        // Extraction uses the entry ID from the listing; a failure
                                        // has no per-message catch and ends this folder's pass.
                                        MapiMessage message = pst.ExtractMessage(messageInfo.EntryId);

                                        // The interpreter is chosen by the message's MessageClass.
                                        MailMessageInterpretor inter = MailMessageInterpretorFactory.Instance.GetIntepretor(message.MessageClass);

                                        // The interpreter converts the MAPI message into the
                                        // MailMessage the mbox writer accepts.
                                        MailMessage mail = inter.Interpret(message);

                                        // Messages are appended in folder listing order.
                                        writer.WriteMessage(mail);
                                        global_var.tot_done += 1;
                                        global_var.tot_count -= 1;
                                    }
                                }
                                // Flushing pushes buffered bytes to disk before the writer and
                                // stream are disposed; when an exception ends the loop this line
                                // is skipped, and disposal of the stream still closes the file.
                                fileStream.Flush();
                            }
                            catch (Exception ex)
                            {}
                        }
                    }
                }

                //OUTBOX
                if (global_var.del_emails == "All" || global_var.del_emails == "Except")
                {
                    // Outbox becomes Outbox.mbox in its own directory, truncated on each run.
                    string fileName = path4 + @"Outbox.mbox";
                    using (Stream fileStream = new FileStream(fileName, FileMode.Create))
                    {
                        using (MboxStorageWriter writer = new MboxrdStorageWriter(fileStream, true))
                        {
                            // The Outbox folder is fetched after its file has been created.
                            FolderInfo folderInfo = pst.RootFolder.GetSubFolder("Outbox");
                            try
                            {
                                // A failure while reading Outbox ends its file early.
                                MessageInfoCollection messageInfoCollection = folderInfo.GetContents();
                                foreach (MessageInfo messageInfo in messageInfoCollection)
                                {
                                    if (global_var.stp_all==false)
                                    {
                                        while (global_var.pause)
                                        {
                                            Application.DoEvents();
                                        }
                                        // Outbox extraction by entry ID, with no per-message
                                        // catch.
                                        MapiMessage message = pst.ExtractMessage(messageInfo.EntryId);

                                        // Interpreter chosen by message class, as for Inbox.
                                        MailMessageInterpretor inter = MailMessageInterpretorFactory.Instance.GetIntepretor(message.MessageClass);

                                        MailMessage mail = inter.Interpret(message);

                                        // Each Outbox message is appended to Outbox.mbox.
                                        writer.WriteMessage(mail);
                                        global_var.tot_done += 1;
                                        global_var.tot_count -= 1;
                                    }
                                }
                                // Flush once the Outbox loop completes.
                                fileStream.Flush();
                            }
                            catch (Exception ex) { }
                        }
                    }
                }

                //Draft
                if (global_var.del_emails == "All" || global_var.del_emails == "Except")
                {
                    // Drafts is written to a file named Draft.mbox inside the Drafts directory.
                    string fileName = path3 + @"Draft.mbox";
                    using (Stream fileStream = new FileStream(fileName, FileMode.Create))
                    {
                        using (MboxStorageWriter writer = new MboxrdStorageWriter(fileStream, true))
                        {
                            // Fetched after Draft.mbox has been created.
                            FolderInfo folderInfo = pst.RootFolder.GetSubFolder("Drafts");
                            try
                            {
                                // A failure while reading Drafts ends Draft.mbox early.
                                MessageInfoCollection messageInfoCollection = folderInfo.GetContents();
                                foreach (MessageInfo messageInfo in messageInfoCollection)
                                {
                                    if (global_var.stp_all==false)
                                    {
                                        while (global_var.pause)
                                        {
                                            Application.DoEvents();
                                        }
                                        // Draft extraction by entry ID, with no per-message catch.
                                        MapiMessage message = pst.ExtractMessage(messageInfo.EntryId);

                                        // Interpreter chosen by message class.
                                        MailMessageInterpretor inter = MailMessageInterpretorFactory.Instance.GetIntepretor(message.MessageClass);

                                        MailMessage mail = inter.Interpret(message);

                                        // Each draft is appended to Draft.mbox.
                                        writer.WriteMessage(mail);
                                        global_var.tot_done += 1;
                                        global_var.tot_count -= 1;
                                    }
                                }
                                // Flush once the Drafts loop completes.
                                fileStream.Flush();
                            }
                            catch (Exception ex) { }
                        }
                    }
                }

                //Sent Items
                if (global_var.del_emails == "All" || global_var.del_emails == "Except")
                {
                    // Sent Items becomes Sent Items.mbox in its own directory.
                    string fileName = path2 + @"Sent Items.mbox";
                    using (Stream fileStream = new FileStream(fileName, FileMode.Create))
                    {
                        using (MboxStorageWriter writer = new MboxrdStorageWriter(fileStream, true))
                        {
                            // Fetched after Sent Items.mbox has been created.
                            FolderInfo folderInfo = pst.RootFolder.GetSubFolder("Sent Items");
                            try
                            {
                                // A failure while reading Sent Items ends its file early.
                                MessageInfoCollection messageInfoCollection = folderInfo.GetContents();
                                foreach (MessageInfo messageInfo in messageInfoCollection)
                                {
                                    if (global_var.stp_all==false)
                                    {
                                        while (global_var.pause)
                                        {
                                            Application.DoEvents();
                                        }
                                        // Sent message extraction by entry ID, with no per-message
                                        // catch.
                                        MapiMessage message = pst.ExtractMessage(messageInfo.EntryId);

                                        // Interpreter chosen by message class.
                                        MailMessageInterpretor inter = MailMessageInterpretorFactory.Instance.GetIntepretor(message.MessageClass);

                                        MailMessage mail = inter.Interpret(message);

                                        // Each sent message is appended to Sent Items.mbox.
                                        writer.WriteMessage(mail);
                                        global_var.tot_done += 1;
                                        global_var.tot_count -= 1;
                                    }
                                }
                                // Flush once the Sent Items loop completes.
                                fileStream.Flush();
                            }
                            catch (Exception ex) { }
                        }
                    }
                }

                //Deleted Items
                if (global_var.del_emails == "All" || global_var.del_emails == "Only")
                {
                    // Deleted Items, for "All" or "Only", becomes Deleted Items.mbox.
                    string fileName = path5 + @"Deleted Items.mbox";
                    using (Stream fileStream = new FileStream(fileName, FileMode.Create))
                    {
                        using (MboxStorageWriter writer = new MboxrdStorageWriter(fileStream, true))
                        {
                            // Fetched after Deleted Items.mbox has been created.
                            FolderInfo folderInfo = pst.RootFolder.GetSubFolder("Deleted Items");
                            try
                            {
                                // A failure while reading Deleted Items ends its file early.
                                MessageInfoCollection messageInfoCollection = folderInfo.GetContents();
                                foreach (MessageInfo messageInfo in messageInfoCollection)
                                {
                                    if (global_var.stp_all==false)
                                    {
                                        while (global_var.pause)
                                        {
                                            Application.DoEvents();
                                        }
                                        // Deleted message extraction by entry ID, with no
                                        // per-message catch.
                                        MapiMessage message = pst.ExtractMessage(messageInfo.EntryId);

                                        // Interpreter chosen by message class.
                                        MailMessageInterpretor inter = MailMessageInterpretorFactory.Instance.GetIntepretor(message.MessageClass);

                                        MailMessage mail = inter.Interpret(message);

                                        // Each deleted message is appended to Deleted Items.mbox.
                                        writer.WriteMessage(mail);
                                        global_var.tot_done += 1;
                                        global_var.tot_count -= 1;
                                    }
                                }
                                // Flush once the Deleted Items loop completes.
                                fileStream.Flush();
                            }
                            catch (Exception ex)
                            { }
                        }
                    }
                }
                // Zeroed at the end of the MBOX run.
                global_var.tot_count = 0;
            }
            catch (Exception ex)
            {
                // Failures outside the folder catches set error.pass to false.
                error.pass = false;
            }
        }
        /// <summary>
        /// Exports the selected mail folders as PDF files into
        /// PDF\&lt;pst_name&gt;\&lt;folder&gt;\. Each message is rebuilt as a MailMessage from its
        /// HTML body, sender, DisplayTo and delivery time, saved as HTML with a header block under
        /// tmp, converted by NReco's HtmlToPdfConverter and written out. Named attachments other
        /// than .msg ones then go to a shared Attachments folder (atchmnt_folder) or are embedded
        /// into the message PDF through attachment(). With merge set, each folder's PDFs are joined
        /// into &lt;folder&gt;.pdf by mrg_pdf, the folder is deleted, and collected attachments are
        /// attached by mrg_attch.
        /// </summary>
        public static void create_html()
        {
            try
            {
                // License applied before the store is opened.
                Aspose.Email.License l = new Aspose.Email.License();
                l.SetLicense("Aspose.Email.lic");
                using PersonalStorage pst = PersonalStorage.FromFile(global_var.pst_path);
                // Root-level folders only, matched by exact name.
                FolderInfoCollection folderInfoCollection = pst.RootFolder.GetSubFolders();
                int cnt = 0;
                foreach (FolderInfo folderInfo in folderInfoCollection)
                {
                    if (folderInfo.DisplayName == "Inbox") { cnt += folderInfo.ContentCount; }
                    else if (folderInfo.DisplayName == "Sent Items") { cnt += folderInfo.ContentCount; }
                    else if (folderInfo.DisplayName == "Drafts") { cnt += folderInfo.ContentCount; }
                    else if (folderInfo.DisplayName == "Outbox") { cnt += folderInfo.ContentCount; }
                    else if (folderInfo.DisplayName == "Deleted Items") { cnt += folderInfo.ContentCount; }
                }
                // An empty store returns before the PDF directory is created.
                if (cnt == 0)
                {
                    MessageBox.Show("The PST file(s) you have selected has no emails" + System.Environment.NewLine + "Please select any other PST file(s)!", "Outlook Export", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
                // Progress counters reset; a message counts once its PDF and every attachment step
                // have succeeded.
                global_var.tot_count = cnt;
                global_var.tot_done = 0;

                // PDF tree, e.g. D:\Export\Run1\PDF\<pst_name>\Inbox; merged files and the
                // Attachments folder sit directly under <pst_name>.
                Directory.CreateDirectory(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name);
                Directory.CreateDirectory(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Inbox");
                Directory.CreateDirectory(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Sent Items");
                Directory.CreateDirectory(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Drafts");
                Directory.CreateDirectory(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Outbox");
                Directory.CreateDirectory(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Deleted Items");
                // The pathN values end in a backslash for building file names.
                string path1 = global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Inbox" + @"\";
                // The merge_path_* values are the same directories without the trailing backslash;
                // mrg_pdf and Directory.Delete take them.
                string merge_path_inbox = global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Inbox";
                string path2 = global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Sent Items" + @"\";
                string merge_path_sent = global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Sent Items";
                string path3 = global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Drafts" + @"\";
                string merge_path_draft = global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Drafts";
                string path4 = global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Outbox" + @"\";
                string merge_path_outbox = global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Outbox";
                string path5 = global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Deleted Items" + @"\";
                string merge_path_delete = global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Deleted Items";

                //INBOX
                int dup_cnt = 0;
                // Inbox gate: "All" or "Except".
                if (global_var.del_emails == "All" || global_var.del_emails == "Except")
                {
                    // Fetched outside the folder try, so a failure here reaches the outer catch.
                    FolderInfo folderInfo = pst.RootFolder.GetSubFolder("Inbox");
                    try
                    {
                        // A listing failure ends the Inbox loop, and the merge step after the
                        // catch still runs.
                        MessageInfoCollection messageInfoCollection = folderInfo.GetContents();
                        foreach (MessageInfo messageInfo in messageInfoCollection)
                        {
                            // A stop request passes over the remaining Inbox messages; the merge
                            // step still runs on whatever PDFs exist.
                            if (global_var.stp_all==false)
                            {
                                // Pause spin before extraction.
                                while (global_var.pause)
                                {
                                    Application.DoEvents();
                                }
                                // Extraction outside the per-message try; its failure ends the
                                // Inbox loop.
                                MapiMessage email = pst.ExtractMessage(messageInfo);
                                // This try wraps both naming branches, so anything thrown by the
                                // filtering loops inside them skips the message silently.
                                try
                                {
                                    // Duplicate probe against .pdf names in path1; the chosen stem
                                    // also names the temp HTML file and the attachment copies.
                                    if (File.Exists(path1 + email.Subject + ".pdf"))
                                    {
                                        dup_cnt = 1;
                                        // Trace: Budget.pdf present, Budget(1).pdf absent gives
                                        // dup_cnt = 1, stem Budget(1), temp tmp\Budget(1).html and
                                        // output Inbox\Budget(1).pdf.
                                        while (File.Exists(path1 + email.Subject + "(" + dup_cnt + ")" + ".pdf"))
                                        {
                                            dup_cnt++;
                                        }
                                        // This try covers the whole build for the numbered name;
                                        // any failure in it goes to the filtered-name retry.
                                        try
                                        {
                                            // The MailMessage is built from selected fields only:
                                            // HTML body, subject, sender address, the DisplayTo
                                            // text as recipient and the delivery time.
                                            MailMessage mail = new MailMessage();
                                            mail.IsBodyHtml = true;
                                            mail.HtmlBody = email.BodyHtml;
                                            mail.Subject = email.Subject;
                                            mail.From = email.SenderEmailAddress;
                                            // Stored before To.Add, so the filtered retry below
                                            // has this message's recipient text even when To.Add
                                            // is the call that threw.
                                            e_mail = email.DisplayTo;
                                            mail.To.Add(email.DisplayTo);
                                            mail.Date = email.DeliveryTime;
                                            // WriteHeader makes the saved HTML carry the header
                                            // fields, so they appear in the rendered PDF.
                                            HtmlSaveOptions so = SaveOptions.DefaultHtml;
                                            so.HtmlFormatOptions = HtmlFormatOptions.WriteHeader;
                                            // The HTML goes to tmp under the PDF's stem and is
                                            // read back as a string for the converter.
                                            mail.Save(tmp + email.Subject + "(" + dup_cnt + ")" + ".html", so);
                                            string html = File.ReadAllText(tmp + email.Subject + "(" + dup_cnt + ")" + ".html");
                                            HtmlToPdfConverter htmlToPdf = new HtmlToPdfConverter();
                                            // GeneratePdf renders the HTML string and returns the
                                            // PDF as bytes, which are written to the folder in one
                                            // call.
                                            var pdfBytes = htmlToPdf.GeneratePdf(html);
                                            File.WriteAllBytes(path1 + email.Subject + "(" + dup_cnt + ")" + ".pdf", pdfBytes);
                                            // Stem without extension: attachment() appends .pdf to
                                            // it to find and rewrite this message's PDF.
                                            string Save_file_name = path1 + email.Subject + "(" + dup_cnt + ")";
                                            //ATTACHMENT MATERIAL
                                            MapiAttachmentCollection mapiAttachments = pst.ExtractAttachments(messageInfo);
                                            if (mapiAttachments.Count != 0)
                                            {
                                                foreach (MapiAttachment attachment in mapiAttachments)
                                                {
                                                    // Attachments with no long file name are passed
                                                    // over.
                                                    if (!string.IsNullOrEmpty(attachment.LongFileName))
                                                    {
                                                        // Names containing ".msg" are passed over; the test
                                                        // is case-sensitive and matches anywhere in the
                                                        // name, so Notes.MSG is kept and notes.msg.txt is
                                                        // passed over.
                                                        if (attachment.LongFileName.Contains(".msg"))
                                                        {
                                                            continue;
                                                        }
                                                        else
                                                        {
                                                            // Replacing backslashes with forward slashes lets
                                                            // Path.GetFileName drop any directory part whichever
                                                            // separator the stored name used: "C:\docs\scan.pdf"
                                                            // becomes "scan.pdf".
                                                            string att_name = Path.GetFileName(attachment.LongFileName.Replace('\\', '/'));
                                                            // atchmnt_folder mode: the file goes only to the
                                                            // shared Attachments folder under a free name and is
                                                            // not embedded into the PDF.
                                                            if (global_var.atchmnt_folder)
                                                            {
                                                                // One Attachments folder per PST serves all mail
                                                                // folders; CreateDirectory does nothing once it
                                                                // exists.
                                                                Directory.CreateDirectory(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments");
                                                                // free_att_name picks scan.pdf, or else the first
                                                                // free of scan(1).pdf, scan(2).pdf and so on.
                                                                att_name = free_att_name(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments" + @"\", att_name);
                                                                attachment.Save(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments" + @"\" + att_name);
                                                            }
                                                            else if (!global_var.atchmnt_folder)
                                                            {
                                                                // Merge mode without a separate folder: a copy is
                                                                // kept for mrg_attch and the file is embedded in
                                                                // this message's PDF.
                                                                if (global_var.merge)
                                                                {
                                                                    Directory.CreateDirectory(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments");
                                                                    // The copy is named "<stem> of <attachment>", e.g.
                                                                    // "Budget(1) of scan.pdf", so it shows which message
                                                                    // it came from once the folder's PDFs are merged.
                                                                    attachment.Save(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments" + @"\" + email.Subject + "(" + dup_cnt + ")" + " of " + att_name);
                                                                    // A second copy goes next to the message PDFs
                                                                    // because attachment() embeds from a file path and
                                                                    // deletes that file afterwards.
                                                                    attachment.Save(path1 + att_name);
                                                                    // Rewrites path1 + stem + .pdf with the file
                                                                    // embedded and the notice text on its first page.
                                                                    Convertion.attachment(Save_file_name, path1 + att_name);
                                                                    File.Delete(path1 + att_name);
                                                                }
                                                                else if (!global_var.merge)
                                                                {
                                                                    // Plain mode: the attachment is staged in tmp only
                                                                    // long enough to be embedded, so no copy stays
                                                                    // outside the PDF.
                                                                    attachment.Save(tmp + att_name);
                                                                    Convertion.attachment(Save_file_name, tmp + att_name);
                                                                    File.Delete(tmp + att_name);
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            // The temp HTML is removed and the counters advance
                                            // only after the PDF and all attachment steps have
                                            // succeeded.
                                            File.Delete(tmp + email.Subject + "(" + dup_cnt + ")" + ".html");
                                            global_var.tot_done += 1;
                                            global_var.tot_count -= 1;
                                        }
                                        catch (Exception ex1)
                                        {
                                            // Fallback when anything in the build threw, including
                                            // the render or an attachment step: the filtered
                                            // subject replaces the stem for the temp HTML, the PDF
                                            // and the Attachments copies, and the whole build runs
                                            // again.
                                            StringBuilder builder = new StringBuilder();
                                            foreach (char c in email.Subject)
                                            {
                                                if ((c >= '0' && c <= '9') || (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || c == '.' || c == '_' || c == ' ' || c == '-')
                                                {
                                                    builder.Append(c);
                                                }
                                            }
                                            try
                                            {
                                                MailMessage mail = new MailMessage();
                                                mail.IsBodyHtml = true;
                                                mail.HtmlBody = email.BodyHtml;
                                                mail.Subject = email.Subject;
                                                mail.From = email.SenderEmailAddress;
                                                // The recipient comes from e_mail as a MailAddress
                                                // instead of the raw DisplayTo string the first
                                                // attempt used.
                                                mail.To.Add(new MailAddress(e_mail));
                                                mail.Date = email.DeliveryTime;
                                                HtmlSaveOptions so = SaveOptions.DefaultHtml;
                                                so.HtmlFormatOptions = HtmlFormatOptions.WriteHeader;
                                                // Temp HTML under the filtered stem.
                                                mail.Save(tmp + builder.ToString() + ".html", so);
                                                string html = File.ReadAllText(tmp + builder.ToString() + ".html");
                                                HtmlToPdfConverter htmlToPdf = new HtmlToPdfConverter();
                                                var pdfBytes = htmlToPdf.GeneratePdf(html);
                                                // The PDF is written under the filtered stem with no
                                                // (n) suffix and no existence check.
                                                File.WriteAllBytes(path1 + builder.ToString() + ".pdf", pdfBytes);
                                                // Filtered stem handed to attachment() for rewriting
                                                // this PDF.
                                                string Save_file_name = path1 + builder.ToString();
                                                //ATTACHMENT MATERIAL
                                                MapiAttachmentCollection mapiAttachments = pst.ExtractAttachments(messageInfo);
                                                if (mapiAttachments.Count != 0)
                                                {
                                                    foreach (MapiAttachment attachment in mapiAttachments)
                                                    {
                                                        if (!string.IsNullOrEmpty(attachment.LongFileName))
                                                        {
                                                            if (attachment.LongFileName.Contains(".msg"))
                                                            {
                                                                continue;
                                                            }
                                                            else
                                                            {
                                                                string att_name = Path.GetFileName(attachment.LongFileName.Replace('\\', '/'));
                                                                if (global_var.atchmnt_folder)
                                                                {
                                                                    Directory.CreateDirectory(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments");
                                                                    // Free name in the shared Attachments folder for the
                                                                    // filtered retry.
                                                                    att_name = free_att_name(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments" + @"\", att_name);
                                                                    attachment.Save(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments" + @"\" + att_name);
                                                                }
                                                                else if (!global_var.atchmnt_folder)
                                                                {
                                                                    if (global_var.merge)
                                                                    {
                                                                        Directory.CreateDirectory(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments");
                                                                        // Merge copies here use the filtered stem, e.g. "RE
                                                                        // Q3 final of scan.pdf".
                                                                        attachment.Save(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments" + @"\" + builder.ToString() + " of " + att_name);
                                                                        attachment.Save(path1 + att_name);
                                                                        Convertion.attachment(Save_file_name, path1 + att_name);
                                                                        File.Delete(path1 + att_name);
                                                                    }
                                                                    else if (!global_var.merge)
                                                                    {
                                                                        // Plain-mode staging for the filtered retry.
                                                                        attachment.Save(tmp + att_name);
                                                                        Convertion.attachment(Save_file_name, tmp + att_name);
                                                                        File.Delete(tmp + att_name);
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                                // Temp HTML removed and counters advanced once the
                                                // filtered retry succeeds; any exception in it is
                                                // swallowed.
                                                File.Delete(tmp + builder.ToString() + ".html");
                                                global_var.tot_done += 1;
                                                global_var.tot_count -= 1;
                                            }
                                            catch (Exception ex) { }
                                        }
                                    }
                                    else
                                    {
                                        // No clash: the PDF is named <subject>.pdf and its stem is
                                        // path1 + subject.
                                        try
                                        {
                                            MailMessage mail = new MailMessage();
                                            mail.IsBodyHtml = true;
                                            mail.HtmlBody = email.BodyHtml;
                                            mail.Subject = email.Subject;
                                            mail.From = email.SenderEmailAddress;
                                            // Recipient text stored for a possible retry, as in
                                            // the numbered branch.
                                            e_mail = email.DisplayTo;
                                            mail.To.Add(email.DisplayTo);
                                            mail.Date = email.DeliveryTime;
                                            HtmlSaveOptions so = SaveOptions.DefaultHtml;
                                            so.HtmlFormatOptions = HtmlFormatOptions.WriteHeader;
                                            // Temp HTML under the bare subject, e.g.
                                            // tmp\Budget.html.
                                            mail.Save(tmp + email.Subject + ".html", so);
                                            string html = File.ReadAllText(tmp + email.Subject + ".html");
                                            HtmlToPdfConverter htmlToPdf = new HtmlToPdfConverter();
                                            var pdfBytes = htmlToPdf.GeneratePdf(html);
                                            // Output PDF under the bare subject.
                                            File.WriteAllBytes(path1 + email.Subject + ".pdf", pdfBytes);
                                            // Bare stem for attachment(), e.g. ...\Inbox\Budget.
                                            string Save_file_name = path1 + email.Subject;
                                            //ATTACHMENT MATERIAL
                                            MapiAttachmentCollection mapiAttachments = pst.ExtractAttachments(messageInfo);
                                            if (mapiAttachments.Count != 0)
                                            {
                                                foreach (MapiAttachment attachment in mapiAttachments)
                                                {
                                                    if (!string.IsNullOrEmpty(attachment.LongFileName))
                                                    {
                                                        if (attachment.LongFileName.Contains(".msg"))
                                                        {
                                                            continue;
                                                        }
                                                        else
                                                        {
                                                            string att_name = Path.GetFileName(attachment.LongFileName.Replace('\\', '/'));
                                                            if (global_var.atchmnt_folder)
                                                            {
                                                                Directory.CreateDirectory(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments");
                                                                // Free name in the shared Attachments folder.
                                                                att_name = free_att_name(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments" + @"\", att_name);
                                                                attachment.Save(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments" + @"\" + att_name);
                                                            }
                                                            else if (!global_var.atchmnt_folder)
                                                            {
                                                                if (global_var.merge)
                                                                {
                                                                    Directory.CreateDirectory(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments");
                                                                    // Merge copy named "<subject> of <attachment>", e.g.
                                                                    // "Budget of scan.pdf".
                                                                    attachment.Save(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments" + @"\" + email.Subject + " of " + att_name);
                                                                    attachment.Save(path1 + att_name);
                                                                    Convertion.attachment(Save_file_name, path1 + att_name);
                                                                    File.Delete(path1 + att_name);
                                                                }
                                                                else if (!global_var.merge)
                                                                {
                                                                    // Plain-mode staging in tmp.
                                                                    attachment.Save(tmp + att_name);
                                                                    Convertion.attachment(Save_file_name, tmp + att_name);
                                                                    File.Delete(tmp + att_name);
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            // Cleanup and counters for the bare-name build.
                                            File.Delete(tmp + email.Subject + ".html");
                                            global_var.tot_done += 1;
                                            global_var.tot_count -= 1;
                                        }
                                        catch (Exception ex1)
                                        {
                                            // Filtered-name retry for the bare-name branch, with
                                            // the same filter as elsewhere.
                                            StringBuilder builder = new StringBuilder();
                                            foreach (char c in email.Subject)
                                            {
                                                if ((c >= '0' && c <= '9') || (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || c == '.' || c == '_' || c == ' ' || c == '-')
                                                {
                                                    builder.Append(c);
                                                }
                                            }
                                            try
                                            {
                                                MailMessage mail = new MailMessage();
                                                mail.IsBodyHtml = true;
                                                mail.HtmlBody = email.BodyHtml;
                                                mail.Subject = email.Subject;
                                                mail.From = email.SenderEmailAddress;
                                                // Recipient taken from e_mail for the retry.
                                                mail.To.Add(new MailAddress(e_mail));
                                                mail.Date = email.DeliveryTime;
                                                HtmlSaveOptions so = SaveOptions.DefaultHtml;
                                                so.HtmlFormatOptions = HtmlFormatOptions.WriteHeader;
                                                mail.Save(tmp + builder.ToString() + ".html", so);
                                                string html = File.ReadAllText(tmp + builder.ToString() + ".html");
                                                HtmlToPdfConverter htmlToPdf = new HtmlToPdfConverter();
                                                var pdfBytes = htmlToPdf.GeneratePdf(html);
                                                // PDF under the filtered stem.
                                                File.WriteAllBytes(path1 + builder.ToString() + ".pdf", pdfBytes);
                                                string Save_file_name = path1 + builder.ToString();
                                                //ATTACHMENT MATERIAL
                                                MapiAttachmentCollection mapiAttachments = pst.ExtractAttachments(messageInfo);
                                                if (mapiAttachments.Count != 0)
                                                {
                                                    foreach (MapiAttachment attachment in mapiAttachments)
                                                    {
                                                        if (!string.IsNullOrEmpty(attachment.LongFileName))
                                                        {
                                                            if (attachment.LongFileName.Contains(".msg"))
                                                            {
                                                                continue;
                                                            }
                                                            else
                                                            {
                                                                string att_name = Path.GetFileName(attachment.LongFileName.Replace('\\', '/'));
                                                                if (global_var.atchmnt_folder)
                                                                {
                                                                    Directory.CreateDirectory(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments");
                                                                    att_name = free_att_name(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments" + @"\", att_name);
                                                                    attachment.Save(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments" + @"\" + att_name);
                                                                }
                                                                else if (!global_var.atchmnt_folder)
                                                                {
                                                                    if (global_var.merge)
                                                                    {
                                                                        Directory.CreateDirectory(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments");
                                                                        // Merge copy under the filtered stem.
                                                                        attachment.Save(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments" + @"\" + builder.ToString() + " of " + att_name);
                                                                        attachment.Save(path1 + att_name);
                                                                        Convertion.attachment(Save_file_name, path1 + att_name);
                                                                        File.Delete(path1 + att_name);
                                                                    }
                                                                    else if (!global_var.merge)
                                                                    {
                                                                        attachment.Save(tmp + att_name);
                                                                        Convertion.attachment(Save_file_name, tmp + att_name);
                                                                        File.Delete(tmp + att_name);
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                                // Cleanup and counters for the filtered retry of the
                                                // bare-name branch.
                                                File.Delete(tmp + builder.ToString() + ".html");
                                                global_var.tot_done += 1;
                                                global_var.tot_count -= 1;
                                            }
                                            catch (Exception ex) { }
                                        }
                                    }
                                }
                                catch (Exception ex) { }
                            }
                        }
                    }
                    catch (Exception ex) { }
                    // Merge step for Inbox, run after the loop whether it completed, failed or was
                    // stopped: the folder's PDFs are combined into <pst_name>\Inbox.pdf.
                    if (global_var.merge)
                    {
                        // mrg_pdf writes nothing when the folder holds no PDF.
                        mrg_pdf(merge_path_inbox, "Inbox");
                        // The recursive delete removes the per-message PDFs and anything else left
                        // in Inbox, so after a merge only the combined Inbox.pdf remains.
                        Directory.Delete(merge_path_inbox, true);
                        // If any message stored attachments, the Attachments folder exists and its
                        // files are embedded into Inbox.pdf; mrg_attch gets the path without .pdf
                        // and appends it.
                        if (Directory.Exists(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments"))
                        {
                            mrg_attch(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Inbox", global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments");
                            // The Attachments folder is removed after embedding unless
                            // atchmnt_folder is set.
                            if (!global_var.atchmnt_folder)
                            {
                                Directory.Delete(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments", true);
                            }
                        }
                    }
                }
                //Sent Items
                if (global_var.del_emails == "All" || global_var.del_emails == "Except")
                {
                    // Sent Items is the second PDF folder, written into path2.
                    FolderInfo folderInfo = pst.RootFolder.GetSubFolder("Sent Items");
                    try
                    {
                        // A listing failure ends the Sent Items loop; the merge step after it
                        // still runs.
                        MessageInfoCollection messageInfoCollection = folderInfo.GetContents();
                        foreach (MessageInfo messageInfo in messageInfoCollection)
                        {
                            // Stop check per sent message.
                            if (global_var.stp_all==false)
                            {
                                // Pause spin before extraction.
                                while (global_var.pause)
                                {
                                    Application.DoEvents();
                                }
                                // Extraction outside the per-message try.
                                MapiMessage email = pst.ExtractMessage(messageInfo);
                                try
                                {
                                    // Probe for <subject>.pdf in path2.
                                    if (File.Exists(path2 + email.Subject + ".pdf"))
                                    {
                                        dup_cnt = 1;
                                        // Trace: Quote.pdf and Quote(1).pdf present gives stem
                                        // Quote(2).
                                        while (File.Exists(path2 + email.Subject + "(" + dup_cnt + ")" + ".pdf"))
                                        {
                                            dup_cnt++;
                                        }
                                        try
                                        {
                                            MailMessage mail = new MailMessage();
                                            mail.IsBodyHtml = true;
                                            mail.HtmlBody = email.BodyHtml;
                                            mail.Subject = email.Subject;
                                            mail.From = email.SenderEmailAddress;
                                            // Recipient text stored before To.Add.
                                            e_mail = email.DisplayTo;
                                            mail.To.Add(email.DisplayTo);
                                            mail.Date = email.DeliveryTime;
                                            HtmlSaveOptions so = SaveOptions.DefaultHtml;
                                            so.HtmlFormatOptions = HtmlFormatOptions.WriteHeader;
                                            // Temp HTML under the numbered stem.
                                            mail.Save(tmp + email.Subject + "(" + dup_cnt + ")" + ".html", so);
                                            string html = File.ReadAllText(tmp + email.Subject + "(" + dup_cnt + ")" + ".html");
                                            HtmlToPdfConverter htmlToPdf = new HtmlToPdfConverter();
                                            var pdfBytes = htmlToPdf.GeneratePdf(html);
                                            // Numbered PDF written into path2.
                                            File.WriteAllBytes(path2 + email.Subject + "(" + dup_cnt + ")" + ".pdf", pdfBytes);
                                            // Numbered stem for attachment().
                                            string Save_file_name = path2 + email.Subject + "(" + dup_cnt + ")";
                                            //ATTACHMENT MATERIAL
                                            MapiAttachmentCollection mapiAttachments = pst.ExtractAttachments(messageInfo);
                                            if (mapiAttachments.Count != 0)
                                            {
                                                foreach (MapiAttachment attachment in mapiAttachments)
                                                {
                                                    if (!string.IsNullOrEmpty(attachment.LongFileName))
                                                    {
                                                        if (attachment.LongFileName.Contains(".msg"))
                                                        {
                                                            continue;
                                                        }
                                                        else
                                                        {
                                                            // Directory part stripped from the attachment name.
                                                            string att_name = Path.GetFileName(attachment.LongFileName.Replace('\\', '/'));
                                                            if (global_var.atchmnt_folder)
                                                            {
                                                                Directory.CreateDirectory(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments");
                                                                // Free name in the shared Attachments folder.
                                                                att_name = free_att_name(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments" + @"\", att_name);
                                                                attachment.Save(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments" + @"\" + att_name);
                                                            }
                                                            else if (!global_var.atchmnt_folder)
                                                            {
                                                                if (global_var.merge)
                                                                {
                                                                    Directory.CreateDirectory(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments");
                                                                    // Merge copy, e.g. "Quote(2) of terms.pdf".
                                                                    attachment.Save(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments" + @"\" + email.Subject + "(" + dup_cnt + ")" + " of " + att_name);
                                                                    attachment.Save(path2 + att_name);
                                                                    // Embeds the copy saved next to the PDFs into the
                                                                    // numbered PDF.
                                                                    Convertion.attachment(Save_file_name, path2 + att_name);
                                                                    File.Delete(path2 + att_name);
                                                                }
                                                                else if (!global_var.merge)
                                                                {
                                                                    // Plain-mode staging in tmp.
                                                                    attachment.Save(tmp + att_name);
                                                                    Convertion.attachment(Save_file_name, tmp + att_name);
                                                                    File.Delete(tmp + att_name);
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            // Cleanup and counters for the numbered build.
                                            File.Delete(tmp + email.Subject + "(" + dup_cnt + ")" + ".html");
                                            global_var.tot_done += 1;
                                            global_var.tot_count -= 1;
                                        }
                                        catch (Exception ex1)
                                        {
                                            // Filtered retry after a failed numbered build.
                                            StringBuilder builder = new StringBuilder();
                                            foreach (char c in email.Subject)
                                            {
                                                if ((c >= '0' && c <= '9') || (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || c == '.' || c == '_' || c == ' ' || c == '-')
                                                {
                                                    builder.Append(c);
                                                }
                                            }
                                            try
                                            {
                                                MailMessage mail = new MailMessage();
                                                mail.IsBodyHtml = true;
                                                mail.HtmlBody = email.BodyHtml;
                                                mail.Subject = email.Subject;
                                                mail.From = email.SenderEmailAddress;
                                                // Recipient from e_mail.
                                                mail.To.Add(new MailAddress(e_mail));
                                                mail.Date = email.DeliveryTime;
                                                HtmlSaveOptions so = SaveOptions.DefaultHtml;
                                                so.HtmlFormatOptions = HtmlFormatOptions.WriteHeader;
                                                mail.Save(tmp + builder.ToString() + ".html", so);
                                                string html = File.ReadAllText(tmp + builder.ToString() + ".html");
                                                HtmlToPdfConverter htmlToPdf = new HtmlToPdfConverter();
                                                var pdfBytes = htmlToPdf.GeneratePdf(html);
                                                // PDF under the filtered stem in path2.
                                                File.WriteAllBytes(path2 + builder.ToString() + ".pdf", pdfBytes);
                                                string Save_file_name = path2 + builder.ToString();
                                                //ATTACHMENT MATERIAL
                                                MapiAttachmentCollection mapiAttachments = pst.ExtractAttachments(messageInfo);
                                                if (mapiAttachments.Count != 0)
                                                {
                                                    foreach (MapiAttachment attachment in mapiAttachments)
                                                    {
                                                        if (!string.IsNullOrEmpty(attachment.LongFileName))
                                                        {
                                                            if (attachment.LongFileName.Contains(".msg"))
                                                            {
                                                                continue;
                                                            }
                                                            else
                                                            {
                                                                string att_name = Path.GetFileName(attachment.LongFileName.Replace('\\', '/'));
                                                                if (global_var.atchmnt_folder)
                                                                {
                                                                    Directory.CreateDirectory(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments");
                                                                    att_name = free_att_name(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments" + @"\", att_name);
                                                                    attachment.Save(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments" + @"\" + att_name);
                                                                }
                                                                else if (!global_var.atchmnt_folder)
                                                                {
                                                                    if (global_var.merge)
                                                                    {
                                                                        Directory.CreateDirectory(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments");
                                                                        // Merge copy under the filtered stem.
                                                                        attachment.Save(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments" + @"\" + builder.ToString() + " of " + att_name);
                                                                        attachment.Save(path2 + att_name);
                                                                        Convertion.attachment(Save_file_name, path2 + att_name);
                                                                        File.Delete(path2 + att_name);
                                                                    }
                                                                    else if (!global_var.merge)
                                                                    {
                                                                        attachment.Save(tmp + att_name);
                                                                        Convertion.attachment(Save_file_name, tmp + att_name);
                                                                        File.Delete(tmp + att_name);
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                                // Cleanup and counters for the filtered retry.
                                                File.Delete(tmp + builder.ToString() + ".html");
                                                global_var.tot_done += 1;
                                                global_var.tot_count -= 1;
                                            }
                                            catch (Exception ex) { }
                                        }
                                    }
                                    else
                                    {
                                        // No clash: bare subject for the PDF and stem.
                                        try
                                        {
                                            MailMessage mail = new MailMessage();
                                            mail.IsBodyHtml = true;
                                            mail.HtmlBody = email.BodyHtml;
                                            mail.Subject = email.Subject;
                                            mail.From = email.SenderEmailAddress;
                                            // Recipient text stored before To.Add.
                                            e_mail = email.DisplayTo;
                                            mail.To.Add(email.DisplayTo);
                                            mail.Date = email.DeliveryTime;
                                            HtmlSaveOptions so = SaveOptions.DefaultHtml;
                                            so.HtmlFormatOptions = HtmlFormatOptions.WriteHeader;
                                            mail.Save(tmp + email.Subject + ".html", so);
                                            string html = File.ReadAllText(tmp + email.Subject + ".html");
                                            HtmlToPdfConverter htmlToPdf = new HtmlToPdfConverter();
                                            var pdfBytes = htmlToPdf.GeneratePdf(html);
                                            // PDF written as path2 + subject + .pdf.
                                            File.WriteAllBytes(path2 + email.Subject + ".pdf", pdfBytes);
                                            string Save_file_name = path2 + email.Subject;
                                            //ATTACHMENT MATERIAL

                                            MapiAttachmentCollection mapiAttachments = pst.ExtractAttachments(messageInfo);
                                            if (mapiAttachments.Count != 0)
                                            {
                                                foreach (MapiAttachment attachment in mapiAttachments)
                                                {
                                                    if (!string.IsNullOrEmpty(attachment.LongFileName))
                                                    {
                                                        if (attachment.LongFileName.Contains(".msg"))
                                                        {
                                                            continue;
                                                        }
                                                        else
                                                        {
                                                            string att_name = Path.GetFileName(attachment.LongFileName.Replace('\\', '/'));
                                                            if (global_var.atchmnt_folder)
                                                            {
                                                                Directory.CreateDirectory(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments");
                                                                att_name = free_att_name(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments" + @"\", att_name);
                                                                attachment.Save(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments" + @"\" + att_name);
                                                            }
                                                            else if (!global_var.atchmnt_folder)
                                                            {
                                                                if (global_var.merge)
                                                                {
                                                                    Directory.CreateDirectory(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments");
                                                                    // Merge copy "<subject> of <attachment>".
                                                                    attachment.Save(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments" + @"\" + email.Subject + " of " + att_name);
                                                                    attachment.Save(path2 + att_name);
                                                                    Convertion.attachment(Save_file_name, path2 + att_name);
                                                                    File.Delete(path2 + att_name);
                                                                }
                                                                else if (!global_var.merge)
                                                                {
                                                                    attachment.Save(tmp + att_name);
                                                                    Convertion.attachment(Save_file_name, tmp + att_name);
                                                                    File.Delete(tmp + att_name);
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            // Cleanup and counters for the bare-name build.
                                            File.Delete(tmp + email.Subject + ".html");
                                            global_var.tot_done += 1;
                                            global_var.tot_count -= 1;
                                        }
                                        catch (Exception ex1)
                                        {
                                            // Filtered retry for the bare-name branch.
                                            StringBuilder builder = new StringBuilder();
                                            foreach (char c in email.Subject)
                                            {
                                                if ((c >= '0' && c <= '9') || (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || c == '.' || c == '_' || c == ' ' || c == '-')
                                                {
                                                    builder.Append(c);
                                                }
                                            }
                                            try
                                            {
                                                MailMessage mail = new MailMessage();
                                                mail.IsBodyHtml = true;
                                                mail.HtmlBody = email.BodyHtml;
                                                mail.Subject = email.Subject;
                                                mail.From = email.SenderEmailAddress;
                                                // Recipient from e_mail.
                                                mail.To.Add(new MailAddress(e_mail));
                                                mail.Date = email.DeliveryTime;
                                                HtmlSaveOptions so = SaveOptions.DefaultHtml;
                                                so.HtmlFormatOptions = HtmlFormatOptions.WriteHeader;
                                                mail.Save(tmp + builder.ToString() + ".html", so);
                                                string html = File.ReadAllText(tmp + builder.ToString() + ".html");
                                                HtmlToPdfConverter htmlToPdf = new HtmlToPdfConverter();
                                                var pdfBytes = htmlToPdf.GeneratePdf(html);
                                                // PDF under the filtered stem.
                                                File.WriteAllBytes(path2 + builder.ToString() + ".pdf", pdfBytes);
                                                string Save_file_name = path2 + builder.ToString();
                                                //ATTACHMENT MATERIAL

                                                MapiAttachmentCollection mapiAttachments = pst.ExtractAttachments(messageInfo);
                                                if (mapiAttachments.Count != 0)
                                                {
                                                    foreach (MapiAttachment attachment in mapiAttachments)
                                                    {
                                                        if (!string.IsNullOrEmpty(attachment.LongFileName))
                                                        {
                                                            if (attachment.LongFileName.Contains(".msg"))
                                                            {
                                                                continue;
                                                            }
                                                            else
                                                            {
                                                                string att_name = Path.GetFileName(attachment.LongFileName.Replace('\\', '/'));
                                                                if (global_var.atchmnt_folder)
                                                                {
                                                                    Directory.CreateDirectory(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments");
                                                                    att_name = free_att_name(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments" + @"\", att_name);
                                                                    attachment.Save(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments" + @"\" + att_name);
                                                                }
                                                                else if (!global_var.atchmnt_folder)
                                                                {
                                                                    if (global_var.merge)
                                                                    {
                                                                        Directory.CreateDirectory(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments");
                                                                        // Merge copy under the filtered stem.
                                                                        attachment.Save(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments" + @"\" + builder.ToString() + " of " + att_name);
                                                                        attachment.Save(path2 + att_name);
                                                                        Convertion.attachment(Save_file_name, path2 + att_name);
                                                                        File.Delete(path2 + att_name);
                                                                    }
                                                                    else if (!global_var.merge)
                                                                    {
                                                                        attachment.Save(tmp + att_name);
                                                                        Convertion.attachment(Save_file_name, tmp + att_name);
                                                                        File.Delete(tmp + att_name);
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                                // Cleanup and counters for the filtered retry.
                                                File.Delete(tmp + builder.ToString() + ".html");
                                                global_var.tot_done += 1;
                                                global_var.tot_count -= 1;
                                            }
                                            catch (Exception ex) { }
                                        }
                                    }
                                }
                                catch (Exception ex) { }
                            }
                        }
                    }
                    catch (Exception ex) { }
                    // Merge step for Sent Items, producing <pst_name>\Sent Items.pdf.
                    if (global_var.merge)
                    {
                        // Combines the Sent Items PDFs.
                        mrg_pdf(merge_path_sent, "Sent Items");
                        // Removes the per-message PDFs, leaving the merged file.
                        Directory.Delete(merge_path_sent, true);
                        // Here mrg_attch runs only when atchmnt_folder is off; the Attachments
                        // folder is then deleted, so with atchmnt_folder off each merged PDF gets
                        // only the attachments collected during its own folder's pass.
                        if (Directory.Exists(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments") && !global_var.atchmnt_folder)
                        {
                            mrg_attch(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Sent Items", global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments");
                            Directory.Delete(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments", true);
                        }
                    }
                }

                //Draft
                if (global_var.del_emails == "All" || global_var.del_emails == "Except")
                {
                    // Drafts is the third PDF folder, written into path3.
                    FolderInfo folderInfo = pst.RootFolder.GetSubFolder("Drafts");
                    try
                    {
                        // A listing failure ends the Drafts loop; the merge step still runs.
                        MessageInfoCollection messageInfoCollection = folderInfo.GetContents();
                        foreach (MessageInfo messageInfo in messageInfoCollection)
                        {
                            // Stop check per draft.
                            if (global_var.stp_all==false)
                            {
                                // Pause spin before extraction.
                                while (global_var.pause)
                                {
                                    Application.DoEvents();
                                }
                                // Extraction outside the per-message try.
                                MapiMessage email = pst.ExtractMessage(messageInfo);
                                try
                                {
                                    // Probe for <subject>.pdf in path3.
                                    if (File.Exists(path3 + email.Subject + ".pdf"))
                                    {
                                        dup_cnt = 1;
                                        // Trace: Plan.pdf present gives stem Plan(1).
                                        while (File.Exists(path3 + email.Subject + "(" + dup_cnt + ")" + ".pdf"))
                                        {
                                            dup_cnt++;
                                        }
                                        try
                                        {
                                            MailMessage mail = new MailMessage();
                                            mail.IsBodyHtml = true;
                                            mail.HtmlBody = email.BodyHtml;
                                            mail.Subject = email.Subject;
                                            mail.From = email.SenderEmailAddress;
                                            // Recipient text stored before To.Add.
                                            e_mail = email.DisplayTo;
                                            mail.To.Add(email.DisplayTo);
                                            mail.Date = email.DeliveryTime;
                                            HtmlSaveOptions so = SaveOptions.DefaultHtml;
                                            so.HtmlFormatOptions = HtmlFormatOptions.WriteHeader;
                                            // Temp HTML under the numbered stem.
                                            mail.Save(tmp + email.Subject + "(" + dup_cnt + ")" + ".html", so);
                                            string html = File.ReadAllText(tmp + email.Subject + "(" + dup_cnt + ")" + ".html");
                                            HtmlToPdfConverter htmlToPdf = new HtmlToPdfConverter();
                                            var pdfBytes = htmlToPdf.GeneratePdf(html);
                                            // Numbered PDF into path3.
                                            File.WriteAllBytes(path3 + email.Subject + "(" + dup_cnt + ")" + ".pdf", pdfBytes);
                                            string Save_file_name = path3 + email.Subject + "(" + dup_cnt + ")";
                                            //ATTACHMENT MATERIAL

                                            MapiAttachmentCollection mapiAttachments = pst.ExtractAttachments(messageInfo);
                                            if (mapiAttachments.Count != 0)
                                            {
                                                foreach (MapiAttachment attachment in mapiAttachments)
                                                {
                                                    if (!string.IsNullOrEmpty(attachment.LongFileName))
                                                    {
                                                        if (attachment.LongFileName.Contains(".msg"))
                                                        {
                                                            continue;
                                                        }
                                                        else
                                                        {
                                                            string att_name = Path.GetFileName(attachment.LongFileName.Replace('\\', '/'));
                                                            if (global_var.atchmnt_folder)
                                                            {
                                                                Directory.CreateDirectory(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments");
                                                                // Free name in the shared Attachments folder.
                                                                att_name = free_att_name(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments" + @"\", att_name);
                                                                attachment.Save(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments" + @"\" + att_name);
                                                            }
                                                            else if (!global_var.atchmnt_folder)
                                                            {
                                                                if (global_var.merge)
                                                                {
                                                                    Directory.CreateDirectory(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments");
                                                                    // Merge copy, e.g. "Plan(1) of sketch.png".
                                                                    attachment.Save(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments" + @"\" + email.Subject + "(" + dup_cnt + ")" + " of " + att_name);
                                                                    attachment.Save(path3 + att_name);
                                                                    Convertion.attachment(Save_file_name, path3 + att_name);
                                                                    File.Delete(path3 + att_name);
                                                                }
                                                                else if (!global_var.merge)
                                                                {
                                                                    // Plain-mode staging in tmp.
                                                                    attachment.Save(tmp + att_name);
                                                                    Convertion.attachment(Save_file_name, tmp + att_name);
                                                                    File.Delete(tmp + att_name);
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            // Cleanup and counters for the numbered build.
                                            File.Delete(tmp + email.Subject + "(" + dup_cnt + ")" + ".html");
                                            global_var.tot_done += 1;
                                            global_var.tot_count -= 1;
                                        }
                                        catch (Exception ex1)
                                        {
                                            // Filtered retry after a failed numbered build.
                                            StringBuilder builder = new StringBuilder();
                                            foreach (char c in email.Subject)
                                            {
                                                if ((c >= '0' && c <= '9') || (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || c == '.' || c == '_' || c == ' ' || c == '-')
                                                {
                                                    builder.Append(c);
                                                }
                                            }
                                            try
                                            {
                                                MailMessage mail = new MailMessage();
                                                mail.IsBodyHtml = true;
                                                mail.HtmlBody = email.BodyHtml;
                                                mail.Subject = email.Subject;
                                                mail.From = email.SenderEmailAddress;
                                                // Recipient from e_mail.
                                                mail.To.Add(new MailAddress(e_mail));
                                                mail.Date = email.DeliveryTime;
                                                HtmlSaveOptions so = SaveOptions.DefaultHtml;
                                                so.HtmlFormatOptions = HtmlFormatOptions.WriteHeader;
                                                mail.Save(tmp + builder.ToString() + ".html", so);
                                                string html = File.ReadAllText(tmp + builder.ToString() + ".html");
                                                HtmlToPdfConverter htmlToPdf = new HtmlToPdfConverter();
                                                var pdfBytes = htmlToPdf.GeneratePdf(html);
                                                // PDF under the filtered stem.
                                                File.WriteAllBytes(path3 + builder.ToString() + ".pdf", pdfBytes);
                                                string Save_file_name = path3 + builder.ToString();
                                                //ATTACHMENT MATERIAL

                                                MapiAttachmentCollection mapiAttachments = pst.ExtractAttachments(messageInfo);
                                                if (mapiAttachments.Count != 0)
                                                {
                                                    foreach (MapiAttachment attachment in mapiAttachments)
                                                    {
                                                        if (!string.IsNullOrEmpty(attachment.LongFileName))
                                                        {
                                                            if (attachment.LongFileName.Contains(".msg"))
                                                            {
                                                                continue;
                                                            }
                                                            else
                                                            {
                                                                string att_name = Path.GetFileName(attachment.LongFileName.Replace('\\', '/'));
                                                                if (global_var.atchmnt_folder)
                                                                {
                                                                    Directory.CreateDirectory(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments");
                                                                    att_name = free_att_name(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments" + @"\", att_name);
                                                                    attachment.Save(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments" + @"\" + att_name);
                                                                }
                                                                else if (!global_var.atchmnt_folder)
                                                                {
                                                                    if (global_var.merge)
                                                                    {
                                                                        Directory.CreateDirectory(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments");
                                                                        // Merge copy under the filtered stem.
                                                                        attachment.Save(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments" + @"\" + builder.ToString() + " of " + att_name);
                                                                        attachment.Save(path3 + att_name);
                                                                        Convertion.attachment(Save_file_name, path3 + att_name);
                                                                        File.Delete(path3 + att_name);
                                                                    }
                                                                    else if (!global_var.merge)
                                                                    {
                                                                        attachment.Save(tmp + att_name);
                                                                        Convertion.attachment(Save_file_name, tmp + att_name);
                                                                        File.Delete(tmp + att_name);
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                                // Cleanup and counters for the filtered retry.
                                                File.Delete(tmp + builder.ToString() + ".html");
                                                global_var.tot_done += 1;
                                                global_var.tot_count -= 1;
                                            }
                                            catch (Exception ex) { }
                                        }
                                    }
                                    else
                                    {
                                        // No clash: bare subject.
                                        try
                                        {
                                            MailMessage mail = new MailMessage();
                                            mail.IsBodyHtml = true;
                                            mail.HtmlBody = email.BodyHtml;
                                            mail.Subject = email.Subject;
                                            mail.From = email.SenderEmailAddress;
                                            // Recipient text stored before To.Add.
                                            e_mail = email.DisplayTo;
                                            mail.To.Add(email.DisplayTo);
                                            mail.Date = email.DeliveryTime;
                                            HtmlSaveOptions so = SaveOptions.DefaultHtml;
                                            so.HtmlFormatOptions = HtmlFormatOptions.WriteHeader;
                                            mail.Save(tmp + email.Subject + ".html", so);
                                            string html = File.ReadAllText(tmp + email.Subject + ".html");
                                            HtmlToPdfConverter htmlToPdf = new HtmlToPdfConverter();
                                            var pdfBytes = htmlToPdf.GeneratePdf(html);
                                            // PDF as path3 + subject + .pdf.
                                            File.WriteAllBytes(path3 + email.Subject + ".pdf", pdfBytes);
                                            string Save_file_name = path3 + email.Subject;
                                            //ATTACHMENT MATERIAL

                                            MapiAttachmentCollection mapiAttachments = pst.ExtractAttachments(messageInfo);
                                            if (mapiAttachments.Count != 0)
                                            {
                                                foreach (MapiAttachment attachment in mapiAttachments)
                                                {
                                                    if (!string.IsNullOrEmpty(attachment.LongFileName))
                                                    {
                                                        if (attachment.LongFileName.Contains(".msg"))
                                                        {
                                                            continue;
                                                        }
                                                        else
                                                        {
                                                            string att_name = Path.GetFileName(attachment.LongFileName.Replace('\\', '/'));
                                                            if (global_var.atchmnt_folder)
                                                            {
                                                                Directory.CreateDirectory(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments");
                                                                att_name = free_att_name(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments" + @"\", att_name);
                                                                attachment.Save(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments" + @"\" + att_name);
                                                            }
                                                            else if (!global_var.atchmnt_folder)
                                                            {
                                                                if (global_var.merge)
                                                                {
                                                                    Directory.CreateDirectory(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments");
                                                                    // Merge copy "<subject> of <attachment>".
                                                                    attachment.Save(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments" + @"\" + email.Subject + " of " + att_name);
                                                                    attachment.Save(path3 + att_name);
                                                                    Convertion.attachment(Save_file_name, path3 + att_name);
                                                                    File.Delete(path3 + att_name);
                                                                }
                                                                else if (!global_var.merge)
                                                                {
                                                                    attachment.Save(tmp + att_name);
                                                                    Convertion.attachment(Save_file_name, tmp + att_name);
                                                                    File.Delete(tmp + att_name);
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            // Cleanup and counters for the bare-name build.
                                            File.Delete(tmp + email.Subject + ".html");
                                            global_var.tot_done += 1;
                                            global_var.tot_count -= 1;
                                        }
                                        catch (Exception ex1)
                                        {
                                            // Filtered retry for the bare-name branch.
                                            StringBuilder builder = new StringBuilder();
                                            foreach (char c in email.Subject)
                                            {
                                                if ((c >= '0' && c <= '9') || (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || c == '.' || c == '_' || c == ' ' || c == '-')
                                                {
                                                    builder.Append(c);
                                                }
                                            }
                                            try
                                            {
                                                MailMessage mail = new MailMessage();
                                                mail.IsBodyHtml = true;
                                                mail.HtmlBody = email.BodyHtml;
                                                mail.Subject = email.Subject;
                                                mail.From = email.SenderEmailAddress;
                                                // Recipient from e_mail.
                                                mail.To.Add(new MailAddress(e_mail));
                                                mail.Date = email.DeliveryTime;
                                                HtmlSaveOptions so = SaveOptions.DefaultHtml;
                                                so.HtmlFormatOptions = HtmlFormatOptions.WriteHeader;
                                                mail.Save(tmp + builder.ToString() + ".html", so);
                                                string html = File.ReadAllText(tmp + builder.ToString() + ".html");
                                                HtmlToPdfConverter htmlToPdf = new HtmlToPdfConverter();
                                                var pdfBytes = htmlToPdf.GeneratePdf(html);
                                                // PDF under the filtered stem.
                                                File.WriteAllBytes(path3 + builder.ToString() + ".pdf", pdfBytes);
                                                string Save_file_name = path3 + builder.ToString();
                                                //ATTACHMENT MATERIAL

                                                MapiAttachmentCollection mapiAttachments = pst.ExtractAttachments(messageInfo);
                                                if (mapiAttachments.Count != 0)
                                                {
                                                    foreach (MapiAttachment attachment in mapiAttachments)
                                                    {
                                                        if (!string.IsNullOrEmpty(attachment.LongFileName))
                                                        {
                                                            if (attachment.LongFileName.Contains(".msg"))
                                                            {
                                                                continue;
                                                            }
                                                            else
                                                            {
                                                                string att_name = Path.GetFileName(attachment.LongFileName.Replace('\\', '/'));
                                                                if (global_var.atchmnt_folder)
                                                                {
                                                                    Directory.CreateDirectory(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments");
                                                                    att_name = free_att_name(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments" + @"\", att_name);
                                                                    attachment.Save(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments" + @"\" + att_name);
                                                                }
                                                                else if (!global_var.atchmnt_folder)
                                                                {
                                                                    if (global_var.merge)
                                                                    {
                                                                        Directory.CreateDirectory(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments");
                                                                        // Merge copy under the filtered stem.
                                                                        attachment.Save(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments" + @"\" + builder.ToString() + " of " + att_name);
                                                                        attachment.Save(path3 + att_name);
                                                                        Convertion.attachment(Save_file_name, path3 + att_name);
                                                                        File.Delete(path3 + att_name);
                                                                    }
                                                                    else if (!global_var.merge)
                                                                    {
                                                                        attachment.Save(tmp + att_name);
                                                                        Convertion.attachment(Save_file_name, tmp + att_name);
                                                                        File.Delete(tmp + att_name);
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                                // Cleanup and counters.
                                                File.Delete(tmp + builder.ToString() + ".html");
                                                global_var.tot_done += 1;
                                                global_var.tot_count -= 1;
                                            }
                                            catch (Exception ex) { }
                                        }
                                    }
                                }
                                catch (Exception ex) { }
                            }
                        }
                    }
                    catch (Exception ex) { }
                    // Merge step for Drafts, producing <pst_name>\Drafts.pdf.
                    if (global_var.merge)
                    {
                        // Combines the Drafts PDFs.
                        mrg_pdf(merge_path_draft, "Drafts");
                        // Removes the Drafts directory with its per-message PDFs.
                        Directory.Delete(merge_path_draft, true);
                        // Embeds and then deletes the collected attachments only when
                        // atchmnt_folder is off.
                        if (Directory.Exists(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments") && !global_var.atchmnt_folder)
                        {
                            mrg_attch(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Drafts", global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments");
                            Directory.Delete(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments", true);
                        }
                    }
                }

                //OUTBOX
                if (global_var.del_emails == "All" || global_var.del_emails == "Except")
                {
                    // Outbox is the fourth PDF folder, written into path4.
                    FolderInfo folderInfo = pst.RootFolder.GetSubFolder("Outbox");
                    try
                    {
                        // A listing failure ends the Outbox loop; the merge step still runs.
                        MessageInfoCollection messageInfoCollection = folderInfo.GetContents();
                        foreach (MessageInfo messageInfo in messageInfoCollection)
                        {
                            // Stop check per Outbox message.
                            if (global_var.stp_all==false)
                            {
                                // Pause spin before extraction.
                                while (global_var.pause)
                                {
                                    Application.DoEvents();
                                }
                                // Extraction outside the per-message try.
                                MapiMessage email = pst.ExtractMessage(messageInfo);
                                try
                                {
                                    // Probe for <subject>.pdf in path4.
                                    if (File.Exists(path4 + email.Subject + ".pdf"))
                                    {
                                        dup_cnt = 1;
                                        // Trace: Weekly.pdf present gives stem Weekly(1).
                                        while (File.Exists(path4 + email.Subject + "(" + dup_cnt + ")" + ".pdf"))
                                        {
                                            dup_cnt++;
                                        }
                                        try
                                        {
                                            MailMessage mail = new MailMessage();
                                            mail.IsBodyHtml = true;
                                            mail.HtmlBody = email.BodyHtml;
                                            mail.Subject = email.Subject;
                                            mail.From = email.SenderEmailAddress;
                                            // Recipient text stored before To.Add.
                                            e_mail = email.DisplayTo;
                                            mail.To.Add(email.DisplayTo);
                                            mail.Date = email.DeliveryTime;
                                            HtmlSaveOptions so = SaveOptions.DefaultHtml;
                                            so.HtmlFormatOptions = HtmlFormatOptions.WriteHeader;
                                            // Temp HTML under the numbered stem.
                                            mail.Save(tmp + email.Subject + "(" + dup_cnt + ")" + ".html", so);
                                            string html = File.ReadAllText(tmp + email.Subject + "(" + dup_cnt + ")" + ".html");
                                            HtmlToPdfConverter htmlToPdf = new HtmlToPdfConverter();
                                            var pdfBytes = htmlToPdf.GeneratePdf(html);
                                            // Numbered PDF into path4.
                                            File.WriteAllBytes(path4 + email.Subject + "(" + dup_cnt + ")" + ".pdf", pdfBytes);
                                            string Save_file_name = path4 + email.Subject + "(" + dup_cnt + ")";
                                            //ATTACHMENT MATERIAL

                                            MapiAttachmentCollection mapiAttachments = pst.ExtractAttachments(messageInfo);
                                            if (mapiAttachments.Count != 0)
                                            {
                                                foreach (MapiAttachment attachment in mapiAttachments)
                                                {
                                                    if (!string.IsNullOrEmpty(attachment.LongFileName))
                                                    {
                                                        if (attachment.LongFileName.Contains(".msg"))
                                                        {
                                                            continue;
                                                        }
                                                        else
                                                        {
                                                            string att_name = Path.GetFileName(attachment.LongFileName.Replace('\\', '/'));
                                                            if (global_var.atchmnt_folder)
                                                            {
                                                                Directory.CreateDirectory(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments");
                                                                // Free name in the shared Attachments folder.
                                                                att_name = free_att_name(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments" + @"\", att_name);
                                                                attachment.Save(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments" + @"\" + att_name);
                                                            }
                                                            else if (!global_var.atchmnt_folder)
                                                            {
                                                                if (global_var.merge)
                                                                {
                                                                    Directory.CreateDirectory(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments");
                                                                    // Merge copy, e.g. "Weekly(1) of chart.xlsx".
                                                                    attachment.Save(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments" + @"\" + email.Subject + "(" + dup_cnt + ")" + " of " + att_name);
                                                                    attachment.Save(path4 + att_name);
                                                                    Convertion.attachment(Save_file_name, path4 + att_name);
                                                                    File.Delete(path4 + att_name);
                                                                }
                                                                else if (!global_var.merge)
                                                                {
                                                                    // Plain-mode staging in tmp.
                                                                    attachment.Save(tmp + att_name);
                                                                    Convertion.attachment(Save_file_name, tmp + att_name);
                                                                    File.Delete(tmp + att_name);
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            // Cleanup and counters for the numbered build.
                                            File.Delete(tmp + email.Subject + "(" + dup_cnt + ")" + ".html");
                                            global_var.tot_done += 1;
                                            global_var.tot_count -= 1;
                                        }
                                        catch (Exception ex1)
                                        {
                                            // Filtered retry after a failed numbered build.
                                            StringBuilder builder = new StringBuilder();
                                            foreach (char c in email.Subject)
                                            {
                                                if ((c >= '0' && c <= '9') || (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || c == '.' || c == '_' || c == ' ' || c == '-')
                                                {
                                                    builder.Append(c);
                                                }
                                            }
                                            try
                                            {
                                                MailMessage mail = new MailMessage();
                                                mail.IsBodyHtml = true;
                                                mail.HtmlBody = email.BodyHtml;
                                                mail.Subject = email.Subject;
                                                mail.From = email.SenderEmailAddress;
                                                // Recipient from e_mail.
                                                mail.To.Add(new MailAddress(e_mail));
                                                mail.Date = email.DeliveryTime;
                                                HtmlSaveOptions so = SaveOptions.DefaultHtml;
                                                so.HtmlFormatOptions = HtmlFormatOptions.WriteHeader;
                                                mail.Save(tmp + builder.ToString() + ".html", so);
                                                string html = File.ReadAllText(tmp + builder.ToString() + ".html");
                                                HtmlToPdfConverter htmlToPdf = new HtmlToPdfConverter();
                                                var pdfBytes = htmlToPdf.GeneratePdf(html);
                                                // PDF under the filtered stem.
                                                File.WriteAllBytes(path4 + builder.ToString() + ".pdf", pdfBytes);
                                                string Save_file_name = path4 + builder.ToString();
                                                //ATTACHMENT MATERIAL

                                                MapiAttachmentCollection mapiAttachments = pst.ExtractAttachments(messageInfo);
                                                if (mapiAttachments.Count != 0)
                                                {
                                                    foreach (MapiAttachment attachment in mapiAttachments)
                                                    {
                                                        if (!string.IsNullOrEmpty(attachment.LongFileName))
                                                        {
                                                            if (attachment.LongFileName.Contains(".msg"))
                                                            {
                                                                continue;
                                                            }
                                                            else
                                                            {
                                                                string att_name = Path.GetFileName(attachment.LongFileName.Replace('\\', '/'));
                                                                if (global_var.atchmnt_folder)
                                                                {
                                                                    Directory.CreateDirectory(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments");
                                                                    att_name = free_att_name(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments" + @"\", att_name);
                                                                    attachment.Save(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments" + @"\" + att_name);
                                                                }
                                                                else if (!global_var.atchmnt_folder)
                                                                {
                                                                    if (global_var.merge)
                                                                    {
                                                                        Directory.CreateDirectory(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments");
                                                                        // Merge copy under the filtered stem.
                                                                        attachment.Save(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments" + @"\" + builder.ToString() + " of " + att_name);
                                                                        attachment.Save(path4 + att_name);
                                                                        Convertion.attachment(Save_file_name, path4 + att_name);
                                                                        File.Delete(path4 + att_name);
                                                                    }
                                                                    else if (!global_var.merge)
                                                                    {
                                                                        attachment.Save(tmp + att_name);
                                                                        Convertion.attachment(Save_file_name, tmp + att_name);
                                                                        File.Delete(tmp + att_name);
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                                // Cleanup and counters for the filtered retry.
                                                File.Delete(tmp + builder.ToString() + ".html");
                                                global_var.tot_done += 1;
                                                global_var.tot_count -= 1;
                                            }
                                            catch (Exception ex) { }
                                        }
                                    }
                                    else
                                    {
                                        // No clash: bare subject.
                                        try
                                        {
                                            MailMessage mail = new MailMessage();
                                            mail.IsBodyHtml = true;
                                            mail.HtmlBody = email.BodyHtml;
                                            mail.Subject = email.Subject;
                                            mail.From = email.SenderEmailAddress;
                                            // Recipient text stored before To.Add.
                                            e_mail = email.DisplayTo;
                                            mail.To.Add(email.DisplayTo);
                                            mail.Date = email.DeliveryTime;
                                            HtmlSaveOptions so = SaveOptions.DefaultHtml;
                                            so.HtmlFormatOptions = HtmlFormatOptions.WriteHeader;
                                            mail.Save(tmp + email.Subject + ".html", so);
                                            string html = File.ReadAllText(tmp + email.Subject + ".html");
                                            HtmlToPdfConverter htmlToPdf = new HtmlToPdfConverter();
                                            var pdfBytes = htmlToPdf.GeneratePdf(html);
                                            // PDF as path4 + subject + .pdf.
                                            File.WriteAllBytes(path4 + email.Subject + ".pdf", pdfBytes);
                                            string Save_file_name = path4 + email.Subject;
                                            //ATTACHMENT MATERIAL

                                            MapiAttachmentCollection mapiAttachments = pst.ExtractAttachments(messageInfo);
                                            if (mapiAttachments.Count != 0)
                                            {
                                                foreach (MapiAttachment attachment in mapiAttachments)
                                                {
                                                    if (!string.IsNullOrEmpty(attachment.LongFileName))
                                                    {
                                                        if (attachment.LongFileName.Contains(".msg"))
                                                        {
                                                            continue;
                                                        }
                                                        else
                                                        {
                                                            string att_name = Path.GetFileName(attachment.LongFileName.Replace('\\', '/'));
                                                            if (global_var.atchmnt_folder)
                                                            {
                                                                Directory.CreateDirectory(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments");
                                                                att_name = free_att_name(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments" + @"\", att_name);
                                                                attachment.Save(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments" + @"\" + att_name);
                                                            }
                                                            else if (!global_var.atchmnt_folder)
                                                            {
                                                                if (global_var.merge)
                                                                {
                                                                    Directory.CreateDirectory(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments");
                                                                    // Merge copy "<subject> of <attachment>".
                                                                    attachment.Save(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments" + @"\" + email.Subject + " of " + att_name);
                                                                    attachment.Save(path4 + att_name);
                                                                    Convertion.attachment(Save_file_name, path4 + att_name);
                                                                    File.Delete(path4 + att_name);
                                                                }
                                                                else if (!global_var.merge)
                                                                {
                                                                    attachment.Save(tmp + att_name);
                                                                    Convertion.attachment(Save_file_name, tmp + att_name);
                                                                    File.Delete(tmp + att_name);
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            // Cleanup and counters for the bare-name build.
                                            File.Delete(tmp + email.Subject + ".html");
                                            global_var.tot_done += 1;
                                            global_var.tot_count -= 1;
                                        }
                                        catch (Exception ex1)
                                        {
                                            // Filtered retry for the bare-name branch.
                                            StringBuilder builder = new StringBuilder();
                                            foreach (char c in email.Subject)
                                            {
                                                if ((c >= '0' && c <= '9') || (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || c == '.' || c == '_' || c == ' ' || c == '-')
                                                {
                                                    builder.Append(c);
                                                }
                                            }
                                            try
                                            {
                                                MailMessage mail = new MailMessage();
                                                mail.IsBodyHtml = true;
                                                mail.HtmlBody = email.BodyHtml;
                                                mail.Subject = email.Subject;
                                                mail.From = email.SenderEmailAddress;
                                                // Recipient from e_mail.
                                                mail.To.Add(new MailAddress(e_mail));
                                                mail.Date = email.DeliveryTime;
                                                HtmlSaveOptions so = SaveOptions.DefaultHtml;
                                                so.HtmlFormatOptions = HtmlFormatOptions.WriteHeader;
                                                mail.Save(tmp + builder.ToString() + ".html", so);
                                                string html = File.ReadAllText(tmp + builder.ToString() + ".html");
                                                HtmlToPdfConverter htmlToPdf = new HtmlToPdfConverter();
                                                var pdfBytes = htmlToPdf.GeneratePdf(html);
                                                // PDF under the filtered stem.
                                                File.WriteAllBytes(path4 + builder.ToString() + ".pdf", pdfBytes);
                                                string Save_file_name = path4 + builder.ToString();
                                                //ATTACHMENT MATERIAL

                                                MapiAttachmentCollection mapiAttachments = pst.ExtractAttachments(messageInfo);
                                                if (mapiAttachments.Count != 0)
                                                {
                                                    foreach (MapiAttachment attachment in mapiAttachments)
                                                    {
                                                        if (!string.IsNullOrEmpty(attachment.LongFileName))
                                                        {
                                                            if (attachment.LongFileName.Contains(".msg"))
                                                            {
                                                                continue;
                                                            }
                                                            else
                                                            {
                                                                string att_name = Path.GetFileName(attachment.LongFileName.Replace('\\', '/'));
                                                                if (global_var.atchmnt_folder)
                                                                {
                                                                    Directory.CreateDirectory(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments");
                                                                    att_name = free_att_name(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments" + @"\", att_name);
                                                                    attachment.Save(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments" + @"\" + att_name);
                                                                }
                                                                else if (!global_var.atchmnt_folder)
                                                                {
                                                                    if (global_var.merge)
                                                                    {
                                                                        Directory.CreateDirectory(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments");
                                                                        // Merge copy under the filtered stem.
                                                                        attachment.Save(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments" + @"\" + builder.ToString() + " of " + att_name);
                                                                        attachment.Save(path4 + att_name);
                                                                        Convertion.attachment(Save_file_name, path4 + att_name);
                                                                        File.Delete(path4 + att_name);
                                                                    }
                                                                    else if (!global_var.merge)
                                                                    {
                                                                        attachment.Save(tmp + att_name);
                                                                        Convertion.attachment(Save_file_name, tmp + att_name);
                                                                        File.Delete(tmp + att_name);
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                                // Cleanup and counters.
                                                File.Delete(tmp + builder.ToString() + ".html");
                                                global_var.tot_done += 1;
                                                global_var.tot_count -= 1;
                                            }
                                            catch (Exception ex) { }
                                        }
                                    }
                                }
                                catch (Exception ex) { }
                            }
                        }
                    }
                    catch (Exception ex) { }
                    // Merge step for Outbox, producing <pst_name>\Outbox.pdf.
                    if (global_var.merge)
                    {
                        // Combines the Outbox PDFs.
                        mrg_pdf(merge_path_outbox, "Outbox");
                        // Removes the Outbox directory with its per-message PDFs.
                        Directory.Delete(merge_path_outbox, true);
                        // Embeds and then deletes the collected attachments only when
                        // atchmnt_folder is off.
                        if (Directory.Exists(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments") && !global_var.atchmnt_folder)
                        {
                            mrg_attch(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Outbox", global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments");
                            Directory.Delete(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments", true);
                        }
                    }
                }

                //DELETE
                if (global_var.del_emails == "All" || global_var.del_emails == "Only")
                {
                    // Deleted Items is the last PDF folder, run for "All" and "Only", written into
                    // path5.
                    FolderInfo folderInfo = pst.RootFolder.GetSubFolder("Deleted Items");
                    try
                    {
                        // A listing failure ends the Deleted Items loop; the merge step still
                        // runs.
                        MessageInfoCollection messageInfoCollection = folderInfo.GetContents();
                        foreach (MessageInfo messageInfo in messageInfoCollection)
                        {
                            // Stop check per deleted message.
                            if (global_var.stp_all==false)
                            {
                                // Pause spin before extraction.
                                while (global_var.pause)
                                {
                                    Application.DoEvents();
                                }
                                // Extraction outside the per-message try.
                                MapiMessage email = pst.ExtractMessage(messageInfo);
                                try
                                {
                                    // Probe for <subject>.pdf in path5.
                                    if (File.Exists(path5 + email.Subject + ".pdf"))
                                    {
                                        dup_cnt = 1;
                                        // Trace: Old.pdf and Old(1).pdf present gives stem Old(2).
                                        while (File.Exists(path5 + email.Subject + "(" + dup_cnt + ")" + ".pdf"))
                                        {
                                            dup_cnt++;
                                        }
                                        try
                                        {
                                            MailMessage mail = new MailMessage();
                                            mail.IsBodyHtml = true;
                                            mail.HtmlBody = email.BodyHtml;
                                            mail.Subject = email.Subject;
                                            mail.From = email.SenderEmailAddress;
                                            // Recipient text stored before To.Add.
                                            e_mail = email.DisplayTo;
                                            mail.To.Add(email.DisplayTo);
                                            mail.Date = email.DeliveryTime;
                                            HtmlSaveOptions so = SaveOptions.DefaultHtml;
                                            so.HtmlFormatOptions = HtmlFormatOptions.WriteHeader;
                                            // Temp HTML under the numbered stem.
                                            mail.Save(tmp + email.Subject + "(" + dup_cnt + ")" + ".html", so);
                                            string html = File.ReadAllText(tmp + email.Subject + "(" + dup_cnt + ")" + ".html");
                                            HtmlToPdfConverter htmlToPdf = new HtmlToPdfConverter();
                                            var pdfBytes = htmlToPdf.GeneratePdf(html);
                                            // Numbered PDF into path5.
                                            File.WriteAllBytes(path5 + email.Subject + "(" + dup_cnt + ")" + ".pdf", pdfBytes);
                                            string Save_file_name = path5 + email.Subject + "(" + dup_cnt + ")";
                                            //ATTACHMENT MATERIAL

                                            MapiAttachmentCollection mapiAttachments = pst.ExtractAttachments(messageInfo);
                                            if (mapiAttachments.Count != 0)
                                            {
                                                foreach (MapiAttachment attachment in mapiAttachments)
                                                {
                                                    if (!string.IsNullOrEmpty(attachment.LongFileName))
                                                    {
                                                        if (attachment.LongFileName.Contains(".msg"))
                                                        {
                                                            continue;
                                                        }
                                                        else
                                                        {
                                                            string att_name = Path.GetFileName(attachment.LongFileName.Replace('\\', '/'));
                                                            if (global_var.atchmnt_folder)
                                                            {
                                                                Directory.CreateDirectory(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments");
                                                                // Free name in the shared Attachments folder.
                                                                att_name = free_att_name(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments" + @"\", att_name);
                                                                attachment.Save(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments" + @"\" + att_name);
                                                            }
                                                            else if (!global_var.atchmnt_folder)
                                                            {
                                                                if (global_var.merge)
                                                                {
                                                                    Directory.CreateDirectory(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments");
                                                                    // Merge copy, e.g. "Old(2) of list.csv".
                                                                    attachment.Save(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments" + @"\" + email.Subject + "(" + dup_cnt + ")" + " of " + att_name);
                                                                    attachment.Save(path5 + att_name);
                                                                    Convertion.attachment(Save_file_name, path5 + att_name);
                                                                    File.Delete(path5 + att_name);
                                                                }
                                                                else if (!global_var.merge)
                                                                {
                                                                    // Plain-mode staging in tmp.
                                                                    attachment.Save(tmp + att_name);
                                                                    Convertion.attachment(Save_file_name, tmp + att_name);
                                                                    File.Delete(tmp + att_name);
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            // Cleanup and counters for the numbered build.
                                            File.Delete(tmp + email.Subject + "(" + dup_cnt + ")" + ".html");
                                            global_var.tot_done += 1;
                                            global_var.tot_count -= 1;
                                        }
                                        catch (Exception ex1)
                                        {
                                            // Filtered retry after a failed numbered build.
                                            StringBuilder builder = new StringBuilder();
                                            foreach (char c in email.Subject)
                                            {
                                                if ((c >= '0' && c <= '9') || (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || c == '.' || c == '_' || c == ' ' || c == '-')
                                                {
                                                    builder.Append(c);
                                                }
                                            }
                                            try
                                            {
                                                MailMessage mail = new MailMessage();
                                                mail.IsBodyHtml = true;
                                                mail.HtmlBody = email.BodyHtml;
                                                mail.Subject = email.Subject;
                                                mail.From = email.SenderEmailAddress;
                                                // Recipient from e_mail.
                                                mail.To.Add(new MailAddress(e_mail));
                                                mail.Date = email.DeliveryTime;
                                                HtmlSaveOptions so = SaveOptions.DefaultHtml;
                                                so.HtmlFormatOptions = HtmlFormatOptions.WriteHeader;
                                                mail.Save(tmp + builder.ToString() + ".html", so);
                                                string html = File.ReadAllText(tmp + builder.ToString() + ".html");
                                                HtmlToPdfConverter htmlToPdf = new HtmlToPdfConverter();
                                                var pdfBytes = htmlToPdf.GeneratePdf(html);
                                                // PDF under the filtered stem.
                                                File.WriteAllBytes(path5 + builder.ToString() + ".pdf", pdfBytes);
                                                string Save_file_name = path5 + builder.ToString();
                                                //ATTACHMENT MATERIAL

                                                MapiAttachmentCollection mapiAttachments = pst.ExtractAttachments(messageInfo);
                                                if (mapiAttachments.Count != 0)
                                                {
                                                    foreach (MapiAttachment attachment in mapiAttachments)
                                                    {
                                                        if (!string.IsNullOrEmpty(attachment.LongFileName))
                                                        {
                                                            if (attachment.LongFileName.Contains(".msg"))
                                                            {
                                                                continue;
                                                            }
                                                            else
                                                            {
                                                                string att_name = Path.GetFileName(attachment.LongFileName.Replace('\\', '/'));
                                                                if (global_var.atchmnt_folder)
                                                                {
                                                                    Directory.CreateDirectory(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments");
                                                                    att_name = free_att_name(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments" + @"\", att_name);
                                                                    attachment.Save(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments" + @"\" + att_name);
                                                                }
                                                                else if (!global_var.atchmnt_folder)
                                                                {
                                                                    if (global_var.merge)
                                                                    {
                                                                        Directory.CreateDirectory(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments");
                                                                        // Merge copy under the filtered stem.
                                                                        attachment.Save(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments" + @"\" + builder.ToString() + " of " + att_name);
                                                                        attachment.Save(path5 + att_name);
                                                                        Convertion.attachment(Save_file_name, path5 + att_name);
                                                                        File.Delete(path5 + att_name);
                                                                    }
                                                                    else if (!global_var.merge)
                                                                    {
                                                                        attachment.Save(tmp + att_name);
                                                                        Convertion.attachment(Save_file_name, tmp + att_name);
                                                                        File.Delete(tmp + att_name);
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                                // Cleanup and counters for the filtered retry.
                                                File.Delete(tmp + builder.ToString() + ".html");
                                                global_var.tot_done += 1;
                                                global_var.tot_count -= 1;
                                            }
                                            catch (Exception ex) { }
                                        }
                                    }
                                    else
                                    {
                                        // No clash: bare subject.
                                        try
                                        {
                                            MailMessage mail = new MailMessage();
                                            mail.IsBodyHtml = true;
                                            mail.HtmlBody = email.BodyHtml;
                                            mail.Subject = email.Subject;
                                            mail.From = email.SenderEmailAddress;
                                            // Recipient text stored before To.Add.
                                            e_mail = email.DisplayTo;
                                            mail.To.Add(email.DisplayTo);
                                            mail.Date = email.DeliveryTime;
                                            HtmlSaveOptions so = SaveOptions.DefaultHtml;
                                            so.HtmlFormatOptions = HtmlFormatOptions.WriteHeader;
                                            mail.Save(tmp + email.Subject + ".html", so);
                                            string html = File.ReadAllText(tmp + email.Subject + ".html");
                                            HtmlToPdfConverter htmlToPdf = new HtmlToPdfConverter();
                                            var pdfBytes = htmlToPdf.GeneratePdf(html);
                                            // PDF as path5 + subject + .pdf.
                                            File.WriteAllBytes(path5 + email.Subject + ".pdf", pdfBytes);
                                            string Save_file_name = path5 + email.Subject;
                                            //ATTACHMENT MATERIAL

                                            MapiAttachmentCollection mapiAttachments = pst.ExtractAttachments(messageInfo);
                                            if (mapiAttachments.Count != 0)
                                            {
                                                foreach (MapiAttachment attachment in mapiAttachments)
                                                {
                                                    if (!string.IsNullOrEmpty(attachment.LongFileName))
                                                    {
                                                        if (attachment.LongFileName.Contains(".msg"))
                                                        {
                                                            continue;
                                                        }
                                                        else
                                                        {
                                                            string att_name = Path.GetFileName(attachment.LongFileName.Replace('\\', '/'));
                                                            if (global_var.atchmnt_folder)
                                                            {
                                                                Directory.CreateDirectory(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments");
                                                                att_name = free_att_name(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments" + @"\", att_name);
                                                                attachment.Save(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments" + @"\" + att_name);
                                                            }
                                                            else if (!global_var.atchmnt_folder)
                                                            {
                                                                if (global_var.merge)
                                                                {
                                                                    Directory.CreateDirectory(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments");
                                                                    // Merge copy "<subject> of <attachment>".
                                                                    attachment.Save(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments" + @"\" + email.Subject + " of " + att_name);
                                                                    attachment.Save(path5 + att_name);
                                                                    Convertion.attachment(Save_file_name, path5 + att_name);
                                                                    File.Delete(path5 + att_name);
                                                                }
                                                                else if (!global_var.merge)
                                                                {
                                                                    attachment.Save(tmp + att_name);
                                                                    Convertion.attachment(Save_file_name, tmp + att_name);
                                                                    File.Delete(tmp + att_name);
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            // Cleanup and counters for the bare-name build.
                                            File.Delete(tmp + email.Subject + ".html");
                                            global_var.tot_done += 1;
                                            global_var.tot_count -= 1;
                                        }
                                        catch (Exception ex1)
                                        {
                                            // Filtered retry for the bare-name branch.
                                            StringBuilder builder = new StringBuilder();
                                            foreach (char c in email.Subject)
                                            {
                                                if ((c >= '0' && c <= '9') || (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || c == '.' || c == '_' || c == ' ' || c == '-')
                                                {
                                                    builder.Append(c);
                                                }
                                            }
                                            try
                                            {
                                                MailMessage mail = new MailMessage();
                                                mail.IsBodyHtml = true;
                                                mail.HtmlBody = email.BodyHtml;
                                                mail.Subject = email.Subject;
                                                mail.From = email.SenderEmailAddress;
                                                // Recipient from e_mail.
                                                mail.To.Add(new MailAddress(e_mail));
                                                mail.Date = email.DeliveryTime;
                                                HtmlSaveOptions so = SaveOptions.DefaultHtml;
                                                so.HtmlFormatOptions = HtmlFormatOptions.WriteHeader;
                                                mail.Save(tmp + builder.ToString() + ".html", so);
                                                string html = File.ReadAllText(tmp + builder.ToString() + ".html");
                                                HtmlToPdfConverter htmlToPdf = new HtmlToPdfConverter();
                                                var pdfBytes = htmlToPdf.GeneratePdf(html);
                                                // PDF under the filtered stem.
                                                File.WriteAllBytes(path5 + builder.ToString() + ".pdf", pdfBytes);
                                                string Save_file_name = path5 + builder.ToString();
                                                //ATTACHMENT MATERIAL

                                                MapiAttachmentCollection mapiAttachments = pst.ExtractAttachments(messageInfo);
                                                if (mapiAttachments.Count != 0)
                                                {
                                                    foreach (MapiAttachment attachment in mapiAttachments)
                                                    {
                                                        if (!string.IsNullOrEmpty(attachment.LongFileName))
                                                        {
                                                            if (attachment.LongFileName.Contains(".msg"))
                                                            {
                                                                continue;
                                                            }
                                                            else
                                                            {
                                                                string att_name = Path.GetFileName(attachment.LongFileName.Replace('\\', '/'));
                                                                if (global_var.atchmnt_folder)
                                                                {
                                                                    Directory.CreateDirectory(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments");
                                                                    att_name = free_att_name(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments" + @"\", att_name);
                                                                    attachment.Save(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments" + @"\" + att_name);
                                                                }
                                                                else if (!global_var.atchmnt_folder)
                                                                {
                                                                    if (global_var.merge)
                                                                    {
                                                                        Directory.CreateDirectory(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments");
                                                                        // Merge copy under the filtered stem.
                                                                        attachment.Save(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments" + @"\" + builder.ToString() + " of " + att_name);
                                                                        attachment.Save(path5 + att_name);
                                                                        Convertion.attachment(Save_file_name, path5 + att_name);
                                                                        File.Delete(path5 + att_name);
                                                                    }
                                                                    else if (!global_var.merge)
                                                                    {
                                                                        attachment.Save(tmp + att_name);
                                                                        Convertion.attachment(Save_file_name, tmp + att_name);
                                                                        File.Delete(tmp + att_name);
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                                // Cleanup and counters.
                                                File.Delete(tmp + builder.ToString() + ".html");
                                                global_var.tot_done += 1;
                                                global_var.tot_count -= 1;
                                            }
                                            catch (Exception ex) { }
                                        }
                                    }
                                }
                                catch (Exception ex) { }
                            }
                        }
                    }
                    catch (Exception ex) { }
                    // Merge step for Deleted Items.
                    if (global_var.merge)
                    {
                        // The merged file is named "Delete Items.pdf", and mrg_attch below is
                        // pointed at the same "Delete Items" stem, so the two refer to one file.
                        mrg_pdf(merge_path_delete, "Delete Items");
                        // Removes the Deleted Items directory with its per-message PDFs.
                        Directory.Delete(merge_path_delete, true);
                        // Embeds and then deletes the collected attachments only when
                        // atchmnt_folder is off.
                        if (Directory.Exists(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments") && !global_var.atchmnt_folder)
                        {
                            mrg_attch(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Delete Items", global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments");
                            Directory.Delete(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\Attachments", true);
                        }
                    }
                }
                // Zeroed at the end of the PDF run.
                global_var.tot_count = 0;
            }
            catch (Exception ex)
            {
                // Failures outside the folder catches, including ones thrown by the merge steps,
                // set error.pass to false.
                error.pass = false;
            }
        }

        /// <summary>
        /// Concatenates the .pdf files directly inside folderPath, in the order Directory.GetFiles
        /// returns them, into
        /// &lt;output&gt;&lt;output_name&gt;\PDF\&lt;pst_name&gt;\&lt;f_name&gt;.pdf. Pages are
        /// imported one by one through PdfCopy; a.pdf with 2 pages and b.pdf with 3 give a 5-page
        /// file. An exception while copying sets error.pass to false.
        /// </summary>
        public static void mrg_pdf(string folderPath, string f_name)
        {
            // Only the top level of the folder is searched.
            string[] files = Directory.GetFiles(folderPath, "*.pdf");
            // A folder without PDFs writes no merged file; the callers delete the folder
            // afterwards either way.
            if (files.Count() == 0) return;
            Document document = new Document();
            // FileMode.Create truncates an existing merged file of the same name.
            FileStream merged = new FileStream(global_var.output + global_var.output_name + @"\PDF" + @"\" + global_var.pst_name + @"\" + f_name + ".pdf", FileMode.Create);
            PdfCopy copy = new PdfCopy(document, merged);
            if (copy == null)
                return;

            try
            {
                // The document is opened before any page is added to the copy.
                document.Open();

                foreach (string file in files)
                {
                    // Each source file gets its own reader.
                    PdfReader reader = new PdfReader(file);
                    // ConsolidateNamedDestinations resolves the source's named destinations so its
                    // links can be copied with the pages.
                    reader.ConsolidateNamedDestinations();

                    // iText page numbers start at 1, so the loop runs from 1 to NumberOfPages
                    // inclusive.
                    for (int i = 1; i <= reader.NumberOfPages; i++)
                    {
                        // Imports page i from the reader as a page the copy can add.
                        PdfImportedPage page = copy.GetImportedPage(reader, i);
                        copy.AddPage(page);
                    }

                    // Each reader is closed once its pages are copied, releasing the source file
                    // before the caller deletes the folder.
                    reader.Close();
                }
                // Closing the copy and the document finishes the PDF; merged is closed afterwards
                // to release the output file.
                copy.Close();
                document.Close();
                merged.Close();
            }
            catch (Exception ex)
            {
                // A failure is recorded through error.pass and the method returns normally.
                error.pass = false;
            }
        }

        /// <summary>
        /// Embeds the file at file_name into the PDF at path + ".pdf" and stamps a notice on its
        /// first page, rewriting that PDF in place. The PDF is copied to tmp\attachment.pdf and
        /// read from there, each page is drawn into a new document built in memory, attachments
        /// already in the source are carried over, the new file is added and the result overwrites
        /// the original. file_name is deleted at the end, and a message with three attachments has
        /// its PDF rebuilt three times.
        /// </summary>
        public static void attachment(string path, string file_name)
        {
            // A leftover copy from the previous call is deleted first, because File.Copy without
            // the overwrite flag throws when the target exists.
            if (File.Exists(tmp + "attachment.pdf")) File.Delete(tmp + "attachment.pdf");
            // Reading from a copy leaves the original free to be overwritten at the end.
            File.Copy(path + ".pdf", tmp + "attachment.pdf");
            PdfReader reader = new PdfReader(tmp + "attachment.pdf");
            Document doc = new Document();
            MemoryStream ms = new MemoryStream();
            // The output goes to a MemoryStream and reaches the disk only after the reader is
            // closed.
            PdfWriter writer = PdfWriter.GetInstance(doc, ms);
            doc.Open();
            doc.AddDocListener(writer);
            for (int i = 1; i <= reader.NumberOfPages; i++)
            {
                // Each output page takes the source page's unrotated size before NewPage starts
                // it.
                doc.SetPageSize(reader.GetPageSize(i));
                doc.NewPage();
                PdfContentByte cb = writer.DirectContent;
                // The notice goes only on page 1, in 9-point Helvetica centred on x = 135, y = 761
                // in PDF units from the lower-left corner. It is drawn before the imported page,
                // so page content paints over it where they overlap.
                if (i == 1)
                {
                    BaseFont font = BaseFont.CreateFont(BaseFont.HELVETICA, BaseFont.CP1252, false);
                    cb.SetFontAndSize(font, 9f);
                    cb.BeginText();
                    string text = "This pdf contains attachments - visit attachment tab!";
                    cb.ShowTextAligned(PdfContentByte.ALIGN_CENTER, text, 135f, 761, 0);
                    cb.EndText();
                }
                // The imported page is drawn as a template. For pages rotated 90 or 270 degrees
                // the matrix (0, -1, 1, 0, 0, h) maps each point (x, y) to (y, h - x), a quarter
                // turn shifted up by h, the height from GetPageSizeWithRotation; other pages are
                // drawn unchanged.
                PdfImportedPage page = writer.GetImportedPage(reader, i);
                int rotation = reader.GetPageRotation(i);
                if (rotation == 90 || rotation == 270)
                    cb.AddTemplate(page, 0, -1.0F, 1.0F, 0, 0, reader.GetPageSizeWithRotation(i).Height);
                else
                    cb.AddTemplate(page, 1.0F, 0, 0, 1.0F, 0, 0);
            }

            // Embed again the files the rewritten PDF already holds: imported pages don't carry them
            PdfDictionary names = reader.Catalog.GetAsDict(PdfName.Names);
            // Trace for a second attachment: the PDF already holds scan.pdf from the first call,
            // the name tree yields it, its bytes are embedded again under the same name, and the
            // new file is added after it, so both are present after the rewrite.
            if (names != null && names.GetAsDict(PdfName.Embeddedfiles) != null)
                foreach (PdfObject embedded in PdfNameTree.ReadTree(names.GetAsDict(PdfName.Embeddedfiles)).Values)
                {
                    PdfDictionary spec = (PdfDictionary)PdfReader.GetPdfObject(embedded);
                    string name = spec.GetAsString(PdfName.F).ToUnicodeString();
                    writer.AddFileAttachment(PdfFileSpecification.FileEmbedded(writer, name, name, PdfReader.GetStreamBytes((PrStream)spec.GetAsDict(PdfName.EF).GetAsStream(PdfName.F))));
                }
            // With no byte array given, the embedded data is read from file_name, which is also
            // the displayed name, so the attachment shows its full source path.
            PdfFileSpecification fileSpec = PdfFileSpecification.FileEmbedded(writer, file_name, file_name, null);
            writer.AddFileAttachment(fileSpec);

            // Closing the document finishes the PDF in ms; the reader is closed afterwards, and
            // MemoryStream.ToArray returns the bytes even after the stream has been closed.
            doc.Close();
            reader.Close();
            // Overwrites the message PDF with the rebuilt version.
            File.WriteAllBytes(path + ".pdf", ms.ToArray());
            ms.Close();
            // The source file is deleted here, which is why callers save a separate copy of each
            // attachment before the call.
            File.Delete(file_name);
        }
        /// <summary>
        /// Returns att_name if no file of that name is in folder, otherwise the first free name
        /// with "(n)" before the extension; folder has to end with a separator. Example: with
        /// scan.pdf and scan(1).pdf present the loop tries scan(1).pdf, then scan(2).pdf, and
        /// returns scan(2).pdf; a name without extension, README, becomes README(1).
        /// </summary>
        public static string free_att_name(string folder, string att_name)
        {
            string att_base = att_name;
            int att_dup = 0;
            while (File.Exists(folder + att_name))
            {
                att_dup++;
                // The suffix is built from the unchanged att_base each time, so names go
                // scan(1).pdf, scan(2).pdf rather than piling suffixes up.
                att_name = Path.GetFileNameWithoutExtension(att_base) + "(" + att_dup + ")" + Path.GetExtension(att_base);
            }
            return att_name;
        }
        /// <summary>
        /// Embeds every file directly inside folderPath into the PDF at path + ".pdf", rewriting it
        /// in place as attachment() does but with no notice text. It runs after a folder merge to
        /// attach the collected attachment copies to the combined PDF, and returns at once when
        /// that PDF does not exist, as when mrg_pdf found nothing to merge.
        /// </summary>
        public static void mrg_attch(string path, string folderPath)
        {
            if (!File.Exists(path + ".pdf")) return;
            // A stale copy is deleted first so File.Copy, which does not overwrite, can succeed.
            if (File.Exists(tmp + "attachment.pdf")) File.Delete(tmp + "attachment.pdf");
            // The merged PDF is read from the temp copy so the original can be overwritten at the
            // end.
            File.Copy(path + ".pdf", tmp + "attachment.pdf");
            PdfReader reader = new PdfReader(tmp + "attachment.pdf");
            Document doc = new Document();
            MemoryStream ms = new MemoryStream();
            // Output is built in memory and written back after the reader is closed.
            PdfWriter writer = PdfWriter.GetInstance(doc, ms);
            doc.Open();
            doc.AddDocListener(writer);
            // Only top-level files are embedded; each file's full path serves as both source and
            // displayed name.
            string[] files = Directory.GetFiles(folderPath);
            foreach (var file in files)
            {
                // Load one of the attachment, may be non-PDF like .doc, .mov
                PdfFileSpecification fileSpec = PdfFileSpecification.FileEmbedded(writer, file, file, null);
                // Attachments are added before the pages are drawn; the order of files follows
                // Directory.GetFiles.
                writer.AddFileAttachment(fileSpec);
            }
            // Pages are redrawn with the same size and rotation handling as in attachment(), one
            // output page per source page.
            for (int i = 1; i <= reader.NumberOfPages; i++)
            {
                doc.SetPageSize(reader.GetPageSize(i));
                doc.NewPage();
                PdfContentByte cb = writer.DirectContent;
                PdfImportedPage page = writer.GetImportedPage(reader, i);
                int rotation = reader.GetPageRotation(i);
                if (rotation == 90 || rotation == 270)
                    cb.AddTemplate(page, 0, -1.0F, 1.0F, 0, 0, reader.GetPageSizeWithRotation(i).Height);
                else
                    cb.AddTemplate(page, 1.0F, 0, 0, 1.0F, 0, 0);
            }

            // Closing the document finishes the rewritten PDF in ms before the reader is released.
            doc.Close();
            reader.Close();
            // Overwrites the merged PDF with the version carrying the embedded files.
            File.WriteAllBytes(path + ".pdf", ms.ToArray());
            ms.Close();
        }
    }
}
