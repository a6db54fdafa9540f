-- Tables of the CXAgentDB database that the site uses; loaded by the SQL Server stand-in at start.
-- Agents (promoters): AgentID is the agent's account (its sub-domain label), AddAgentID the parent's ID, AgentNum the commission ratio.
CREATE TABLE Agent (ID int IDENTITY(1,1) PRIMARY KEY, AgentID nvarchar(31) NOT NULL, AgentPwd nvarchar(32) NOT NULL, AgentNum float NOT NULL DEFAULT (0), TrueName nvarchar(32), QQ nvarchar(32), AddAgentID int NOT NULL DEFAULT (0));
GO
-- AgentID refers to Agent.ID.
CREATE TABLE AgentDomain (AgentID int NOT NULL, AgentDomain nvarchar(100) NOT NULL);
GO
CREATE TABLE AgentBaseURL (tgURL nvarchar(100), tgURL2 nvarchar(100), tgURL3 nvarchar(100));
GO
-- The base domains of the agents' promotion links ({agent}.{base}); *.localhost reaches this machine.
INSERT INTO AgentBaseURL (tgURL, tgURL2, tgURL3) VALUES (N'jaldetra.localhost:8080', N'', N'');
GO
