// Gameapi.cs: part of a stand-in for Microsoft SQL Server, for the site's development and tests.
// Stored procedures that the game client's API (GameapiController) calls, written from their callers.
namespace SqlServerStandIn;

public static partial class Procedures
{
    /// <summary>The private (room-card) tables that players opened, newest first. Caller: Gameapi.GetCustomRoomRecord.</summary>
    [Database("CXGameUserDB")]
    public static int YB_CustomGameRoomInfo(ProcContext p)
    {
        p.Select("SELECT CCID, KindID, ServerID, Prot, ReScore, PlayerCount, RuleNum, RoomID, Userid, STime, ETime FROM YB_CustomRoomRecord ORDER BY CCID DESC");
        return 0;
    }
}
