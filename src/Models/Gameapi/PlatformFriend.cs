using System.Web;

namespace JaldeTra.Models.Gameapi
{
    /// <summary>
    /// Friend entry. Gender and Status are raw integer codes, and RecordDate is text, not a
    /// DateTime. Remark and Describe are two separate notes.
    /// </summary>
    public class PlatformFriend
    {
        /// <summary>
        /// 好友ID
        /// </summary>
        public int FriendID { get; set; }
        /// <summary>
        /// 性别
        /// </summary>
        public int Gender { get; set; }
        /// <summary>
        /// 好友昵称
        /// </summary>
        public string FriendName { get; set; }
        /// <summary>
        /// 在线状态
        /// </summary>
        public int Status { get; set; }
        /// <summary>
        /// 注册时间
        /// </summary>
        public string RecordDate { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string Remark { get; set; }
        /// <summary>
        /// 备注2
        /// </summary>
        public string Describe { get; set; }
    }
}
