/*
 * Pay carries payment form data, and its two read-only minimum amounts come from
 * ProcessManage.BanktransferMin and PayConfig.WangYinMin. PayConfig reads its minimum and maximum
 * amounts from appSettings once, when its static fields are first initialized, so these values
 * stay fixed for the life of the application domain.
 */
using System;
using System.Web;
using Model.CXGameUserDB;
using System.Configuration;

namespace JaldeTra.Models.Partial
{
    public class Pay : PartialModelBase
    {
        /// <summary>
        /// 最低支付金额
        /// </summary>
        public int MinPayAmount
        {
            // Read on every access, so it returns the current value of
            // ProcessManage.BanktransferMin.
            get { return ProcessManage.BanktransferMin; }
        }

        //微银的最低支付金额
        public int MinWangYinPayAmount
        {
            get { return PayConfig.WangYinMin; }
        }
       

        /// <summary>
        /// 支付卡掉时使用
        /// </summary>
        public string PayAccount { set; get; }

        /// <summary>
        /// 银行卡上填写的验证码
        /// </summary>
        public string CheckCode { set; get; }

        /// <summary>
        /// 支付配置类
        /// </summary>
        public RechargeConfig RechargeConfig { set; get; }

        /// <summary>
        /// 卡掉中的退还金额
        /// </summary>
        public RechargeConfig RechargeConfigCard { set; get; }


        /// <summary>
        /// 交易与充值的描述 参数1为最小交易或充值比例  参数2为比率 后期配置文件改变后都改为文件读取
        /// </summary>
        public string[] PayOrTradeDescription { set; get; }
    }
    public static class PayConfig
    {
        //支付的最小值
        public static int WangYinMin = Convert.ToInt32(ConfigurationManager.AppSettings["WangYinMin"]); //微银
        public static int ZhuanZhangMin = Convert.ToInt32(ConfigurationManager.AppSettings["ZhuanZhangMin"]);  //转账

        //在线支付的最大值
        public static int Recharge_ZFBMax = Convert.ToInt32(ConfigurationManager.AppSettings["Recharge_ZFBMax"]); //在线支付宝
        public static int Recharge_YBMax = Convert.ToInt32(ConfigurationManager.AppSettings["Recharge_YBMax"]); //银联支付
    }
}
