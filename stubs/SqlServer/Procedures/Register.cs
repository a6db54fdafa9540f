// Register.cs: part of a stand-in for Microsoft SQL Server, for the site's development and tests.
// Stored procedures for signing up players (CXGameUserDB) and agents (CXAgentDB), written from their callers.
namespace SqlServerStandIn;

public static partial class Procedures
{
    /// <summary>Creates a player with his details and returns his row (ACCOUNTS, USERID, Score).
    /// Caller: RegisterController.Index, which logs the player in on 1 and shows @ERRORMESSAGE otherwise.</summary>
    [Database("CXGameUserDB")]
    public static int YB_WebSitUserRegister_YS(ProcContext p)
    {
        if (p.Scalar("SELECT 1 FROM AccountsInfo WHERE Accounts = @ACCOUNTS") != null)
        {
            p.Out("@ERRORMESSAGE", "此用户名已被注册，请换一个用户名。");
            return 2;
        }
        long now = (long)(DateTime.Now - new DateTime(1970, 1, 1)).TotalSeconds;
        p.Exec(@"INSERT INTO AccountsInfo (Accounts, LogonPass, InsurePass, Gender, SpreaderID, RegisterDate, LastLogonDate)
                 VALUES (@ACCOUNTS, @LOGONPASS, @INSUREPASS, @GENDER, @SPREADERID, @now, @now)", ("@now", now));
        object userId = p.Scalar("SELECT UserID FROM AccountsInfo WHERE Accounts = @ACCOUNTS");
        p.Exec("INSERT INTO IndividualDatum (UserID, Compellation, QQ, EMail, MobilePhone) VALUES (@id, @Compellation, @QQ, @EMAIL, @MOBILEPHONE)",
            ("@id", userId));
        p.Select("SELECT Accounts AS ACCOUNTS, UserID AS USERID, Score FROM AccountsInfo WHERE UserID = @id", ("@id", userId));
        return 1;
    }

    /// <summary>Adds an agent under the agent @AddAgentID (0: none). Returns 1 when added; 2 when his
    /// commission is above his parent's; 3, 4, 5 when the account, the QQ or the real name is taken.
    /// Caller: SpreadController.game.</summary>
    [Database("CXAgentDB")]
    public static int CX_AddAgent(ProcContext p)
    {
        if (p.Int("@AddAgentID") != 0 && p.Scalar("SELECT 1 FROM Agent WHERE ID = @AddAgentID AND AgentNum < @AgentNum") != null)
            return 2;
        if (p.Scalar("SELECT 1 FROM Agent WHERE AgentID = @AgentID") != null)
            return 3;
        if (p.Scalar("SELECT 1 FROM Agent WHERE QQ = @QQ") != null)
            return 4;
        if (p.Scalar("SELECT 1 FROM Agent WHERE TrueName = @TrueName") != null)
            return 5;
        p.Exec("INSERT INTO Agent (AgentID, AgentPwd, AgentNum, TrueName, QQ, AddAgentID) VALUES (@AgentID, @AgentPwd, @AgentNum, @TrueName, @QQ, @AddAgentID)");
        return 1;
    }
}
