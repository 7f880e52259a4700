/*
 * Keeps a process-wide success flag that failed exports clear; not_err reports it.
 */
using System;

namespace OutlookExport
{
    public class error
    {
        public static bool pass=true;
        public static DateTime st_time;
        public static bool not_err()
        {
            return pass;
        }
    }
}
