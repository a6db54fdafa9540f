-- Tables of the CXTreasureDB database that the site uses; loaded by the SQL Server stand-in at start.
-- Gold per currency unit: the code multiplies it by the amount and then applies the site's own in/out scale.
CREATE TABLE Setscore (configscore decimal(18,2) NOT NULL);
GO
INSERT INTO Setscore (configscore) VALUES (1);
GO
-- Description texts of the recharge and trade pages, read by position (Recharge, Exchange, Hk, Card, GoldCard).
CREATE TABLE PhoneInfo (Recharge nvarchar(max), Exchange nvarchar(max), Hk nvarchar(max), Card nvarchar(max), GoldCard nvarchar(max));
GO
CREATE TABLE ActivityShowSetting (ID int IDENTITY(1,1) PRIMARY KEY, ActiveCode nvarchar(50) NOT NULL, ActiveObject nvarchar(200), ActiveTime nvarchar(200), ActiveContent nvarchar(max), ActiveInfo nvarchar(max), Memo nvarchar(500), IsShow int, File1 image, File2 image);
GO
INSERT INTO ActivityShowSetting (ActiveCode, ActiveObject, ActiveTime, ActiveContent, ActiveInfo, Memo, IsShow) VALUES (N'CardType', N'', N'', N'任务奖励', N'任务奖励', N'', 1);
INSERT INTO ActivityShowSetting (ActiveCode, ActiveObject, ActiveTime, ActiveContent, ActiveInfo, Memo, IsShow) VALUES (N'Full', N'', N'', N'满局送金', N'满局送金', N'', 1);
INSERT INTO ActivityShowSetting (ActiveCode, ActiveObject, ActiveTime, ActiveContent, ActiveInfo, Memo, IsShow) VALUES (N'Trial', N'', N'', N'试玩送金', N'试玩送金', N'', 1);
INSERT INTO ActivityShowSetting (ActiveCode, ActiveObject, ActiveTime, ActiveContent, ActiveInfo, Memo, IsShow) VALUES (N'Recharge', N'', N'', N'充值送金', N'充值送金', N'', 1);
INSERT INTO ActivityShowSetting (ActiveCode, ActiveObject, ActiveTime, ActiveContent, ActiveInfo, Memo, IsShow) VALUES (N'Sign', N'', N'', N'签到送金', N'签到送金', N'', 1);
INSERT INTO ActivityShowSetting (ActiveCode, ActiveObject, ActiveTime, ActiveContent, ActiveInfo, Memo, IsShow) VALUES (N'Bind', N'', N'', N'绑定送金', N'绑定送金', N'', 1);
GO
-- TypeID 1 = announcement, 4 = news.
CREATE TABLE News (ID int IDENTITY(1,1) PRIMARY KEY, TypeID int NOT NULL, Title nvarchar(200), NewsContent nvarchar(max), CreateTime datetime DEFAULT (getdate()));
GO
CREATE TABLE Announce (AnnType int NOT NULL, AnnContent nvarchar(max));
GO
-- Read by position: Id, BankName, BankCardId, AcountName.
CREATE TABLE BankCardInfo (Id int IDENTITY(1,1) PRIMARY KEY, BankName nvarchar(64), BankCardId nvarchar(64), AcountName nvarchar(64));
GO
-- Online orders, written by NET_PW_AddOnLineOrder and settled by NET_PW_FillTxtOnLine_YS.
CREATE TABLE ONLINEORDER (OrderID nvarchar(32) NOT NULL PRIMARY KEY, OperUserID int, ShareID int NOT NULL, UserID int NOT NULL, Accounts nvarchar(31), CardTypeID int NOT NULL DEFAULT (0), CardTotal int NOT NULL DEFAULT (1), CardGold bigint NOT NULL DEFAULT (0), OrderAmount decimal(18,2) NOT NULL DEFAULT (0), PayAmount decimal(18,2) NOT NULL DEFAULT (0), OrderStatus int NOT NULL DEFAULT (0), IPAddress nvarchar(15), ApplyDate datetime NOT NULL DEFAULT (getdate()));
GO
CREATE TABLE globalshareinfo (ShareID int NOT NULL PRIMARY KEY, ShareName nvarchar(32));
GO
-- Manual bank-transfer requests, written by YB_RemittanceService.AddRemittance (Common/YB_Remittance.cs).
CREATE TABLE YB_Remittance (OrderID nvarchar(32) NOT NULL, RName nvarchar(32), RType nvarchar(50), RBank nvarchar(64), RDate nvarchar(32), RSite nvarchar(128), CheckCode nvarchar(16));
GO
-- The ways of a manual transfer that the recharge page offers (AjaxService/GetRemittanceType); the name chosen becomes YB_Remittance.RType.
CREATE TABLE RemittanceType (ID int IDENTITY(1,1) PRIMARY KEY, TypeName nvarchar(50) NOT NULL);
GO
-- Gold sales of the trade mall, written by YB_SellScore.
CREATE TABLE Trade (DJM nvarchar(50) NOT NULL, Userid int NOT NULL, ScoreSell bigint NOT NULL DEFAULT (0), GoldSell decimal(18,2) NOT NULL DEFAULT (0), ServerCharge decimal(18,2) NOT NULL DEFAULT (0), ReGold decimal(18,2) NOT NULL DEFAULT (0), SellType int, UserIP nvarchar(15), SaleDate datetime NOT NULL DEFAULT (getdate()), State int NOT NULL DEFAULT (0), RefuseReason nvarchar(200));
GO
-- Trade mall settings; OpenTime is "startHour-endHour".
CREATE TABLE TradeSet (State int, OpenDate nvarchar(50), OpenTime nvarchar(20), SaleTimes int NOT NULL DEFAULT (0), Ratio int, LeastScore bigint NOT NULL DEFAULT (0), ServerChargeRatio int NOT NULL DEFAULT (0), LeastCharge bigint, LeastPower int, LeastCount int, IsEnable int);
GO
CREATE TABLE RechargeSetting (ZhuanZhangZengSong int, WangYinZengSong int, ZengSongZhouQi int, LiuShuiBeiShu int, IsEnable int, StartTime datetime, MaxGetRechargeTimes int);
GO
CREATE TABLE SystemAward (ID int IDENTITY(1,1) PRIMARY KEY, UserID int NOT NULL, Reason nvarchar(100), Score bigint NOT NULL DEFAULT (0), PayAmount decimal(18,2), CollectDate datetime DEFAULT (getdate()));
GO
-- A player's gold before (Re...) and after a change that the site made, written by InsertScoreLog; TypeID 7 = recharge reward.
CREATE TABLE ScoreLog (ID int IDENTITY(1,1) PRIMARY KEY, OperateAdminID int NOT NULL DEFAULT (0), TypeID int NOT NULL, ReUserID int NOT NULL, ReScore bigint NOT NULL DEFAULT (0), Score bigint NOT NULL DEFAULT (0), ReInsureScore bigint NOT NULL DEFAULT (0), InsureScore bigint NOT NULL DEFAULT (0), Reason nvarchar(100), CreateIP nvarchar(15), CollectDate datetime DEFAULT (getdate()));
GO
-- LeaveTime and EnterTime hold the site's long time numbers (MyExtend.ToLongTime).
CREATE TABLE RecordUserGameInfo (RecordID int IDENTITY(1,1) PRIMARY KEY, UserID int NOT NULL, KindID int NOT NULL, ServerID int NOT NULL, wTableID int NOT NULL DEFAULT (0), EnterScore bigint NOT NULL DEFAULT (0), GameScore bigint NOT NULL DEFAULT (0), Revenue bigint NOT NULL DEFAULT (0), PlayTimeCount int, EnterTime bigint NOT NULL DEFAULT (0), LeaveTime bigint NOT NULL DEFAULT (0));
GO
-- Per-player game counters; Score and InsureScore live in CXGameUserDB..AccountsInfo.
CREATE TABLE GameScoreInfo (UserID int NOT NULL PRIMARY KEY, WinCount int NOT NULL DEFAULT (0), LostCount int NOT NULL DEFAULT (0), DrawCount int NOT NULL DEFAULT (0), FleeCount int NOT NULL DEFAULT (0), Revenue bigint NOT NULL DEFAULT (0));
GO
-- A player who sits in a game: his gold and safe are locked (YB_SaveInsureScore, YB_GetInsureScore_YS, YB_SellScore).
CREATE TABLE GameScoreLocker (UserID int NOT NULL PRIMARY KEY, KindID int NOT NULL DEFAULT (0), ServerID int NOT NULL DEFAULT (0), CollectDate datetime DEFAULT (getdate()));
GO
CREATE TABLE usercheatList (id int IDENTITY(1,1) PRIMARY KEY, userId int NOT NULL, usetime datetime NOT NULL DEFAULT (getdate()));
GO
-- TaskType 1 = match, 2 = card-hand task, 3 = daily rounds, 4 = recharge; StartDate/EndDate are long time numbers.
CREATE TABLE TaskInfo (TaskID int IDENTITY(1,1) PRIMARY KEY, TaskName nvarchar(50) NOT NULL, TaskType int NOT NULL, KindID int NOT NULL DEFAULT (0), ServerID int NOT NULL DEFAULT (0), Effective int NOT NULL DEFAULT (1), AwardValue bigint NOT NULL DEFAULT (0), Counts int NOT NULL DEFAULT (0), Complete int NOT NULL DEFAULT (0), Describe nvarchar(500), TaskMark nvarchar(50), StartDate bigint NOT NULL DEFAULT (0), EndDate bigint NOT NULL DEFAULT (0), Up decimal(18,2), Flor decimal(18,2));
GO
-- Status: 0 in progress, 1 claimable, 2 claimed (matches: 2 paid, 4 refused); Counts = times rewarded or match rank.
CREATE TABLE GameUserTask (UserID int NOT NULL, TaskID int NOT NULL, ServerID int NOT NULL DEFAULT (0), Status int NOT NULL DEFAULT (0), Progress bigint NOT NULL DEFAULT (0), Counts int NOT NULL DEFAULT (0));
GO
-- Match rewards per rank.
CREATE TABLE AwardTop (TaskID int NOT NULL, TopNum int NOT NULL, TopScore bigint NOT NULL DEFAULT (0));
GO
CREATE TABLE TempMatch (TMTaskID int NOT NULL, TMServerID int NOT NULL, TMUserID int NOT NULL, TMScore bigint NOT NULL DEFAULT (0));
GO
-- Recharge-reward draws: Status 1 unclaimed, 2 claimed; RandomNu is the gold won.
CREATE TABLE TaskUserPay (ID int IDENTITY(1,1) PRIMARY KEY, TaskID int NOT NULL, UserID int NOT NULL, Accounts nvarchar(31), RandomNu bigint NOT NULL DEFAULT (0), PayAmount decimal(18,2) NOT NULL DEFAULT (0), StartTime datetime NOT NULL DEFAULT (getdate()), Status int NOT NULL DEFAULT (1));
GO
-- PlayTime in seconds.
CREATE TABLE YB_TrialActivityConfig (Award bigint NOT NULL DEFAULT (0), PlayTime int NOT NULL DEFAULT (0));
GO
-- ActivityCenter
INSERT INTO YB_TrialActivityConfig (Award, PlayTime) VALUES (50000, 3600);
-- UserCenter accounts
-- The trade mall: open 0-23 h, 3 sales a day, at least 100 gold (1000000 in the database's units), 2% charge.
INSERT INTO TradeSet (State, OpenDate, OpenTime, SaleTimes, Ratio, LeastScore, ServerChargeRatio, LeastCharge, LeastPower, LeastCount, IsEnable) VALUES (1, N'', N'0-23', 3, 1, 1000000, 2, 0, 0, 0, 1);
-- The first recharge of a 7-day cycle is rewarded; gold can be sold only after turnover of 3 times it within the cycle.
INSERT INTO RechargeSetting (ZhuanZhangZengSong, WangYinZengSong, ZengSongZhouQi, LiuShuiBeiShu, IsEnable, StartTime, MaxGetRechargeTimes) VALUES (0, 0, 7, 3, 1, NULL, 1);
GO
-- AjaxService and Gameapi
INSERT INTO RemittanceType (TypeName) VALUES (N'网银转账');
INSERT INTO RemittanceType (TypeName) VALUES (N'ATM转账');
INSERT INTO RemittanceType (TypeName) VALUES (N'银行柜台转账');
GO
