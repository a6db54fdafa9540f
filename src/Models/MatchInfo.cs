/*
 * Describes one match for display: its name, room label, start and end, base score and award
 * status. KindName and IsEnd are computed on each read; IsEnd compares the stored long start and
 * end values with the current time as converted by MyExtend.ToLongTime. The long fields carry
 * ScriptIgnore, so JavaScriptSerializer output holds only their string forms.
 */
using System.Web;

namespace JaldeTra.Models
{
    public class MatchInfo
    {
        /// <summary>
        /// 比赛ID
        /// </summary>
        public int TaskID { set; get; }

        /// <summary>
        /// 比赛名称
        /// </summary>
        public string TaskName { set; get; }

        /// <summary>
        /// 比赛房间
        /// </summary>
        public string KindName
        {
            get
            {
                // A zero base score shows only the server name; otherwise ServerName "Room A" with
                // CellScore 5 gives "Room A (底注 5)".
                if (CellScore == 0)
                    return ServerName;
                return string.Format("{0} (底注 {1})", ServerName, CellScore);
            }
        }

        /// <summary>
        /// 开始时间
        /// </summary>
        public string StartDate { set; get; }

        /// <summary>
        /// 开始时间
        /// </summary>
        [System.Web.Script.Serialization.ScriptIgnore]
        public long StartDate_L { set; get; }

        /// <summary>
        /// 结束时间
        /// </summary>
        public string EndDate { set; get; }

        /// <summary>
        /// 结束时间
        /// </summary>
        [System.Web.Script.Serialization.ScriptIgnore]
        public long EndDate_L { set; get; }

        /// <summary>
        /// 比赛状态
        /// </summary>
        public string IsEnd
        {
            get
            {
                var nowDatetime = MyExtend.ToLongTime(System.DateTime.Now);
                // The end check comes first, so a match ending before now counts as ended
                // regardless of its start; a start or end equal to now counts as running.
                if (EndDate_L < nowDatetime)
                    return "已结束";
                if (StartDate_L > nowDatetime)
                    return "未开始";

                return "进行中";
            }
        }

        /// <summary>
        /// 底注
        /// </summary>
        public decimal CellScore { set; get; }

        /// <summary>
        /// 服务器名称
        /// </summary>
        public string ServerName { set; get; }

        /// <summary>
        /// 奖励状态 大于0可领取
        /// </summary>
        public int AwardStatus { set; get; }
    }
}
