/*
 * Runs agent sign-up for logged-in users. The posted game form is checked for the verification
 * code and required fields, and the parent agent is found from the request host. The action then
 * derives the new agent's rate and creates the agent through a stored procedure. On success it
 * redirects to agent, which lists the new agent's promotion URLs built from the stored base
 * domains.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using JaldeTra.Models.Partial;
using JaldeTra.Models;
using DBUtility;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;

namespace JaldeTra.Controllers
{
    public class SpreadController : Controller
    {
        //
        // GET: /Spread/

        public ActionResult Index()
        {
            return View();
        }

        /// <summary>
        /// A user who is not logged in is sent to the home page instead of the form.
        /// </summary>
        public ActionResult game()
        {
            if (!UserCenterManage.IsLogin())
            {
                return RedirectToAction("index", "index");
            }
            AgentModel agentModel = new AgentModel();
            return View(agentModel);
        }


        [HttpPost]
        public ActionResult game(AgentModel agentModel)
        {
            if (!UserCenterManage.IsLogin())
            {
                return RedirectToAction("index", "index");
            }
            if (!WebSiteVerificationCode.CheckVCode(agentModel.Verifycode))
            {
                agentModel.EerrorMessage = WebSitMessage.WriteErrorMessage_Text("验证码不正确。");
                return View(agentModel);
            }
            if (string.IsNullOrEmpty(agentModel.AgentName) || string.IsNullOrEmpty(agentModel.AgentPwd))
            {
                agentModel.EerrorMessage = WebSitMessage.WriteErrorMessage_Text("信息填写不正确");
                return View(agentModel);
            }
            // When DomainManage gives an empty name or "www" for the host, the sign-up is
            // top-level and AddAgentID stays 0.
            string agentDomain = DomainManage.GetDomain(Request.Url.DnsSafeHost);
            int AddAgentID = 0;
            double selfAgentCS = 0;

            if (!string.IsNullOrEmpty(agentDomain) && agentDomain.ToLower() != "www")
            {
                string GetAddAgentIDSql = "SELECT ID,AgentNum from Agent where AgentID = @AgentID";

                using (SqlDataReader GetAddAgentIDReader = DBHelper.ExecuteReader(DBHelper.CXAgentDBConnStr, CommandType.Text, GetAddAgentIDSql,
                      new SqlParameter("@AgentID", agentDomain)
                  ))
                {

                    // If no Agent row matches, AddAgentID also stays 0, and the sign-up is treated
                    // as top-level below.
                    if (GetAddAgentIDReader.Read())
                    {
                        AddAgentID = GetAddAgentIDReader.GetInt32(0);
                        selfAgentCS = Convert.ToDouble(GetAddAgentIDReader["AgentNum"]);
                    }
                }
            }


            // A top-level agent gets the configured AgentCSNum. A sub-agent gets its parent's
            // AgentNum minus LAgentCSNumDiff; for example, a parent rate of 0.5 and a difference
            // of 0.1 give 0.4. A missing setting converts to 0.
            agentModel.AgentNum = AddAgentID == 0 ? Convert.ToDouble(ConfigurationManager.AppSettings["AgentCSNum"]) : (selfAgentCS - Convert.ToDouble(ConfigurationManager.AppSettings["LAgentCSNumDiff"]));

            SqlParameter[] SqlParame = new SqlParameter[]
               {
                    new SqlParameter("@return", SqlDbType.Int),              
                    new SqlParameter("@AddAgentID", AddAgentID),
                    new SqlParameter( "@AgentID",   agentModel.AgentName),
                    new SqlParameter( "@AgentPwd",   ProcessManage.MD5(agentModel.AgentPwd)),
                    new SqlParameter("@AgentNum",agentModel.AgentNum),
                new SqlParameter( "@TrueName",   agentModel.AgentTrueName), 
                 new SqlParameter( "@QQ",   agentModel.QQ)
               };
            // Only the return code is read back; the switch below turns it into the message.
            SqlParame[0].Direction = ParameterDirection.ReturnValue;
            DBHelper.ExecuteNonQuery(DBHelper.CXAgentDBConnStr, CommandType.StoredProcedure, "[CX_AddAgent]", SqlParame);
            int result = Convert.ToInt32(SqlParame[0].Value);
            // 1 means created and leaves the message empty. 2 means the rate exceeds the parent
            // agent's, 3 a taken agent account, 4 a taken QQ number and 5 a taken real name. Any
            // other code gives a generic server error.
            switch (result)
            {
                case 2: agentModel.EerrorMessage = "抽水比例不能高于上级代理"; break;
                case 3: agentModel.EerrorMessage = "此代理账号已经存在"; break;
                case 4: agentModel.EerrorMessage = "此QQ账号已经存在"; break;
                case 5: agentModel.EerrorMessage = "此真实姓名已经存在"; break;
                case 1: agentModel.EerrorMessage = string.Empty; break;
                default: agentModel.EerrorMessage = "服务器错误 请稍后再试"; break;
            }
            if (agentModel.EerrorMessage.Length == 0)
            {
                // The model is passed as route values, so its properties travel in the redirect
                // URL; blanking the password keeps it out of that URL.
                agentModel.AgentPwd = string.Empty;
                return RedirectToAction("agent", "Spread", agentModel);
            }
            return View(agentModel);

        }



        /// <summary>
        /// Renders the model rebuilt from the redirect's query string and does not check login.
        /// </summary>
        public ActionResult agent(AgentModel agentModel)
        {
            #region 推广URL

            string GetAgentBaseURLSql = @"SELECT tgURL,tgURL2,tgURL3 FROM AgentBaseURL";
            string tgURL = string.Empty;
            string tgURL2 = string.Empty;
            string tgURL3 = string.Empty;

            using (SqlDataReader GetAgentBaseURLReader = DBHelper.ExecuteReader(DBHelper.CXAgentDBConnStr, CommandType.Text, GetAgentBaseURLSql))
            {
                // Only the first AgentBaseURL row is used; with no row, all three bases stay empty
                // and so does the URL text.
                if (GetAgentBaseURLReader.Read())
                {
                    tgURL = GetAgentBaseURLReader["tgURL"].ToString();
                    tgURL2 = GetAgentBaseURLReader["tgURL2"].ToString();
                    tgURL3 = GetAgentBaseURLReader["tgURL3"].ToString();
                }
            }



            string url = "";
            if (!string.IsNullOrEmpty(tgURL))
            {


                url = string.Format("http://{0}.{1}", agentModel.AgentName, tgURL);
            }
            if (!string.IsNullOrEmpty(tgURL2))
            {


                url += string.Format("　http://{0}.{1}", agentModel.AgentName, tgURL2);
            }
            if (!string.IsNullOrEmpty(tgURL3))
            {
                url += string.Format("　http://{0}.{1}", agentModel.AgentName, tgURL3);
            }

            ViewData["tgurl"] = url;
            ViewData["agenturl"] = ConfigurationManager.AppSettings["AgentURL"];
            return View(agentModel);
            #endregion


        }

        public ActionResult contact()
        {
            return RedirectToAction("Index", "Contact");
        }
    }
}
