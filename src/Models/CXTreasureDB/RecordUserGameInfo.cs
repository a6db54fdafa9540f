/*
 * Holds one game session record for a user: the time of entry and leave, the score on entry, the
 * win or loss score, the revenue, and the room and table. Numeric values sit in private fields
 * behind plain get/set properties and are filled either field by field or through the full
 * constructor. The string companions EnterScoreStr, GameScoreStr, RevenueStr and LeaveTimeDate are
 * separate auto-properties that nothing here derives from the numbers, so callers must set them.
 * Only PlayTimeCountStr is computed, on each read, from the stored play time count.
 */
using System;
using System.Web;

namespace JaldeTra.Models.CXTreasureDB
{
    /// <summary>
    /// Serializable so instances can be serialized wherever that attribute is required; fields are
    /// what get serialized, so the backing fields below and the storage of the auto-properties are
    /// all included.
    /// </summary>
    [Serializable]
    public class RecordUserGameInfo
    {
        /// <summary>
        /// Backing fields for the properties below; they stay at zero or null when the
        /// parameterless constructor is used.
        /// </summary>
        private int recordID;
        private int userID;
        private long enterScore;
        private int kindID;
        private int serverID;
        private int wTableID;
        private long lCellScore;
        /// <summary>
        /// Enter and leave times are stored as long values, not dates; the readable form of the
        /// leave time is kept separately in LeaveTimeDate.
        /// </summary>
        private long enterTime;
        private string clientIP;
        /// <summary>
        /// gameScore is a decimal while enterScore and revenue are longs, so moving values between
        /// them needs a conversion.
        /// </summary>
        private decimal gameScore;
        private long revenue;
        private int playTimeCount;
        private long leaveTime;

        /// <summary>
        /// Leaves every field at its default so serializers and object initializers can build the
        /// record property by property.
        /// </summary>
        public RecordUserGameInfo()
        {
        }

        /// <summary>
        /// Arguments map to fields by position, so swapping two of the same type, such as kindID
        /// and serverID, still compiles but stores them crossed.
        /// </summary>
        public RecordUserGameInfo(
            int recordID,
            int userID,
            long enterScore,
            int kindID,
            int serverID,
            int wTableID,
            long lCellScore,
            long enterTime,
            string clientIP,
            decimal gameScore,
            long revenue,
            int playTimeCount,
            long leaveTime)
        {
            this.recordID = recordID;
            this.userID = userID;
            this.enterScore = enterScore;
            this.kindID = kindID;
            this.serverID = serverID;
            this.wTableID = wTableID;
            this.lCellScore = lCellScore;
            this.enterTime = enterTime;
            this.clientIP = clientIP;
            this.gameScore = gameScore;
            this.revenue = revenue;
            this.playTimeCount = playTimeCount;
            this.leaveTime = leaveTime;
        }


        public int RecordID
        {
            get
            {
                return this.recordID;
            }
            set
            {
                this.recordID = value;
            }
        }


        public int UserID
        {
            get
            {
                return this.userID;
            }
            set
            {
                this.userID = value;
            }
        }


        public long EnterScore
        {
            get
            {
                return this.enterScore;
            }
            set
            {
                this.enterScore = value;
            }
        }

        /// <summary>
        /// 进入分数
        /// </summary>
        public string EnterScoreStr { set; get; }


        public int KindID
        {
            get
            {
                return this.kindID;
            }
            set
            {
                this.kindID = value;
            }
        }


        public int ServerID
        {
            get
            {
                return this.serverID;
            }
            set
            {
                this.serverID = value;
            }
        }


        public int WTableID
        {
            get
            {
                return this.wTableID;
            }
            set
            {
                this.wTableID = value;
            }
        }


        public long LCellScore
        {
            get
            {
                return this.lCellScore;
            }
            set
            {
                this.lCellScore = value;
            }
        }


        public long EnterTime
        {
            get
            {
                return this.enterTime;
            }
            set
            {
                this.enterTime = value;
            }
        }


        public string ClientIP
        {
            get
            {
                return this.clientIP;
            }
            set
            {
                this.clientIP = value;
            }
        }


        /// <summary>
        /// Setting this does not update GameScoreStr; the two are kept separately.
        /// </summary>
        public decimal GameScore
        {
            get
            {
                return this.gameScore;
            }
            set
            {
                this.gameScore = value;
            }
        }
        /// <summary>
        /// 游戏输赢分数
        /// </summary>
        public string GameScoreStr { set; get; }


        public long Revenue
        {
            get
            {
                return this.revenue;
            }
            set
            {
                this.revenue = value;
            }
        }
        /// <summary>
        /// 税收
        /// </summary>
        public string RevenueStr { set; get; }


        public int PlayTimeCount
        {
            get
            {
                return this.playTimeCount;
            }
            set
            {
                this.playTimeCount = value;
            }
        }

        /// <summary>
        /// 游戏时长
        /// </summary>
        public string PlayTimeCountStr
        {
            get
            {
                // Recomputed through ProcessManage.GetPlayerTimeStr on every read and has no
                // setter, so it always follows PlayTimeCount.
                return ProcessManage.GetPlayerTimeStr(this.playTimeCount);
            }
        }


        public long LeaveTime
        {
            get
            {
                return this.leaveTime;
            }
            set
            {
                this.leaveTime = value;
            }
        }


        /// <summary>
        /// Independent of LeaveTime; assigning LeaveTime leaves this string unchanged.
        /// </summary>
        public string LeaveTimeDate { set; get; }

        /// <summary>
        /// 游戏名称
        /// </summary>
        public string KindName { set; get; }

        /// <summary>
        /// 房间名称
        /// </summary>
        public string ServerName { set; get; }
    }

}
