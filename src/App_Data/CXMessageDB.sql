-- Tables of the CXMessageDB database that the site uses; loaded by the SQL Server stand-in at start.
-- Game-client notice texts, looked up by MessageByte.
CREATE TABLE MessageBoxRecoid (MessageByte int NOT NULL PRIMARY KEY, MessageStr nvarchar(max));
GO
