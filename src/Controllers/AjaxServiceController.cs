/*
 * Serves the site's AJAX calls. Each action reads request values, queries the game databases
 * through DBHelper and answers with JSON, a hand-built JSON string or plain text; the queries are
 * plain SQL, paged stored-procedure calls or reward procedures. The paged history actions share
 * one flow: parse and clamp the page size and index, build an Admin_ForPage, and let
 * Admin_ForPageHelper.GetPageSqlParmeter turn table, columns, filter and order into parameters for
 * its SPROCNAME procedure. They then map each reader row to a model and call SetPageCount with the
 * same parameters. User-scoped actions take the current user from UserCenterManage.GetUserID and
 * are guarded by CheckUserLogon. Most database failures are caught and written to CoSysLog, and
 * the action still answers with default or partly filled values rather than an error status.
 */
namespace JaldeTra.Controllers
{
    using DBUtility;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Net.Json;
    using System.Security.Cryptography;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Web;
    using System.Web.Caching;
    using System.Web.Mvc;
    using System.Web.UI;
    using JaldeTra.Filters;
    using JaldeTra.Models;
    using JaldeTra.Models.CXTreasureDB;
    using JaldeTra.Models.Partial;

    /// <summary>
    /// Controller with no fields of its own: each action stands alone and keeps state only in the
    /// databases and, for SendSMS, in the ASP.NET cache.
    /// </summary>
    public class AjaxServiceController : BaseController
    {
        [HttpPost]
        public ActionResult CheckLogin()
        {
            // Answers with the text "1" or "0" instead of JSON, so the caller compares a string.
            return Content(UserCenterManage.IsLogin() ? "1" : "0");
        }

        [HttpPost]
        public ActionResult GetMatchRankInfoByTaskid(int taskid)
        {
            // Passes the task id straight to the data layer and serialises whatever it returns;
            // taskid is not checked here.
            return Json(new DAL_MatchRankInfo().GetMatchRankInfo(taskid));
        }

        [HttpPost]
        public ActionResult GetCurrentRankInfoByTaskid(int taskid, int type)
        {
            // Only type 1 selects the temporary match ranking; every other value, including 0 and
            // negatives, falls through to the full ranking.
            if (type == 1)
            {
                return Json(new DAL_TempMatch().GetTempMatchRankInfo(taskid));
            }

            return Json(new DAL_MatchRankInfo().GetMatchRankAllInfo(taskid));
        }

        [HttpPost]
        public ActionResult GetMatchRankInfo()
        {
            // Calls the parameterless data-layer ranking method, unlike GetMatchRankInfoByTaskid,
            // which passes a task id.
            return Json(new DAL_MatchRankInfo().GetMatchRankInfo());
        }

        [HttpPost]
        public ActionResult GetMatchInfoCount()
        {
            // The count is sent as plain text rather than JSON.
            return Content(new DAL_MatchInfo().GetMatchInfoCount().ToString());
        }

        [HttpPost]
        public ActionResult GetMatchInfoByPage(int pageIndex, int pageSize)
        {
            // Unlike the string-based paged actions below, pageIndex and pageSize are not clamped
            // here and reach the data layer as received.
            return Json(new DAL_MatchInfo().GetMatchInfoByPage(pageIndex, pageSize));
        }

        [HttpPost]
        public ActionResult GetRewardRules(int taskid)
        {
            return Json(new DAL_RewardRules().GetRewardRules(taskid));
        }

        /// <summary>
        /// Has no HttpPost attribute, so it also answers GET requests.
        /// </summary>
        public ActionResult GetWsAnnounce()
        {
            try
            {
                var strSql = new StringBuilder();
                // Reads the announcement of type 1; ExecuteScalar yields the first column of the
                // first row.
                strSql.Append("select AnnContent from Announce where AnnType = 1");
                var content = DBHelper.ExecuteScalar(DBHelper.TreasureDBConnStr, CommandType.Text, strSql.ToString());

                // null means no matching row and DBNull a stored NULL. Both answer with an empty
                // body, as does a database error, so the caller cannot tell these cases apart.
                if (content == null || content == DBNull.Value)
                {
                    return Content("");
                }
                return Content(content.ToString());
            }
            catch (Exception ex)
            {
                CoSysLog.WriteErrorLog("AjaxServiceController-GetWsAnnounce", ex);
                return Content("");
            }
        }

        [HttpPost]
        public ActionResult GetPayInfo()
        {
            // Serialises the data-layer result as JSON without changing it.
            return Json(new DAL_BankCardInfo().GetzhuanhuanInfo());
        }

        [HttpPost]
        public ActionResult GetRemittanceType()
        {
            // Serialises the data-layer result as JSON without changing it.
            return Json(new DAL_RemittanceType().GetRemittanceType());
        }

        /// <summary>
        /// Returns one page of news items of types 1 and 4, highest ID first, as the serialised
        /// Admin_ForPage.
        /// </summary>
        [HttpPost]
        public ActionResult GetNewsList(string currPage, string pageSize)
        {
            var list = new List<News>();

            var pageHelper = new Admin_ForPageHelper<News>();

            int pagesize;
            // int.TryParse leaves 0 when the text does not parse, so a missing, empty or
            // non-numeric size ends up as 15. 15 is only a lower bound, so "100" stays 100.
            int.TryParse(pageSize, out pagesize);
            if (pagesize<15)
            {
                pagesize = 15;
            }

            int pageindex;
            // Same rule for the page index: anything unparsable, zero or negative becomes page 1.
            int.TryParse(currPage, out pageindex);
            if (pageindex<1)
            {
                pageindex = 1;
            }
            var forpage = new Admin_ForPage<News>(pagesize, pageindex);

            try
            {
                // The table name carries its database prefix, so the call can run on the
                // GameUserDB connection while reading the treasure database's News table.
                var param = pageHelper.GetPageSqlParmeter("CXTreasureDB.dbo.News", "ID,Title,TypeId,CreateTime", forpage, " TypeID IN (1,4)", " ID DESC");
                using (var dr = DBHelper.ExecuteReader(DBHelper.GameUserDBConnStr, CommandType.StoredProcedure,
                                                        pageHelper.SPROCNAME, param))
                {
                    while (dr.Read())
                    {
                        var news = new News();
                        // Columns are looked up by name, and SqlDataReader falls back to a
                        // case-insensitive match, so "id" finds the ID column.
                        news.Id = Convert.ToInt32(dr["id"]);
                        news.TypeId = Convert.ToInt32(dr["TypeId"]);
                        news.Title = dr["Title"].ToString();
                        // A NULL CreateTime becomes an empty string. Otherwise the value is
                        // reduced to a date without time, in the server culture's short date
                        // format.
                        news.CreateTime = dr["CreateTime"] == DBNull.Value ? "" : Convert.ToDateTime(dr["CreateTime"]).ToShortDateString();
                        list.Add(news);
                    }
                }
                // Runs after the reader has been disposed and receives the same parameter array
                // that was sent to the procedure, together with the rows read.
                pageHelper.SetPageCount(forpage, param, list);
            }
            catch (System.Exception ex)
            {
                CoSysLog.WriteErrorLog("AjaxServiceController-GetTaskStatus", ex);
            }

            // If the query throws, the page object is still returned. It keeps the clamped size
            // and index, but SetPageCount has not run on it.
            return Json(forpage);
        }

        /// <summary>
        /// Lists the current user's recharge orders, newest ApplyDate first. It has no HttpPost
        /// attribute, so GET requests also reach it.
        /// </summary>
        [CheckUserLogon]
        public ActionResult GetPayRecord(string currPage, string pageSize, string sTime, string eTime, string pType, string status)
        {
            var list = new List<PayRecord>();
            var pageHelper = new Admin_ForPageHelper<PayRecord>();

            int pagesize;
            int.TryParse(pageSize, out pagesize);
            // Same parsing as GetNewsList, but with a minimum page size of 20.
            if (pagesize < 20)
            {
                pagesize = 20;
            }

            int pageindex;
            int.TryParse(currPage, out pageindex);
            if (pageindex < 1)
            {
                pageindex = 1;
            }
            var forpage = new Admin_ForPage<PayRecord>(pagesize, pageindex);
            var strWhere = string.Empty;
            int ptype;
            // A pType that parses as an integer restricts the orders to that share ID; any other
            // text leaves this filter out.
            bool bptype = int.TryParse(pType, out ptype);
            if (bptype)
            {
                strWhere = " and O.SHAREID = " + ptype;
            }

            int pstatus;
            // The order status filter is added only when status parses, so "0" is a valid filter
            // while an empty string adds nothing.
            bool bpstatus = int.TryParse(status, out pstatus);
            if (bpstatus)
            {
                strWhere += " and OrderStatus = " + pstatus;
            }


            // The date range is applied only when both texts are present and both parse; if only
            // one parses, no date filter is used at all.
            if (!string.IsNullOrEmpty(sTime) && !string.IsNullOrEmpty(eTime))
            {
                DateTime stime;
                DateTime etime;

                var bstime = DateTime.TryParse(sTime, out stime);
                var betime = DateTime.TryParse(eTime, out etime);
                if (bstime)
                {
                    if (betime)
                    {
                        // The end date moves forward one day so orders from the whole end day are
                        // included. Dates are written in the server culture's short format, and
                        // BETWEEN also takes in a row stamped exactly at midnight of that next
                        // day.
                        strWhere += " and ApplyDate between '" + stime.ToShortDateString() + "' and '" + etime.AddDays(1).ToShortDateString() + "'";
                    }
                }

            }

            try
            {

                // Orders are joined to the share table for ShareName and to the user details table
                // for Compellation. They are restricted to the current user through the joined
                // userid column, with any extra filters appended after it.
                var param = pageHelper.GetPageSqlParmeter("CXTreasureDB.dbo.ONLINEORDER O LEFT JOIN CXTreasureDB.dbo.globalshareinfo GO ON O.SHAREID = GO.SHAREID LEFT JOIN CXGameUserDB..IndividualDatum I ON I.USERID = O.USERID",
                                                            "ORDERID,ShareName,PayAmount,cardgold,ApplyDate,OrderStatus,Compellation,O.ShareID",
                                                            forpage,
                                                             " i.userid = " + UserCenterManage.GetUserID() + strWhere,
                                                            " applydate DESC");
                using (var dr = DBHelper.ExecuteReader(DBHelper.GameUserDBConnStr, CommandType.StoredProcedure,
                                                        pageHelper.SPROCNAME, param))
                {
                    while (dr.Read())
                    {
                        var payrecord = new PayRecord();
                        payrecord.Orderid = dr["ORDERID"].ToString();
                        payrecord.ShareName = dr["ShareName"].ToString();
                        payrecord.PayAmount = dr["PayAmount"].ToString();
                        // Cardgold goes through MyExtend.ToOutDecimalStr, while PayAmount is
                        // passed on as the column's plain string form.
                        payrecord.Cardgold = MyExtend.ToOutDecimalStr(Convert.ToDecimal(dr["Cardgold"]));
                        payrecord.ApplyDate = dr["ApplyDate"].ToString();
                        // The status text depends on both OrderStatus and the order's share ID;
                        // see GetOrderStatusStr.
                        payrecord.OrderStatus = GetOrderStatusStr(Convert.ToInt32(dr["OrderStatus"]),Convert.ToInt32(dr["ShareID"]));
                        payrecord.Compellation = dr["Compellation"].ToString();
                        list.Add(payrecord);
                    }
                }
                pageHelper.SetPageCount(forpage, param, list);
            }
            catch (Exception ex)
            {
                CoSysLog.WriteErrorLog("AjaxServiceController-GetPayRecord", ex);
            }

            return Json(forpage);
        }

        /// <summary>
        /// Turns an order status code into display text. 1 reads as paid and 2 as failed review; 0
        /// and any unknown code read as unpaid, except that status 0 with share ID 19 reads as
        /// under review.
        /// </summary>
        private string GetOrderStatusStr(int status,int sharid)
        {
            switch (status)
            {
                case 0:
                    if (sharid == 19)
                    {
                        return "审核中";
                    }
                    else
                    {
                        return "未付款";
                    }

                case 1:
                    return "已付款";
                case 2:
                    return "未通过审核";
                default:
                    return "未付款";
            }


        }

        /// <summary>
        /// Lists the current user's sale entries from the Trade table, newest SaleDate first. It
        /// uses the same date-range rule as GetPayRecord, applied to SaleDate.
        /// </summary>
        [CheckUserLogon]
        public ActionResult GetTranRecord(string currPage, string pageSize, string sTime, string eTime)
        {
            var strWhere = string.Empty;
            if (!string.IsNullOrEmpty(sTime) && !string.IsNullOrEmpty(eTime))
            {
                DateTime stime;
                DateTime etime;

                var bstime = DateTime.TryParse(sTime, out stime);
                var betime = DateTime.TryParse(eTime, out etime);
                if (bstime)
                {
                    if (betime)
                    {
                        strWhere += " and SaleDate between '" + stime.ToShortDateString() + "' and '" + etime.AddDays(1).ToShortDateString() + "'";
                    }
                }

            }
            var list = new List<TranRecord>();
            var pageHelper = new Admin_ForPageHelper<TranRecord>();
            int pagesize;
            int.TryParse(pageSize, out pagesize);
            if (pagesize < 20)
            {
                pagesize = 20;
            }

            int pageindex;
            int.TryParse(currPage, out pageindex);
            if (pageindex < 1)
            {
                pageindex = 1;
            }
            var forpage = new Admin_ForPage<TranRecord>(pagesize, pageindex);
            try
            {

                // Only the user filter and the optional date range are applied; this action has no
                // type or status filters.
                var param = pageHelper.GetPageSqlParmeter("CXTreasureDB.dbo.Trade",
                                                            "DJM,ScoreSell,GoldSell,ServerCharge,ReGold,SaleDate,[State],RefuseReason",
                                                            forpage,
                                                             " Userid = " + UserCenterManage.GetUserID() + strWhere,
                                                            " SaleDate DESC");
                using (var dr = DBHelper.ExecuteReader(DBHelper.GameUserDBConnStr, CommandType.StoredProcedure,
                                                        pageHelper.SPROCNAME, param))
                {
                    while (dr.Read())
                    {
                        var t = new TranRecord();
                        t.OrderID = dr["DJM"].ToString();
                        // ScoreSell and GoldSell are formatted with ToOutDecimalStr, while
                        // ServerCharge and ReGold are passed on as the columns' plain string form.
                        t.ScoreSell = MyExtend.ToOutDecimalStr(Convert.ToDecimal(dr["ScoreSell"]));
                        t.GoldSell = MyExtend.ToOutDecimalStr(Convert.ToDecimal(dr["GoldSell"]));
                        t.ServerCharge = dr["ServerCharge"].ToString();
                        t.ReGold = dr["ReGold"].ToString();
                        // The state code is compared as text: "0" is selling, "1" refused and "2"
                        // succeeded. Any other value, including the empty string a NULL column
                        // gives, shows the awaiting-payment text.
                        switch (dr["State"].ToString())
                        {
                            case "0":
                                t.State = "正在出售";
                                break;
                            case "1":
                                t.State = "拒绝交易";
                                break;
                            case "2":
                                t.State = "交易成功";
                                break;
                            default:
                                t.State = "等待付款";
                                break;
                        }
                        t.SaleDate = dr["SaleDate"].ToString();
                        // Convert.ToString turns a DBNull reason into an empty string instead of
                        // throwing.
                        t.RefuseReason = Convert.ToString(dr["RefuseReason"]);

                        list.Add(t);
                    }
                }
                pageHelper.SetPageCount(forpage, param, list);
            }
            catch (Exception ex)
            {
                CoSysLog.WriteErrorLog("AjaxServiceController-GetTranRecord", ex);
            }

            return Json(forpage);
        }

        /// <summary>
        /// Pages the current user's game rounds from RecordUserGameInfo, joined to game kind and
        /// room names, newest LeaveTime first, with optional filters for game kind and room.
        /// </summary>
        [CheckUserLogon]
        public ActionResult GetUserGameRecordList(string currPage, string pageSize, string sTime, string eTime, string gameid, string roomid)
        {
            var strWhere = string.Empty;

            int iGameID;
            int iRoomID;

            // A gameid that parses and is not -1 filters by kind; the room filter is built the
            // same way and appended after it.
            bool b = int.TryParse(gameid, out iGameID);
            if (b)
            {
                if (iGameID != -1)
                {
                    strWhere = " and GK.KindID = " + iGameID;
                }
            }

            b = int.TryParse(roomid, out iRoomID);
            if (b)
            {
                if (iRoomID != -1)
                {
                    strWhere += " and GR.ServerID = " + iRoomID;
                }
            }
            var list = new List<JaldeTra.Models.CXTreasureDB.RecordUserGameInfo>();
            JaldeTra.Models.CXTreasureDB.RecordUserGameInfo record;
            var pageHelper = new Admin_ForPageHelper<JaldeTra.Models.CXTreasureDB.RecordUserGameInfo>();
            int pagesize;
            int.TryParse(pageSize, out pagesize);
            if (pagesize < 20)
            {
                pagesize = 20;
            }

            int pageindex;
            int.TryParse(currPage, out pageindex);
            if (pageindex < 1)
            {
                pageindex = 1;
            }
            var forpage = new Admin_ForPage<JaldeTra.Models.CXTreasureDB.RecordUserGameInfo>(pagesize, pageindex);
            DateTime stime;
            DateTime etime;

            var bstime = DateTime.TryParse(sTime, out stime);
            var betime = DateTime.TryParse(eTime, out etime);
            // Both dates must parse; otherwise no query runs and the page comes back with only its
            // clamped size and index.
            if (bstime)
            {
                if (betime)
                {
                    
                    // A gameid of "null" or "-1" clears the filter, even a room filter set above.
                    if (gameid == "null")
                    {
                        strWhere = "";
                    }
                    if (gameid == "-1")
                    {
                        strWhere = "";
                    }
                    // If the requested end lies in the future, it is pulled back to the current
                    // time.
                    DateTime now = DateTime.Now;
                    TimeSpan ts2 = now.Subtract(etime);
                    if (ts2.TotalSeconds < 0 || ts2.TotalDays < -3)
                    {
                        etime = now;
                    }

                    // When the span is negative or longer than three days, the start is reset to
                    // three days before now, not three days before the end. For example, a start
                    // ten days ago with an end of now becomes a start three days ago.
                    ts2 = etime.Subtract(stime);
                    if (ts2.TotalSeconds < 0 || ts2.TotalDays > 3)
                    {
                        stime = now.AddDays(-3);
                    }

                    try
                    {
                        // LeaveTime is stored as a number, so both bounds are converted with
                        // ToLongTime before going into the filter. Each row's value is turned back
                        // into text with ToDateStr below.
                        var param = pageHelper.GetPageSqlParmeter("CXTreasureDB.dbo.RecordUserGameInfo RU LEFT JOIN CXServerInfoDB.dbo.GameKindItem GK ON RU.KindID =GK.KindID LEFT JOIN CXServerInfoDB.dbo.GameRoomList GR ON RU.ServerID= GR.ServerID",
                                                                    "Ru.RecordID,Ru.EnterScore,Ru.GameScore,RU.Revenue,Ru.ServerID,Ru.wTableID,Ru.PlayTimeCount,Ru.LeaveTime,GK.KindName,Ru.EnterTime,GK.KindID,GR.ServerName",
                                                                    forpage,
                                                                     "RU.USERID = " + UserCenterManage.GetUserID() + " AND LeaveTime BETWEEN " +
                                                                     stime.ToLongTime() + " and " + etime.ToLongTime() + strWhere,
                                                                    " LeaveTime DESC"
                                                                    );
                        using (var dr = DBHelper.ExecuteReader(DBHelper.GameUserDBConnStr, CommandType.StoredProcedure,
                                                                pageHelper.SPROCNAME, param))
                        {
                            while (dr.Read())
                            {
                                record = new JaldeTra.Models.CXTreasureDB.RecordUserGameInfo();
                                // The direct (int) casts need non-NULL integer columns. A mismatch
                                // throws, the error is logged, and SetPageCount is not reached.
                                record.RecordID = (int)dr["RecordID"];
                                // Each score is kept twice, as a number and as a display string
                                // from ToOutDecimalStr. EnterScore and Revenue go through
                                // ToInLong, while GameScore stays a decimal.
                                record.EnterScore = MyExtend.ToInLong(Convert.ToDecimal(dr["EnterScore"]));
                                record.EnterScoreStr = MyExtend.ToOutDecimalStr(Convert.ToDecimal(dr["EnterScore"]));
                                record.GameScore = Convert.ToDecimal(dr["GameScore"]);
                                record.GameScoreStr = MyExtend.ToOutDecimalStr(Convert.ToDecimal(dr["GameScore"]));
                                record.Revenue = MyExtend.ToInLong(Convert.ToDecimal(dr["Revenue"]));
                                record.RevenueStr = MyExtend.ToOutDecimalStr(Convert.ToDecimal(dr["Revenue"]));
                                record.ServerID = (int)dr["ServerID"];
                                record.ServerName = dr["ServerName"].ToString();
                                record.WTableID = (int)dr["wTableID"];
                                // A NULL play time counts as 0.
                                record.PlayTimeCount = Convert.ToInt32(dr["PlayTimeCount"] == DBNull.Value ? 0 : dr["PlayTimeCount"]);
                                record.KindName = dr["KindName"].ToString();
                                record.LeaveTime = Convert.ToInt64(dr["LeaveTime"]);
                                record.LeaveTimeDate = Convert.ToInt64(dr["LeaveTime"]).ToDateStr();
                                record.EnterTime = Convert.ToInt64(dr["EnterTime"]);
                                record.KindID = Convert.ToInt32(dr["KindID"]);
                                list.Add(record);
                            }
                        }
                        pageHelper.SetPageCount(forpage, param, list);
                    }
                    catch (Exception ex)
                    {
                        CoSysLog.WriteErrorLog("AjaxServiceController-GetUserGameRecordList", ex);
                    }
                }
            }

            // AllowGet lets the JSON result answer GET requests, which this action accepts because
            // it has no HttpPost attribute.
            return Json(forpage, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Returns totals for the current user's rounds in a time window as a five-item string
        /// list: play time text, turnover, round count, winnings and losses.
        /// </summary>
        [CheckUserLogon]
        public ActionResult GetNunCount()
        {
            var list = new List<string>();

            // Values come from Request.Form rather than from action parameters, so only posted
            // form fields are seen.
            var sTime = Request.Form["stime"];
            var eTime = Request.Form["etime"];
            var gameId = Request.Form["gameid"];
            var roomId = Request.Form["roomid"];

            DateTime startTime, endTime;
            var now = DateTime.Now;
            var b = DateTime.TryParse(sTime, out startTime);
            // Missing or unparsable bounds default to four days ago for the start and one day
            // ahead for the end.
            if (!b) startTime = now.AddDays(-4);
            b = DateTime.TryParse(eTime, out endTime);
            if (!b) endTime = now.AddDays(1);

            int iGameID;
            int iRoomID;

            b = int.TryParse(gameId, out iGameID);
            var strWhere = "";
            if (b)
            {
                // The room filter is only considered inside the game branch, so a room id is
                // ignored unless a valid game id other than -1 is also given.
                if (iGameID != -1)
                {
                    strWhere += " AND RU.KindID = " + iGameID;
                    b = int.TryParse(roomId, out iRoomID);
                    if (b)
                    {
                        if (iRoomID != -1)
                        {
                            strWhere += " AND RU.ServerID = " + iRoomID;
                        }
                    }
                }
            }

            var ts2 = endTime.Subtract(startTime);
            // TimeSpan.Days is the whole-day part, so a span of 3 days and 23 hours is kept. With
            // both defaults the span is 5 days, and the start becomes the end minus three days,
            // that is two days ago.
            if (ts2.Days > 3)
            {
                startTime = endTime.AddDays(-3);
            }
            // Converted the same way as in GetUserGameRecordList, so the bounds compare with the
            // numeric LeaveTime column.
            long stime = MyExtend.ToLongTime(startTime);
            long etime = MyExtend.ToLongTime(endTime);

            int playtime = 0;
            decimal flow = 0;
            long playcount = 0;
            long winScore = 0;
            long loseScore = 0;

            try
            {
                // flow sums absolute scores, WinScore sums positive scores and LostScore negative
                // ones, so losses come back as zero or a negative number. SUM gives NULL when no
                // rows match, and the DBNull checks below turn that into 0.
                var strSql = @"select SUM(PlayTimeCount) AS playtime,sum(abs(GameScore)) as flow,count(1) as playcount,
ISNULL(SUM(CASE WHEN GameScore > 0 then GameScore else 0 end),0) as  WinScore,ISNULL(SUM(CASE WHEN GameScore < 0 then GameScore else 0 end),0) as LostScore
 from CXTreasureDB.dbo.RecordUserGameInfo RU LEFT JOIN CXServerInfoDB.dbo.GameKindItem GK ON RU.KindID =GK.KindID where
RU.userid = " + UserCenterManage.GetUserID() + " and LeaveTime>= " + stime + " and LeaveTime<=" + etime + strWhere;

                using (var dr = DBHelper.ExecuteReader(DBHelper.GameUserDBConnStr, CommandType.Text, strSql))
                {
                    if (dr.Read())
                    {
                        playtime = dr["playtime"] == DBNull.Value ? 0 : Convert.ToInt32(dr["playtime"]);
                        flow = dr["flow"] == DBNull.Value ? 0 : MyExtend.ToOutDecimal(Convert.ToDecimal(dr["flow"]));
                        playcount = dr["playcount"] == DBNull.Value ? 0 : Convert.ToInt64(dr["playcount"]);
                        winScore = dr["WinScore"] == DBNull.Value ? 0 : Convert.ToInt64(dr["WinScore"]);
                        loseScore = dr["LostScore"] == DBNull.Value ? 0 : Convert.ToInt64(dr["LostScore"]);
                    }
                }
            }
            catch (Exception ex)
            {
                CoSysLog.WriteErrorLog("AjaxServiceController-GetNunCount", ex);
            }

            // The list carries no names, so its meaning rests on the order of these five Add
            // calls. After a database error, all five are built from the zero starting values.
            list.Add(ProcessManage.GetPlayerTimeStr(playtime));
            list.Add(flow.ToString());
            list.Add(playcount.ToString());
            list.Add(MyExtend.ToOutDecimalStr(Convert.ToDecimal(winScore)));
            list.Add(MyExtend.ToOutDecimalStr(Convert.ToDecimal(loseScore)));

            return Json(list);
        }

        /// <summary>
        /// Returns eight display strings for the account with the given userid: account name,
        /// score, insure score, revenue, wins, losses, draws and flees, in that order.
        /// </summary>
        [CheckUserLogon]
        public ActionResult GetGameInfoByID(int userid)
        {
            var list = new List<string>();

            try
            {
                // The RIGHT JOIN keeps the account row even when no score row exists. The counts
                // and Revenue are wrapped in ISNULL, but Score and InsureScore are not, so for
                // such an account Convert.ToDecimal throws on DBNull, which is logged and leaves
                // the list partly filled.
                using (SqlDataReader dr = DBHelper.ExecuteReader(DBHelper.GameUserDBConnStr, CommandType.Text, @"SELECT ISNULL(DrawCount,0),InsureScore,ISNULL(LostCount,0),ISNULL(Revenue,0),Score,ISNULL(Wincount,0),ISNULL(Fleecount,0),Accounts FROM CXTreasureDB.dbo.GameScoreInfo(nolock) GSI RIGHT JOIN CXGameUserDB..AccountsInfo AI ON AI.UserID = GSI.UserID WHERE AI.USERID = @USERID", new SqlParameter("@USERID", userid)))
                {
                    if (dr.Read())
                    {
                        // Ordinals refer to the SELECT list: 7 is Accounts, 4 Score, 1
                        // InsureScore, 3 Revenue, 5 Wincount, 2 LostCount, 0 DrawCount and 6
                        // Fleecount.
                        list.Add(dr[7].ToString());
                        list.Add(MyExtend.ToOutDecimalStr(Convert.ToDecimal(dr[4])));
                        list.Add(MyExtend.ToOutDecimalStr(Convert.ToDecimal(dr[1])));
                        list.Add(MyExtend.ToOutDecimalStr(Convert.ToDecimal(dr[3])));
                        list.Add(dr[5].ToString());
                        list.Add(dr[2].ToString());
                        // GetInt32 requires the draw count expression to come back as an int.
                        list.Add(dr.GetInt32(0).ToString());
                        list.Add(dr[6].ToString());
                    }
                }
            }
            catch (System.Exception ex)
            {
                CoSysLog.WriteErrorLog("AjaxServiceController-GetGameInfoByID", ex);
            }

            return Json(list, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// 游戏类型列表
        /// </summary>
        /// <returns></returns>
        [CheckUserLogon]
        public ActionResult UGRList()
        {
            // The partial RecordUserGameInfo model is reused as an id and name pair: RecordID
            // holds KindID and ServerName holds KindName.
            var list = new List<JaldeTra.Models.Partial.RecordUserGameInfo>();

            try
            {
                // Returns every game kind, without filter or order.
                using (SqlDataReader dr = DBHelper.ExecuteReader(DBHelper.GameUserDBConnStr, CommandType.Text, @"SELECT KindID,KindName FROM CXServerInfoDB..GameKindItem"))
                {
                    while (dr.Read())
                    {
                        JaldeTra.Models.Partial.RecordUserGameInfo r = new JaldeTra.Models.Partial.RecordUserGameInfo();
                        r.RecordID = dr.GetInt32(0);
                        r.ServerName = dr.GetString(1);
                        list.Add(r);
                    }
                }
            }
            catch (System.Exception ex)
            {
                CoSysLog.WriteErrorLog("AjaxServiceController-UGRList", ex);
            }

            return Json(list, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Lists the rooms of one game kind. RecordID holds ServerID, and ServerName holds the room
        /// label built by RoomName from the name and CellScore.
        /// </summary>
        [CheckUserLogon]
        public ActionResult UGRList2(int kindId)
        {
            var list = new List<JaldeTra.Models.Partial.RecordUserGameInfo>();

            try
            {
                // Unlike UGRList, this query uses the server-info connection string; kindId is
                // bound as a SQL parameter.
                using (SqlDataReader dr = DBHelper.ExecuteReader(DBHelper.ServerInfoDBConnStr, CommandType.Text, @"SELECT ServerID,ServerName,CellScore FROM CXServerInfoDB..GameRoomList WHERE KindID=@KindID", new SqlParameter("@KindID", kindId)))
                {
                    while (dr.Read())
                    {
                        JaldeTra.Models.Partial.RecordUserGameInfo r = new JaldeTra.Models.Partial.RecordUserGameInfo();
                        r.RecordID = dr.GetInt32(0);
                        r.ServerName = RoomName(dr.GetString(1), Convert.ToInt64(dr["CellScore"]));
                        list.Add(r);
                    }
                }
            }
            catch (System.Exception ex)
            {
                CoSysLog.WriteErrorLog("AjaxServiceController-UGRList2", ex);
            }

            return Json(list, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Builds the room label as the name followed by the cell score in parentheses, with the
        /// score converted through the ToOutDecimal extension.
        /// </summary>
        public static string RoomName(string roomname, long lessScore)
        {
            return string.Format("{0} (底注 {1})", roomname, lessScore.ToOutDecimal());
        }


        /// <summary>
        /// 每日任务
        /// </summary>
        /// <param name="taskid"></param>
        /// <returns></returns>
        [CheckUserLogon]
        [HttpPost]
        public ActionResult GetDayTask(int taskid)
        {
            // Claims a daily task reward through the New_DrawDayTask procedure and answers with a
            // JSON string holding the procedure's return code and a message.
            string strMessage = string.Empty;
            int iStatus = -1;
            // A taskid of zero or less skips the database and answers with status -1 and an empty
            // message.
            if (taskid > 0)
            {
                try
                {
                    SqlParameter[] param ={
											new SqlParameter("@return",SqlDbType.Int),
											new SqlParameter("@USERID",UserCenterManage.GetUserID()),
											new SqlParameter("@UIP",ProcessManage.UIP()),
											new SqlParameter("@TaskID",taskid)
										 };
                    // A procedure's RETURN value can only be read through a parameter marked
                    // ReturnValue, and only after the command has run.
                    param[0].Direction = ParameterDirection.ReturnValue;
                    DBHelper.ExecuteNonQuery(DBHelper.TreasureDBConnStr, CommandType.StoredProcedure, "New_DrawDayTask", param);
                    iStatus = Convert.ToInt32(param[0].Value);
                    // Return codes 0 and 1 both mean success, while 96 to 99 and 103 each carry a
                    // failure reason. Any other code gets the generic server-error text.
                    switch (iStatus)
                    {
                        case 96:
                            strMessage = "给予金币失败！";
                            break;
                        case 103:
                            strMessage = "您还没有进行手机绑定 请在客户端进行手机绑定!";
                            break;
                        case 97:
                            strMessage = "领取奖励失败！";
                            break;
                        case 98:
                            strMessage = "没有达到领取奖励条件！";
                            break;
                        case 99:
                            strMessage = "此活动不存在或已经关闭！";
                            break;
                        case 1:
                            strMessage = "活动奖励领取成功！";
                            break;
                        case 0:
                            strMessage = "活动奖励领取成功！";
                            break;
                        default:
                            strMessage = "服务器错误！";
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // When the call throws, iStatus keeps -1 and the message stays empty.
                    CoSysLog.WriteErrorLog("AjaxServiceController-GetDayTask", ex);
                }
            }
            // The JSON is built by concatenation; the message only ever holds one of the fixed
            // texts above.
            return Content("{\"status\":" + iStatus + ",\"message\":\"" + strMessage + "\"}");
        }

        /// <summary>
        /// Claims the trial play-time reward through YB_GetTrialActivity_lz with the user id and
        /// client IP.
        /// </summary>
        [CheckUserLogon]
        [HttpPost]
        public ActionResult GetTrialActivity()
        {
            var paras = new SqlParameter[]{
											new SqlParameter("@return",SqlDbType.Int),
											new SqlParameter("@USERID",UserCenterManage.GetUserID()),
											new SqlParameter("@UserIP",ProcessManage.UIP())
			};

            paras[0].Direction = ParameterDirection.ReturnValue;
            try
            {

                DBHelper.ExecuteNonQuery(DBHelper.TreasureDBConnStr, CommandType.StoredProcedure, "[YB_GetTrialActivity_lz]", paras);
            }
            catch (Exception ex)
            {
                CoSysLog.WriteErrorLog("AjaxServiceController-GetTrialActivity", ex);
            }
            // The return value is read outside the try, and Convert.ToInt32 gives 0 for a null
            // value. Codes 100 to 103 have texts; any other code, 0 included, leaves the message
            // empty.
            int status = Convert.ToInt32(paras[0].Value);
            string msg = string.Empty;
            switch (status)
            {
                case 101:
                    msg = "您已经领取过奖励 无法重复领取!";
                    break;
                case 103:
                    msg = "您还没有进行手机绑定 请在客户端进行手机绑定!";
                    break;
                case 100:
                    msg = "恭喜您 试玩时长奖励领取成功！";
                    break;
                case 102:
                    msg = "您的游戏时长不足，无法领取奖励！";
                    break;
                default:
                    break;
            }

            return Content("{\"status\":" + status + ",\"message\":\"" + msg + "\"}");
        }

        /// <summary>
        /// Pays a recharge-activity bonus for one TaskUserPay row. It checks today's claim count
        /// against the configured limit, loads the row, logs the score change and then runs three
        /// updates. The response status is the bonus amount on success and 0 otherwise.
        /// </summary>
        [HttpPost]
        [CheckUserLogon]
        public ActionResult GetRechargeAward(string id)
        {
            string msg = string.Empty;
            decimal status = 0;
            int taskUserPayId;
            bool bid = int.TryParse(id, out taskUserPayId);
            // A non-numeric id ends the request before any database call.
            if (!bid)
            {
                msg = "领奖错误!";
                return Content("{\"status\":" + status + ",\"message\":\"" + msg + "\"}");
            }


            //查询每日最大领取次数
            int maxTime = 0;
            // The limit is the first MaxGetRechargeTimes in RechargeSetting; a missing row, a NULL
            // or an error leaves it at 0.
            string sqlMaxTime = "select top 1 MaxGetRechargeTimes from RechargeSetting";
            object scalarObj;
            try
            {
                scalarObj = DBHelper.ExecuteScalar(DBHelper.TreasureDBConnStr, CommandType.Text, sqlMaxTime);
                if (scalarObj == DBNull.Value || scalarObj == null)
                {
                    maxTime = 0;
                }
                else
                {
                    maxTime = Convert.ToInt32(scalarObj);
                }
            }
            catch (Exception ex)
            {
                CoSysLog.WriteErrorLog("AjaxServiceController-GetRechargeAward", ex);
            }




            //查询每日领取次数
            DateTime currTime = DateTime.Now;
            // The day window runs from local midnight to the next midnight on the server clock,
            // written in the short date format.
            DateTime currDate = currTime.Date;
            int time = 0;
            // Claims are counted by the exact Reason text that insertSql below writes, so the two
            // literals must stay identical.
            string str = "select count(1) from SystemAward WHERE userid={0} and Reason='充值活动奖励' and CollectDate>='{1}' and CollectDate<'{2}'";
            str = string.Format(str, UserCenterManage.GetUserID(), currDate.ToShortDateString(), currDate.AddDays(1).ToShortDateString());
            try
            {
                scalarObj = DBHelper.ExecuteScalar(DBHelper.TreasureDBConnStr, CommandType.Text, str);

                if (scalarObj == DBNull.Value || scalarObj == null)
                {
                    time = 0;
                }
                else
                {
                    time = Convert.ToInt32(scalarObj);
                }
            }
            catch (Exception ex)
            {
                CoSysLog.WriteErrorLog("AjaxServiceController-GetRechargeAward", ex);
            }

            // With a limit of 0 every request stops here, since any count is at least 0. With a
            // limit of 3 and three claims already today, the request also stops.
            if (time >= maxTime)
            {
                msg = string.Format("每日最多领取{0}次，您已经达到领取次数，不能再次领取", maxTime);
                return Content("{\"status\":" + status + ",\"message\":\"" + msg + "\"}");
            }




            // Only a row owned by the current user and still in Status 1 qualifies; a claimed row
            // has Status 2 and is not found again.
            str = string.Format("select * from CXTreasureDB..TaskUserPay where ID={0} AND USERID = {1} AND Status=1 ", taskUserPayId, UserCenterManage.GetUserID());
            DataSet ds = null;
            try
            {
                ds = DBHelper.ExecuteDate(DBHelper.TreasureDBConnStr, CommandType.Text, str);
            }
            catch (Exception ex)
            {
                CoSysLog.WriteErrorLog("AjaxServiceController-GetRechargeAward", ex);
            }

            if (ds.Tables[0].Rows.Count <= 0)
            {
                msg = "领奖错误";
                return Content("{\"status\":" + status + ",\"message\":\"" + msg + "\"}");
            }
            // RandomNu is the bonus amount. It is read as text and written into the SQL statements
            // below.
            var UserID = ds.Tables[0].Rows[0]["UserID"].ToString();
            var RandomNu = ds.Tables[0].Rows[0]["RandomNu"].ToString();
            var Accounts = ds.Tables[0].Rows[0]["Accounts"].ToString();

            str = "select [Score],[InsureScore] from CXGameUserDB..AccountsInfo where UserID=" + UserID;
            DataSet BankDs = null;
            try
            {
                BankDs = DBHelper.ExecuteDate(DBHelper.GameUserDBConnStr, CommandType.Text, str);
            }
            catch (Exception ex)
            {
                CoSysLog.WriteErrorLog("AjaxServiceController-GetRechargeAward", ex);
            }
            // Balances are read before the update so the score log can record both the old and the
            // new score.
            long Insure = long.Parse(BankDs.Tables[0].Rows[0]["InsureScore"].ToString());
            long Score = long.Parse(BankDs.Tables[0].Rows[0]["Score"].ToString());

            string upStr = "update CXGameUserDB..AccountsInfo set Score=Score+ " + RandomNu + " where UserID=" + UserID;
            // Writes a score log entry of type 7 ahead of the updates. It records the old score,
            // the old score plus RandomNu as the new score, and an unchanged insure score; its
            // return value is not checked.
            InsertScoreLog(0, 7, Score, ProcessManage.UIP(), Convert.ToInt32(UserID), (Score + int.Parse(RandomNu)), " 充值活动奖金", Insure, Insure);


            string insertSql = "insert into CXTreasureDB..SystemAward (UserID,Reason,Score) values (" + UserID + ",'充值活动奖励'," + RandomNu + ")";
            // The extra "AND Status=1" means only one of two simultaneous claims on the same row
            // can change it; the other updates no rows.
            string updateState = "update CXTreasureDB..TaskUserPay set Status=2 where ID=" + taskUserPayId + " AND Status=1";
            try
            {
                // The three statements run in order, and && stops at the first one that affects no
                // rows. A status change that matches nothing therefore prevents both the score
                // increase and the award row.
                if (DBHelper.ExecuteNonQuery(DBHelper.TreasureDBConnStr, CommandType.Text, updateState) > 0
                    && DBHelper.ExecuteNonQuery(DBHelper.GameUserDBConnStr, CommandType.Text, upStr) > 0
                    && DBHelper.ExecuteNonQuery(DBHelper.TreasureDBConnStr, CommandType.Text, insertSql) > 0)
                {
                    msg = "领取成功！";
                    // On success the status field carries the bonus converted with ToOutDecimal
                    // rather than a fixed code.
                    status = Convert.ToDecimal(RandomNu).ToOutDecimal();
                }
                else
                {
                    msg = "领奖失败";
                }
            }
            catch (Exception ex)
            {
                CoSysLog.WriteErrorLog("AjaxServiceController-GetRechargeAward", ex);
            }


            return Content("{\"status\":" + status + ",\"message\":\"" + msg + "\"}");
        }

        /// <summary>
        /// Calls the InsertScoreLog procedure with the before and after score and insure score, and
        /// returns its RETURN value. Errors are logged under the GetRechargeAward tag, its only
        /// caller in this class.
        /// </summary>
        private int InsertScoreLog(int OperateAdminID, int TypeID, long ReScore, string CreateIP, int ReUserID, long Score, string Reason, long ReInsureScore, long InsureScore)
        {
            int iReturn = 0;
            var storedprocedurename = "CXTreasureDB..InsertScoreLog";
            var paras =
                new[]
                    {
                        new SqlParameter("OperateAdminID", OperateAdminID),
                        new SqlParameter("TypeID", TypeID),
                        new SqlParameter("ReScore", ReScore),
                        new SqlParameter("CreateIP", CreateIP),
                        new SqlParameter("ReUserID", ReUserID),
                        new SqlParameter("Score", Score),
                        new SqlParameter("Reason", Reason),
                        new SqlParameter("ReInsureScore", ReInsureScore),
                        new SqlParameter("InsureScore", InsureScore),
                        new SqlParameter("return", iReturn)
                    };
            // The last array slot is the return-value parameter, so it is marked and read back by
            // index Length - 1.
            paras[paras.Length - 1].Direction = ParameterDirection.ReturnValue;
            try
            {
                DBHelper.ExecuteNonQuery(DBHelper.TreasureDBConnStr, CommandType.StoredProcedure, storedprocedurename,
                                         paras);
            }
            catch (Exception ex)
            {
                CoSysLog.WriteErrorLog("AjaxServiceController-GetRechargeAward", ex);
            }
            return Convert.ToInt32(paras[paras.Length - 1].Value);
        }



        /// <summary>
        /// 牌型获奖领取
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [CheckUserLogon]
        public ActionResult GetPaiXing(int taskid)
        {
            // Runs NET_insertgameusertask for the task and the current user and answers with
            // ExecuteNonQuery's result as text. That is the number of affected rows, -1 when the
            // procedure suppresses row counts, or an empty string after an error.
            var p1 = new SqlParameter("@TaskID", taskid);
            var p2 = new SqlParameter("@userid", UserCenterManage.GetUserID());
            string rtn = "";
            string spname = "NET_insertgameusertask";
            try
            {
                rtn = DBHelper.ExecuteNonQuery(DBHelper.TreasureDBConnStr, CommandType.StoredProcedure, spname, p1, p2).ToString();
            }
            catch (Exception ex)
            {
                CoSysLog.WriteErrorLog("AjaxServiceController-GetPaiXing", ex);
            }
            return Content(rtn);
        }

        /// <summary>
        /// 牌型奖励领取
        /// </summary>
        /// <param name="taskid"></param>
        /// <returns></returns>
        [HttpPost]
        [CheckUserLogon]
        public int GetPaiXingAward(int taskid)
        {
            // Returns an int, which ASP.NET MVC wraps into a plain-text content result, so the
            // client receives just the number.
            int iStatus = 0;
            // A taskid of zero or less returns 0 without calling XL_CardTypeAward.
            if (taskid > 0)
            {
                SqlParameter[] param ={
											new SqlParameter("@return",SqlDbType.Int),
											new SqlParameter("@Userid",UserCenterManage.GetUserID()),
											new SqlParameter("@UIP",ProcessManage.UIP()),
											new SqlParameter("@TaskID",taskid)
										 };
                param[0].Direction = ParameterDirection.ReturnValue;
                try
                {
                    var rn = Convert.ToDecimal(DBHelper.ExecuteScalar(DBHelper.TreasureDBConnStr, CommandType.StoredProcedure, "XL_CardTypeAward", param));
                }
                catch (Exception ex)
                {
                    CoSysLog.WriteErrorLog("AjaxServiceController-GetPaiXingAward", ex);
                }
                // The answer is the procedure's RETURN value, read from the ReturnValue parameter
                // after execution.
                iStatus = Convert.ToInt32(param[0].Value);
            }
            return iStatus;
        }

        /// <summary>
        /// Claims the binding reward through YB_PROBindingActive on the GameUserDB connection and
        /// answers with a JSON object whose d field holds a message.
        /// </summary>
        [HttpPost]
        [CheckUserLogon]
        public ActionResult GetBindingAward()
        {
            int State = 0;
            var sqlpara = new[]{
                new SqlParameter("@return",SqlDbType.Int),
                new SqlParameter("@userid",UserCenterManage.GetUserID()),
                new SqlParameter("@cip",ProcessManage.UIP())
                };
            sqlpara[0].Direction = ParameterDirection.ReturnValue;
            try
            {
                DBHelper.ExecuteNonQuery(DBHelper.GameUserDBConnStr, CommandType.StoredProcedure, "YB_PROBindingActive", sqlpara);
            }
            catch (Exception ex)
            {
                CoSysLog.WriteErrorLog("AjaxServiceController-GetBindingAward", ex);
            }
            State = Convert.ToInt32(sqlpara[0].Value);
            string strtip = "";
            // Return code 0 means success, -1 a failed claim to retry later, -2 an unfinished
            // binding and -3 a reward already claimed; any other code gives the unexpected-error
            // text.
            switch (State)
            {
                case -2:
                    strtip = "您还没有绑定完成。";
                    break;
                case 0:
                    strtip = "绑定奖励领取成功。";
                    break;
                case -1:
                    strtip = "奖励领取失败 请稍后再试。";
                    break;
                case -3:
                    strtip = "已经领取过奖励。";
                    break;
                default:
                    strtip = "意外错误。";
                    break;
            }
            return Content("{\"d\":\"" + strtip + "\"}");
        }

        /// <summary>
        /// 前台验证用户名
        /// </summary>
        /// <returns></returns>
        public ActionResult CheckAccount(string accout)
        {
            // Checks whether an account name exists. The parameter is spelt accout, so the request
            // field must use that name; with no HttpPost or CheckUserLogon attribute, anonymous
            // GET requests reach it.
            object scalarObj = null;
            try
            {
                // select 1 returns 1 for a match; no row gives null, which ?? replaces with "0",
                // so the body is {"s":1} or {"s":0}.
                scalarObj = DBHelper.ExecuteScalar(DBHelper.GameUserDBConnStr, CommandType.Text, "select 1 from AccountsInfo where Accounts = @Accounts", new SqlParameter("@Accounts", accout)) ?? "0";
            }
            catch (Exception ex)
            {
                CoSysLog.WriteErrorLog("AjaxServiceController-CheckAccount", ex);
            }
            //判断用户名是否存在
            return Content("{\"s\":" + scalarObj + "}");
        }

        /// <summary>
        /// 发送短信
        /// </summary>
        /// <returns></returns>
        public ActionResult SendSMS(string tel)
        {
            // Sends a four-digit SMS code to the logged-in user's stored phone and answers with
            // {"e":n}. n is 0 when not logged in, 1 when sent, 2 during the cooldown or after a
            // failed send, 3 when no phone is stored and 4 when tel does not match it.
            string res;
            if (UserCenterManage.IsLogin())
            {
                string sql = "select MobilePhone from IndividualDatum where UserID = " + UserCenterManage.GetUserID();
                string Phone = "";
                try
                {
                    // Convert.ToString turns both null and DBNull into an empty string, so a
                    // missing row and a NULL phone both lead to e 3.
                    Phone = Convert.ToString(DBHelper.ExecuteScalar(DBHelper.GameUserDBConnStr, CommandType.Text, sql));
                }
                catch (Exception ex)
                {
                    CoSysLog.WriteErrorLog("AjaxServiceController-SendSMS", ex);
                }
                // tel must equal the stored number exactly before any cache check or sending takes
                // place.
                if (string.IsNullOrEmpty(Phone))
                {
                    res = "{\"e\":3}";
                }
                else if (!Phone.Equals(tel))
                {
                    res = "{\"e\":4}";
                }
                else
                {
                    Cache cache = base.HttpContext.Cache;
                    // The "dt" key works as a resend lock: while it exists, for three minutes
                    // after a successful send, no new code is produced.
                    if (cache[UserCenterManage.GetUserID().ToString() + "dt"] != null)
                    {
                        res = "{\"e\":2}";
                    }
                    else
                    {
                        //随机产生验证码
                        string chars = "1234567890";
                        string vc = string.Empty;
                        int clen = chars.Length;
                        using (var rd = new RNGCryptoServiceProvider())
                        {
                            var buffer = new byte[4];
                            for (int i = 0; i < 4; i++)
                            {
                                rd.GetBytes(buffer);
                                // Each digit comes from a fresh 4-byte random number taken modulo
                                // 10 as an index into chars. For example, 123456789 % 10 = 9 picks
                                // '0', and a remainder of 0 picks '1'.
                                vc += chars[(int)(BitConverter.ToUInt32(buffer, 0) % (uint)clen)];
                            }
                        }
                        //短短发送
                        bool b = new SendSMS("验证码：" + vc + "，请勿将此验证码发给任何号码及其他人", tel).PostSMSServerZQ();

                        if (b)
                        {
                            // The code is cached under the bare user id for 20 minutes, replacing
                            // any earlier code, and the lock key expires after 3 minutes. Both use
                            // absolute expiry and are set only after a successful send, so a
                            // failed send leaves no lock.
                            cache.Insert(UserCenterManage.GetUserID().ToString(), vc, null, DateTime.Now.AddMinutes(20), System.Web.Caching.Cache.NoSlidingExpiration);//添加缓存并设置缓存时间  
                            cache.Insert(UserCenterManage.GetUserID().ToString() + "dt", DateTime.Now, null, DateTime.Now.AddMinutes(3), System.Web.Caching.Cache.NoSlidingExpiration);//添加缓存并设置缓存时间  
                            res = "{\"e\":1}";
                        }
                        else
                        {
                            res = "{\"e\":2}";
                        }
                    }
                }
            }
            else
            {
                res = "{\"e\":0}";
            }

            return Content(res);
        }

        /// <summary>
        /// 个人中心保存会员手机
        /// </summary>
        /// <returns></returns>
        [CheckUserLogon]
        [HttpPost]
        public ActionResult SaveUserPhone()
        {
            // Binds a mobile number to the current user only when none is stored yet; a number
            // already present cannot be changed through this action.
            var PHONE = Request.Form["phone"];
            // UserCenterController.userMobileRegex decides validity; the failure text only
            // describes the expected format.
            if (!Regex.IsMatch(PHONE, UserCenterController.userMobileRegex, RegexOptions.Compiled | RegexOptions.IgnoreCase))
            {
                return Json(new { e = 0, m = "手机号格式不正确，应为11位数字" });
            }
            var storedPhone = "";

            try
            {
                using (var dr = DBHelper.ExecuteReader(DBHelper.GameUserDBConnStr, CommandType.Text, @"select MobilePhone from IndividualDatum where UserID=@USERID", new SqlParameter[] { new SqlParameter("@USERID", UserCenterManage.GetUserID()) }))
                {
                    if (dr.Read())
                    {
                        storedPhone = Convert.ToString(dr["MobilePhone"]);
                    }
                }
            }
            catch (Exception ex)
            {
                CoSysLog.WriteErrorLog("AjaxServiceController-SaveUserPhone", ex);
            }
            // If the read fails, storedPhone stays empty and the update is still attempted.
            if (string.IsNullOrEmpty(storedPhone))
            {
                string sql = "update IndividualDatum set MobilePhone = @MobilePhone where  UserID=@USERID";
                SqlParameter[] sqlpara = new[] { 
				new SqlParameter("@MobilePhone", PHONE), 
				new SqlParameter("@USERID", UserCenterManage.GetUserID()), 
				};
                int i = 0;
                try
                {
                    i = DBHelper.ExecuteNonQuery(DBHelper.GameUserDBConnStr, CommandType.Text, sql, sqlpara);
                }
                catch (Exception ex)
                {
                    CoSysLog.WriteErrorLog("AjaxServiceController-SaveUserPhone", ex);
                }
                // Success needs exactly one updated row; zero rows, as when the user has no
                // IndividualDatum row, is reported as a failure.
                if (i == 1)
                {
                    return Json(new { e = 1, m = "手机号绑定成功" });
                }
                else
                {
                    return Json(new { e = 0, m = "绑定失败，请稍后再试" });
                }
            }
            else
            {
                return Json(new { e = 0, m = "手机号已绑定，请联系客服进行修改" });
            }
        }

        /// <summary>
        /// 个人中心保存会员银行信息
        /// </summary>
        /// <returns></returns>
        [CheckUserLogon]
        [HttpPost]
        public ActionResult SaveUserBankInfo(string name_bankName, string name_bankNum, string name_bankOpenAddress, string hide_bankaccount, string qq, string mobile)
        {
            // Stores bank details, QQ and mobile through YB_UpdateBankInfo_LZ, which decides
            // whether an existing binding may be replaced. Only BankAccount is read back from this
            // object; the other values reach the parameters straight from the arguments.
            var bankinfo = new BankInfo();
            bankinfo.BankAccount = hide_bankaccount;
            bankinfo.BankAddress = name_bankOpenAddress;
            bankinfo.BankName = name_bankName;
            bankinfo.BankNum = name_bankNum;

            var sqlpara = new[]{
                new SqlParameter("@return",SqlDbType.Int),
                new SqlParameter("@BankAccount", bankinfo.BankAccount),
                new SqlParameter("@BankName", name_bankName),
                new SqlParameter("@BankNum",name_bankNum),
                new SqlParameter("@BankAddress",name_bankOpenAddress),
                new SqlParameter("@QQ",qq),
                new SqlParameter("@MobilePhone",mobile),
                new SqlParameter("@Userid", UserCenterManage.GetUserID())
                };
            sqlpara[0].Direction = ParameterDirection.ReturnValue;
            try
            {
                DBHelper.ExecuteNonQuery(DBHelper.GameUserDBConnStr, CommandType.StoredProcedure, "YB_UpdateBankInfo_LZ", sqlpara);
            }
            catch (Exception)
            {
                // An exception is answered with the failure text, without a CoSysLog entry.
                return Json(new { e = 0, m = "绑定失败，请稍后再试" });
            }
            // Return value 1 means success; every other value is reported as an existing binding.
            if (Convert.ToInt32(sqlpara[0].Value) == 1)
            {
                return Json(new { e = 1, m = "银行卡绑定成功。" });
            }
            else
            {
                return Json(new { e = 0, m = "已绑定银行卡，如需修改请联系客服" });
            }
        }

        /// <summary>
        /// Binds an email address under the same rules as SaveUserPhone. The address must match
        /// UserCenterController.userEmailRegex, it is written only when none is stored, and the
        /// binding succeeds only when exactly one row changes.
        /// </summary>
        [CheckUserLogon]
        [HttpPost]
        public ActionResult SaveUserEmail()
        {
            var email = Request.Form["email"];
            if (!Regex.IsMatch(email, UserCenterController.userEmailRegex, RegexOptions.Compiled | RegexOptions.IgnoreCase))
            {
                return Json(new { e = 0, m = "邮箱格式不正确" });
            }
            var storedEmail = "";

            try
            {
                using (var dr = DBHelper.ExecuteReader(DBHelper.GameUserDBConnStr, CommandType.Text, @"select Email from IndividualDatum where UserID=@USERID", new SqlParameter[] { new SqlParameter("@USERID", UserCenterManage.GetUserID()) }))
                {
                    if (dr.Read())
                    {
                        storedEmail = Convert.ToString(dr["Email"]);
                    }
                }
            }
            catch (Exception ex)
            {
                CoSysLog.WriteErrorLog("AjaxServiceController-SaveUserEmail", ex);
            }
            if (string.IsNullOrEmpty(storedEmail))
            {
                string sql = "update IndividualDatum set EMail = @EMail where  UserID=@USERID";
                SqlParameter[] sqlpara = new[] { 
				new SqlParameter("@EMail", email), 
				new SqlParameter("@USERID", UserCenterManage.GetUserID()), 
				};
                int i = 0;
                try
                {
                    i = DBHelper.ExecuteNonQuery(DBHelper.GameUserDBConnStr, CommandType.Text, sql, sqlpara);
                }
                catch (Exception ex)
                {
                    CoSysLog.WriteErrorLog("AjaxServiceController-SaveUserEmail", ex);
                }
                if (i == 1)
                {
                    return Json(new { e = 1, m = "邮箱绑定成功" });
                }
                else
                {
                    return Json(new { e = 0, m = "绑定失败，请稍后再试" });
                }
            }
            else
            {
                return Json(new { e = 0, m = "邮箱已绑定，请联系客服进行修改" });
            }
        }
    }
}
