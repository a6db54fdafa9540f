/*
 * Drives the site's sign-up paths end to end: captcha, player registration, logout, the game
 * client's hand-off and agent sign-up. Each Site is a separate browser with its own cookie
 * session, and results are checked both in the returned pages and in the rows that Db reads back.
 * A captcha code belongs to one session, so Site.Captcha is always called on the same Site that
 * then posts the form. Names come from GUIDs so repeated runs don't collide with accounts made
 * earlier.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Xunit;

namespace Tests
{
    /// <summary>Jobs A1, A2, A4, A5 and A15: captcha, sign-up, logout, the game client's hand-off, agents.</summary>
    public class SignUpTests
    {
        /// <summary>
        /// "u" plus the first 11 hex digits of a new GUID gives a 12-character name that is, in
        /// practice, not yet taken and passes the site's name check, which "ab" fails below.
        /// </summary>
        private static string NewName() => "u" + Guid.NewGuid().ToString("N").Substring(0, 11);

        /// <summary>
        /// Returns the form as name/value pairs with valid defaults, so each caller changes only
        /// the field it tests. A2 later compares the stored hashes with "secret1" and "safe12". A
        /// null captcha is a placeholder that the refusal test overwrites per session.
        /// </summary>
        private static (string, string)[] RegisterForm(string name, string captcha, string trueName = "张三", string qq = "12345678") =>
            new[] { ("login_name", name), ("true_name", trueName), ("login_pwd", "secret1"), ("Insure_pwd", "safe12"), ("player_sex", "2"),
                    ("extra_qq", qq), ("verify_code", captcha), ("agentVal", "") };

        [Fact]
        public async Task A1_CaptchaImageCarriesTheCodeThatIsChecked()
        {
            var site = new Site();
            // Fetches the image once to check that it answers 200. Captcha then fetches a second
            // image, so the code used below is that later one.
            var (status, body, _) = await site.Get("/VerificationCode/VerifCodeImg");
            Assert.Equal(HttpStatusCode.OK, status);
            string code = await site.Captcha();
            // Picks a code sure to differ from the real one: "2222", or "3333" when the real code
            // is "2222".
            string wrong = code == "2222" ? "3333" : "2222";
            // The wrong code must be refused with the captcha message, and the same real code
            // still works on the next post, so a failed attempt doesn't spend it.
            var (_, page, _) = await site.Post("/Register/Index", RegisterForm(NewName(), wrong));
            Assert.Contains("验证码不正确。", page);
            // A redirect here shows the site accepted the code in lower case.
            var (registered, _, _) = await site.Post("/Register/Index", RegisterForm(NewName(), code.ToLower()));
            Assert.Equal(HttpStatusCode.Redirect, registered);
        }

        [Fact]
        public async Task A2_RegisterCreatesThePlayerLogsHimInAndSendsHimToTheDownload()
        {
            var site = new Site();
            string name = NewName();
            // Captcha is awaited before Post builds the form, on the same Site, so the code
            // matches this session.
            var (status, _, location) = await site.Post("/Register/Index", RegisterForm(name, await site.Captcha()));
            Assert.Equal(HttpStatusCode.Redirect, status);
            Assert.Equal("/DownLoad/dl", location);
            Assert.Contains("<title>游戏下载</title>", await site.Page(location));
            // Both passwords are stored as Db.Md5 of the plain text, upper-case hex MD5, so these
            // equalities prove the site hashed them that way.
            Assert.Equal(Db.Md5("secret1"), Db.Scalar("CXGameUserDB", "SELECT LogonPass FROM AccountsInfo WHERE Accounts = @a", ("@a", name)));
            Assert.Equal(Db.Md5("safe12"), Db.Scalar("CXGameUserDB", "SELECT InsurePass FROM AccountsInfo WHERE Accounts = @a", ("@a", name)));
            // The real name is kept in IndividualDatum, reached through AccountsInfo's UserID.
            Assert.Equal("张三", Db.Scalar("CXGameUserDB",
                "SELECT Compellation FROM IndividualDatum I JOIN AccountsInfo A ON A.UserID = I.UserID WHERE Accounts = @a", ("@a", name)));
            // Page demands 200, and anonymous visitors are sent to "/" (see A15), so this proves
            // that registration also logged the session in.
            Assert.Contains("<title>代理申请</title>", await site.Page("/Spread/game"));   // a page that needs a login

            // A fresh Site has no session, so the forgot-password page must render for anonymous
            // visitors.
            var (_, again, _) = await new Site().Get("/Register/ForgetPassword");
            Assert.Contains("忘记密码", again);
        }

        [Fact]
        public async Task A2_RegisterRefusesEachMistakeWithItsMessage()
        {
            var site = new Site();
            string taken = NewName();
            // Registers one name first so that the last case can hit the duplicate-name check.
            Assert.Equal(HttpStatusCode.Redirect, (await site.Post("/Register/Index", RegisterForm(taken, await site.Captcha()))).Status);
            // Each case breaks exactly one rule and expects its own message.
            var cases = new (string Message, (string, string)[] Form)[]
            {
                ("用户名格式不正确。", RegisterForm("ab", null)),
                ("请输入正确的真实姓名。", RegisterForm(NewName(), null, trueName: " ")),
                ("真是姓名格式不正确。", RegisterForm(NewName(), null, trueName: "张3")),
                ("QQ号码格式不正确。", RegisterForm(NewName(), null, qq: "12ab")),
                ("此用户名已被注册", RegisterForm(taken, null)),
            };
            foreach (var (message, form) in cases)
            {
                // A new Site per case gives each attempt its own session and captcha, so one
                // refusal can't affect the next.
                var other = new Site();
                string code = await other.Captcha();
                // Array elements of tuple type are variables, so assigning to form[i].Item2 writes
                // the code into the array that Post then reads.
                for (int i = 0; i < form.Length; i++)
                    if (form[i].Item1 == "verify_code")
                        form[i].Item2 = code;
                var (status, page, _) = await other.Post("/Register/Index", form);
                // A refusal answers 200 with the form again, not a redirect.
                Assert.Equal(HttpStatusCode.OK, status);
                Assert.Contains(message, page);
            }
        }

        [Fact]
        public async Task A4_ExitEndsTheLogin()
        {
            // Db.NewPlayer stores the hash of "pass123", the password that Login posts.
            var (_, account) = Db.NewPlayer();
            var site = new Site();
            await site.Login(account, "pass123");
            // Proves the session is logged in first, so the later redirect can only come from
            // Exit.
            Assert.Equal(HttpStatusCode.OK, (await site.Get("/Spread/game")).Status);
            var (status, _, location) = await site.Get("/Index/Exit");
            Assert.Equal(HttpStatusCode.Redirect, status);
            Assert.Equal("/", location);
            // After Exit, the same cookies no longer open the login-only page.
            Assert.Equal("/", (await site.Get("/Spread/game")).Location);
        }

        [Fact]
        public async Task A5_TransferLogsInByIdAndStoredHashThenFollowsTheTag()
        {
            // Transfer gets the numeric user id and the stored hash, not the account name and
            // plain password.
            var (userId, _) = Db.NewPlayer();
            string hash = Db.Md5("pass123");
            // With tag 4, activtype picks the activity page; both an empty activtype and 9 go to
            // the activity centre.
            var routes = new (string Query, string Location)[]
            {
                ("tag=0&activtype=", "/ActivityCenter/ShowAwards"), ("tag=1&activtype=", "/UserCenter/Center"),
                ("tag=4&activtype=", "/ActivityCenter"), ("tag=4&activtype=0", "/Register"),
                ("tag=4&activtype=1", "/ActivityCenter/TrialActivity"), ("tag=4&activtype=2", "/ActivityCenter/SignActivity"),
                ("tag=4&activtype=3", "/ActivityCenter/DayTask"), ("tag=4&activtype=4", "/ActivityCenter/ShowAwards"),
                ("tag=4&activtype=5", "/ActivityCenter/RechargeAward"), ("tag=4&activtype=6", "/ActivityCenter/PaiXing"),
                ("tag=4&activtype=7", "/ActivityCenter/BindingActive"), ("tag=4&activtype=8", "/Spread/game"),
                ("tag=4&activtype=9", "/ActivityCenter"), ("tag=5&activtype=", "/Contact"), ("tag=6&activtype=", "/Phone"),
                ("tag=7&activtype=", "/"),
            };
            foreach (var (query, location) in routes)
            {
                // A new Site per route proves that each hand-off logs in on its own.
                var site = new Site();
                var (_, _, to) = await site.Get($"/GameRoute/Transfer?uname={userId}&pwd={hash}&{query}");
                // The check ignores case so that a Location differing only in letter case passes.
                // The message names the query and the actual Location, so a failure shows which
                // route broke.
                Assert.True(string.Equals(location, to, StringComparison.OrdinalIgnoreCase), $"{query}: {to}");
                Assert.Equal(HttpStatusCode.OK, (await site.Get("/Spread/game")).Status);
            }

            var stranger = new Site();
            // The hash of a different password must log nobody in: the stranger is sent to "/" and
            // the login-only page stays closed.
            Assert.Equal("/", (await stranger.Get($"/GameRoute/Transfer?uname={userId}&pwd={Db.Md5("wrong")}&tag=1&activtype=")).Location);
            Assert.Equal("/", (await stranger.Get("/Spread/game")).Location);
        }

        /// <summary>
        /// Each call makes a new player and a separate browser logged in as him.
        /// </summary>
        private static Task<Site> LoggedIn() => Site.LoggedIn(Db.NewPlayer().Account);

        /// <summary>
        /// The captcha is fetched while the argument list is built, so it comes before Post sends,
        /// on the same Site.
        /// </summary>
        private static async Task<(HttpStatusCode Status, string Body, string Location)> ApplyAgent(Site site, string name, string trueName, string qq) =>
            await site.Post("/Spread/game", ("AgentName", name), ("AgentPwd", "agentpw"), ("AgentTrueName", trueName), ("QQ", qq),
                ("Verifycode", await site.Captcha()));

        [Fact]
        public async Task A15_AgentSignUpCreatesTheAgentAndShowsHisLinks()
        {
            Assert.Equal("/", (await new Site().Get("/Spread/game")).Location);
            var site = await LoggedIn();
            // Each value is kept so that the refusal cases below can reuse it to trip its
            // duplicate check.
            string name = NewName(), trueName = NewName(), qq = new Random().Next(100000, 999999999).ToString();
            var (status, _, location) = await ApplyAgent(site, name, trueName, qq);
            Assert.Equal(HttpStatusCode.Redirect, status);
            Assert.StartsWith("/Spread/agent?", location);
            // A top-level agent is stored with AgentNum 0.5 and his password as an MD5 hash.
            Assert.Equal(0.5, Convert.ToDouble(Db.Scalar("CXAgentDB", "SELECT AgentNum FROM Agent WHERE AgentID = @a", ("@a", name))));
            Assert.Equal(Db.Md5("agentpw"), Db.Scalar("CXAgentDB", "SELECT AgentPwd FROM Agent WHERE AgentID = @a", ("@a", name)));
            // The agent page shows a link on the agent's own sub-domain, built from his AgentID.
            Assert.Contains($"http://{name}.jaldetra.localhost:8080", await site.Page(location));

            // Signed up at an agent's own address, the new agent is his sub-agent, with a smaller commission.
            var sub = await LoggedIn();
            // Host changes only the Host header. The request still goes to Site.Url, but the site
            // sees it as arriving through the new agent's address.
            sub.Host = $"{name}.jaldetra.localhost";
            string child = NewName();
            Assert.Equal(HttpStatusCode.Redirect, (await ApplyAgent(sub, child, NewName(), NewName().Substring(1, 6))).Status);
            var parentId = Db.Scalar("CXAgentDB", "SELECT ID FROM Agent WHERE AgentID = @a", ("@a", name));
            // AddAgentID holds the parent's ID row key, not his AgentID name.
            Assert.Equal(parentId, Db.Scalar("CXAgentDB", "SELECT AddAgentID FROM Agent WHERE AgentID = @a", ("@a", child)));
            // The value is compared to six decimal places, as a database value converted to double
            // need not be exactly 0.45.
            Assert.Equal(0.45, Convert.ToDouble(Db.Scalar("CXAgentDB", "SELECT AgentNum FROM Agent WHERE AgentID = @a", ("@a", child))), 6);

            // Each case reuses one value from the first agent: an empty name fails the form check,
            // and the name, QQ and real name each trip their duplicate check. The other fields are
            // fresh, so only one rule fails at a time.
            var refusals = new (string Message, string Name, string TrueName, string QQ)[]
            {
                ("信息填写不正确", "", NewName(), "1"), ("此代理账号已经存在", name, NewName(), "2"),
                ("此QQ账号已经存在", NewName(), NewName(), qq), ("此真实姓名已经存在", NewName(), trueName, "3"),
            };
            foreach (var (message, agent, realName, number) in refusals)
                Assert.Contains(message, (await ApplyAgent(site, agent, realName, number)).Body);
            // True name and QQ are left out and a fixed code is sent, yet the page must still
            // report the captcha error.
            var (_, wrongCode, _) = await site.Post("/Spread/game", ("AgentName", NewName()), ("AgentPwd", "x"), ("Verifycode", "0000"));
            Assert.Contains("验证码不正确。", wrongCode);
        }
    }
}
