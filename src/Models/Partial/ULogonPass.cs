using System.Web;

namespace JaldeTra.Models.Partial
{
    /// <summary>
    /// 用于更改登录密码表单
    /// </summary>
    public class ULogonPass : PartialModelBase
    {
    }
}
