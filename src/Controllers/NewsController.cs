/*
 * Serves news pages from the treasure database. Index counts rows with TypeID 1 or 4, Detail loads
 * one such row's title and content by ID, and Ann takes the newest TypeID 1 row's content. Each
 * action runs its own query through DBHelper on TreasureDBConnStr, and any exception is logged
 * through CoSysLog instead of being rethrown.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Data.SqlClient;
using JaldeTra.Models.CXTreasureDB;
using System.Data;

namespace JaldeTra.Controllers
{
    public class NewsController : Controller
    {
        public ActionResult Index()
        {
            try
            {
                string strSql = "select count(1) from CXTreasureDB.dbo.News where TypeID IN (1,4)";
                object objResult = DBUtility.DBHelper.ExecuteScalar(DBUtility.DBHelper.TreasureDBConnStr, CommandType.Text, strSql);
                // A missing or NULL result counts as 0. If the query throws, NewsCounts is never
                // set, but the view is still returned.
                if (objResult == DBNull.Value || objResult == null)
                {
                    ViewBag.NewsCounts = 0;
                }
                else
                {
                    ViewBag.NewsCounts = Convert.ToInt32(objResult);
                }
            }
            catch (Exception ex)
            {
                CoSysLog.WriteErrorLog("NewsController-Index", ex);
            }
            return View();
        }
        public ActionResult Detail(int id)
        {
            News model = null;
            // The TypeID filter means an ID of any other type finds no row. The ID is sent as a
            // parameter rather than pasted into the SQL.
            string strSql = "select * from News where TypeID in (1,4) and ID=@ID";
            SqlParameter parameter = new SqlParameter("@ID", id);
            try
            {
                using (SqlDataReader reader = DBUtility.DBHelper.ExecuteReader(DBUtility.DBHelper.TreasureDBConnStr, CommandType.Text, strSql, parameter))
                {
                    if (reader.Read())
                    {
                        model = new News();
                        model.Title = reader["Title"].ToString();
                        model.NewsContent = reader["NewsContent"].ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                CoSysLog.WriteErrorLog("NewsController-Detail", ex);
            }
            // Model stays null both when no row matches and when the query fails, so both cases
            // redirect to the Index action of the Index controller.
            if (model == null)
                return RedirectToAction("Index", "Index");
            return View(model);
        }

        public ActionResult Ann()
        {
            string newContent = string.Empty;
            // Ordering by id descending with top 1 picks the highest-ID announcement.
            string strSql = "select top 1 ID,Title,NewsContent from News where TypeID=1 order by id desc";
            try
            {
                using (SqlDataReader reader = DBUtility.DBHelper.ExecuteReader(DBUtility.DBHelper.TreasureDBConnStr, CommandType.Text, strSql))
                {
                    if (reader.Read())
                    {
                        //公告
                        newContent = reader["NewsContent"].ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                CoSysLog.WriteErrorLog("NewsController-Ann", ex);
            }
            // Stays empty when no row exists or the read failed.
            ViewBag.newContent = newContent;
            return View();
        }

    }
}
