using System.Collections.Generic;
using System.Data.SqlClient;
using DBUtility;

namespace JaldeTra.Models
{
    public class DAL_RemittanceType
    {
        /// <summary>
        /// The ways of a manual bank transfer that the recharge page offers (CXTreasureDB..RemittanceType);
        /// the chosen name is what UserCenter/PartialRemittance keeps as the transfer's RType.
        /// </summary>
        public List<string> GetRemittanceType()
        {
            List<string> types = new List<string>();
            using (SqlDataReader sdr = DBHelper.ExecuteReader(DBHelper.TreasureDBConnStr, System.Data.CommandType.Text, "SELECT TypeName FROM RemittanceType ORDER BY ID"))
            {
                while (sdr.Read())
                {
                    types.Add(sdr.GetString(0));
                }
            }
            return types;
        }
    }
}
