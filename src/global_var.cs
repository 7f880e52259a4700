namespace OutlookExport
{
    public static class global_var
    {
        public static string pst_path;
        public static string pst_name;
        public static string output;
        public static string output_name;
        public static string del_emails;
        public static string cnvr_format;
        public static bool merge;
        public static bool atchmnt_folder;
        public static bool pause;
        public static bool stp_all;
        public static int tot_count;
        public static int tot_done;
        public static int total_emails;
    }
}
