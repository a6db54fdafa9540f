using System.Web;

namespace JaldeTra.Models
{
    /// <summary>
    /// One reward tier: the rank position TopNum and the score paid for it.
    /// </summary>
    public class RewardRules
    {
        /// <summary>
        /// 名次
        /// </summary>
        public int TopNum { set; get; }

        /// <summary>
        /// 奖励分数
        /// </summary>
        public decimal TopScore { set; get; }
    }
}
