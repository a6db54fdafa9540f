// Activity.cs: part of a stand-in for Microsoft SQL Server, for the site's development and tests.
// Stored procedures of CXTreasureDB that the activity pages (ActivityCenterController, WapController) call to
// show a task's or a reward's state, written from their callers.
namespace SqlServerStandIn;

public static partial class Procedures
{
    /// <summary>Counts the player's GameUserTask rows for a card-type task, as a one-value result set.
    /// Caller: ActivityCenterController.GetTaskStatus (ExecuteScalar): 0 means the task is not created yet.</summary>
    [Database("CXTreasureDB")]
    public static int NET_countspaixing(ProcContext p)
    {
        p.Select("SELECT COUNT(1) FROM GameUserTask WHERE UserID = @UserID AND TaskID = @TaskID");
        return 0;
    }

    /// <summary>The trial-play reward's state for a player; @OutPlayerTime = seconds played (RecordUserGameInfo).
    /// Returns 0 when the activity is not open (no YB_TrialActivityConfig row), -1 when the player already has the
    /// reward (a SystemAward row with the reason 试玩活动奖励), -2 when the time played is under the PlayTime
    /// asked for, 1 when the reward can be claimed. Callers: ActivityCenterController.TrialActivity and
    /// WapController.Activity_TrialActivity.</summary>
    [Database("CXTreasureDB")]
    public static int YB_CheckTrialActivity_lz(ProcContext p)
    {
        var config = p.QueryRow("SELECT TOP 1 Award, PlayTime FROM YB_TrialActivityConfig");
        if (config == null)
            return 0;
        if (p.Scalar("SELECT 1 FROM SystemAward WHERE UserID = @USERID AND Reason = N'试玩活动奖励'") != null)
            return -1;
        long played = Convert.ToInt64(p.Scalar("SELECT ISNULL(SUM(PlayTimeCount), 0) FROM RecordUserGameInfo WHERE UserID = @USERID"));
        p.Out("@OutPlayerTime", (int)played);
        return played < Convert.ToInt64(config["PlayTime"]) ? -2 : 1;
    }
}
