-- Tables of the CXGameUserDB database that the site uses; loaded by the SQL Server stand-in at start.
-- Player accounts; RegisterDate and LastLogonDate hold the site's long time numbers (read with Convert.ToInt64).
CREATE TABLE AccountsInfo (UserID int IDENTITY(1,1) PRIMARY KEY, Accounts nvarchar(31) NOT NULL, LogonPass nvarchar(32) NOT NULL, InsurePass nvarchar(32) NOT NULL DEFAULT (''), Gender tinyint NOT NULL DEFAULT (0), Nullity tinyint NOT NULL DEFAULT (0), Score bigint NOT NULL DEFAULT (0), InsureScore bigint NOT NULL DEFAULT (0), RegisterScore bigint NOT NULL DEFAULT (0), SpreaderID nvarchar(31), MoorMachine tinyint NOT NULL DEFAULT (0), MachineSerial nvarchar(64), RegisterDate bigint NOT NULL DEFAULT (0), LastLogonDate bigint NOT NULL DEFAULT (0));
GO
-- Player details; IsInsureOperate NULL or 1 allows taking gold out of the safe, 0 forbids it.
CREATE TABLE IndividualDatum (UserID int NOT NULL PRIMARY KEY, Compellation nvarchar(32), QQ nvarchar(32), EMail nvarchar(64), MobilePhone nvarchar(16), BankName nvarchar(64), BankNum nvarchar(32), BankAddress nvarchar(128), IsInsureOperate tinyint DEFAULT (1));
GO
-- Payment gateway settings; Types 0 web bank, 1 card, 2 wap; Isable 0 = enabled.
CREATE TABLE RechargeConfig (ID int IDENTITY(1,1) PRIMARY KEY, Name nvarchar(20) NOT NULL, MerNo nvarchar(64), KeyValue nvarchar(max), AuthorizationURL nvarchar(256), TransferURL nvarchar(256), APIName nvarchar(64), APIVersion nvarchar(64), PlatFormID nvarchar(64), PfxFile nvarchar(256), CerFile nvarchar(256), Password nvarchar(128), TerminalID nvarchar(64), ReturnURL nvarchar(256), WapReturnURL nvarchar(256), Isable int NOT NULL DEFAULT (0), Types int NOT NULL DEFAULT (0), PayBackURL nvarchar(256));
GO
-- Status 0 = friend request, 1 = friends.
CREATE TABLE PlatformFriend (InitiativeID int NOT NULL, PassiveID int NOT NULL, Status int NOT NULL DEFAULT (0), RecordDate datetime DEFAULT (getdate()), Remark nvarchar(100), Describe nvarchar(200));
GO
-- Read with SELECT *: the reward is the column at position 1.
CREATE TABLE YB_SignActivityConfig (ID int NOT NULL PRIMARY KEY, Award bigint NOT NULL DEFAULT (0));
GO
CREATE TABLE YB_BindingActive (USERID int NOT NULL, MachineSerial nvarchar(64) NOT NULL);
GO
CREATE TABLE YB_BindingActiveCfg (Award bigint NOT NULL DEFAULT (0));
GO
CREATE TABLE YB_VerifyPhone (Userid int NOT NULL, PhoneNum nvarchar(16) NOT NULL, VerifyCode nvarchar(8) NOT NULL, Rtime datetime DEFAULT (getdate()));
GO
CREATE TABLE RecordMACCount (mac nvarchar(64) NOT NULL PRIMARY KEY, mspreader nvarchar(31), mlastlogintime datetime, mlastendtime datetime);
GO
-- Private (room-card) tables that players opened, read by YB_CustomGameRoomInfo; STime/ETime are long time numbers.
CREATE TABLE YB_CustomRoomRecord (CCID int IDENTITY(1,1) PRIMARY KEY, KindID int NOT NULL, ServerID int NOT NULL, Prot int NOT NULL DEFAULT (0), ReScore bigint NOT NULL DEFAULT (0), PlayerCount int NOT NULL DEFAULT (0), RuleNum nvarchar(64), RoomID nvarchar(16), Userid int NOT NULL, STime bigint NOT NULL DEFAULT (0), ETime bigint NOT NULL DEFAULT (0));
GO
-- Example payment gateways (one row per gateway and use: Types 0 web online banking, 1 card, 2 mobile site).
-- GetRechargeConfig(types) takes the first usable row (Isable 0), so one web gateway at a time is switched on.
-- The gateways themselves are the stand-in on 127.0.0.1:18080; the return addresses are this site.
INSERT INTO RechargeConfig (Name, MerNo, KeyValue, AuthorizationURL, TransferURL, TerminalID, ReturnURL, PayBackURL, WapReturnURL, Isable, Types) VALUES (N'YB', N'10000', N'yb0-example-key', N'http://127.0.0.1:18080/yb/pay', N'http://127.0.0.1:18080/transfer', N'10001', N'http://127.0.0.1:8080/UserCenter/PayResult', N'http://127.0.0.1:8080/PayCallBack/YBBankCallBack', N'', 0, 0);
INSERT INTO RechargeConfig (Name, MerNo, KeyValue, AuthorizationURL, TransferURL, TerminalID, ReturnURL, PayBackURL, WapReturnURL, Isable, Types) VALUES (N'HX', N'10001', N'hx0-example-key', N'http://127.0.0.1:18080/hx/pay', N'http://127.0.0.1:18080/transfer', N'10001', N'http://127.0.0.1:8080/UserCenter/HXPayResult|http://127.0.0.1:8080/UserCenter/HXPayResult', N'http://127.0.0.1:8080/PayCallBack/HXBankCallBack', N'', 1, 0);
INSERT INTO RechargeConfig (Name, MerNo, KeyValue, AuthorizationURL, TransferURL, TerminalID, ReturnURL, PayBackURL, WapReturnURL, Isable, Types) VALUES (N'BF', N'10002', N'bf0-example-key', N'http://127.0.0.1:18080/bf/pay', N'http://127.0.0.1:18080/transfer', N'10001', N'http://127.0.0.1:8080/UserCenter/BaoFuPayResult', N'http://127.0.0.1:8080/PayCallBack/BaoFuBankCallBack', N'', 1, 0);
INSERT INTO RechargeConfig (Name, MerNo, KeyValue, AuthorizationURL, TransferURL, TerminalID, ReturnURL, PayBackURL, WapReturnURL, Isable, Types) VALUES (N'GFB', N'10003', N'gfb0-example-key', N'http://127.0.0.1:18080/gfb/pay', N'http://127.0.0.1:18080/transfer', N'10001', N'http://127.0.0.1:8080/UserCenter/GuoFuBaoPayResult', N'http://127.0.0.1:8080/PayCallBack/GuoFuBaoBankCallBack', N'http://127.0.0.1:8080/Wap/PayResult', 1, 0);
INSERT INTO RechargeConfig (Name, MerNo, KeyValue, AuthorizationURL, TransferURL, TerminalID, ReturnURL, PayBackURL, WapReturnURL, Isable, Types) VALUES (N'SQ', N'10004', N'sq0-example-key', N'http://127.0.0.1:18080/sq/pay', N'http://127.0.0.1:18080/transfer', N'10001', N'http://127.0.0.1:8080/UserCenter/SQPayResult', N'http://127.0.0.1:8080/PayCallBack/SQBankCallBack', N'', 1, 0);
INSERT INTO RechargeConfig (Name, MerNo, KeyValue, AuthorizationURL, TransferURL, TerminalID, ReturnURL, PayBackURL, WapReturnURL, Isable, Types) VALUES (N'ZF', N'10005', N'zf0-example-key', N'http://127.0.0.1:18080/zf/pay', N'http://127.0.0.1:18080/transfer', N'10001', N'http://127.0.0.1:8080/UserCenter/ZhiFuPayResult', N'http://127.0.0.1:8080/PayCallBack/ZhiFuBankCallBack', N'', 1, 0);
INSERT INTO RechargeConfig (Name, MerNo, KeyValue, AuthorizationURL, TransferURL, TerminalID, ReturnURL, PayBackURL, WapReturnURL, Isable, Types) VALUES (N'BB', N'10006', N'bb0-example-key', N'http://127.0.0.1:18080/bb/pay', N'http://127.0.0.1:18080/transfer', N'10001', N'http://127.0.0.1:8080/UserCenter/BiBiZhiFuPayResult', N'http://127.0.0.1:8080/PayCallBack/BiBiFuBankCallBack', N'', 1, 0);
INSERT INTO RechargeConfig (Name, MerNo, KeyValue, AuthorizationURL, TransferURL, TerminalID, ReturnURL, PayBackURL, WapReturnURL, Isable, Types) VALUES (N'HC', N'10007', N'hc0-example-key', N'http://127.0.0.1:18080/hc/pay', N'http://127.0.0.1:18080/transfer', N'10001', N'http://127.0.0.1:8080/UserCenter/HuiChaoPayResult', N'http://127.0.0.1:8080/PayCallBack/HCBankCallBack', N'', 1, 0);
INSERT INTO RechargeConfig (Name, MerNo, KeyValue, AuthorizationURL, TransferURL, TerminalID, ReturnURL, PayBackURL, WapReturnURL, Isable, Types) VALUES (N'QW', N'10008', N'qw0-example-key', N'http://127.0.0.1:18080/qw/pay', N'http://127.0.0.1:18080/transfer', N'10001', N'http://127.0.0.1:8080/UserCenter/CardPayResult', N'http://127.0.0.1:8080/PayCallBack/QWCardCallBack', N'', 1, 0);
INSERT INTO RechargeConfig (Name, MerNo, KeyValue, AuthorizationURL, TransferURL, TerminalID, ReturnURL, PayBackURL, WapReturnURL, Isable, Types) VALUES (N'YB', N'10009', N'yb1-example-key', N'http://127.0.0.1:18080/yb/pay', N'http://127.0.0.1:18080/transfer', N'10001', N'http://127.0.0.1:8080/UserCenter/CardPayResult', N'http://127.0.0.1:8080/PayCallBack/YBCardCallBack', N'', 0, 1);
INSERT INTO RechargeConfig (Name, MerNo, KeyValue, AuthorizationURL, TransferURL, TerminalID, ReturnURL, PayBackURL, WapReturnURL, Isable, Types) VALUES (N'BF', N'10010', N'bf1-example-key', N'http://127.0.0.1:18080/bf/pay', N'http://127.0.0.1:18080/transfer', N'10001', N'http://127.0.0.1:8080/UserCenter/BaoFuCardPayResult', N'http://127.0.0.1:8080/PayCallBack/BaoFuCardCallBack', N'', 1, 1);
INSERT INTO RechargeConfig (Name, MerNo, KeyValue, AuthorizationURL, TransferURL, TerminalID, ReturnURL, PayBackURL, WapReturnURL, Isable, Types) VALUES (N'ZF', N'10011', N'zf2-example-key', N'http://127.0.0.1:18080/zf/pay', N'http://127.0.0.1:18080/transfer', N'10001', N'', N'http://127.0.0.1:8080/PayCallBack/ZhiFuWapCallBack', N'http://127.0.0.1:8080/Wap/ZhiFuPayResult', 0, 2);
INSERT INTO RechargeConfig (Name, MerNo, KeyValue, AuthorizationURL, TransferURL, TerminalID, ReturnURL, PayBackURL, WapReturnURL, Isable, Types) VALUES (N'BB', N'10012', N'bb2-example-key', N'http://127.0.0.1:18080/bb/pay', N'http://127.0.0.1:18080/transfer', N'10001', N'', N'http://127.0.0.1:8080/PayCallBack/BiBiFuWapCallBack', N'http://127.0.0.1:8080/Wap/PayResult', 0, 2);
INSERT INTO RechargeConfig (Name, MerNo, KeyValue, AuthorizationURL, TransferURL, TerminalID, ReturnURL, PayBackURL, WapReturnURL, Isable, Types) VALUES (N'YB', N'10013', N'yb2-example-key', N'http://127.0.0.1:18080/yb/pay', N'http://127.0.0.1:18080/transfer', N'10001', N'', N'http://127.0.0.1:8080/PayCallBack/YBBankCallBackWap', N'http://127.0.0.1:8080/Wap/ResultYB', 0, 2);
INSERT INTO RechargeConfig (Name, MerNo, KeyValue, AuthorizationURL, TransferURL, TerminalID, ReturnURL, PayBackURL, WapReturnURL, Isable, Types) VALUES (N'ZFB', N'10014', N'zfb2-example-key', N'http://127.0.0.1:18080/zfb/pay', N'http://127.0.0.1:18080/transfer', N'10001', N'', N'http://127.0.0.1:8080/PayCallBack/ZFBWapWebBankCallBack', N'http://127.0.0.1:8080/Wap/BankPayFormZFBWAPWEBReturn', 0, 2);
INSERT INTO RechargeConfig (Name, MerNo, KeyValue, AuthorizationURL, TransferURL, TerminalID, ReturnURL, PayBackURL, WapReturnURL, Isable, Types) VALUES (N'BF', N'10016', N'bf2-example-key', N'http://127.0.0.1:18080/bf/pay', N'http://127.0.0.1:18080/transfer', N'10001', N'http://127.0.0.1:8080/UserCenter/BaoFuCardPayResult', N'http://127.0.0.1:8080/PayCallBack/BaoFuCardCallBack', N'', 0, 2);
GO
-- ActivityCenter
INSERT INTO YB_SignActivityConfig (ID, Award) VALUES (1, 10000);
INSERT INTO YB_SignActivityConfig (ID, Award) VALUES (2, 10000);
INSERT INTO YB_SignActivityConfig (ID, Award) VALUES (3, 10000);
INSERT INTO YB_SignActivityConfig (ID, Award) VALUES (4, 10000);
INSERT INTO YB_SignActivityConfig (ID, Award) VALUES (5, 10000);
INSERT INTO YB_SignActivityConfig (ID, Award) VALUES (6, 10000);
INSERT INTO YB_SignActivityConfig (ID, Award) VALUES (7, 20000);
INSERT INTO YB_BindingActiveCfg (Award) VALUES (100000);
GO
