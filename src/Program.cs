using System;
using System.IO;
using System.Threading;

namespace OutlookExport
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.WriteLine("usage: OutlookExport.exe <pst file> <output folder> <MSG|EML|EMLX|VCF|ICS|MBOX|PDF> [All|Except|Only] [merge] [attachments]");
                return;
            }
            global_var.pst_path = args[0];
            global_var.pst_name = Path.GetFileNameWithoutExtension(args[0]);
            global_var.output = Path.GetFullPath(args[1]);
            global_var.cnvr_format = args[2].ToUpperInvariant();
            global_var.del_emails = "All";
            for (int i = 3; i < args.Length; i++)
            {
                if (args[i] == "merge") global_var.merge = true;
                else if (args[i] == "attachments") global_var.atchmnt_folder = true;
                else global_var.del_emails = args[i];
            }
            Convertion.Tot_Email();
            Console.WriteLine("Found " + global_var.tot_count);
            Thread keys = new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    if (line.Trim() == "p") global_var.pause = !global_var.pause;
                    else if (line.Trim() == "s") global_var.stp_all = true;
                }
            });
            keys.IsBackground = true;
            keys.Start();
            switch (global_var.cnvr_format)
            {
                case "MSG": Convertion.Msg_format(); break;
                case "EML": Convertion.Eml_format(); break;
                case "EMLX": Convertion.Emlx_format(); break;
                case "VCF": Convertion.Vcard_format(); break;
                case "ICS": Convertion.Ics_format(); break;
                case "MBOX": Convertion.Mbox_format(); break;
                case "PDF": Convertion.create_html(); break;
            }
            Console.WriteLine("Converted " + global_var.tot_done);
            if (!error.not_err()) Console.WriteLine("The conversion stopped on an error");
        }
    }
}
