/*
 * Answers requests from the game client about friends, rooms, player counts, announcements, phone
 * binding, device records and match rankings. Each action reads its own request values and runs
 * one or two SQL statements through DBHelper against the game user, server info or treasure
 * connection string. It then maps the resulting rows by hand into model objects. Database errors
 * are caught, logged through CoSysLog.WriteErrorLog and swallowed, so callers get a normal
 * response holding whatever was read before the failure. Results go out as DataList JSON or as
 * plain text, and no action keeps state between requests.
 */
using Common;
using DBUtility;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Web.Mvc;
using JaldeTra.Models;
using JaldeTra.Models.Gameapi;

namespace JaldeTra.Controllers
{
    public class GameapiController : Controller
    {
        #region 获取好友列表 /GetFriendList
        /// <summary>
        /// 获取好友列表
        /// </summary>
        /// <returns></returns>
        public ActionResult GetFriendList()
        {
            // The response Status is 0 when uid is absent, 2 when it is not an int and 1 when it
            // parsed. Message is set only in the first two cases.
            DataList<PlatformFriend> list = new DataList<PlatformFriend>();
            List<PlatformFriend> data = new List<PlatformFriend>();
            // Request[...] searches the query string, form, cookies and server variables, so uid
            // may arrive by GET or POST.
            if (Request["uid"] != null)
            {
                int uid = 0;
                if (int.TryParse(Request["uid"], out uid))
                {
                    PlatformFriend friend = null;
                    try
                    {
                        // Selects accepted friendships (Status 1) where this user is the passive
                        // side. The other party's InitiativeID becomes FriendID, and the joined
                        // AccountsInfo row supplies the name and gender.
                        using (SqlDataReader reader = DBHelper.ExecuteReader(DBHelper.GameUserDBConnStr, System.Data.CommandType.Text, "SELECT InitiativeID,Accounts,Status,RecordDate,Remark,Describe,Gender FROM PlatformFriend P LEFT JOIN AccountsInfo A ON A.USERID = P.InitiativeID WHERE PassiveID = @ID and Status = 1", new SqlParameter("@ID", uid)))
                        {
                            while (reader.Read())
                            {
                                friend = new PlatformFriend();
                                friend.FriendID = Convert.ToInt32(reader["InitiativeID"]);
                                friend.FriendName = reader["Accounts"].ToString();
                                friend.Status = Convert.ToInt32(reader["status"]);
                                friend.RecordDate = reader["RecordDate"].ToString();
                                friend.Remark = Convert.ToString(reader["Remark"]);
                                friend.Describe = Convert.ToString(reader["Describe"]);
                                friend.Gender = Convert.ToInt32(reader["Gender"]);
                                data.Add(friend);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        CoSysLog.WriteErrorLog("GameapiController-GetFriendList", ex);
                    }
                    // Set after the try block, so it is 1 whether the query returned rows,
                    // returned none, or failed and was logged. Data then holds only the rows read
                    // before any failure.
                    list.Status = 1;
                }
                else
                {
                    list.Status = 2;
                    list.Message = "参数不正确。";
                }
            }
            else
            {
                list.Status = 0;
                list.Message = "缺少参数。";
            }
            // Data is always a list, and it is empty rather than null when uid was missing or
            // invalid.
            list.Data = data;
            return Json(list, JsonRequestBehavior.AllowGet);
        }

        #endregion

        #region 获取好友申请列表 /GetFriendAddRequest
        /// <summary>
        /// 获取好友申请列表
        /// </summary>
        /// <returns></returns>
        public ActionResult GetFriendAddRequest()
        {
            DataList<PlatformFriend> list = new DataList<PlatformFriend>();
            List<PlatformFriend> data = new List<PlatformFriend>();
            if (Request["uid"] != null)
            {
                int uid = 0;
                if (int.TryParse(Request["uid"], out uid))
                {
                    PlatformFriend friend = null;
                    try
                    {
                        // Same shape as GetFriendList, but it selects pending requests (Status 0)
                        // sent to this user. Gender is not read here and is left unset on each
                        // model.
                        using (SqlDataReader reader = DBHelper.ExecuteReader(DBHelper.GameUserDBConnStr, System.Data.CommandType.Text, "SELECT InitiativeID,Accounts,Status,RecordDate,Remark,Describe FROM PlatformFriend P LEFT JOIN AccountsInfo A ON A.USERID = P.InitiativeID WHERE PassiveID = @ID AND [Status] = 0", new SqlParameter("@ID", uid)))
                        {
                            while (reader.Read())
                            {
                                friend = new PlatformFriend();
                                friend.FriendID = Convert.ToInt32(reader["InitiativeID"]);
                                friend.FriendName = reader["Accounts"].ToString();
                                friend.Status = Convert.ToInt32(reader["status"]);
                                friend.RecordDate = reader["RecordDate"].ToString();
                                friend.Remark = Convert.ToString(reader["Remark"]);
                                friend.Describe = Convert.ToString(reader["Describe"]);
                                data.Add(friend);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        CoSysLog.WriteErrorLog("GameapiController-GetFriendAddRequest", ex);
                    }
                    // As in GetFriendList, 1 means the uid parsed, not that the query succeeded.
                    list.Status = 1;
                }
                else
                {
                    list.Status = 2;
                    list.Message = "参数不正确。";
                }
            }
            else
            {
                list.Status = 0;
                list.Message = "缺少参数。";
            }
            list.Data = data;
            return Json(list, JsonRequestBehavior.AllowGet);
        }
        #endregion

        #region 获取私人房开房记录 /GetCustomRoomRecord
        /// <summary>
        /// 获取私人房开房记录
        /// </summary>
        /// <returns></returns>
        public ActionResult GetCustomRoomRecord()
        {
            YB_CustomRoomRecord record = new YB_CustomRoomRecord();
            List<YB_CustomRoomRecord> dataRecord = new List<YB_CustomRoomRecord>();
            try
            {
                // Calls the stored procedure YB_CustomGameRoomInfo with no parameters and maps
                // every row it returns. Any filtering is up to the procedure.
                using (SqlDataReader reader = DBHelper.ExecuteReader(DBHelper.GameUserDBConnStr, System.Data.CommandType.StoredProcedure, "[YB_CustomGameRoomInfo]"))
                {
                    while (reader.Read())
                    {
                        record = new YB_CustomRoomRecord();
                        record.CCID = Convert.ToInt32(reader["CCID"]);
                        record.KindID = Convert.ToInt32(reader["KindID"]);
                        record.ServerID = Convert.ToInt32(reader["ServerID"]);
                        record.Prot = Convert.ToInt32(reader["Prot"]);
                        record.ReScore = Convert.ToInt32(reader["ReScore"]);
                        record.PlayerCount = Convert.ToInt32(reader["PlayerCount"]);
                        record.RuleNum = Convert.ToString(reader["RuleNum"]);
                        record.RoomID = Convert.ToString(reader["RoomID"]);
                        record.Userid = Convert.ToInt32(reader["Userid"]);
                        record.STime = Convert.ToInt32(reader["STime"]);
                        record.ETime = Convert.ToInt32(reader["ETime"]);
                        dataRecord.Add(record);
                    }
                }
            }
            catch (Exception ex)
            {
                CoSysLog.WriteErrorLog("GameapiController-GetCustomRoomRecord", ex);
            }
            // Status is always 1 with an empty message; an exception leaves only the rows read so
            // far.
            return this.Json(new DataList<YB_CustomRoomRecord>(1, string.Empty, dataRecord), JsonRequestBehavior.AllowGet);
        }
        #endregion

        #region 游戏房间列表信息 /GetRoomList
        /// <summary>
        /// 游戏房间列表信息
        /// </summary>
        /// <returns></returns>
        public ActionResult GetRoomList()
        {
            GameRoomList room = new GameRoomList();
            List<GameRoomList> data = new List<GameRoomList>();
            try
            {
                // Reads every row of GameRoomList with no filter, so rooms of every StartStatus
                // are included. RoomLessScore, CellScore and both server address columns are read
                // as Int64, and the rest as Int32.
                using (SqlDataReader reader = DBHelper.ExecuteReader(DBHelper.ServerInfoDBConnStr, System.Data.CommandType.Text, "SELECT [ListIndex],[StartStatus],[SortID],[KindId],[ServerId],[StationID],[ServerPort],[OnLineCount],[RoomLessScore],[RoomType],[CellScore],[Revenue],[DxServerAddr],[WtServerAddr],[ServerName],[SetOnlineCount] FROM GameRoomList"))
                {
                    while (reader.Read())
                    {
                        room = new GameRoomList();
                        room.ListIndex = Convert.ToInt32(reader["ListIndex"]);
                        room.StartStatus = Convert.ToInt32(reader["StartStatus"]);
                        room.SortID = Convert.ToInt32(reader["SortID"]);
                        room.KindId = Convert.ToInt32(reader["KindId"]);
                        room.ServerId = Convert.ToInt32(reader["ServerId"]);
                        room.StationID = Convert.ToInt32(reader["StationID"]);
                        room.ServerPort = Convert.ToInt32(reader["ServerPort"]);
                        room.OnLineCount = Convert.ToInt32(reader["OnLineCount"]);
                        room.RoomLessScore = Convert.ToInt64(reader["RoomLessScore"]);
                        room.RoomType = Convert.ToInt32(reader["RoomType"]);
                        room.CellScore = Convert.ToInt64(reader["CellScore"]);
                        room.Revenue = Convert.ToInt32(reader["Revenue"]);
                        room.DxServerAddr = Convert.ToInt64(reader["DxServerAddr"]);
                        room.WtServerAddr = Convert.ToInt64(reader["WtServerAddr"]);
                        room.ServerName = Convert.ToString(reader["ServerName"]);
                        room.SetOnlineCount = Convert.ToInt32(reader["SetOnlineCount"]);
                        data.Add(room);
                    }
                }
            }
            catch (Exception ex)
            {
                CoSysLog.WriteErrorLog("GameapiController-GetRoomList", ex);
            }
            return this.Json(new DataList<GameRoomList>(1, string.Empty, data), JsonRequestBehavior.AllowGet);
        }
        #endregion

        #region 游戏在线人数 /GetPlayerCount
        /// <summary>
        /// 各游戏在线人数
        /// </summary>
        /// <returns></returns>
        public ActionResult GetPlayerCount()
        {
            // Adds the live OnLineCount and the configured SetOnlineCount of every room with
            // StartStatus 1, grouped by game kind. For example, two kind-5 rooms with 10+3 and 4+0
            // give one row with count 17.
            string SQLString = "SELECT SUM(OnLineCount + SetOnlineCount),KINDID FROM GameRoomList where StartStatus = 1 GROUP BY KINDID";
            List<PlayerCount> data = new List<PlayerCount>();
            try
            {
                using (SqlDataReader reader = DBHelper.ExecuteReader(DBHelper.ServerInfoDBConnStr, System.Data.CommandType.Text, SQLString))
                {
                    PlayerCount playerCount = null;
                    while (reader.Read())
                    {
                        playerCount = new PlayerCount();
                        // The summed column has no alias, so values are read by position: column 0
                        // is the sum and column 1 is KINDID.
                        playerCount.Count = Convert.ToInt32(reader[0]);
                        playerCount.KindID = Convert.ToInt32(reader[1]);
                        data.Add(playerCount);
                    }
                }
            }
            catch (Exception ex)
            {
                CoSysLog.WriteErrorLog("GameapiController-GetPlayerCount", ex);
            }
            return this.Json(new DataList<PlayerCount>(1, string.Empty, data), JsonRequestBehavior.AllowGet);
        }
        #endregion

        #region 可邀请的房间列表 /GetInviteRoom
        /// <summary>
        /// 可邀请的房间列表
        /// </summary>
        /// <returns></returns>
        public ActionResult GetInviteRoom()
        {
            // Lists rooms that are invitable, started and of RoomType 2, excluding kinds whose
            // TypeID is 1. Because the TypeID test sits in WHERE, rooms with no GameKindItem row
            // are also dropped despite the LEFT JOIN.
            string SQLString = "SELECT R.SortID,R.KindId,ServerId,StationID,ServerPort,OnLineCount,RoomLessScore,CellScore,Revenue,RoomType,ServerName,[DxServerAddr],[WtServerAddr] FROM dbo.GameRoomList R LEFT JOIN GameKindItem K ON R.KindId = K.KindID WHERE IsInvitable = 1 and StartStatus = 1 and RoomType = 2 AND K.TypeID <> 1";
            GameRoomList room = null;
            List<GameRoomList> data = new List<GameRoomList>();
            try
            {
                using (SqlDataReader reader = DBHelper.ExecuteReader(DBHelper.ServerInfoDBConnStr, System.Data.CommandType.Text, SQLString))
                {
                    while (reader.Read())
                    {
                        // ListIndex, StartStatus and SetOnlineCount are not selected by this query
                        // and stay unset on these models.
                        room = new GameRoomList();
                        room.SortID = Convert.ToInt32(reader["SortID"]);
                        room.KindId = Convert.ToInt32(reader["KindId"]);
                        room.ServerId = Convert.ToInt32(reader["ServerId"]);
                        room.StationID = Convert.ToInt32(reader["StationID"]);
                        room.ServerPort = Convert.ToInt32(reader["ServerPort"]);
                        room.OnLineCount = Convert.ToInt32(reader["OnLineCount"]);
                        room.RoomLessScore = Convert.ToInt64(reader["RoomLessScore"]);
                        room.RoomType = Convert.ToInt32(reader["RoomType"]);
                        room.CellScore = Convert.ToInt64(reader["CellScore"]);
                        room.Revenue = Convert.ToInt32(reader["Revenue"]);
                        room.DxServerAddr = Convert.ToInt64(reader["DxServerAddr"]);
                        room.WtServerAddr = Convert.ToInt64(reader["WtServerAddr"]);
                        room.ServerName = Convert.ToString(reader["ServerName"]);
                        data.Add(room);
                    }
                }
            }
            catch (Exception ex)
            {
                CoSysLog.WriteErrorLog("GameapiController-GetInviteRoom", ex);
            }
            return this.Json(new DataList<GameRoomList>(1, string.Empty, data), JsonRequestBehavior.AllowGet);
        }
        #endregion

        #region 获取公告 /GetMessage
        /// <summary>
        /// 获取客户端公告
        /// </summary>
        /// <returns>公告内容</returns>
        public ActionResult GetMessage()
        {
            int messageByte = 0;
            string msg = string.Empty;
            try
            {

                // If MessageByte is absent, the ToString call throws, the error is logged and the
                // empty msg is returned. A non-numeric value skips the query and also returns an
                // empty string.
                if (int.TryParse(Request["MessageByte"].ToString(), out messageByte))
                {
                    string sql = "select MessageStr  from CXMessageDB..MessageBoxRecoid  where MessageByte=@MessageByte";
                    // Reads MessageStr from MessageBoxRecoid in CXMessageDB through the treasure
                    // connection. Convert.ToString turns a null or DBNull result into an empty
                    // string.
                    msg = Convert.ToString(DBHelper.ExecuteScalar(DBHelper.TreasureDBConnStr, System.Data.CommandType.Text, sql, new SqlParameter("@MessageByte", messageByte)));
                }
            }
            catch (Exception ex)
            {
                CoSysLog.WriteErrorLog("GameapiController-GetMessage", ex);
            }
            // Sent as plain UTF-8 text rather than JSON, so the client receives the announcement
            // body directly.
            return Content(msg, "text/plain", System.Text.Encoding.UTF8);
        }

        #endregion

        #region 绑定手机号【发送短信】 /VerifyPhone
        /// <summary>
        /// 验证手机号及获取验证码
        /// </summary>
        /// <returns></returns>
        public ActionResult VerifyPhone()
        {
            // r holds the number of rows inserted and doubles as the response Status, so 1 means
            // the code was sent and stored and 0 means a failure described by message.
            int userid = 0, r = 0;
            string phonenum;
            string message = string.Empty;

            if (int.TryParse(Request.QueryString["userid"], out userid))
            {
                phonenum = Request.QueryString["phonenum"];

                object boundRow = null;
                //  查询手机号是否已经绑定
                try
                {
                    // Only a null result lets the code go on to send an SMS; an exception here
                    // also leaves boundRow null.
                    boundRow = DBHelper.ExecuteScalar(DBHelper.GameUserDBConnStr, System.Data.CommandType.Text,
                        "SELECT 1 FROM IndividualDatum WHERE MobilePhone = @MobilePhone", new SqlParameter("@MobilePhone", phonenum));
                }
                catch (Exception ex)
                {
                    CoSysLog.WriteErrorLog("GameapiController-VerifyPhone", ex);
                }
                // 发送短信并且记录验证码
                if (boundRow == null)
                {
                    string allChar = "1234567890";
                    string verifycode = String.Empty;
                    System.Security.Cryptography.RNGCryptoServiceProvider rnd = new System.Security.Cryptography.RNGCryptoServiceProvider();
                    byte[] buffer = new byte[4];
                    int len = allChar.Length;
                    // Builds a four-digit code one digit per pass. Four fresh random bytes are
                    // read as a UInt32 and reduced modulo 10 to index allChar. For example,
                    // 1,000,000,007 gives index 7, which is the digit 8.
                    for (int i = 0; i < 4; i++)
                    {
                        rnd.GetBytes(buffer);
                        verifycode += allChar[(int)(BitConverter.ToUInt32(buffer, 0) % (uint)len)];
                    }

                    // The SMS goes out before anything is stored, so the code is saved only after
                    // PostSMSServerZQ reports success.
                    bool issent = new SendSMS("验证码：" + verifycode + "，请勿将此验证码发给任何号码及其他人", phonenum).PostSMSServerZQ();
                    if (issent)
                    {
                        SqlParameter[] parms = { 
                                         new SqlParameter("@Userid", userid),
                                         new SqlParameter("@PhoneNum", phonenum),
                                         new SqlParameter("@VerifyCode", verifycode)
                                     };
                        try
                        {
                            // Each send adds a new YB_VerifyPhone row stamped with the database
                            // server's time. Earlier codes for the same user or phone are not
                            // removed here.
                            r = DBHelper.ExecuteNonQuery(DBHelper.GameUserDBConnStr, System.Data.CommandType.Text, "insert into YB_VerifyPhone (Userid,PhoneNum,VerifyCode,Rtime) values (@Userid,@PhoneNum,@VerifyCode,getdate())", parms);
                        }
                        catch (Exception ex)
                        {
                            CoSysLog.WriteErrorLog("GameapiController-VerifyPhone", ex);
                        }
                        // Zero rows, including when the insert threw, reports a server error; on
                        // success message stays empty.
                        if (r == 0)
                        {
                            message = "服务器错误 请稍后再试";
                        }
                    }
                    else
                    {
                        message = "短信发送失败 请稍后再试";
                    }
                }
                else
                {
                    message = "此手机号已经绑定过。";
                }
            }
            else
            {
                message = "用户ID格式不正确。";
            }



            // No data is returned: r is the status, and message is empty only on success.
            return this.Json(new DataList<string>(r, message, null), JsonRequestBehavior.AllowGet);
        }
        #endregion

        #region 记录设备 /WapRecordMAC
        public ActionResult WapRecordMAC(string machineSerial, string spreader)
        {
            // A missing or empty device serial is rejected before any database work.
            if (string.IsNullOrEmpty(machineSerial))
            {
                return Content("parms fail");
            }
            //新版防刷登陆记录
            SqlParameter[] param = { new SqlParameter("@mac", machineSerial),
                                     new SqlParameter("@mlastlogintime", DateTime.Now)};
            try
            {
                // First updates the last-login time of a known device. A new row is inserted only
                // when no existing row matched.
                if (DBHelper.ExecuteNonQuery(DBHelper.GameUserDBConnStr, System.Data.CommandType.Text, "update RecordMACCount set mlastlogintime=@mlastlogintime where @mac=mac", param) == 0)
                {
                    param = new SqlParameter[] { new SqlParameter("@mac", machineSerial), 
                                             new SqlParameter("@mspreader", spreader)};
                    // The NOT EXISTS guard skips the insert if the same mac was added between the
                    // update and this statement. The new row gets only mac and spreader, with no
                    // login time.
                    DBHelper.ExecuteNonQuery(DBHelper.GameUserDBConnStr, System.Data.CommandType.Text, "insert into RecordMACCount (mac,mspreader) " +
                        "SELECT @mac,@mspreader where not exists (select 1 from RecordMACCount where mac = @mac)", param);


                }
            }
            catch (Exception ex)
            {
                CoSysLog.WriteErrorLog("GameapiController-WapRecordMAC", ex);
            }
            // Returns succeed even when a database call failed and was logged.
            return Content("succeed");
        }
        #endregion

        #region 记录退出遊戲時間 /WapRecordExitTime
        public ActionResult WapRecordExitTime(string machineSerial)
        {
            if (String.IsNullOrEmpty(machineSerial))
            {
                return Content("parms fail");
            }
            //记录退出时间
            SqlParameter[] param = { new SqlParameter("@mac", machineSerial),
                                     new SqlParameter("@mlastendtime", DateTime.Now) 
                                     };
            try
            {
                // Only updates an existing device row; an unknown mac matches nothing and no row
                // is created.
                DBHelper.ExecuteNonQuery(DBHelper.GameUserDBConnStr, System.Data.CommandType.Text, "update RecordMACCount set mlastendtime = @mlastendtime where mac=@mac", param);
            }
            catch (Exception ex)
            {
                CoSysLog.WriteErrorLog("GameapiController-WapRecordExitTime", ex);
            }
            return Content("succeed");
        }
        #endregion

        #region 比赛场排行榜 /GetMatchRank
        public ActionResult GetMatchRank(int? serverid, int? userid)
        {
            List<TempMatch> data = new List<TempMatch>();
            TempMatch myRank = new TempMatch();
            // Both serverid and userid must be supplied; otherwise an empty list is returned.
            if (serverid.HasValue && userid.HasValue)
            {
                // Ranks the players of the newest match task on this server (the highest TMTaskID)
                // by TMScore, highest first. ROW_NUMBER gives distinct ranks even when scores are
                // equal.
                string sqlMatch = "SELECT TMUserID,TMScore,Accounts,ROW_NUMBER() OVER(ORDER BY TM.TMScore DESC) AS RankNum "
                            + "FROM CXTreasureDB..TempMatch AS TM INNER JOIN CXGameUserDB..AccountsInfo AS AI ON AI.UserID=TM.TMUserID "
                            + "WHERE  TMTaskID = (SELECT MAX(TMTaskID) FROM CXTreasureDB..TempMatch WHERE TMServerID=@TMServerID) "
                            + "ORDER BY RankNum ASC";
                try
                {
                    // The query runs on the game user connection but names CXTreasureDB and
                    // CXGameUserDB explicitly, so both databases have to be reachable from that
                    // server.
                    using (SqlDataReader sdrMatch = DBHelper.ExecuteReader(DBHelper.GameUserDBConnStr, System.Data.CommandType.Text, sqlMatch,
                                                            new SqlParameter("@TMServerID", serverid.Value)))
                    {
                        while (sdrMatch.Read())
                        {
                            // Players are identified to the caller by the value from
                            // ProcessManage.RandomId, so userid is compared against this mapped id
                            // rather than the stored one.
                            int randomId = ProcessManage.RandomId(Convert.ToInt32(sdrMatch["TMUserID"]));
                            string account = sdrMatch[0] == System.DBNull.Value ? string.Empty : sdrMatch["Accounts"].ToString().Replace("Android_", "");
                            int l = account.Length;
                            if (randomId == userid.Value)
                            {
                                // The caller's own entry is kept aside so it can be appended after
                                // the list is cut down.
                                myRank = new TempMatch
                                {
                                    TMUserID = randomId,
                                    Account = account.Substring(0, 1) + "***" + account.Substring(l - 1, 1),
                                    TMScore = (long)Convert.ToDecimal(sdrMatch["TMScore"]).ToOutDecimal(),
                                    RankNum = Convert.ToInt32(sdrMatch["RankNum"])
                                };

                            }
                            // Each account name is masked to its first letter, three asterisks and
                            // its last letter. For example, Android_abc becomes abc and then
                            // a***c.
                            data.Add(new TempMatch
                            {
                                TMUserID = randomId,
                                Account = account.Substring(0, 1) + "***" + account.Substring(l - 1, 1),
                                TMScore = (long)Convert.ToDecimal(sdrMatch["TMScore"]).ToOutDecimal(),
                                RankNum = Convert.ToInt32(sdrMatch["RankNum"])
                            });
                        }

                    }
                }
                catch (Exception ex)
                {
                   CoSysLog.WriteErrorLog("GameapiController-GetMatchRank",ex);
                }
                // With more than ten rows, only the top ten are kept and the caller's entry is
                // appended. For example, 25 rows give RemoveRange(10, 15) and an 11-item list,
                // whose last item is a blank TempMatch if the caller was not ranked. With ten or
                // fewer rows, nothing is appended.
                int count = 10;
                if (data.Count > count)
                {
                    data.RemoveRange(count, data.Count - count);
                    data.Add(myRank);
                }
            }
            // Status is 0 here, while the other list actions send 1.
            return this.Json(new DataList<TempMatch>(0, string.Empty, data), JsonRequestBehavior.AllowGet);
        }
        #endregion
    }
}
