// Ajax.cs: part of a stand-in for Microsoft SQL Server, for the site's development and tests.
// Stored procedures that AjaxServiceController and its DALs call, written from their callers: the paging procedure
// of the list pages, the activity claims, the bank card, the score log and the end of a match. Gold is in the
// database's units; a player's task row (GameUserTask) has Status 0 in progress, 1 claimable, 2 claimed.
namespace SqlServerStandIn;

public static partial class Procedures
{
    /// <summary>One page of SELECT @Fields FROM @TableName WHERE @Where ORDER BY @OrderBy: page @PageIndex (from 1) of
    /// @PageSize rows, and the number of all rows in @RecordCount; dynamic SQL, as paging procedures build it.
    /// Caller: Admin_ForPageHelper (AjaxService's news, pay, trade and game-record lists).</summary>
    public static int Admin_ForPage(ProcContext p)
    {
        string from = " FROM " + p.Str("@TableName") + (string.IsNullOrWhiteSpace(p.Str("@Where")) ? "" : " WHERE " + p.Str("@Where"));
        long size = p.Long("@PageSize"), first = (p.Long("@PageIndex") - 1) * size + 1;
        p.Out("@RecordCount", Convert.ToInt32(p.Scalar("SELECT COUNT(1)" + from)));
        p.Select($"SELECT * FROM (SELECT {p.Str("@Fields")}, ROW_NUMBER() OVER(ORDER BY {p.Str("@OrderBy")}) AS RowNumber{from}) T " +
                 $"WHERE RowNumber BETWEEN {first} AND {first + size - 1} ORDER BY RowNumber");
        return 0;
    }

    static bool PhoneBound(ProcContext p, object userId) =>
        !string.IsNullOrEmpty(p.Scalar("SELECT MobilePhone FROM CXGameUserDB..IndividualDatum WHERE UserID = @user", ("@user", userId)) as string);

    static bool AddScore(ProcContext p, object userId, object award) =>
        p.Exec("UPDATE CXGameUserDB..AccountsInfo SET Score = Score + @award WHERE UserID = @user", ("@award", award), ("@user", userId)) > 0;

    /// <summary>Counts one reward more on the player's claimable task row: it goes back to 0 (no progress) until the
    /// task's Counts rewards are reached, then to 2. False when the row is not claimable.</summary>
    static bool ClaimTask(ProcContext p, object userId, object taskId, Row task) =>
        p.Exec(@"UPDATE CXTreasureDB..GameUserTask SET Counts = Counts + 1, Progress = 0, Status = CASE WHEN Counts + 1 >= @counts THEN 2 ELSE 0 END
                 WHERE UserID = @user AND TaskID = @task AND Status = 1", ("@counts", task["Counts"]), ("@user", userId), ("@task", taskId)) > 0;

    /// <summary>Pays a daily-rounds task (TaskType 3) that the player may claim: 0 paid; 99 no such open task; 98 not
    /// claimable; 103 no phone bound; 96 no such player. Caller: AjaxService.GetDayTask.</summary>
    [Database("CXTreasureDB")]
    public static int New_DrawDayTask(ProcContext p)
    {
        var task = p.QueryRow("SELECT AwardValue, Counts FROM TaskInfo WHERE TaskID = @TaskID AND TaskType = 3 AND Effective = 1");
        if (task == null) return 99;
        if (p.Scalar("SELECT 1 FROM GameUserTask WHERE UserID = @USERID AND TaskID = @TaskID AND Status = 1") == null) return 98;
        if (!PhoneBound(p, p["@USERID"])) return 103;
        ClaimTask(p, p["@USERID"], p["@TaskID"], task);
        return AddScore(p, p["@USERID"], task["AwardValue"]) ? 0 : 96;
    }

    /// <summary>Pays the trial-play reward once (a SystemAward row with the reason 试玩活动奖励, as YB_CheckTrialActivity_lz
    /// reads it): 100 paid; 101 paid before; 102 played less than PlayTime seconds; 103 no phone bound; 0 no activity.
    /// Caller: AjaxService.GetTrialActivity.</summary>
    [Database("CXTreasureDB")]
    public static int YB_GetTrialActivity_lz(ProcContext p)
    {
        var config = p.QueryRow("SELECT TOP 1 Award, PlayTime FROM YB_TrialActivityConfig");
        if (config == null) return 0;
        if (p.Scalar("SELECT 1 FROM SystemAward WHERE UserID = @USERID AND Reason = N'试玩活动奖励'") != null) return 101;
        if (Convert.ToInt64(p.Scalar("SELECT ISNULL(SUM(PlayTimeCount), 0) FROM RecordUserGameInfo WHERE UserID = @USERID")) < Convert.ToInt64(config["PlayTime"]))
            return 102;
        if (!PhoneBound(p, p["@USERID"])) return 103;
        AddScore(p, p["@USERID"], config["Award"]);
        p.Exec("INSERT INTO SystemAward (UserID, Reason, Score) VALUES (@USERID, N'试玩活动奖励', @award)", ("@award", config["Award"]));
        return 100;
    }

    /// <summary>Logs a change of a player's gold (before: ReScore/ReInsureScore, after: Score/InsureScore) in ScoreLog.
    /// Caller: AjaxService.GetRechargeAward.</summary>
    [Database("CXTreasureDB")]
    public static int InsertScoreLog(ProcContext p)
    {
        p.Exec(@"INSERT INTO ScoreLog (OperateAdminID, TypeID, ReUserID, ReScore, Score, ReInsureScore, InsureScore, Reason, CreateIP)
                 VALUES (@OperateAdminID, @TypeID, @ReUserID, @ReScore, @Score, @ReInsureScore, @InsureScore, @Reason, @CreateIP)");
        return 0;
    }

    /// <summary>Starts an open card-hand task (TaskType 2) for the player: his task row, in progress. The client reads
    /// the rows inserted (1, or 0 when he has it already). Caller: AjaxService.GetPaiXing.</summary>
    [Database("CXTreasureDB")]
    public static int NET_insertgameusertask(ProcContext p)
    {
        p.ExecCounted(@"INSERT INTO GameUserTask (UserID, TaskID, ServerID) SELECT @userid, TaskID, ServerID FROM TaskInfo
                        WHERE TaskID = @TaskID AND TaskType = 2 AND Effective = 1
                          AND NOT EXISTS (SELECT 1 FROM GameUserTask WHERE UserID = @userid AND TaskID = @TaskID)");
        return 0;
    }

    /// <summary>Pays a card-hand task (TaskType 2) that the player may claim: 1 paid, 0 nothing to claim.
    /// Caller: AjaxService.GetPaiXingAward.</summary>
    [Database("CXTreasureDB")]
    public static int XL_CardTypeAward(ProcContext p)
    {
        var task = p.QueryRow("SELECT AwardValue, Counts FROM TaskInfo WHERE TaskID = @TaskID AND TaskType = 2 AND Effective = 1");
        if (task == null || !ClaimTask(p, p["@Userid"], p["@TaskID"], task)) return 0;
        AddScore(p, p["@Userid"], task["AwardValue"]);
        return 1;
    }

    /// <summary>Pays the binding reward (YB_BindingActiveCfg.Award) once per machine: 0 paid; -2 the binding is not
    /// complete (the machine lock and every detail that ActivityCenter.BindingActive asks for); -3 this machine has had
    /// it; -1 no reward set. Caller: AjaxService.GetBindingAward.</summary>
    [Database("CXGameUserDB")]
    public static int YB_PROBindingActive(ProcContext p)
    {
        var bound = p.QueryRow(@"SELECT EMail, BankName, BankNum, BankAddress, Compellation, MachineSerial, MobilePhone FROM AccountsInfo A
                                 LEFT JOIN IndividualDatum I ON A.UserID = I.UserID WHERE A.UserID = @userid AND MoorMachine = 1");
        if (bound == null || bound.Values.Any(v => string.IsNullOrEmpty(v as string))) return -2;
        if (p.Scalar("SELECT 1 FROM YB_BindingActive WHERE MachineSerial = @serial", ("@serial", bound["MachineSerial"])) != null) return -3;
        object award = p.Scalar("SELECT TOP 1 Award FROM YB_BindingActiveCfg");
        if (award == null) return -1;
        p.Exec("INSERT INTO YB_BindingActive (USERID, MachineSerial) VALUES (@userid, @serial)", ("@serial", bound["MachineSerial"]));
        AddScore(p, p["@userid"], award);
        return 0;
    }

    /// <summary>Binds the player's bank card once, with his QQ and phone when given: 1 bound now; 0 a card was bound
    /// before (a change goes through support) or no such player. Callers: AjaxService.SaveUserBankInfo, Wap.BindBank.</summary>
    [Database("CXGameUserDB")]
    public static int YB_UpdateBankInfo_LZ(ProcContext p)
    {
        if (!string.IsNullOrEmpty(p.Scalar("SELECT BankNum FROM IndividualDatum WHERE UserID = @Userid") as string)) return 0;
        return p.Exec(@"UPDATE IndividualDatum SET Compellation = @BankAccount, BankName = @BankName, BankNum = @BankNum, BankAddress = @BankAddress,
                            QQ = ISNULL(NULLIF(@QQ, ''), QQ), MobilePhone = ISNULL(NULLIF(@MobilePhone, ''), MobilePhone)
                        WHERE UserID = @Userid") > 0 ? 1 : 0;
    }

    /// <summary>When match @taskid (TaskType 1) is over and not ranked yet, ranks its players by their running score
    /// (TempMatch, best first) into GameUserTask: Counts = place, Progress = score, Status 0 (reward not paid yet).
    /// Caller: DAL_MatchRankInfo.GetMatchRankAllInfo.</summary>
    [Database("CXTreasureDB")]
    public static int Admin_CheckTaskOver(ProcContext p)
    {
        long now = (long)(DateTime.Now - new DateTime(1970, 1, 1)).TotalSeconds;
        if (p.Scalar("SELECT 1 FROM TaskInfo WHERE TaskID = @taskid AND TaskType = 1 AND EndDate <= @now", ("@now", now)) == null
            || p.Scalar("SELECT 1 FROM GameUserTask WHERE TaskID = @taskid") != null)
            return 0;
        p.Exec(@"INSERT INTO GameUserTask (UserID, TaskID, ServerID, Status, Progress, Counts)
                 SELECT TMUserID, TMTaskID, TMServerID, 0, TMScore, ROW_NUMBER() OVER(ORDER BY TMScore DESC) FROM TempMatch WHERE TMTaskID = @taskid");
        return 0;
    }
}
