// Orders.cs: part of a stand-in for Microsoft SQL Server, for the site's development and tests.
// Stored procedures of CXTreasureDB about online recharge orders, written from their callers.
namespace SqlServerStandIn;

public static partial class Procedures
{
    /// <summary>Saves a new unpaid online order (OrderStatus 0) for the account being recharged.
    /// Callers: BaseController.AddOrder and UserCenterController's AddOrder copies; they read
    /// @strErrorDescribe as the message and treat a return of 0 as success.</summary>
    [Database("CXTreasureDB")]
    public static int NET_PW_AddOnLineOrder(ProcContext p)
    {
        if (p.Scalar("SELECT 1 FROM ONLINEORDER WHERE OrderID = @strOrderID") != null)
        {
            p.Out("@strErrorDescribe", "订单号已存在，请重新提交订单！");
            return 1;
        }
        object userId = p.Scalar("SELECT UserID FROM CXGameUserDB..AccountsInfo WHERE Accounts = @strAccounts");
        if (userId == null)
        {
            p.Out("@strErrorDescribe", "充值的游戏帐号不存在，请确认后重新提交！");
            return 2;
        }
        p.Exec(@"INSERT INTO ONLINEORDER (OrderID, OperUserID, ShareID, UserID, Accounts, CardTypeID, CardTotal, CardGold,
                     OrderAmount, PayAmount, OrderStatus, IPAddress, ApplyDate)
                 VALUES (@strOrderID, @dwOperUserID, @dwShareID, @UserID, @strAccounts, @dwCardTypeID, @dwCardTotal, @orderScore,
                     @dcOrderAmount, 0, 0, @strIPAddress, GETDATE())", ("@UserID", userId));
        return 0;
    }

    /// <summary>Settles an online order that a gateway reports paid: the unpaid order @strOrdersID becomes paid
    /// (OrderStatus 1) with the amount paid, and its gold (CardGold) goes to the player's Score, once.
    /// Caller: PayCallBackController.FillTxtOnLine (@isVB and @intCzType 0), which reads nothing back; a missing
    /// or already settled order changes nothing.</summary>
    [Database("CXTreasureDB")]
    public static int NET_PW_FillTxtOnLine_YS(ProcContext p)
    {
        Row order = p.QueryRow("SELECT UserID, CardGold FROM ONLINEORDER WHERE OrderID = @strOrdersID");
        if (order == null)
        {
            p.Out("@strErrorDescribe", "订单不存在！");
            return 1;
        }
        if (p.Exec("UPDATE ONLINEORDER SET OrderStatus = 1, PayAmount = @strOrderAmount WHERE OrderID = @strOrdersID AND OrderStatus = 0") == 0)
        {
            p.Out("@strErrorDescribe", "订单已处理！");
            return 2;
        }
        p.Exec("UPDATE CXGameUserDB..AccountsInfo SET Score = Score + @gold WHERE UserID = @UserID",
            ("@gold", order["CardGold"]), ("@UserID", order["UserID"]));
        p.Out("@strErrorDescribe", "充值成功！");
        return 0;
    }
}
