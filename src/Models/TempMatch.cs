using System.Web;

namespace JaldeTra.Models
{
    /// <summary>
    /// One place of a match's running ranking (CXTreasureDB..TempMatch): the player's shown id
    /// (ProcessManage.RandomId), his masked account, his score in shown units and his place.
    /// </summary>
    public class TempMatch
    {
        public int TMUserID { get; set; }
        public string Account { get; set; }
        public long TMScore { get; set; }
        public int RankNum { get; set; }
    }
}
