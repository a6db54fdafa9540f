using System.Data;
using System.Data.SqlClient;
using DBUtility;

namespace Common
{
    /// <summary>A manual bank-transfer request that the back office checks against the order.</summary>
    public class YB_Remittance
    {
        public string OrderID { get; set; }
        /// <summary>The name of the account that paid.</summary>
        public string RName { get; set; }
        /// <summary>How the money was sent (bank counter, online bank, ...).</summary>
        public string RType { get; set; }
        public string RBank { get; set; }
        /// <summary>When the money was sent, as the player gave it.</summary>
        public string RDate { get; set; }
        public string RSite { get; set; }
        public string CheckCode { get; set; }
    }

    public class YB_RemittanceService
    {
        /// <summary>Writes the request into CXTreasureDB's YB_Remittance; gives the rows written.</summary>
        public int AddRemittance(YB_Remittance remittance)
        {
            string strQuery = "INSERT INTO YB_Remittance (OrderID, RName, RType, RBank, RDate, RSite, CheckCode) VALUES (@OrderID, @RName, @RType, @RBank, @RDate, @RSite, @CheckCode)";
            SqlParameter[] parameters = {
                new SqlParameter("@OrderID", remittance.OrderID),
                new SqlParameter("@RName", remittance.RName),
                new SqlParameter("@RType", remittance.RType),
                new SqlParameter("@RBank", remittance.RBank),
                new SqlParameter("@RDate", remittance.RDate),
                new SqlParameter("@RSite", remittance.RSite),
                new SqlParameter("@CheckCode", remittance.CheckCode) };
            return DBHelper.ExecuteNonQuery(DBHelper.TreasureDBConnStr, CommandType.Text, strQuery, parameters);
        }
    }
}
