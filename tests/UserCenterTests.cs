/*
 * Exercises the logged-in player's centre: login and its failure count, the game client's
 * hand-off, the account partials, password changes, moving gold into and out of the safe, and
 * selling gold in the trade mall. Each test makes its own player with Db.NewPlayer, logs in
 * through a Site, posts to UserCenter actions through Partial, and checks both the returned HTML
 * and the rows through Db. Gold is stored in units 10,000 times larger than the amounts the pages
 * show and the forms take. The trade test restores the shared TradeSet settings in finally blocks.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Xunit;

namespace Tests
{
    /// <summary>Jobs A3, A4, A6-A11, A12 (web page), A13 (web), A14 (pages): the player's own centre.</summary>
    public class UserCenterTests
    {
        /// <summary>
        /// Unlike Site.Login, it doesn't assert success and sends an empty captcha by default, so
        /// tests can inspect refusals in the raw JSON body.
        /// </summary>
        private static async Task<string> AjaxLogin(Site site, string account, string password, string captcha = "") =>
            (await site.Post("/UserCenter/AjaxLogin", ("login_username", account), ("login_password", password), ("login_captcha", captcha))).Body;

        /// <summary>
        /// The amounts are in database units. The returned Site is already logged in as the new
        /// player.
        /// </summary>
        private static async Task<(Site Site, int UserId, string Account)> LoggedIn(long score = 0, long insureScore = 0)
        {
            var (userId, account) = Db.NewPlayer(score, insureScore);
            return (await Site.LoggedIn(account), userId, account);
        }

        /// <summary>
        /// Requires 200 and returns the HTML fragment. The assertion message carries the status and
        /// body, so a redirect to login or an error page shows up in the failure.
        /// </summary>
        private static async Task<string> Partial(Site site, string action, params (string, string)[] form)
        {
            var (status, body, _) = await site.Post("/UserCenter/" + action, form);
            Assert.True(status == HttpStatusCode.OK, $"{action}: {(int)status}\n{body}");
            return body;
        }

        /// <summary>
        /// The column name is spliced into the SQL text, so callers pass only the fixed names Score
        /// or InsureScore.
        /// </summary>
        private static long Gold(int userId, string column) =>
            Convert.ToInt64(Db.Scalar("CXGameUserDB", $"SELECT {column} FROM AccountsInfo WHERE UserID = @u", ("@u", userId)));

        /// <summary>
        /// Fills in the real name, bank card, QQ and mobile. A13 shows that selling is refused
        /// until a card is bound.
        /// </summary>
        private static void BindBank(int userId) =>
            Db.Exec("CXGameUserDB", "UPDATE IndividualDatum SET Compellation = N'张三', BankName = N'工商银行', BankNum = '6222000011112222', " +
                "BankAddress = N'北京分行', QQ = '12345', MobilePhone = '13800000000' WHERE UserID = @u", ("@u", userId));

        [Fact]
        public async Task A3_LoginOpensTheCentreAndShowsThePlayer()
        {
            var site = new Site();
            // Without a login, the centre redirects to the login page; the Location uses a
            // lower-case "login".
            var (status, _, location) = await site.Get("/UserCenter/Center");
            Assert.Equal(HttpStatusCode.Redirect, status);
            Assert.Equal("/UserCenter/login", location);
            Assert.Contains("name=\"login_username\"", await site.Page("/UserCenter/Login"));
            Assert.Contains("/UserCenter/Login", await site.Page("/UserCenter/UserLoginStatus"));

            // 123450000 and 20000 in database units show as 12345 gold and 2 in the safe: the page
            // divides by 10,000 and drops the remainder.
            var (userId, account) = Db.NewPlayer(123450000, 20000);
            await site.Login(account, "pass123");
            Assert.Contains($"{account} 金币 12345 保险柜 2", await site.Page("/UserCenter/UserLoginStatus"));
            string center = await site.Page("/UserCenter/Center");
            Assert.Contains(account, center);
            Assert.Contains("show('PartialTradeMall')", center);
        }

        [Fact]
        public async Task A3_WrongPasswordsAreCountedAndThenNeedTheCaptcha()
        {
            var (_, account) = Db.NewPlayer();
            var site = new Site();
            await site.Login(account, "pass123");   // a right login clears this address's count
            // Each wrong password raises errornum by one, from 1 to 4.
            for (int n = 1; n <= 4; n++)
                Assert.Contains($"\"message\":\"用户名或密码错误\",\"errornum\":{n}", await AjaxLogin(site, account, "wrong"));
            // After four failures, a right password with a bad captcha is refused, so the captcha
            // is now required.
            Assert.Contains("验证码不正确", await AjaxLogin(site, account, "pass123", "nope"));
            await site.Login(account, "pass123");
            // A new browser without a captcha logs in at once. The count belongs to the address,
            // not the session, so this passes only because the login above cleared it.
            Assert.Contains("\"status\":1", await AjaxLogin(new Site(), account, "pass123"));
        }

        [Fact]
        public async Task A3_LockedAccountIsRefusedAndACheatRecordIsToldOnce()
        {
            var (locked, lockedAccount) = Db.NewPlayer();
            // Nullity = 1 marks the account as locked.
            Db.Exec("CXGameUserDB", "UPDATE AccountsInfo SET Nullity = 1 WHERE UserID = @u", ("@u", locked));
            var site = new Site();
            Assert.Contains("您的账号已被锁定,禁止登陆网站", await AjaxLogin(site, lockedAccount, "pass123"));
            // The refused login leaves no session, so the status widget doesn't name the account.
            Assert.DoesNotContain(lockedAccount, await site.Page("/UserCenter/UserLoginStatus"));

            var (cheat, cheatAccount) = Db.NewPlayer();
            // A cheat record makes the first login answer status 2 with the record's time. The
            // second login on the same Site answers 1, so the notice is given only once.
            Db.Exec("CXTreasureDB", "INSERT INTO usercheatList (userId, usetime) VALUES (@u, '2024-03-05 10:00:00')", ("@u", cheat));
            string first = await AjaxLogin(site, cheatAccount, "pass123");
            Assert.Contains("\"status\":2", first);
            Assert.Contains("记录时间：2024-03-05", first);
            Assert.Contains("\"status\":1", await AjaxLogin(site, cheatAccount, "pass123"));
        }

        [Fact]
        public async Task A3_GameClientTagsTwoAndThreeOpenRechargeAndTradeMall()
        {
            var (userId, _) = Db.NewPlayer();
            foreach (var (tag, target) in new[] { ("2", "PayTotal"), ("3", "TradeMall") })
            {
                var site = new Site();
                // Transfer hands off to LoginRoute with the tab name, and LoginRoute redirects to
                // the centre with that name as the fragment.
                var (_, _, route) = await site.Get($"/GameRoute/Transfer?uname={userId}&pwd={Db.Md5("pass123")}&tag={tag}&activtype=");
                Assert.Equal($"/UserCenter/LoginRoute?tag={target}", route);
                var (status, _, location) = await site.Get(route);
                Assert.Equal(HttpStatusCode.Redirect, status);
                Assert.Equal($"/UserCenter/Center#{target}", location);
            }
        }

        [Fact]
        public async Task A4_PartialExitEndsTheLogin()
        {
            var (site, _, account) = await LoggedIn();
            // PartialExit answers the body "0" rather than a redirect. Afterwards, the status
            // widget and the centre both treat the session as logged out.
            Assert.Equal("0", (await site.Get("/UserCenter/PartialExit")).Body);
            Assert.DoesNotContain(account, await site.Page("/UserCenter/UserLoginStatus"));
            Assert.Equal(HttpStatusCode.Redirect, (await site.Get("/UserCenter/Center")).Status);
        }

        [Fact]
        public async Task A6_AccountSummaryShowsAndRefreshesTheBalance()
        {
            var (site, userId, account) = await LoggedIn(123450000, 20000);
            // With regaccount, the summary carries the sign-up greeting naming that account.
            string info = await Partial(site, "PartialUserInfo", ("regaccount", account));
            Assert.Contains($"恭喜您，账号 {account} 注册成功！", info);
            Assert.Contains("<span id=\"score\">12345</span>", info);
            // The balances change behind the site's back, so UpdateUserinfo must read them afresh:
            // 70000 shows as 7 and 990000 as 99.
            Db.Exec("CXGameUserDB", "UPDATE AccountsInfo SET Score = 70000, InsureScore = 990000 WHERE UserID = @u", ("@u", userId));
            string updated = await Partial(site, "UpdateUserinfo");
            Assert.Contains("<span id=\"score\">7</span>", updated);
            Assert.Contains("<span id=\"insureScore\">99</span>", updated);
        }

        [Fact]
        public async Task A7_BankCardIsBoundAndShown()
        {
            var (site, userId, _) = await LoggedIn();
            // The real name is set first; the form sends the same name back as hide_bankaccount.
            Db.Exec("CXGameUserDB", "UPDATE IndividualDatum SET Compellation = N'李四' WHERE UserID = @u", ("@u", userId));
            Assert.Contains("未绑定", await Partial(site, "PartialBankInfo"));
            string bound = await Partial(site, "UpdateBankInfo", ("hide_bankaccount", "李四"), ("name_bankName", "建设银行"),
                ("name_bankNum", "6217000012345678"), ("name_bankOpenAddress", "上海分行"));
            Assert.Contains("银行卡绑定成功。", bound);
            Assert.Equal("6217000012345678", Db.Scalar("CXGameUserDB", "SELECT BankNum FROM IndividualDatum WHERE UserID = @u", ("@u", userId)));
            string view = await Partial(site, "PartialBankInfo");
            Assert.Contains("已绑定", view);
            Assert.Contains("value=\"建设银行\"", view);

            // Even with the card saved, this partial still asks for a card until QQ and mobile are
            // filled in. After that it calls the card bound and makes the mobile read-only.
            Assert.Contains("您还未绑定银行卡，请绑定", await Partial(site, "PartialBindInfo"));
            Db.Exec("CXGameUserDB", "UPDATE IndividualDatum SET QQ = '777', MobilePhone = '13900000000' WHERE UserID = @u", ("@u", userId));
            string bind = await Partial(site, "PartialBindInfo");
            Assert.Contains("银行卡已绑定，如需修改请联系客服", bind);
            Assert.Contains("value=\"13900000000\" readonly=readonly", bind);
        }

        [Fact]
        public async Task A8_LoginPasswordChangeChecksTheOldOneAndTheNewOneLogsIn()
        {
            var (site, _, account) = await LoggedIn();
            // The rules are tried one at a time: wrong old password, a new one under six
            // characters, then two new ones that differ. Only the last call changes anything.
            Assert.Contains("原密码不正确。", await Partial(site, "PartialULogonPass", ("current_password", "nope12"), ("new_password", "newpass1"), ("new_password2", "newpass1")));
            Assert.Contains("密码不能少于6位", await Partial(site, "PartialULogonPass", ("current_password", "pass123"), ("new_password", "abc"), ("new_password2", "abc")));
            Assert.Contains("两次输入的密码不一致", await Partial(site, "PartialULogonPass", ("current_password", "pass123"), ("new_password", "newpass1"), ("new_password2", "newpass2")));
            Assert.Contains("密码修改成功。", await Partial(site, "PartialULogonPass", ("current_password", "pass123"), ("new_password", "newpass1"), ("new_password2", "newpass1")));
            // A second browser must log in with the new password, proving that it was stored.
            await new Site().Login(account, "newpass1");
        }

        [Fact]
        public async Task A9_SafePasswordChangeChecksTheOldOne()
        {
            var (site, userId, _) = await LoggedIn();
            // The login password offered as the current one must fail, because the safe password
            // ("safe123" from Db.NewPlayer) is checked on its own.
            Assert.Contains("原密码不正确。", await Partial(site, "PartialUInInsurePass", ("current_password", "pass123"), ("new_password", "newsafe1"), ("new_password2", "newsafe1")));
            string mistake = await Partial(site, "PartialUInInsurePass", ("current_password", "safe123"), ("new_password", "newsafe1"), ("new_password2", "x"));
            Assert.Contains("两次输入的密码不一致", mistake);
            Assert.Contains("action=\"/UserCenter/PartialUInInsurePass\"", mistake);   // the safe password's form, not the login password's
            Assert.Contains("密码修改成功。", await Partial(site, "PartialUInInsurePass", ("current_password", "safe123"), ("new_password", "newsafe1"), ("new_password2", "newsafe1")));
            // The new safe password is stored as upper-case hex MD5, like the login password.
            Assert.Equal(Db.Md5("newsafe1"), Db.Scalar("CXGameUserDB", "SELECT InsurePass FROM AccountsInfo WHERE UserID = @u", ("@u", userId)));
        }

        [Fact]
        public async Task A10_SafeDepositMovesGoldIntoTheSafe()
        {
            var (site, userId, _) = await LoggedIn(1000000, 50000);
            // Depositing 30 moves 300000: the score falls from 1000000 to 700000 and the safe
            // rises from 50000 to 350000.
            Assert.Contains("操作成功。", await Partial(site, "PartialSaveScore", ("amount", "30")));
            Assert.Equal(700000, Gold(userId, "Score"));
            Assert.Equal(350000, Gold(userId, "InsureScore"));
            // 71 would need 710000, but only 700000 is left. Neither this refusal nor the one for
            // a fraction moves gold, as the final check shows.
            Assert.Contains("金币不足。", await Partial(site, "PartialSaveScore", ("amount", "71")));
            Assert.Contains("存入金额应为数字", await Partial(site, "PartialSaveScore", ("amount", "1.5")));
            Assert.Equal(700000, Gold(userId, "Score"));
        }

        [Fact]
        public async Task A11_SafeWithdrawalChecksBothPasswordsAndMovesGoldBack()
        {
            var (site, userId, _) = await LoggedIn(0, 500000);
            // The passwords are swapped in turn, so each field is checked against its own password
            // and refused with its own message.
            Assert.Contains("登录密码不正确。", await Partial(site, "PartialGetScore", ("amount", "20"), ("login_pwd", "safe123"), ("account_pwd", "safe123")));
            Assert.Contains("保险柜密码不正确。", await Partial(site, "PartialGetScore", ("amount", "20"), ("login_pwd", "pass123"), ("account_pwd", "pass123")));
            // 51 needs 510000, but the safe holds only 500000.
            Assert.Contains("金币不足。", await Partial(site, "PartialGetScore", ("amount", "51"), ("login_pwd", "pass123"), ("account_pwd", "safe123")));
            // Withdrawing 20 moves 200000: the safe falls from 500000 to 300000 and the score
            // rises from 0 to 200000.
            Assert.Contains("操作成功。", await Partial(site, "PartialGetScore", ("amount", "20"), ("login_pwd", "pass123"), ("account_pwd", "safe123")));
            Assert.Equal(200000, Gold(userId, "Score"));
            Assert.Equal(300000, Gold(userId, "InsureScore"));

            // IsInsureOperate = 0 forbids withdrawal even with both passwords right, and the safe
            // stays at 300000.
            Db.Exec("CXGameUserDB", "UPDATE IndividualDatum SET IsInsureOperate = 0 WHERE UserID = @u", ("@u", userId));
            Assert.Contains("不允许提取保险柜中的金币", await Partial(site, "PartialGetScore", ("amount", "1"), ("login_pwd", "pass123"), ("account_pwd", "safe123")));
            Assert.Equal(300000, Gold(userId, "InsureScore"));
        }

        [Fact]
        public async Task A10_A11_A13_APlayerInAGameCannotMoveGold()
        {
            var (site, userId, _) = await LoggedIn(5000000, 5000000);
            // The card is bound first, so the sale can't be refused for a missing card instead.
            BindBank(userId);
            // A GameScoreLocker row marks the player as in a game. Deposit, withdrawal and sale
            // must each refuse and leave both balances at 5000000.
            Db.Exec("CXTreasureDB", "INSERT INTO GameScoreLocker (UserID, KindID, ServerID) VALUES (@u, 1, 1)", ("@u", userId));
            Assert.Contains("您正在游戏中，请先退出游戏。", await Partial(site, "PartialSaveScore", ("amount", "1")));
            Assert.Contains("您正在游戏中，请先退出游戏。", await Partial(site, "PartialGetScore", ("amount", "1"), ("login_pwd", "pass123"), ("account_pwd", "safe123")));
            Assert.Contains("您正在游戏中，请先退出游戏。", await Partial(site, "PartialTradeMall", ("amount", "100"), ("login_pwd", "pass123"), ("account_pwd", "safe123"), ("opentime", "0-23")));
            Assert.Equal(5000000, Gold(userId, "Score"));
            Assert.Equal(5000000, Gold(userId, "InsureScore"));
        }

        [Fact]
        public async Task A12_PhoneNumberIsCheckedAndSaved()
        {
            var (site, userId, _) = await LoggedIn();
            // A ten-digit number starting with 2 is refused. The eleven-digit one is saved and
            // then shown in the form.
            Assert.Contains("手机号格式不正确", await Partial(site, "PartialPhoneInfo", ("name_mobile", "2380000000")));
            Assert.Contains("手机号绑定成功", await Partial(site, "PartialPhoneInfo", ("name_mobile", "13712345678")));
            Assert.Equal("13712345678", Db.Scalar("CXGameUserDB", "SELECT MobilePhone FROM IndividualDatum WHERE UserID = @u", ("@u", userId)));
            Assert.Contains("value=\"13712345678\"", await Partial(site, "PartialPhoneInfo"));
        }

        [Fact]
        public async Task A13_SaleLowersTheScoreAndWritesTheTrade()
        {
            var (site, userId, _) = await LoggedIn(5000000);
            BindBank(userId);
            string page = await Partial(site, "PartialTradeMall");
            Assert.Contains("name=\"opentime\" value=\"0-23\"", page);
            // Selling 200 takes 2000000: the score falls from 5000000 to 3000000, shown as 300.
            string sold = await Partial(site, "PartialTradeMall", ("amount", "200"), ("login_pwd", "pass123"), ("account_pwd", "safe123"), ("opentime", "0-23"));
            Assert.Contains("出售成功。", sold);
            Assert.Contains("<span id=\"score\">300</span>", sold);
            Assert.Equal(3000000, Gold(userId, "Score"));
            // ReGold is GoldSell less ServerCharge: 200 − 4 = 196. ScoreSell is the same sale in
            // database units.
            foreach (var (column, value) in new[] { ("ScoreSell", 2000000m), ("GoldSell", 200m), ("ServerCharge", 4m), ("ReGold", 196m), ("State", 0m) })
                Assert.Equal(value, Convert.ToDecimal(Db.Scalar("CXTreasureDB", $"SELECT {column} FROM Trade WHERE Userid = @u", ("@u", userId))));
        }

        [Fact]
        public async Task A13_EachTradeMallRuleRefuses()
        {
            var (site, userId, _) = await LoggedIn(5000000);
            // Every sale claims the hours 0-23 in opentime.
            async Task<string> Sell(string amount, string login = "pass123", string safe = "safe123") =>
                await Partial(site, "PartialTradeMall", ("amount", amount), ("login_pwd", login), ("account_pwd", safe), ("opentime", "0-23"));

            // The player holds 500 shown gold. Without a card the sale is refused. After BindBank,
            // a non-number, more than the 500 held, and 99 are each refused.
            Assert.Contains("您还没有绑定银行卡，请先绑定银行卡。", await Sell("100"));
            BindBank(userId);
            Assert.Contains("兑换金额错误", await Sell("abc"));
            Assert.Contains("金币不足。", await Sell("501"));
            Assert.Contains("出售金额不正确。", await Sell("99"));
            // The opening hours are set to only the hour after the current one, so the server's
            // own setting must refuse the sale.
            int hour = DateTime.Now.Hour + 1;
            Db.Exec("CXTreasureDB", "UPDATE TradeSet SET OpenTime = @o", ("@o", $"{hour}-{hour}"));
            try { Assert.Contains("不在交易时间内。", await Sell("100")); }   // the form's "0-23" doesn't open it
            finally { Db.Exec("CXTreasureDB", "UPDATE TradeSet SET OpenTime = N'0-23'"); }
            Assert.Contains("登录密码不正确。", await Sell("100", login: "wrong1"));
            Assert.Contains("保险柜密码不正确。", await Sell("100", safe: "wrong1"));
            // LeastCount = 1 makes the turnover check refuse. It goes back to 0 in the finally
            // block so that the later sales can pass.
            Db.Exec("CXTreasureDB", "UPDATE TradeSet SET LeastCount = 1");
            try { Assert.Contains("游戏流水不足，暂不能出售。", await Sell("100")); }
            finally { Db.Exec("CXTreasureDB", "UPDATE TradeSet SET LeastCount = 0"); }
            // None of the refusals moved any gold.
            Assert.Equal(5000000, Gold(userId, "Score"));

            // Three sales of 100 take the score from 5000000 to 2000000, and the fourth is refused
            // for the day's limit.
            for (int i = 0; i < 3; i++)
                Assert.Contains("出售成功。", await Sell("100"));
            Assert.Contains("今日出售次数已用完。", await Sell("100"));

            // A recharge award with PayAmount 100 and a game record losing 1000000, which is 100
            // shown gold, produce the turnover message. It appears instead of the daily-limit
            // refusal, so the turnover check comes first.
            Db.Exec("CXTreasureDB", "INSERT INTO SystemAward (UserID, Reason, Score, PayAmount, CollectDate) VALUES (@u, '周期内首次充值赠送', 0, 100, GETDATE())", ("@u", userId));
            // LeaveTime takes seconds since 1970, computed here from local time.
            long now = (long)(DateTime.Now - new DateTime(1970, 1, 1)).TotalSeconds;
            Db.Exec("CXTreasureDB", "INSERT INTO RecordUserGameInfo (UserID, KindID, ServerID, GameScore, LeaveTime) VALUES (@u, 1, 1, -1000000, @t)", ("@u", userId), ("@t", now));
            Assert.Contains("流水(100金币)未达到兑换要求(300金币),请您继续游戏", await Sell("100"));
            Assert.Equal(2000000, Gold(userId, "Score"));
        }

        [Fact]
        public async Task A14_RecordPagesNeedALoginAndRender()
        {
            var site = new Site();
            // An anonymous POST to a record partial is redirected to the login page instead of
            // being rendered.
            Assert.Equal("/UserCenter/Login", (await site.Post("/UserCenter/PartialPayRecord")).Location);
            (site, _, _) = await LoggedIn();
            // Each record partial must render and name the AjaxService endpoint that its page
            // loads data from.
            Assert.Contains("/AjaxService/GetNunCount", await Partial(site, "PartialGameRecord"));
            Assert.Contains("/AjaxService/GetUserGameRecordList", await Partial(site, "PartialUserGameRecord"));
            Assert.Contains("/AjaxService/GetPayRecord", await Partial(site, "PartialPayRecord"));
            Assert.Contains("/AjaxService/GetTranRecord", await Partial(site, "PartialTranRecord"));
        }
    }
}
