/*
 * Shared helpers: a lazily built table of known file extensions with a membership check, a Chinese
 * relative-time label for how long ago a date was, and a readable byte-size string. The extension
 * table is created once under a lock and then returned as the same dictionary on every later
 * access.
 */
using System;
using System.Collections.Generic;

namespace MelvoZa.Form.Core
{
    public static class PluginCommon
    {
        /// <summary>
        /// Stays null until the first FileExtNameList access fills it, and is never replaced
        /// afterwards.
        /// </summary>
        private static Dictionary<string, string> fileExtNameList;
        private static readonly object fileExtNameLock = new object();

        /// <summary>
        /// Keys keep the leading dot and are case-sensitive, so ".PDF" does not match ".pdf". The
        /// table is built on first access, under a lock.
        /// </summary>
        public static Dictionary<string, string> FileExtNameList
        {
            get
            {
                // The lock covers the null check and the whole fill, so concurrent first calls
                // build the table only once. The return happens outside the lock, and the
                // dictionary handed back can still be changed by callers.
                lock (fileExtNameLock)
                if (fileExtNameList == null)
                {
                    fileExtNameList = new Dictionary<string, string>();

                    // Each key is an extension with its leading dot, and each value is the same
                    // extension without the dot.
                    fileExtNameList.Add(".3dmax", "3dmax");
                    fileExtNameList.Add(".aac", "aac");
                    fileExtNameList.Add(".ai", "ai");
                    fileExtNameList.Add(".apk", "apk");
                    fileExtNameList.Add(".autocad", "autocad");
                    fileExtNameList.Add(".bmp", "bmp");
                    fileExtNameList.Add(".cad", "cad");
                    fileExtNameList.Add(".css", "css");
                    fileExtNameList.Add(".dll", "dll");
                    fileExtNameList.Add(".doc", "doc");
                    fileExtNameList.Add(".docx", "docx");
                    fileExtNameList.Add(".dw", "dw");
                    fileExtNameList.Add(".exe", "exe");
                    fileExtNameList.Add(".flv", "flv");
                    fileExtNameList.Add(".fw", "fw");
                    fileExtNameList.Add(".gif", "gif");
                    fileExtNameList.Add(".html", "html");
                    fileExtNameList.Add(".infopath", "infopath");
                    fileExtNameList.Add(".jpg", "jpg");
                    fileExtNameList.Add(".log", "log");
                    fileExtNameList.Add(".lync", "lync");
                    fileExtNameList.Add(".mht", "mht");
                    fileExtNameList.Add(".midi", "midi");
                    fileExtNameList.Add(".mov", "mov");
                    fileExtNameList.Add(".mp3", "mp3");
                    fileExtNameList.Add(".mp4", "mp4");
                    fileExtNameList.Add(".mpc", "mpc");
                    fileExtNameList.Add(".mpg", "mpg");
                    fileExtNameList.Add(".note", "note");
                    fileExtNameList.Add(".ogg", "ogg");
                    fileExtNameList.Add(".outlook", "outlook");
                    fileExtNameList.Add(".pdf", "pdf");
                    fileExtNameList.Add(".png", "png");
                    fileExtNameList.Add(".ppt", "ppt");
                    fileExtNameList.Add(".pptx", "pptx");
                    fileExtNameList.Add(".project", "project");
                    fileExtNameList.Add(".ps", "ps");
                    fileExtNameList.Add(".publisher", "publisher");
                    fileExtNameList.Add(".rar", "rar");
                    fileExtNameList.Add(".swf", "swf");
                    fileExtNameList.Add(".txt", "txt");
                    fileExtNameList.Add(".vsd", "vsd");
                    fileExtNameList.Add(".wav", "wav");
                    fileExtNameList.Add(".wma", "wma");
                    fileExtNameList.Add(".wmv", "wmv");
                    fileExtNameList.Add(".xls", "xls");
                    fileExtNameList.Add(".xlsx", "xlsx");
                    fileExtNameList.Add(".xml", "xml");
                    fileExtNameList.Add(".zip", "zip");
                    fileExtNameList.Add(".link_folder", "link_folder");
                    fileExtNameList.Add(".link_file", "link_file");
                }

                return fileExtNameList;
            }
        }

        /// <summary>
        /// An exact, case-sensitive key lookup, so the argument must include the leading dot, as in
        /// ".pdf".
        /// </summary>
        public static bool ChedkExtNameExists(string strExtName) {
            if (FileExtNameList.ContainsKey(strExtName))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 按照时间间隔显示格式
        /// </summary>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <returns></returns>
        public static string GetDateInterval(DateTime startDate, DateTime endDate)
        {
            // This full date is returned when startDate is later than endDate, and when the gap is
            // 30 days or more.
            string str时间点 = startDate.ToString("yyyy年MM月dd日");
            if (startDate.CompareTo(endDate) > 0)
            {
                return str时间点;
            }
            TimeSpan ts = endDate - startDate;

            // The thresholds are checked from the smallest upward, and each bucket rounds its unit
            // down. Up to 15 s gives "刚刚", and 45 s gives "45秒前". 90 s gives "1分钟前". 3700 s is
            // past the minute range but under 2 hours, so it gives "1小时前". 50 hours is more than 2
            // days, so it gives "2天前".
            if (ts.TotalSeconds <= 15)
            {
                return "刚刚";
            }
            if (ts.TotalSeconds < 60)
            {
                return Math.Floor(ts.TotalSeconds) + "秒前";
            }
            if (ts.TotalSeconds < 120)
            {
                return "1分钟前";
            }
            if (ts.TotalMinutes < 60)
            {
                return Math.Floor(ts.TotalMinutes) + "分钟前";
            }
            if (ts.TotalHours < 2)
            {
                return "1小时前";
            }
            if (ts.TotalHours < 24)
            {
                return Math.Floor(ts.TotalHours) + "小时前";
            }
            if (ts.TotalDays < 2)
            {
                return "1天前";
            }
            if (ts.TotalDays < 30)
            {
                return Math.Floor(ts.TotalDays) + "天前";
            }
            return str时间点;
        }

        /// <summary>
        /// Picks the unit at which the size falls below the next step of 1024, and rounds to two
        /// decimals. For example, 1023 gives "1023B", 1536 gives "1.5Kb", and 1048576 gives "1Mb".
        /// Negative sizes fall into the byte branch.
        /// </summary>
        public static string GetFileSizeByBSize(long lByteSize)
        {
            string sShowSize = "";
            if (lByteSize < 1024) //小于1kb
            {
                sShowSize = string.Format("{0}B", lByteSize);
            }
            else if (lByteSize < 1024 * 1024)
            {
                sShowSize = string.Format("{0}Kb", Math.Round(lByteSize / 1024.0, 2));
            }
            else if (lByteSize < 1024 * 1024 * 1024)
            {
                sShowSize = string.Format("{0}Mb", Math.Round(lByteSize / 1024.0 / 1024.0, 2));
            }
            else if (lByteSize < (long)1024 * 1024 * 1024 * 1024)
            {
                // The (long) cast keeps 1024^4 from overflowing int arithmetic. The smaller
                // products, up to 1024^3, fit in an int.
                sShowSize = string.Format("{0}Gb", Math.Round(lByteSize / 1024.0 / 1024.0 / 1024.0, 2));
            }
            else
            {
                sShowSize = string.Format("{0}Tb", Math.Round(lByteSize / 1024.0 / 1024.0 / 1024.0 / 1024.0, 2)); //此种表示理论上应该已经满足需求
            }
            return sShowSize;
        }
    }
}
