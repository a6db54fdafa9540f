-- Tables of the CXServerInfoDB database that the site uses; loaded by the SQL Server stand-in at start.
CREATE TABLE GameKindItem (KindID int NOT NULL PRIMARY KEY, KindName nvarchar(32) NOT NULL, TypeID int NOT NULL DEFAULT (0));
GO
-- Game rooms; StartStatus 1 = open; DxServerAddr/WtServerAddr are numeric addresses.
CREATE TABLE GameRoomList (ListIndex int NOT NULL DEFAULT (0), StartStatus int NOT NULL DEFAULT (0), SortID int NOT NULL DEFAULT (0), KindID int NOT NULL, ServerID int NOT NULL PRIMARY KEY, StationID int NOT NULL DEFAULT (0), ServerPort int NOT NULL DEFAULT (0), OnLineCount int NOT NULL DEFAULT (0), RoomLessScore bigint NOT NULL DEFAULT (0), RoomType int NOT NULL DEFAULT (0), CellScore bigint NOT NULL DEFAULT (0), Revenue int NOT NULL DEFAULT (0), DxServerAddr bigint NOT NULL DEFAULT (0), WtServerAddr bigint NOT NULL DEFAULT (0), ServerName nvarchar(32) NOT NULL, SetOnlineCount int NOT NULL DEFAULT (0), IsInvitable int NOT NULL DEFAULT (0));
GO
