/*
 * Wraps a list of results with a status code and a message, filled either through the
 * three-argument constructor or by setting properties after the empty one.
 */
using System.Collections.Generic;
using System.Web;

namespace JaldeTra.Models.Gameapi
{
    public class DataList<T>
    {
        public DataList() {}

        public DataList(int status, string message, List<T> data)
        {
            this.Status = status;
            this.Message = message;
            this.Data = data;
        }

        public int Status { get; set; }
        public string Message { get; set; }
        public List<T> Data { get; set; }
    }
}
