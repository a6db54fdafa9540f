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
