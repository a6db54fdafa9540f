using System.Web;

namespace JaldeTra.Models.CXTreasureDB
{
    /// <summary>
    /// News item. TypeId is an integer category, and CreateTime is held as text, not a DateTime.
    /// </summary>
    public class News
    {
        /// <summary>
        /// 自增ID
        /// </summary>
        public int Id { set; get; }

        /// <summary>
        /// 标题
        /// </summary>
        public string Title { set; get; }

        /// <summary>
        /// 新闻内容
        /// </summary>
        public string NewsContent { set; get; }

        /// <summary>
        /// 新闻类型
        /// </summary>
        public int TypeId { set; get; }

        /// <summary>
        /// 创建时间
        /// </summary>
        public string CreateTime { set; get; }
    }
}
