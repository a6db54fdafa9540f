using System;

namespace JaldeTra.Models
{
    /// <summary>
    /// Conversions between the units the database keeps and the units the site shows: gold is
    /// stored as ProcessManage.JBBILI times the shown amount ("In" goes to the database, "Out"
    /// comes from it), and times as seconds since 1970-01-01 (local time).
    /// </summary>
    public static class MyExtend
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1);

        public static decimal ToInDecimal(this decimal value)
        {
            return value * ProcessManage.JBBILI;
        }

        public static long ToInLong(this decimal value)
        {
            return (long)ToInDecimal(value);
        }

        public static decimal ToOutDecimal(this decimal value)
        {
            return value / (ProcessManage.JBBILI == 0 ? 1 : ProcessManage.JBBILI);
        }

        public static decimal ToOutDecimal(this long value)
        {
            return ToOutDecimal((decimal)value);
        }

        /// <summary>
        /// Shows as many decimals as JBBILI has zeros: with 10000, 25000 becomes "2.5000".
        /// </summary>
        public static string ToOutDecimalStr(this decimal value)
        {
            return ToOutDecimal(value).ToString("f" + (ProcessManage.JBBILI.ToString().Length - 1));
        }

        public static long ToLongTime(this DateTime time)
        {
            return (long)(time - Epoch).TotalSeconds;
        }

        public static DateTime ToDate(this long time)
        {
            return Epoch.AddSeconds(time);
        }

        public static string ToDateStr(this long time)
        {
            return ToDate(time).ToString("yyyy-MM-dd HH:mm:ss");
        }
    }
}
