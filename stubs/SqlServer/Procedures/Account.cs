// Account.cs: part of a stand-in for Microsoft SQL Server, for the site's development and tests.
// Stored procedures of a player's account (bank card, passwords, the safe, selling gold), written from their
// callers in UserCenterController and WapController. Gold is in the database's units (ProcessManage.JBBILI
// per shown unit); a row in CXTreasureDB..GameScoreLocker means the player sits in a game.
namespace SqlServerStandIn;

public static partial class Procedures
{
    /// <summary>The player's bank card and contact details (one row, or none for an unknown player).</summary>
    [Database("CXGameUserDB")]
    public static int YB_CheckBindBank(ProcContext p)
    {
        p.Select("SELECT Compellation, BankName, BankNum, BankAddress, QQ, MobilePhone FROM IndividualDatum WHERE UserID = @USERID");
        return 0;
    }

    /// <summary>Binds the bank card: 1 done, 0 no such player.</summary>
    [Database("CXGameUserDB")]
    public static int YB_UpdateBankInfo(ProcContext p)
    {
        return p.Exec(@"UPDATE IndividualDatum SET Compellation = @BankAccount, BankName = @BankName, BankNum = @BankNum,
                            BankAddress = @BankAddress WHERE UserID = @Userid") > 0 ? 1 : 0;
    }

    /// <summary>Changes the login password: 1 done, 2 the old password is wrong, 0 no such player.</summary>
    [Database("CXGameUserDB")]
    public static int YB_UpdateLogonpass(ProcContext p)
    {
        object old = p.Scalar("SELECT LogonPass FROM AccountsInfo WHERE UserID = @USERID");
        if (old == null) return 0;
        if ((string)old != p.Str("@O_LOGONPASS")) return 2;
        p.Exec("UPDATE AccountsInfo SET LogonPass = @LOGONPASS WHERE UserID = @USERID");
        return 1;
    }

    /// <summary>Changes the safe password: 1 done, 2 the old safe password is wrong, 0 no such player.</summary>
    [Database("CXGameUserDB")]
    public static int YB_UpdateInInsurePass(ProcContext p)
    {
        object old = p.Scalar("SELECT InsurePass FROM AccountsInfo WHERE UserID = @USERID");
        if (old == null) return 0;
        if ((string)old != p.Str("@O_InsurePassPASS")) return 2;
        p.Exec("UPDATE AccountsInfo SET InsurePass = @InsurePassPASS WHERE UserID = @USERID");
        return 1;
    }

    static bool InGame(ProcContext p, object userId) =>
        p.Scalar("SELECT 1 FROM CXTreasureDB..GameScoreLocker WHERE UserID = @u", ("@u", userId)) != null;

    /// <summary>Moves @SCORE from the player's gold into his safe: 1 done, 102 not enough gold, 200 in a game,
    /// 0 no such player.</summary>
    [Database("CXGameUserDB")]
    public static int YB_SaveInsureScore(ProcContext p)
    {
        var row = p.QueryRow("SELECT Score FROM AccountsInfo WHERE UserID = @USERID");
        if (row == null) return 0;
        if (InGame(p, p["@USERID"])) return 200;
        if (Convert.ToDecimal(row["Score"]) < p.Decimal("@SCORE")) return 102;
        p.Exec("UPDATE AccountsInfo SET Score = Score - @SCORE, InsureScore = InsureScore + @SCORE WHERE UserID = @USERID");
        return 1;
    }

    /// <summary>Moves @SCORE from the safe back to the player's gold: 1 done, 201 a negative amount, 101 wrong login
    /// password, 100 wrong safe password, 202 taking out is forbidden (IndividualDatum.IsInsureOperate 0),
    /// 200 in a game, 102 not enough in the safe, 0 no such player.</summary>
    [Database("CXGameUserDB")]
    public static int YB_GetInsureScore_YS(ProcContext p)
    {
        if (p.Decimal("@SCORE") < 0) return 201;
        var row = p.QueryRow(@"SELECT a.LogonPass, a.InsurePass, a.InsureScore, i.IsInsureOperate FROM AccountsInfo a
                                  LEFT JOIN IndividualDatum i ON i.UserID = a.UserID WHERE a.UserID = @USERID");
        if (row == null) return 0;
        if ((string)row["LogonPass"] != p.Str("@LogonPass")) return 101;
        if ((string)row["InsurePass"] != p.Str("@InsurePass")) return 100;
        if (row["IsInsureOperate"] != null && Convert.ToInt32(row["IsInsureOperate"]) == 0) return 202;
        if (InGame(p, p["@USERID"])) return 200;
        if (Convert.ToDecimal(row["InsureScore"]) < p.Decimal("@SCORE")) return 102;
        p.Exec("UPDATE AccountsInfo SET InsureScore = InsureScore - @SCORE, Score = Score + @SCORE WHERE UserID = @USERID");
        return 1;
    }

    /// <summary>Sells @ScoreSell of the player's gold in the trade mall under the rules of TradeSet: takes the gold
    /// and writes the sale (Trade, State 0 = on sale) with the service charge (ServerChargeRatio percent of
    /// @GoldSell). 0 done, 99 wrong login password, 98 wrong safe password, 100 in a game, 101 less than
    /// LeastScore, 102 today's SaleTimes used up (0 = no limit), 106 fewer games played than LeastCount,
    /// 103 not enough gold or the trade mall is off (no TradeSet row or IsEnable 0).</summary>
    [Database("CXTreasureDB")]
    public static int YB_SellScore(ProcContext p)
    {
        var user = p.QueryRow("SELECT LogonPass, InsurePass, Score FROM CXGameUserDB..AccountsInfo WHERE UserID = @USERID");
        var set = p.QueryRow("SELECT TOP 1 SaleTimes, LeastScore, ServerChargeRatio, LeastCount, IsEnable FROM TradeSet");
        if (user == null || set == null || Convert.ToInt32(set["IsEnable"] ?? 1) == 0) return 103;
        if ((string)user["LogonPass"] != p.Str("@LogonPass")) return 99;
        if ((string)user["InsurePass"] != p.Str("@InsurePass")) return 98;
        if (InGame(p, p["@USERID"])) return 100;
        decimal sell = p.Decimal("@ScoreSell");
        if (sell <= 0 || sell < Convert.ToDecimal(set["LeastScore"])) return 101;
        int times = Convert.ToInt32(set["SaleTimes"]);
        if (times > 0 && Convert.ToInt32(p.Scalar("SELECT COUNT(1) FROM Trade WHERE Userid = @USERID AND DATEDIFF(day, SaleDate, GETDATE()) = 0")) >= times)
            return 102;
        if (Convert.ToInt32(p.Scalar("SELECT COUNT(1) FROM RecordUserGameInfo WHERE UserID = @USERID")) < Convert.ToInt32(set["LeastCount"] ?? 0))
            return 106;
        if (Convert.ToDecimal(user["Score"]) < sell) return 103;
        decimal gold = p.Decimal("@GoldSell");
        decimal charge = Math.Round(gold * Convert.ToInt32(set["ServerChargeRatio"]) / 100, 2);
        p.Exec("UPDATE CXGameUserDB..AccountsInfo SET Score = Score - @ScoreSell WHERE UserID = @USERID");
        p.Exec(@"INSERT INTO Trade (DJM, Userid, ScoreSell, GoldSell, ServerCharge, ReGold, SellType, UserIP, SaleDate, State)
                 VALUES (@Djm, @USERID, @ScoreSell, @GoldSell, @charge, @regold, @SellType, @UserIP, GETDATE(), 0)",
            ("@charge", charge), ("@regold", gold - charge));
        return 0;
    }
}
