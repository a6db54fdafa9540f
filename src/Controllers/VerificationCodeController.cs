/*
 * Returns a verification code image by creating a generator per request and sending its bytes as a
 * file.
 */
using System.Web;
using System.Web.Mvc;

namespace JaldeTra.Controllers
{
    public class VerificationCodeController : Controller
    {
        #region 生成验证码
        public ActionResult VerifCodeImg()
        {
            JaldeTra.Models.WebSiteVerificationCode D_VerificationCode = new Models.WebSiteVerificationCode();
            byte[] image = D_VerificationCode.CreateWebVCode();
            // The bytes are always labelled as JPEG, whatever format the generator produced.
            return this.File(image, "image/jpeg");
        }
        #endregion
    }
}
