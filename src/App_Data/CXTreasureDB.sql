-- Tables of the CXTreasureDB database that the site uses; loaded by the SQL Server stand-in at start.
-- Manual bank-transfer requests, written by YB_RemittanceService.AddRemittance (Common/YB_Remittance.cs).
CREATE TABLE YB_Remittance (OrderID nvarchar(32) NOT NULL, RName nvarchar(32), RType nvarchar(50), RBank nvarchar(64), RDate nvarchar(32), RSite nvarchar(128), CheckCode nvarchar(16));
GO
