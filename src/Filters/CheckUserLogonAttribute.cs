using System.Web.Mvc;
using JaldeTra.Models;

namespace JaldeTra.Filters
{
    /// <summary>An action that needs a logged-in player sends anyone else to the login page.</summary>
    public class CheckUserLogonAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            if (!UserCenterManage.IsLogin())
                filterContext.Result = new RedirectResult("/UserCenter/Login");
        }
    }
}
