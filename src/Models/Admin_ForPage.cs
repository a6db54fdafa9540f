using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace JaldeTra.Models
{
    /// <summary>
    /// One page of a list, as the list pages receive it in JSON: the page asked for, the number of
    /// rows of all pages, the number of pages and the rows of this page.
    /// </summary>
    public class Admin_ForPage<T>
    {
        public Admin_ForPage(int pageSize, int pageIndex)
        {
            PageSize = pageSize;
            PageIndex = pageIndex;
            Rows = new List<T>();
        }

        public int PageSize { get; set; }
        /// <summary>The page, from 1.</summary>
        public int PageIndex { get; set; }
        public int RecordCount { get; set; }
        public int PageCount { get; set; }
        public List<T> Rows { get; set; }
    }

    /// <summary>
    /// Calls the paging procedure: SELECT fields FROM tables WHERE where ORDER BY order, one page of
    /// it, and the number of all rows in the output @RecordCount.
    /// </summary>
    public class Admin_ForPageHelper<T>
    {
        public string SPROCNAME = "Admin_ForPage";

        /// <summary>where and orderBy come without the WHERE and ORDER BY keywords.</summary>
        public SqlParameter[] GetPageSqlParmeter(string from, string fields, Admin_ForPage<T> page, string where, string orderBy)
        {
            SqlParameter[] param = {
                new SqlParameter("@TableName", from),
                new SqlParameter("@Fields", fields),
                new SqlParameter("@Where", where),
                new SqlParameter("@OrderBy", orderBy),
                new SqlParameter("@PageSize", page.PageSize),
                new SqlParameter("@PageIndex", page.PageIndex),
                new SqlParameter("@RecordCount", SqlDbType.Int) };
            param[6].Direction = ParameterDirection.Output;
            return param;
        }

        /// <summary>Puts the rows read into the page, with the count that the procedure gave back.</summary>
        public void SetPageCount(Admin_ForPage<T> page, SqlParameter[] param, List<T> rows)
        {
            page.Rows = rows;
            page.RecordCount = Convert.ToInt32(param[6].Value);
            page.PageCount = (page.RecordCount + page.PageSize - 1) / page.PageSize;
        }
    }
}
