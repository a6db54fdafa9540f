/*
 * Serves the activity pages of an MVC site. Each action reads activity, task or reward settings
 * from SQL Server through DBUtility.DBHelper, then renders a view or returns raw content. Actions
 * that depend on the current user check UserCenterManage.IsLogin and build HTML fragments as
 * strings in a StringBuilder. They pass these to the view through ViewData, and show a login
 * prompt block when no user is logged in. GetTaskStatus picks the button state for each task in
 * PaiXing and PaiXingData, and ToOutDecimalStr formats amounts against ProcessManage.JBBILI. Most
 * database calls sit in try blocks that log through CoSysLog.WriteErrorLog and carry on, so a page
 * still renders with whatever was gathered before a failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

using JaldeTra.Models;
using JaldeTra.Models.CXTreasureDB;
using System.Data;
using System.Data.SqlClient;
using System.Text;

namespace JaldeTra.Controllers
{
    /// <summary>
    /// Has no fields, so every action builds its data from scratch on each request.
    /// </summary>
    public class ActivityCenterController : BaseController
    {
        // GET: /ActivityCenter/

        public ActionResult Index()
        {
            // Starts empty, so if the query fails the view gets whatever rows were read before the
            // exception, possibly none.
            List<ActivityShowSetting> _list = new List<ActivityShowSetting>();
            try
            {
                string sql = "select * from ActivityShowSetting";
                // The reader is disposed by the using block even when a conversion below throws
                // part way through.
                using (SqlDataReader dr = DBUtility.DBHelper.ExecuteReader(DBUtility.DBHelper.TreasureDBConnStr, CommandType.Text, sql))
                {
                    while (dr.Read())
                    {
                        ActivityShowSetting ass = new ActivityShowSetting();
                        // ID is converted without a DBNull check. A NULL here throws, ends the
                        // loop, and leaves the list with the rows read so far.
                        ass.Id = Convert.ToInt32(dr["ID"]);
                        // A NULL IsShow becomes 0. The text columns below use ToString, which
                        // turns DBNull into an empty string rather than null.
                        ass.IsShow = dr["IsShow"] == DBNull.Value ? 0 : Convert.ToInt32(dr["IsShow"]);
                        ass.ActiveCode = dr["ActiveCode"].ToString();
                        ass.ActiveContent = dr["ActiveContent"].ToString();
                        ass.ActiveObject = dr["ActiveObject"].ToString();
                        ass.ActiveTime = dr["ActiveTime"].ToString();
                        ass.Memo = dr["Memo"].ToString();
                        _list.Add(ass);
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is logged and swallowed, so the view is still rendered with the
                // partial list.
                CoSysLog.WriteErrorLog("ActivityCenterController-Index", ex);
            }
            return View(_list);
        }

        /// <summary>
        /// 显示图片信息
        /// </summary>
        /// <param name="c"></param>
        /// <param name="t"></param>
        /// <returns></returns>
        public ActionResult Img(string c, int t)
        {
            // Stays null when no row has ActiveCode equal to c, which leads to the empty response
            // at the end.
            ActivityShowSetting ass = null;
            try
            {
                // Only the two image columns are read. The code value goes in as a parameter
                // rather than being joined into the SQL text.
                string sql = "select File1,File2 from ActivityShowSetting where ActiveCode=@Code";
                using (SqlDataReader dr = DBUtility.DBHelper.ExecuteReader(DBUtility.DBHelper.TreasureDBConnStr, CommandType.Text, sql, new SqlParameter("@Code", c)))
                {
                    // Only the first matching row is used if several rows share the same
                    // ActiveCode.
                    if (dr.Read())
                    {
                        ass = new ActivityShowSetting();
                        // A NULL column becomes a null array; any other value is cast straight to
                        // byte[].
                        ass.File1 = dr["File1"] == DBNull.Value ? null : (byte[])dr.GetValue(dr.GetOrdinal("File1"));
                        ass.File2 = dr["File2"] == DBNull.Value ? null : (byte[])dr.GetValue(dr.GetOrdinal("File2"));
                    }
                }

                if (ass != null)
                {
                    // t picks the image: 1 returns File1 and 2 returns File2. Any other t, or a
                    // NULL in the chosen column, falls through to the empty content.
                    if (t == 1 && ass.File1 != null)
                    {
                        // Sends the stored bytes as a file result with the content type written
                        // here.
                        return File(ass.File1, "Image/png");
                    }
                    else if (t == 2 && ass.File2 != null)
                    {
                        return File(ass.File2, "Image/png");
                    }
                }
            }
            catch (Exception ex)
            {
                CoSysLog.WriteErrorLog("ActivityCenterController-Img", ex);
            }

            // Reached on no matching row, an unknown t, a NULL image or a caught error. The
            // response body is empty.
            return Content("");
        }

        /// <summary>
        /// 奖励展示
        /// </summary>
        /// <returns></returns>
        public ActionResult ShowAwards()
        {
            // Renders the default view with no model and no ViewData.
            return View();
        }

        /// <summary>
        /// Returns -1 when the stored procedure NET_countspaixing reports a count of 0. Otherwise
        /// it returns the user's Status from GameUserTask, or -2 if that row is missing. It returns
        /// 0 on any exception, which callers cannot tell apart from a real Status of 0.
        /// </summary>
        private int GetTaskStatus(int taskId, int userId)
        {
            string sql = "NET_countspaixing";
            try
            {
                SqlParameter[] prame = new SqlParameter[] { new SqlParameter("@UserID", userId), new SqlParameter("@TaskID", taskId) };
                // Convert.ToInt32 of a null scalar gives 0, so a procedure that returns no value
                // is treated like a count of 0 and yields -1. A DBNull scalar throws and ends in
                // the catch.
                int count = Convert.ToInt32(DBUtility.DBHelper.ExecuteScalar(DBUtility.DBHelper.TreasureDBConnStr, CommandType.StoredProcedure, sql, prame));
                if (count == 0)
                {
                    return -1;
                }
                else
                {
                    // A second round trip, made only when the count is non-zero, to read the
                    // stored status for this user and task.
                    string sql2 = "select Status from GameUserTask where userid=@UserID and taskid=@TaskID ";
                    using (SqlDataReader dr = DBUtility.DBHelper.ExecuteReader(DBUtility.DBHelper.TreasureDBConnStr, CommandType.Text, sql2, new SqlParameter("@UserID", userId), new SqlParameter("@TaskID", taskId)))
                    {
                        if (dr.Read())
                        {
                            // The raw Status value is passed on; the callers treat 1 as claimable
                            // and 2 as already claimed.
                            return Convert.ToInt32(dr["Status"]);
                        }
                        else
                        {
                            return -2;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CoSysLog.WriteErrorLog("ActivityCenterController-GetTaskStatus", ex);
                // Errors map to 0, so on failure the caller shows the disabled button rather than
                // dropping the row.
                return 0;
            }
        }

        /// <summary>
        /// 任务奖励
        /// </summary>
        /// <returns></returns>
        public ActionResult PaiXing()
        {
            // Collects one HTML block per task. The result is stored under TaskData for the view.
            StringBuilder _sb = new StringBuilder();
            String Accounts = string.Empty;
            // When no user is logged in, only the login prompt block is built and no task query
            // runs.
            if (UserCenterManage.IsLogin())
            {
                UserCenter ucmodel = UserCenterManage.GetUserCenter();
                Accounts = ucmodel.Accounts;
                // Slots: {0} task name, {1} formatted award, {2} DESCRIBE passed into RuleMessage,
                // {3} Counts, {4} progress text and {5} the button HTML.
                string str = @"<div class=""full3""><table width=""800"" border=""0""><tr><td width=""29""><img src=""/images/full.png"" width=""31"" height=""31"" /></td><td width=""646"">活动名称：{0}&nbsp;&nbsp;奖励 {1} 金币，<a href='###' onclick=""RuleMessage('{2}')"" >查看规则</a>&nbsp;&nbsp;可领取 {3} 次</td><td width=""211"" rowspan=""2"">{5}</td></tr><tr><td>&nbsp;</td><td> <span style=""color:#ffa53b; font-style: italic;"">任务进度：{4}</span></td></tr></table></div>";
                try
                {
                    // Selects effective tasks with TaskType 2 whose room has StartStatus 1. The
                    // inner join drops tasks with no matching room. The left join on GameUserTask
                    // for this user supplies Progress, and ISNULL turns a missing row into 0.
                    // Newest TaskID comes first.
                    string sqlTaskInfo = @"SELECT T.TaskID,ServerName,Taskname,AwardValue,T.Counts,Complete,DESCRIBE,ISNULL(Progress,0) as Progress 
                                FROM CXTreasureDB..TaskInfo T 
                                LEFT JOIN CXServerInfoDB.dbo.GameKindItem G 
                                ON G.KindID = T.KindID 
                                INNER JOIN CXServerInfoDB.dbo.GameRoomList R 
                                ON R.ServerId = T.ServerID 
                                LEFT JOIN CXTreasureDB.dbo.GameUserTask GT 
                                ON GT.TaskID = T.TaskID  AND GT.UserID = @USERID
                                WHERE TaskType = 2 AND Effective = 1 AND R.StartStatus = 1 
                                ORDER BY T.TaskID DESC";
                    using (SqlDataReader dr = DBUtility.DBHelper.ExecuteReader(DBUtility.DBHelper.TreasureDBConnStr, CommandType.Text, sqlTaskInfo, new SqlParameter("@USERID", ucmodel.Userid)))
                    {
                        while (dr.Read())
                        {
                            // Read once and reused in the onclick handlers, so each button calls
                            // its script function with this row's id.
                            int taskId = Convert.ToInt32(dr["TaskID"]);
                            // Opens the outer block for this task with the server name as its
                            // header. The Append after the table closes it.
                            _sb.AppendFormat("<div class=\"full5\"><div class=\"full4\"><span style=\" font-size:16px; font-weight:bold;\">{0}</span></div>", Convert.ToString(dr["ServerName"]));
                            // {0} takes the onclick script and {1} the image file name under
                            // /images.
                            string temp = @"<a href=""###"" onclick=""{0}"" ><img src=""/images/{1}.png"" width=""198"" height=""53"" /></a>";

                            // Runs a stored procedure call, and possibly a query, for every row
                            // while the outer reader is still open.
                            int taskStatus = GetTaskStatus(Convert.ToInt32(dr["TaskID"]), ucmodel.Userid);
                            string draw = string.Empty;
                            // -1 offers GetTask to create the task, 0 shows the disabled task
                            // image, 1 offers GetAward, and 2 shows the disabled award image.
                            switch (taskStatus)
                            {
                                //给用户创建任务
                                case -1: draw = string.Format(temp, "GetTask(" + taskId + ")", "renwu"); break;
                                //不能领取
                                case 0: draw = string.Format(temp, "", "renwu1"); break;
                                //可以领取
                                case 1: draw = string.Format(temp, "GetAward(" + taskId + ")", "jiangli"); break;
                                //已经领取
                                case 2: draw = string.Format(temp, "", "jiangli1"); break;
                                // Any other status, including the -2 for a missing user task row,
                                // leaves draw empty, so slot {5} renders nothing.
                                default: break;
                            }
                            // Progress is never DBNull thanks to the ISNULL in the query. For
                            // example, Progress 3 and Complete 10 render as 3/10.
                            _sb.AppendFormat(str, Convert.ToString(dr["TaskName"]), MyExtend.ToOutDecimalStr(Convert.ToDecimal(dr["AwardValue"])), Convert.ToString(dr["DESCRIBE"]), Convert.ToString(dr["Counts"]), Convert.ToString(dr["Progress"]) + "/" + Convert.ToString(dr["Complete"]), draw);
                            _sb.Append("</div>");
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Rows appended before the failure stay in the output.
                    CoSysLog.WriteErrorLog("ActivityCenterController-PaiXing", ex);
                }
            }
            else
            {
                _sb.AppendFormat("<div class=\"full5\"><div class=\"full2\"><span style=\" font-size:16px; font-weight:bold;\">请<a href=\"{0}\" style=\" color:#ffffff;\">登陆</a>后再来领取...</span></div><div class=\"full4\"></div></div>", "/UserCenter/Login");
            }

            // Takes whatever GetActivityInfo returns for the key CardType.
            ViewData["ActiveInfo"] = GetActivityInfo("CardType");
            ViewData["Accounts"] = Accounts;
            ViewData["TaskData"] = _sb.ToString();

            return View();
        }

        /// <summary>
        /// Only answers POST. It runs the same query and status mapping as PaiXing but returns the
        /// fragment itself as the response body instead of a view.
        /// </summary>
        [HttpPost]
        public ActionResult PaiXingData()
        {
            StringBuilder _sb = new StringBuilder();
            String Accounts = string.Empty;
            if (UserCenterManage.IsLogin())
            {
                UserCenter ucmodel = UserCenterManage.GetUserCenter();
                Accounts = ucmodel.Accounts;
                // Same slots as in PaiXing; only the table width differs.
                string str = @"<div class=""full3""><table width=""700"" border=""0""><tr><td width=""29""><img src=""/images/full.png"" width=""31"" height=""31"" /></td><td width=""646"">活动名称：{0}&nbsp;&nbsp;奖励 {1} 金币，<a href='###' onclick=""RuleMessage('{2}')"" >查看规则</a>&nbsp;&nbsp;可领取 {3} 次</td><td width=""211"" rowspan=""2"">{5}</td></tr><tr><td>&nbsp;</td><td> <span style=""color:#ffa53b; font-style: italic;"">任务进度：{4}</span></td></tr></table></div>";
                try
                {
                    string sqlTaskInfo = @"SELECT T.TaskID,ServerName,Taskname,AwardValue,T.Counts,Complete,DESCRIBE,ISNULL(Progress,0) as Progress 
                                FROM CXTreasureDB..TaskInfo T 
                                LEFT JOIN CXServerInfoDB.dbo.GameKindItem G 
                                ON G.KindID = T.KindID 
                                INNER JOIN CXServerInfoDB.dbo.GameRoomList R 
                                ON R.ServerId = T.ServerID 
                                LEFT JOIN CXTreasureDB.dbo.GameUserTask GT 
                                ON GT.TaskID = T.TaskID  AND GT.UserID = @USERID
                                WHERE TaskType = 2 AND Effective = 1 AND R.StartStatus = 1 
                                ORDER BY T.TaskID DESC";
                    using (SqlDataReader dr = DBUtility.DBHelper.ExecuteReader(DBUtility.DBHelper.TreasureDBConnStr, CommandType.Text, sqlTaskInfo, new SqlParameter("@USERID", ucmodel.Userid)))
                    {
                        while (dr.Read())
                        {
                            int taskId = Convert.ToInt32(dr["TaskID"]);
                            // Uses the full2 header class where PaiXing uses full4.
                            _sb.AppendFormat("<div class=\"full5\"><div class=\"full2\"><span style=\" font-size:16px; font-weight:bold;\">{0}</span></div>", Convert.ToString(dr["ServerName"]));
                            // The task id is joined into the template before formatting, so each
                            // anchor gets a literal id such as btn_15 while {0} and {1} stay as
                            // format slots.
                            string temp = @"<a href=""###"" onclick=""{0}"" id=""btn_" + taskId + @""" ><img src=""/images/{1}.png"" width=""198"" height=""53"" /></a>";

                            int taskStatus = GetTaskStatus(Convert.ToInt32(dr["TaskID"]), ucmodel.Userid);
                            string draw = string.Empty;
                            // Same status-to-button mapping as PaiXing, again fed by
                            // GetTaskStatus.
                            switch (taskStatus)
                            {
                                //给用户创建任务
                                case -1: draw = string.Format(temp, "GetTask(" + taskId + ")", "renwu"); break;
                                //不能领取
                                case 0: draw = string.Format(temp, "", "renwu1"); break;
                                //可以领取
                                case 1: draw = string.Format(temp, "GetAward(" + taskId + ")", "jiangli"); break;
                                //已经领取
                                case 2: draw = string.Format(temp, "", "jiangli1"); break;
                                default: break;
                            }
                            _sb.AppendFormat(str, Convert.ToString(dr["TaskName"]), MyExtend.ToOutDecimalStr(Convert.ToDecimal(dr["AwardValue"])), Convert.ToString(dr["DESCRIBE"]), Convert.ToString(dr["Counts"]), Convert.ToString(dr["Progress"]) + "/" + Convert.ToString(dr["Complete"]), draw);
                            _sb.Append("</div>");
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Logged and swallowed; the caller receives whatever HTML was built before the
                    // error.
                    CoSysLog.WriteErrorLog("ActivityCenterController-PaiXingData", ex);
                }
            }
            else
            {
                _sb.AppendFormat("<div class=\"full5\"><div class=\"full2\"><span style=\" font-size:16px; font-weight:bold;\">请<a href=\"{0}\" style=\" color:#ffffff;\">登陆</a>后再来领取...</span></div><div class=\"full4\"></div></div>", "/UserCenter/Login");
            }

            ViewData["Accounts"] = Accounts;

            // Returned as plain content, so the caller receives the HTML string without a layout.
            return Content(_sb.ToString());
        }

        /// <summary>
        ///  满局送金
        /// </summary>
        /// <returns></returns>
        public ActionResult DayTask()
        {
            // Builds one block per game kind, each holding that kind's daily tasks. The result is
            // stored under TaskData.
            StringBuilder _sb = new StringBuilder();
            String Accounts = string.Empty;
            if (UserCenterManage.IsLogin())
            {
                UserCenter ucmodel = UserCenterManage.GetUserCenter();
                Accounts = ucmodel.Accounts;
                // Slots: {0} button image, {1} task id for the drawButton_ id, {2} onclick
                // attribute, {3} task name, {4} Complete, {5} award, {6} daily count, {7} start
                // date, {8} progress, {9} task id for the drawed_ span and {10} times already
                // rewarded.
                string str = @"<div class=""full3""><table width=""700"" border=""0""><tr><td width=""29""><img src=""/images/full.png"" width=""31"" height=""31"" /></td><td width=""646"">{3}  满 {4} 局，奖励 {5} 金币，每天奖励 {6} 次</td><td width=""211"" rowspan=""2""><a href=""###"" {2} id=""drawButton_{1}""><img src=""/images/{0}.png"" width=""198"" height=""53"" /></a></td></tr><tr><td>&nbsp;</td><td>开始时间：{7} <span style=""color:#ffa53b; font-style: italic;"">已玩 {8} 局 已奖励 <span id=""drawed_{9}"">{10}</span> 次</span></td></tr></table></div>";
                // Selects effective tasks with TaskType 3 in started rooms, matching on both
                // ServerID and KindID. The aliases TaskCounts and UserCount keep the task's Counts
                // apart from the user's Counts taken from the left join.
                string sql = "SELECT T.TaskID,T.ServerID,T.KindID,G.ServerName,T.TaskName,TaskMark,AwardValue,Complete,T.Counts AS TaskCounts,U.Counts AS UserCount,U.Status,U.Progress,T.StartDate FROM CXTreasureDB.dbo.TaskInfo T INNER JOIN CXServerInfoDB.dbo.GameRoomList G ON G.StartStatus = 1 AND G.ServerId = T.ServerID AND T.KindID = G.KindId LEFT JOIN CXTreasureDB.dbo.GameUserTask U ON U.TaskID = T.TaskID  AND U.UserID = @USERID WHERE TaskType = 3 AND Effective = 1 ORDER BY KindId,ServerId";
                // Keyed by KindID, so tasks of the same kind share one block. Blocks are
                // enumerated in ascending KindID.
                SortedDictionary<int, string> dic = new SortedDictionary<int, string>();
                try
                {
                    using (SqlDataReader dr = DBUtility.DBHelper.ExecuteReader(DBUtility.DBHelper.TreasureDBConnStr, CommandType.Text, sql, new SqlParameter("@USERID", ucmodel.Userid)))
                    {
                        while (dr.Read())
                        {
                            int taskId = Convert.ToInt32(dr["TaskID"]);
                            int kindId = Convert.ToInt32(dr["KindID"]);
                            string value;
                            // hasBlock tells whether this row starts a new kind or adds to an
                            // existing one.
                            bool hasBlock = dic.TryGetValue(kindId, out value);
                            if (!hasBlock)
                            {
                                // The first row of a kind opens the block, and its ServerName
                                // becomes the header for every task of that kind.
                                value = "<div class=\"full5\"><div class=\"full2\"><span style=\" font-size:16px; font-weight:bold;\">" + Convert.ToString(dr["ServerName"]) + "</span></div>";
                            }
                            else
                            {
                                // Later rows of the same kind get a separator image before their
                                // table.
                                value += "<div class=\"full4\"><img src=\"/images/xuxian.jpg\" width=\"750\" height=\"14\" /></div>";
                            }
                            string onclick;
                            string btn;
                            // A missing GameUserTask row leaves Status DBNull, which is mapped to
                            // -1.
                            int status = dr["Status"] == DBNull.Value ? -1 : Convert.ToInt32(dr["Status"]);
                            // Only status 1 gets a clickable button that calls DrawDayTask. -1
                            // shows renwu1, and every other status, such as 0 or 2, shows
                            // jiangli1, both without a handler.
                            if (status == 1)
                            {
                                btn = "jiangli";
                                onclick = "onclick=\"DrawDayTask(" + taskId + ")\"";
                            }
                            else
                            {
                                if (status == -1)
                                {
                                    btn = "renwu1";
                                    onclick = string.Empty;
                                }
                                else
                                {
                                    btn = "jiangli1";
                                    onclick = string.Empty;
                                }
                            }
                            // StartDate is stored as an integer and turned into a date by
                            // MyExtend.ToDate. ToShortDateString uses the server's current
                            // culture. Progress and UserCount show 0 when the user has no task
                            // row.
                            value += string.Format
                                        (
                                            str,
                                            btn,
                                            taskId.ToString(),
                                            onclick,
                                            Convert.ToString(dr["TaskName"]),
                                            Convert.ToString(dr["Complete"]),
                                            MyExtend.ToOutDecimalStr(Convert.ToDecimal(dr["AwardValue"])),
                                            Convert.ToString(dr["TaskCounts"]),
                                            MyExtend.ToDate(Convert.ToInt64(dr["StartDate"])).ToShortDateString(),
                                            dr["Progress"] == DBNull.Value ? "0" : Convert.ToString(dr["Progress"]),
                                            taskId.ToString(),
                                            dr["UserCount"] == DBNull.Value ? "0" : Convert.ToString(dr["UserCount"])
                                        );
                            // Strings are immutable, so the grown value must be written back. The
                            // indexer replaces an existing block and Add creates a new one.
                            if (hasBlock)
                            {
                                dic[kindId] = value;
                            }
                            else
                            {
                                dic.Add(kindId, value);
                            }
                        }

                        // Runs only after every row has been read and sits inside the try, so an
                        // exception while reading discards all groups and TaskData is left empty.
                        // Each block gets its single closing div here.
                        foreach (KeyValuePair<int, string> item in dic)
                        {
                            _sb.Append(item.Value);
                            _sb.Append("</div>");
                        }
                    }
                }
                catch (Exception ex)
                {
                    CoSysLog.WriteErrorLog("ActivityCenterController-DayTask", ex);
                }
            }
            else
            {
                _sb.AppendFormat("<div class=\"full5\"><div class=\"full2\"><span style=\" font-size:16px; font-weight:bold;\">请<a href=\"{0}\" style=\" color:#ffffff;\">登陆</a>后再来领取...</span></div><div class=\"full4\"></div></div>",
                    "/UserCenter/Login");
            }

            // The key Full selects the activity info for this page.
            ViewData["ActiveInfo"] = GetActivityInfo("Full");
            ViewData["Accounts"] = Accounts;
            ViewData["TaskData"] = _sb.ToString();

            return View();
        }

        /// <summary>
        /// 试玩送金
        /// </summary>
        /// <returns></returns>
        public ActionResult TrialActivity()
        {
            // Builds a single status block for the trial reward. The result is stored under
            // TrialActiv.
            StringBuilder _sb = new StringBuilder();
            String Accounts = string.Empty;
            if (UserCenterManage.IsLogin())
            {
                UserCenter ucmodel = UserCenterManage.GetUserCenter();
                Accounts = ucmodel.Accounts;
                // Order matters: prames[0] and prames[1] are indexed below as the return value and
                // the play-time output.
                SqlParameter[] prames = new SqlParameter[]{
                    new SqlParameter("@return",SqlDbType.Int),  
                    new SqlParameter("@OutPlayerTime",SqlDbType.Int), 
                    new SqlParameter("@USERID",ucmodel.Userid)
                };
                prames[0].Direction = ParameterDirection.ReturnValue;
                prames[1].Direction = ParameterDirection.Output;
                try
                {
                    // Runs YB_CheckTrialActivity_lz, which fills the return value and
                    // @OutPlayerTime. A failure is logged and the code below still runs.
                    DBUtility.DBHelper.ExecuteNonQuery(DBUtility.DBHelper.TreasureDBConnStr, CommandType.StoredProcedure, "YB_CheckTrialActivity_lz", prames);
                }
                catch (Exception ex)
                {
                    CoSysLog.WriteErrorLog("ActivityCenterController-TrialActivity", ex);
                }
                // If the procedure call threw, the return parameter holds no value.
                // Convert.ToInt32 of null gives 0, so the page takes the same branch as code 0.
                int CanDrawAward = Convert.ToInt32(prames[0].Value);

                string btn = "jiangli";
                string tip = string.Empty;
                string onclickAttr = string.Empty;

                // -1 means already claimed and 0 means the activity is off; both show jiangli1
                // without a handler. -2 shows renwu1 without a handler. Any other value gets the
                // GetTrial click handler. Every case except -1 and 0 also shows the play time.
                if (CanDrawAward == -1)
                {
                    //您已经领取过奖励。
                    tip = "您已经领取过奖励。";
                    btn = "jiangli1";
                }
                else
                    if (CanDrawAward == 0)
                    {
                        btn = "jiangli1";
                        tip = "活动未开启";
                    }
                    else
                    {
                        if (CanDrawAward == -2)
                        {
                            btn = "renwu1";
                        }
                        else
                        {
                            onclickAttr = "onclick=\"javascript:GetTrial()\"";
                        }
                        // The output is a number of seconds; a NULL output counts as 0.
                        int OutPlayerTime = prames[1].Value == DBNull.Value ? 0 : Convert.ToInt32(prames[1].Value);
                        TimeSpan TimerSpan = new TimeSpan(0, 0, OutPlayerTime);
                        // For example, 3725 seconds gives 1 hour 2 minutes 5 seconds. TotalHours
                        // is truncated rather than wrapped at a day, so 90000 seconds shows as 25
                        // hours.
                        tip = "试玩房间游戏时长&nbsp;&nbsp;" + (int)TimerSpan.TotalHours + "小时" + TimerSpan.Minutes + "分钟" + TimerSpan.Seconds + "秒";
                    }

                // Slots: {0} tip text, {1} button image name, {2} onclick attribute, which is
                // empty when no click is allowed.
                string str = @" <div class=""full5""><div class=""full2""><span style=" + '"' + @" font-size:16px; font-weight:bold;""></span></div><div class=""full3""><table width=""700"" border=""0""><tr><td width=""29""><img src=""/images/full.png"" width=""31"" height=""31"" /></td><td width=""646"">{0}</td><td width=""211"" rowspan=""2""><a href=""###"" {2} id=""lnkGetReward"" ><img src=""/images/{1}.png"" width=""198"" height=""53"" /></a></td></tr><tr><td>&nbsp;</td><td><span style=""color:#ffa53b; font-style: italic;""> <span ></span> </span></td></tr></table></div></div>";
                _sb.AppendFormat(str, tip, btn, onclickAttr);
            }
            else
            {
                _sb.AppendFormat("<div class=\"full5\"><div class=\"full2\"><span style=\" font-size:16px; font-weight:bold;\">请<a href=\"{0}\" style=\" color:#ffffff;\">登陆</a>后再来领取...</span></div><div class=\"full4\"></div></div>",
                    "/UserCenter/Login");
            }

            // Runs whether or not a user is logged in, so the configured award and play time
            // always reach the view when the table has a row.
            try
            {
                string sql = "select * from YB_TrialActivityConfig";
                using (SqlDataReader dr = DBUtility.DBHelper.ExecuteReader(DBUtility.DBHelper.TreasureDBConnStr, CommandType.Text, sql))
                {
                    if (dr.Read())
                    {
                        // Only the first config row is used. The amount is formatted with this
                        // class's ToOutDecimalStr.
                        ViewData["Award"] = ToOutDecimalStr(Convert.ToDecimal(dr["Award"]));
                        // Divides PlayTime by 60 and rounds up. For example, 120 gives 2, 121
                        // gives 3 and 0 gives 0.
                        ViewData["PlayTime"] = Convert.ToInt32(dr["PlayTime"]) % 60 == 0 ? Convert.ToInt32(dr["PlayTime"]) / 60 : (Convert.ToInt32(dr["PlayTime"]) / 60 + 1);
                    }
                }
            }
            catch (Exception ex)
            {
                CoSysLog.WriteErrorLog("ActivityCenterController-TrialActivity", ex);
            }
            ViewData["ActiveInfo"] = GetActivityInfo("Trial");
            ViewData["Accounts"] = Accounts;
            ViewData["TrialActiv"] = _sb.ToString();
            return View();
        }

        /// <summary>
        /// 兑出转化比
        /// 
        /// </summary>
        /// <param name="inDecimal"></param>
        /// <returns></returns>
        public static string ToOutDecimalStr(decimal inDecimal)
        {
            // The number of decimal places is the digit count of JBBILI minus one. For example,
            // 10000 has 5 characters, which gives 4 decimals, and a JBBILI of 0 gives 0 decimals.
            int takeBit = ProcessManage.JBBILI.ToString().Length - 1;// 兑出转化比 单位为金币数 如：10000金币 输出单位为1 的话，兑出转化比为10000
            // A zero JBBILI is replaced by 1 to avoid dividing by zero. For example, 25000 with
            // JBBILI 10000 gives 2.5 formatted as 2.5000. The decimal separator follows the
            // current culture.
            return (inDecimal / (ProcessManage.JBBILI == 0 ? 1 : ProcessManage.JBBILI)).ToString("f" + takeBit);
        }

        /// <summary>
        /// 充值送金
        /// </summary>
        /// <returns></returns>
        public ActionResult RechargeAward()
        {
            // Stays empty unless a user is logged in.
            string Accounts = string.Empty;

            StringBuilder _sb = new StringBuilder();
            try
            {
                // Takes only the newest task with TaskType 4, without checking Effective. Up, Flor
                // and AwardValue are set only when such a row exists, so the view can find those
                // keys missing.
                string sqlTaskInfo = "select top 1 TaskID,TaskName,KindName,ServerID,Counts,StartDate,EndDate,Effective,Describe,AwardValue,Complete,Up,Flor from CXTreasureDB..TaskInfo TK LEFT JOIN CXServerInfoDB.dbo.GameKindItem GK ON TK.KindID = GK.KindID where TaskType=4 order by TaskID DESC";
                using (SqlDataReader dr = DBUtility.DBHelper.ExecuteReader(DBUtility.DBHelper.TreasureDBConnStr, CommandType.Text, sqlTaskInfo))
                {
                    if (dr.Read())
                    {
                        ViewData["Up"] = Convert.ToString(dr["Up"]);
                        ViewData["Flor"] = Convert.ToString(dr["Flor"]);
                        ViewData["AwardValue"] = Convert.ToString(dr["AwardValue"]);
                    }
                }
            }
            catch (Exception ex)
            {
                CoSysLog.WriteErrorLog("ActivityCenterController-RechargeAward", ex);
            }

            // The task settings above are read before this check, so they reach the view even for
            // anonymous visitors.
            if (UserCenterManage.IsLogin())
            {
                UserCenter ucmodel = UserCenterManage.GetUserCenter();
                Accounts = ucmodel.Accounts;

                // Today's window runs from local midnight to the next midnight. The query's <=
                // bound also takes in a record stamped exactly at the next midnight.
                DateTime nowDate = DateTime.Now.Date;
                DateTime nextDate = nowDate.AddDays(1);

                StringBuilder _awardRows = new StringBuilder();
                string sql;
                SqlDataReader dr;
                int recordId;
                try
                {
                    // Lists this user's pay records with STATUS 1 that started within today's
                    // window.
                    sql = "SELECT Id,TaskId,RandomNu,StartTime,PayAmount FROM CXTreasureDB.dbo.TaskUserPay WHERE USERID = @Userid AND STATUS = 1 AND StartTime>=@StartTime AND StartTime<=@EndTime";
                    using (dr = DBUtility.DBHelper.ExecuteReader(DBUtility.DBHelper.TreasureDBConnStr, CommandType.Text, sql, new SqlParameter("@Userid", ucmodel.Userid), new SqlParameter("@StartTime", nowDate), new SqlParameter("@EndTime", nextDate)))
                    {
                        while (dr.Read())
                        {
                            recordId = Convert.ToInt32(dr["Id"]);
                            // Each record gets its own block with id li_ plus the record Id and a
                            // button calling GetRechargeAward with that Id. PayAmount fills {0}
                            // using its default string form.
                            _awardRows.AppendFormat(@"<div class=""full5"" id=""li_" + recordId + @"""><div class=""full2""><span style="" font-size:16px; font-weight:bold;""></span></div><div class=""full3""><table width=""700"" border=""0""><tr><td width=""29""><img src=""/images/full.png"" width=""31"" height=""31"" /></td><td width=""646"" id=""td_text"">您成功充值了 {0}  元，已完成活动 系统给您一次抽奖机会，请赶快领取！</td><td width=""211"" rowspan=""2""><a href=""###"" href=""###"" onclick=""GetRechargeAward(" + recordId + @")"" id=""lnkGetReward"" ><img src=""/images/jiangli.png"" width=""198"" height=""53"" /></a></td></tr><tr><td>&nbsp;</td><td><span style=""color:#ffa53b; font-style: italic;""> <span ></span> </span></td></tr></table></div></div>", dr["PayAmount"]);
                        }
                    }
                }
                catch (Exception ex)
                {
                    CoSysLog.WriteErrorLog("ActivityCenterController-RechargeAward", ex);
                }

                // No pending records, or an error before any row was read, shows the message block
                // with an empty button cell.
                if (_awardRows.Length == 0)
                {
                    _sb.AppendFormat(@"<div class=""full5""><div class=""full2""><span style="" font-size:16px; font-weight:bold;""></span></div><div class=""full3""><table width=""700"" border=""0""><tr><td width=""29""><img src=""/images/full.png"" width=""31"" height=""31"" /></td><td width=""646"" id=""td_text"">您没有要领取的充值奖励！</td><td width=""211"" rowspan=""2""></td></tr><tr><td>&nbsp;</td><td><span style=""color:#ffa53b; font-style: italic;""> <span ></span> </span></td></tr></table></div></div>");
                }
                else
                {
                    // Appends the buffered rows only after the empty check, which is why they were
                    // collected separately.
                    _sb.Append(_awardRows);
                }
            }
            else
            {
                _sb.AppendFormat("<div class=\"full5\"><div class=\"full2\"><span style=\" font-size:16px; font-weight:bold;\">请<a href=\"{0}\" style=\" color:#ffffff;\">登陆</a>后再来领取...</span></div><div class=\"full4\"></div></div>",
                                                "/UserCenter/Login");
            }

            ViewData["ActiveInfo"] = GetActivityInfo("Recharge");
            ViewData["Accounts"] = Accounts;
            ViewData["RechargeAward"] = _sb.ToString();
            return View();
        }

        /// <summary>
        /// 签到送金
        /// </summary>
        /// <returns></returns>
        public ActionResult SignActivity()
        {
            // Total of the sign-in rewards, summed over every config row.
            decimal _Money = 0;
            try
            {
                // Reads through GameUserDBConnStr rather than the treasure connection used by most
                // other actions.
                string sql = "select * from YB_SignActivityConfig";
                using (SqlDataReader dr = DBUtility.DBHelper.ExecuteReader(DBUtility.DBHelper.GameUserDBConnStr, CommandType.Text, sql))
                {
                    while (dr.Read())
                    {
                        // Sums the column at ordinal 1, so the result depends on the column order
                        // of select *. For example, rows of 100, 200 and 300 give 600. A NULL
                        // there throws, and the sum of the rows before it is kept.
                        _Money = _Money + Convert.ToDecimal(dr[1]);
                    }
                }
            }
            catch (Exception ex)
            {
                CoSysLog.WriteErrorLog("ActivityCenterController-SignActivity", ex);
            }
            // Always sets Money, which is 0 when the table is empty or the first read fails.
            ViewData["Money"] = MyExtend.ToOutDecimal(_Money);
            ViewData["ActiveInfo"] = GetActivityInfo("Sign");
            return View();
        }

        /// <summary>
        /// 绑定送金
        /// </summary>
        /// <returns></returns>
        public ActionResult BindingActive()
        {
            // Shows whether the logged-in user can claim the binding reward. The result is stored
            // under BindData.
            string Accounts = string.Empty;
            StringBuilder _sb = new StringBuilder();
            if (UserCenterManage.IsLogin())
            {
                UserCenter ucmodel = UserCenterManage.GetUserCenter();
                Accounts = ucmodel.Accounts;
                // Starts true, so a missing row or a failed query both count as not bound.
                bool notBound = true;
                string machineserial = string.Empty;
                string sql;
                SqlDataReader dr;
                int i;
                try
                {
                    // Joins account and personal data for this user, but only when MoorMachine is
                    // 1.
                    sql = "SELECT EMail,BankName,BankNum,BankAddress,Compellation,MachineSerial,MobilePhone FROM dbo.AccountsInfo A LEFT JOIN IndividualDatum I ON A.UserID = I.UserID WHERE A.UserID = @Userid AND MoorMachine = 1";
                    using (dr = DBUtility.DBHelper.ExecuteReader(DBUtility.DBHelper.GameUserDBConnStr, CommandType.Text, sql, new SqlParameter("@Userid", ucmodel.Userid)))
                    {
                        if (dr.Read())
                        {
                            // The account counts as fully bound only if every selected column is
                            // non-empty. The loop stops at the first empty column and leaves notBound
                            // true. If no row matches, notBound keeps its initial true, so an account
                            // without MoorMachine = 1 is treated as not bound.
                            for (i = 0; i < dr.FieldCount; i++)
                            {
                                // Convert.ToString turns DBNull into an empty string, so NULL
                                // columns count as missing.
                                notBound = string.IsNullOrEmpty(Convert.ToString(dr[i]));
                                if (notBound)
                                {
                                    break;
                                }
                            }
                            // Read even when the loop found an empty column; it is used only on
                            // the bound path.
                            machineserial = Convert.ToString(dr["MachineSerial"]);
                        }
                    }
                }
                catch (Exception ex)
                {
                    CoSysLog.WriteErrorLog("ActivityCenterController-BindingActive", ex);
                }
                string btnTextvalue = string.Empty;
                string btn;
                string attr = string.Empty;
                object claimedUserId;
                // This also runs when the lookup above failed. A failed lookup leaves notBound true,
                // so the "not bound" branch is shown rather than the claim button.
                if (!notBound)
                {
                    // Checks for a claim by machine serial rather than by user id, so a claim made
                    // by any account on the same serial blocks this one. The call is outside a try
                    // block, so an exception here leaves the action unlogged.
                    claimedUserId = DBUtility.DBHelper.ExecuteScalar(DBUtility.DBHelper.GameUserDBConnStr, CommandType.Text, "SELECT USERID FROM YB_BindingActive WHERE MachineSerial = @MachineSerial", new SqlParameter("@MachineSerial", machineserial));
                    // No row gives null and a NULL USERID gives DBNull; either one means the
                    // reward is still unclaimed.
                    if (claimedUserId == DBNull.Value || claimedUserId == null)
                    {
                        btn = "jiangli";
                        btnTextvalue = "领取绑定奖励";
                        attr = "onclick=\"javascript:GetBindingAward()\"";
                    }
                    else
                    {
                        btn = "jiangli1";
                        btnTextvalue = "您已经领取过奖励。";
                    }
                }
                else
                {
                    btn = "jiangli1";
                    btnTextvalue = "你还没有完成绑定。";
                    // Hides the button entirely, because there is nothing to claim yet.
                    attr = "style='display:none'";
                }
                // Slots: {0} message text, {1} button image name, {2} attribute string, which is
                // an onclick handler, a hiding style or empty.
                string str = @" <div class=""full5""><div class=""full2""><span style=" + '"' + @" font-size:16px; font-weight:bold;""></span></div><div class=""full3""><table width=""700"" border=""0""><tr><td width=""29""><img src=""/images/full.png"" width=""31"" height=""31"" /></td><td width=""646"" id=""td_text"">{0}</td><td width=""211"" rowspan=""2""><a href=""###"" {2} id=""lnkGetReward"" ><img src=""/images/{1}.png"" width=""198"" height=""53"" /></a></td></tr><tr><td>&nbsp;</td><td><span style=""color:#ffa53b; font-style: italic;""> <span ></span></span></td></tr></table></div></div>";
                _sb.AppendFormat(str, btnTextvalue, btn, attr);
            }
            else
            {
                _sb.AppendFormat("<div class=\"full5\"><div class=\"full2\"><span style=\" font-size:16px; font-weight:bold;\">请<a href=\"{0}\" style=\" color:#ffffff;\">登陆</a>后再来领取...</span></div><div class=\"full4\"></div></div>", "/UserCenter/Login");
            }
            // Runs whether or not a user is logged in, so the award amount reaches the view when
            // configured.
            try
            {

                string sql = "SELECT Award FROM YB_BindingActiveCfg";
                using (SqlDataReader dr = DBUtility.DBHelper.ExecuteReader(DBUtility.DBHelper.GameUserDBConnStr, CommandType.Text, sql))
                {
                    if (dr.Read())
                    {
                        // Only the first config row is used, formatted with this class's
                        // ToOutDecimalStr.
                        ViewData["Award"] = ToOutDecimalStr(Convert.ToDecimal(dr["Award"]));
                    }
                }
            }
            catch (Exception ex)
            {
                CoSysLog.WriteErrorLog("ActivityCenterController-BindingActive", ex);
            }
            // The key Bind selects the activity info for this page.
            ViewData["ActiveInfo"] = GetActivityInfo("Bind");
            ViewData["Accounts"] = Accounts;
            ViewData["BindData"] = _sb.ToString();
            return View();
        }

    }
}
