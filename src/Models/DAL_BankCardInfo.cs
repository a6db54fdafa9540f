/*
 * Reads every row of the BankCardInfo table into a list of BankCardInfo objects describing the
 * transfer options.
 */
using System.Collections.Generic;
using System.Data.SqlClient;

namespace JaldeTra.Models
{
    public class DAL_BankCardInfo
    {
        /// <summary>
        /// 获取转账方式信息
        /// </summary>
        /// <returns></returns>
        public List<BankCardInfo> GetzhuanhuanInfo()
        {
            List<BankCardInfo> cards = new List<BankCardInfo>();
            // All columns are selected and read by position, so the table's column order decides
            // which value lands in which property.
            string str = "SELECT * from CXTreasureDB..BankCardInfo ";
            using (SqlDataReader sdr = DBUtility.DBHelper.ExecuteReader(DBUtility.DBHelper.TreasureDBConnStr, System.Data.CommandType.Text, str))
            {
                while (sdr.Read())
                {
                    BankCardInfo c = new BankCardInfo();
                    // Column 0 is not read, so Id stays zero; a NULL column becomes an empty
                    // string through ToString.
                    c.BankName = sdr[1].ToString();
                    c.BankCardId = sdr[2].ToString();
                    c.AcountName = sdr[3].ToString();
                    cards.Add(c);
                }
            }
            return cards;
        }
    }
}
