using JaldeTra.Controllers;

namespace Common
{
    public static class CreateOrder
    {
        /// <summary>A new order id: the prefix, the time and a random tail (BaseController.HGetOrderIDByPrefix).</summary>
        public static string GetOrderIDByPrefix(string prefix)
        {
            return BaseController.HGetOrderIDByPrefix(prefix);
        }
    }
}
