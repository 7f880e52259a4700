/*
 * Test helper that prepares one conversion run. Write turns a JSON spec into a PST in a new
 * temporary folder by running the Python script shared/mkpst.py. Start then loads that PST's path
 * and the run options into the static global_var and returns the folder the Convertion methods
 * write into. Tests call Write, then Start, then a Convertion method.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace OutlookExport.Tests
{
    // Writes a PST from a JSON spec with ../shared/mkpst.py and sets global_var as the start does.
    static class Pst
    {
        public static string Write(string json)
        {
            // Each call gets its own temporary folder, so the PSTs and outputs of separate tests
            // never share files.
            string dir = Path.Combine(Path.GetTempPath(), "oe-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string spec = Path.Combine(dir, "spec.json"), pst = Path.Combine(dir, "test.pst");
            File.WriteAllText(spec, json);
            // This walks up from the test binary folder until a parent holds shared/mkpst.py. The
            // trailing '/' is trimmed because GetDirectoryName("/a/b/") returns "/a/b", which
            // would not move up a level.
            string tool = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(tool, "shared", "mkpst.py"))) tool = Path.GetDirectoryName(tool.TrimEnd('/'));
            ProcessStartInfo start = new ProcessStartInfo("python3", "\"" + Path.Combine(tool, "shared", "mkpst.py") + "\" \"" + spec + "\" \"" + pst + "\"");
            start.UseShellExecute = false;
            // Waits so that the PST file exists before its path is returned.
            using (Process process = Process.Start(start)) process.WaitForExit();
            return pst;
        }

        // Sets global_var for one run; the returned folder is the output.
        public static string Start(string pst, string format, string del_emails = "All", bool merge = false, bool attachments = false)
        {
            global_var.pst_path = pst;
            global_var.pst_name = Path.GetFileNameWithoutExtension(pst);
            global_var.output = Path.Combine(Path.GetDirectoryName(pst), "out-" + format);
            global_var.cnvr_format = format;
            global_var.del_emails = del_emails;
            global_var.merge = merge;
            global_var.atchmnt_folder = attachments;
            // global_var is static and shared by all tests, so the pause, stop and done counters
            // from an earlier run are reset here.
            global_var.pause = false;
            global_var.stp_all = false;
            global_var.tot_done = 0;
            // For test.pst and MSG, this gives <temp>/oe-<guid>/out-MSG/MSG/test.
            return Path.Combine(global_var.output, format, global_var.pst_name);
        }
    }
}
