using System.Web;

namespace JaldeTra.Models.CXTreasureDB
{
    /// <summary>
    /// 精彩活动
    /// </summary>
    public class ActivityShowSetting
    {
        /// <summary>
        /// 自增ID
        /// </summary>
        public int Id { set; get; }

        /// <summary>
        /// 是否显示
        /// </summary>
        public int IsShow { set; get; }

        /// <summary>
        /// 活动类型编码
        /// </summary>
        public string ActiveCode { set; get; }

        /// <summary>
        /// 活动对象
        /// </summary>
        public string ActiveObject { set; get; }

        /// <summary>
        /// 活动时间
        /// </summary>
        public string ActiveTime { set; get; }

        /// <summary>
        /// 活动内容
        /// </summary>
        public string ActiveContent { set; get; }

        /// <summary>
        /// 活动备注
        /// </summary>
        public string Memo { set; get; }

        /// <summary>
        /// 文件01
        /// </summary>
        public byte[] File1 { set; get; }

        /// <summary>
        /// 文件02
        /// </summary>
        public byte[] File2 { set; get; }
    }
}
