/*
 * Checks that pages needing no database render. Renders fetches each path through one Site and
 * requires the page's <title> element to hold the given text exactly.
 */
using System.Threading.Tasks;
using Xunit;

namespace Tests
{
    /// <summary>Jobs P1-P4 and C1: the pages that need no database.</summary>
    public class PagesTests
    {
        private static async Task Renders(params (string Path, string Title)[] pages)
        {
            var site = new Site();
            foreach (var (path, title) in pages)
                Assert.Contains($"<title>{title}</title>", await site.Page(path));
        }

        [Fact]
        public async Task P1_HelpAndContactPages()
        {
            await Renders(
                ("/Agreement/Index", "用户协议"), ("/Contact/index", "联系我们"), ("/Customer/Index", "客户服务"),
                ("/Phone/index", "手机版"), ("/CustomerService/Index", "客服中心"), ("/CustomerService/FAQ", "常见问题"),
                ("/CustomerService/OnlineServer", "在线客服"), ("/CustomerService/CunKuan", "存款帮助"),
                ("/CustomerService/QuKuan", "取款帮助"));
            // This path does not render a page; it answers with a redirect whose Location is
            // /Contact.
            Assert.Equal("/Contact", (await new Site().Get("/Spread/contact")).Location);
        }

        [Fact]
        public Task P2_GamePages() => Renders(
            ("/GameView/Index", "下载试玩"), ("/GameBulletin/Index", "游戏公告"), ("/GameBulletin/Pk", "PK"),
            ("/GameBulletin/Exercise", "练习场"), ("/GameBulletin/Game_ZJH", "扎金花"), ("/GameBulletin/Game_BJL", "百家乐"),
            ("/GameBulletin/Game_DZPK", "德州扑克"), ("/GameBulletin/Game_GSWZ", "港式五张"), ("/GameBulletin/Game_NN", "牛牛"));

        /// <summary>
        /// DL and dl are both expected to render the same page, so the route must match either case
        /// of the action name.
        /// </summary>
        [Fact]
        public Task P3_Downloads() => Renders(("/DownLoad/DL", "游戏下载"), ("/DownLoad/dl", "游戏下载"), ("/DownLoad/APP", "手机APP下载"));

        [Fact]
        public Task C1_HomePage() => Renders(("/", "首页"), ("/Index/Index", "首页"));

        [Fact]
        public Task P4_HeaderFrame() => Renders(("/Iframe/Head", "头部框架"));
    }
}
