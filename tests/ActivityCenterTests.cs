using System;
using System.Globalization;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace Tests
{
    /// <summary>Jobs E1-E7: the activity pages of ActivityCenter (the claims themselves are AjaxService's).</summary>
    public class ActivityCenterTests
    {
        /// <summary>
        /// The text that a visitor who is not logged in gets on each activity page and from
        /// PaiXingData, as checked by the last test.
        /// </summary>
        private const string LoginPrompt = "请<a href=\"/UserCenter/Login\" style=\" color:#ffffff;\">登陆</a>后再来领取...";

        /// <summary>An open room of a new server and kind; returns its ServerID, which is also its KindID.</summary>
        private static int NewRoom(string name)
        {
            // The new id is one above the largest ServerID, and ISNULL makes it 1 when the table
            // is empty. KindID gets the same value, so the room is also its own kind.
            int id = Convert.ToInt32(Db.Scalar("CXServerInfoDB", "SELECT ISNULL(MAX(ServerID), 0) + 1 FROM GameRoomList"));
            Db.Exec("CXServerInfoDB", "INSERT INTO GameRoomList (StartStatus, KindID, ServerID, ServerName) VALUES (1, @id, @id, @name)",
                ("@id", id), ("@name", name));
            return id;
        }

        private static int NewTask(int type, int room, string name, long award = 0, int counts = 0, int complete = 0)
        {
            // The row is stored with Effective = 1 and StartDate = 0, and its name doubles as its
            // Describe. The id is then looked up by name, so callers add a tag to keep names
            // unique.
            Db.Exec("CXTreasureDB", "INSERT INTO TaskInfo (TaskName, TaskType, KindID, ServerID, Effective, AwardValue, Counts, Complete, Describe, StartDate) " +
                "VALUES (@n, @t, @r, @r, 1, @a, @c, @done, @n, 0)", ("@n", name), ("@t", type), ("@r", room), ("@a", award), ("@c", counts), ("@done", complete));
            return Convert.ToInt32(Db.Scalar("CXTreasureDB", "SELECT TaskID FROM TaskInfo WHERE TaskName = @n", ("@n", name)));
        }

        /// <summary>
        /// In E2, status 0 gives the grey task button, 1 the GetAward button and 2 the grey award
        /// button. Progress is rounds played, and Counts is how often the player was rewarded.
        /// </summary>
        private static void UserTask(int userId, int taskId, int status, int progress, int counts) =>
            Db.Exec("CXTreasureDB", "INSERT INTO GameUserTask (UserID, TaskID, Status, Progress, Counts) VALUES (@u, @t, @s, @p, @c)",
                ("@u", userId), ("@t", taskId), ("@s", status), ("@p", progress), ("@c", counts));

        /// <summary>The part of a page from a text (a task's name) to the end of its table.</summary>
        private static string Row(string page, string from)
        {
            int at = page.IndexOf(from, StringComparison.Ordinal);
            Assert.True(at >= 0, $"{from} not on the page");
            // The slice runs from the first occurrence of the text to the next "</table>". If no
            // such tag follows, IndexOf gives -1 and Substring throws.
            return page.Substring(at, page.IndexOf("</table>", at, StringComparison.Ordinal) - at);
        }

        /// <summary>
        /// For example, 25000 becomes "2.5000". The invariant culture keeps the decimal point a dot
        /// on any machine.
        /// </summary>
        private static string Gold(long value) => (value / 10000m).ToString("f4", CultureInfo.InvariantCulture);

        [Fact]
        public async Task E1_IndexListsShownActivitiesAndImgServesTheirImages()
        {
            string code = "c" + Guid.NewGuid().ToString("N").Substring(0, 10);
            string image = "image-" + code;
            Db.Exec("CXTreasureDB", "INSERT INTO ActivityShowSetting (ActiveCode, ActiveContent, ActiveObject, IsShow, File1) VALUES (@c, @content, @o, 1, @f)",
                ("@c", code), ("@content", "<b>content-" + code + "</b>"), ("@o", "object-" + code), ("@f", Encoding.ASCII.GetBytes(image)));
            // This row leaves IsShow unset, and its content must not appear on the index page.
            Db.Exec("CXTreasureDB", "INSERT INTO ActivityShowSetting (ActiveCode, ActiveContent) VALUES (@c, @content)",
                ("@c", "h" + code), ("@content", "hidden-" + code));

            var site = new Site();
            string page = await site.Page("/ActivityCenter/Index");
            Assert.Contains("<b>content-" + code + "</b>", page);
            Assert.Contains("object-" + code, page);
            // The link appears HTML-encoded on the page, so the query's & is written as &amp;
            // here, while the request below uses a plain &.
            Assert.Contains($"/ActivityCenter/Img?c={code}&amp;t=1", page);
            Assert.DoesNotContain("hidden-" + code, page);

            // Img returns the File1 bytes, so the body is exactly the ASCII text stored above. For
            // t=2 the body is empty because no second file was stored.
            Assert.Equal(image, await site.Page($"/ActivityCenter/Img?c={code}&t=1"));
            Assert.Equal("", await site.Page($"/ActivityCenter/Img?c={code}&t=2"));
            Assert.Contains("奖励展示", await site.Page("/ActivityCenter/ShowAwards"));
        }

        [Fact]
        public async Task E2_PaiXingShowsEachTaskWithTheButtonOfItsStatus()
        {
            var (userId, account) = Db.NewPlayer();
            string tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            int room = NewRoom("room-" + tag);
            // Only this task has an award and counts. It has no GameUserTask row, so it must show
            // progress 0 and the GetTask button.
            int fresh = NewTask(2, room, "fresh-" + tag, award: 25000, counts: 3, complete: 10);
            int playing = NewTask(2, room, "playing-" + tag, complete: 10);
            int done = NewTask(2, room, "done-" + tag);
            int claimed = NewTask(2, room, "claimed-" + tag);
            UserTask(userId, playing, 0, 4, 0);
            UserTask(userId, done, 1, 10, 0);
            UserTask(userId, claimed, 2, 10, 1);

            var site = await Site.LoggedIn(account);
            string page = await site.Page("/ActivityCenter/PaiXing");
            Assert.Contains("room-" + tag, page);
            string row = Row(page, "fresh-" + tag);
            // The award of 25000 is printed as 25000 / 10000 = 2.5000.
            Assert.Contains("奖励 2.5000 金币", row);
            Assert.Contains("可领取 3 次", row);
            Assert.Contains("任务进度：0/10", row);
            Assert.Contains($"onclick=\"GetTask({fresh})\" ><img src=\"/images/renwu.png\"", row);
            row = Row(page, "playing-" + tag);
            Assert.Contains("任务进度：4/10", row);
            Assert.Contains("onclick=\"\" ><img src=\"/images/renwu1.png\"", row);
            Assert.Contains($"onclick=\"GetAward({done})\" ><img src=\"/images/jiangli.png\"", Row(page, "done-" + tag));
            Assert.Contains("onclick=\"\" ><img src=\"/images/jiangli1.png\"", Row(page, "claimed-" + tag));

            // Post returns three values, and the middle one is the response body.
            var (_, data, _) = await site.Post("/ActivityCenter/PaiXingData");
            Assert.Contains($"onclick=\"GetAward({done})\" id=\"btn_{done}\"", Row(data, "done-" + tag));
        }

        [Fact]
        public async Task E3_DayTaskShowsRoundsPlayedAndTimesRewarded()
        {
            var (userId, account) = Db.NewPlayer();
            string tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            int room = NewRoom("room-" + tag);
            int started = NewTask(3, room, "started-" + tag, award: 30000, counts: 5, complete: 20);
            int untouched = NewTask(3, room, "untouched-" + tag, complete: 20);
            // Status 1 with 7 rounds played and 2 rewards given, so the page must offer
            // DrawDayTask and show 7 and 2.
            UserTask(userId, started, 1, 7, 2);

            string page = await (await Site.LoggedIn(account)).Page("/ActivityCenter/DayTask");
            string row = Row(page, "started-" + tag);
            // The award of 30000 is printed as 3.0000, with Complete = 20 as the rounds needed and
            // Counts = 5 as the daily limit.
            Assert.Contains("满 20 局，奖励 3.0000 金币，每天奖励 5 次", row);
            Assert.Contains($"onclick=\"DrawDayTask({started})\" id=\"drawButton_{started}\"><img src=\"/images/jiangli.png\"", row);
            Assert.Contains($"已玩 7 局 已奖励 <span id=\"drawed_{started}\">2</span> 次", row);
            row = Row(page, "untouched-" + tag);
            Assert.Contains($"id=\"drawButton_{untouched}\"><img src=\"/images/renwu1.png\"", row);
            Assert.Contains($"已玩 0 局 已奖励 <span id=\"drawed_{untouched}\">0</span> 次", row);
        }

        [Fact]
        public async Task E4_TrialActivityShowsTimePlayedAndWhetherItCanBeClaimed()
        {
            var (userId, account) = Db.NewPlayer();
            // The test reads the first config row instead of writing one, so its expectations
            // follow whatever award and play time the database holds.
            long award = Convert.ToInt64(Db.Scalar("CXTreasureDB", "SELECT TOP 1 Award FROM YB_TrialActivityConfig"));
            int playTime = Convert.ToInt32(Db.Scalar("CXTreasureDB", "SELECT TOP 1 PlayTime FROM YB_TrialActivityConfig"));
            // Each call adds a record, and the page must add them up: after playTime − 1 seconds
            // and then 1 more second it shows playTime.
            void Play(int seconds) => Db.Exec("CXTreasureDB", "INSERT INTO RecordUserGameInfo (UserID, KindID, ServerID, PlayTimeCount) VALUES (@u, 1, 1, @s)",
                ("@u", userId), ("@s", seconds));
            // For example, 3725 seconds gives 1小时2分钟5秒.
            string Time(int seconds) => $"{seconds / 3600}小时{seconds / 60 % 60}分钟{seconds % 60}秒";
            var site = await Site.LoggedIn(account);

            // One second short of the required time, so the reward link carries no onclick and the
            // grey image.
            Play(playTime - 1);
            string page = await site.Page("/ActivityCenter/TrialActivity");
            Assert.Contains($"<span id=\"award\">{Gold(award)}</span>", page);
            // The required seconds are shown as minutes rounded up: 90 gives 2 and 60 gives 1.
            Assert.Contains($"<span id=\"playTime\">{(playTime + 59) / 60}</span>", page);
            Assert.Contains("试玩房间游戏时长&nbsp;&nbsp;" + Time(playTime - 1), page);
            Assert.Contains("<a href=\"###\"  id=\"lnkGetReward\" ><img src=\"/images/renwu1.png\"", page);

            Play(1);
            page = await site.Page("/ActivityCenter/TrialActivity");
            Assert.Contains("试玩房间游戏时长&nbsp;&nbsp;" + Time(playTime), page);
            Assert.Contains("onclick=\"javascript:GetTrial()\" id=\"lnkGetReward\" ><img src=\"/images/jiangli.png\"", page);

            // A SystemAward row with this reason counts as the trial reward already taken.
            Db.Exec("CXTreasureDB", "INSERT INTO SystemAward (UserID, Reason, Score) VALUES (@u, N'试玩活动奖励', @a)", ("@u", userId), ("@a", award));
            page = await site.Page("/ActivityCenter/TrialActivity");
            Assert.Contains("您已经领取过奖励。", page);
            Assert.DoesNotContain("GetTrial()\"", page);
        }

        [Fact]
        public async Task E5_RechargeAwardListsTodaysUnclaimedRecharges()
        {
            var (userId, account) = Db.NewPlayer();
            string tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            int task = NewTask(4, 0, "recharge-" + tag, award: 30000);
            // Bounds with two decimals check that the page prints them as 100.01 and 499.99.
            Db.Exec("CXTreasureDB", "UPDATE TaskInfo SET Up = 499.99, Flor = 100.01 WHERE TaskID = @t", ("@t", task));
            int Pay(decimal amount, DateTime time, int status)
            {
                Db.Exec("CXTreasureDB", "INSERT INTO TaskUserPay (TaskID, UserID, Accounts, RandomNu, PayAmount, StartTime, Status) VALUES (@t, @u, @a, 500, @p, @time, @s)",
                    ("@t", task), ("@u", userId), ("@a", account), ("@p", amount), ("@time", time), ("@s", status));
                // The largest ID, read right after the insert, is taken as the id of the row just
                // added.
                return Convert.ToInt32(Db.Scalar("CXTreasureDB", "SELECT MAX(ID) FROM TaskUserPay"));
            }
            int today = Pay(123.45m, DateTime.Now, 1);
            // One hour before today's midnight, so this payment belongs to yesterday and must not
            // be listed.
            Pay(67.89m, DateTime.Now.Date.AddHours(-1), 1);
            // A payment made today but with status 2 must not be listed either.
            Pay(45.67m, DateTime.Now, 2);

            string page = await (await Site.LoggedIn(account)).Page("/ActivityCenter/RechargeAward");
            Assert.Contains("<span id=\"flor\">100.01</span> - <span id=\"up\">499.99</span> 元，奖励 <span id=\"awardValue\">30000</span>", page);
            Assert.Contains($"id=\"li_{today}\"", page);
            // The two spaces before 元 are part of the expected page text.
            Assert.Contains("您成功充值了 123.45  元", page);
            Assert.Contains($"onclick=\"GetRechargeAward({today})\"", page);
            Assert.DoesNotContain("67.89", page);
            Assert.DoesNotContain("45.67", page);

            // A second player with no payments must get the nothing-to-claim message.
            var (_, other) = Db.NewPlayer();
            Assert.Contains("您没有要领取的充值奖励！", await (await Site.LoggedIn(other)).Page("/ActivityCenter/RechargeAward"));
        }

        [Fact]
        public async Task E6_SignActivityShowsTheSumOfTheDailyRewards()
        {
            // A new row with the next ID and an award of 12345 is added, and the sum is read
            // afterwards, so the page must include that row.
            Db.Exec("CXGameUserDB", "INSERT INTO YB_SignActivityConfig (ID, Award) SELECT MAX(ID) + 1, 12345 FROM YB_SignActivityConfig");
            long sum = Convert.ToInt64(Db.Scalar("CXGameUserDB", "SELECT SUM(Award) FROM YB_SignActivityConfig"));
            string page = await new Site().Page("/ActivityCenter/SignActivity");
            // The sum is divided by 10000 as a decimal with default formatting, so a sum of 12345
            // is expected as 1.2345.
            Assert.Contains($"<span id=\"money\">{(sum / 10000m).ToString(CultureInfo.InvariantCulture)}</span>", page);
        }

        [Fact]
        public async Task E7_BindingActiveNeedsEveryBindingFieldAndOneClaimPerMachine()
        {
            var (userId, account) = Db.NewPlayer();
            string serial = "m" + Guid.NewGuid().ToString("N");
            long award = Convert.ToInt64(Db.Scalar("CXGameUserDB", "SELECT TOP 1 Award FROM YB_BindingActiveCfg"));
            // MoorMachine = 1 with a unique serial binds the account to a machine that no one else
            // has claimed for.
            Db.Exec("CXGameUserDB", "UPDATE AccountsInfo SET MoorMachine = 1, MachineSerial = @m WHERE UserID = @u", ("@m", serial), ("@u", userId));
            // Every binding field is filled except MobilePhone, which is left empty, so the page
            // must still report the binding as unfinished.
            Db.Exec("CXGameUserDB", "UPDATE IndividualDatum SET EMail = 'mail', BankName = 'bank', BankNum = '6222', BankAddress = 'addr', Compellation = 'name', MobilePhone = '' WHERE UserID = @u",
                ("@u", userId));
            var site = await Site.LoggedIn(account);

            string page = await site.Page("/ActivityCenter/BindingActive");
            Assert.Contains($"<span id=\"award\">{Gold(award)}</span>", page);
            Assert.Contains("你还没有完成绑定。", page);
            // The claim link is on the page but hidden.
            Assert.Contains("style='display:none' id=\"lnkGetReward\"", page);

            // Each test seeds its own rows through Db, using a GUID-based tag or code so that rows
            // already in the shared databases cannot match its assertions. It then opens
            // ActivityCenter pages through a Site, either anonymous or logged in as a new player,
            // and checks fragments of the returned HTML. NewRoom, NewTask and UserTask build game
            // rooms, tasks and a player's progress on a task. Row narrows a page to one task's
            // table so that an assertion cannot be met by a neighbouring task. Gold formats a
            // stored amount, in units of 1/10000, the way the pages print gold.
            Db.Exec("CXGameUserDB", "UPDATE IndividualDatum SET MobilePhone = '13800000000' WHERE UserID = @u", ("@u", userId));
            page = await site.Page("/ActivityCenter/BindingActive");
            Assert.Contains("领取绑定奖励", page);
            Assert.Contains("onclick=\"javascript:GetBindingAward()\" id=\"lnkGetReward\" ><img src=\"/images/jiangli.png\"", page);

            var (other, _) = Db.NewPlayer();
            // A claim by another player on the same machine serial must make this player's page
            // show the reward as taken.
            Db.Exec("CXGameUserDB", "INSERT INTO YB_BindingActive (USERID, MachineSerial) VALUES (@u, @m)", ("@u", other), ("@m", serial));
            page = await site.Page("/ActivityCenter/BindingActive");
            Assert.Contains("您已经领取过奖励。", page);
            Assert.DoesNotContain("GetBindingAward()\"", page);
        }

        [Fact]
        public async Task PagesWithoutLoginShowTheLoginPrompt()
        {
            var site = new Site();
            // An anonymous Site, so each page must show the login prompt.
            foreach (string page in new[] { "PaiXing", "DayTask", "TrialActivity", "RechargeAward", "BindingActive" })
                Assert.Contains(LoginPrompt, await site.Page("/ActivityCenter/" + page));
            var (_, data, _) = await site.Post("/ActivityCenter/PaiXingData");
            Assert.Contains(LoginPrompt, data);
        }
    }
}
