/*
 * Drives the site's AJAX endpoints over HTTP through Site sessions and checks the replies against
 * rows the tests write straight into the databases with Db. Each test builds its own player,
 * rooms, tasks or orders, often tagged with a fresh Guid so that its rows can be told apart from
 * other tests' rows. NewRoom and NewTask create the game kinds, rooms and tasks that the record,
 * match and activity endpoints read. LongTime turns dates into the seconds-based time numbers that
 * the time columns use. Money and score values come back divided by 10000 and rendered with four
 * decimals, so 150000 reads "15.0000".
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using Xunit;

namespace Tests
{
    /// <summary>The site's AJAX endpoints (AjaxService): news, accounts, records, recharge info, activity claims, matches.</summary>
    public class AjaxServiceTests
    {
        /// <summary>
        /// One shared generator, so that phone numbers and card numbers drawn by separate tests
        /// come from the same sequence.
        /// </summary>
        private static readonly Random random = new Random();

        /// <summary>
        /// Parses a reply body and returns its root; a body that is not JSON throws here and fails
        /// the test.
        /// </summary>
        private static JsonElement Json(string body) => JsonDocument.Parse(body).RootElement;

        /// <summary>A phone number no other test uses.</summary>
        public static string NewPhone() => "13" + random.Next(100000000, 999999999);

        /// <summary>The site's time numbers: seconds since 1970-01-01 in local time.</summary>
        private static long LongTime(DateTime time) => (long)(time - new DateTime(1970, 1, 1)).TotalSeconds;

        /// <summary>A new game kind with one room of it; returns both ids.</summary>
        public static (int Kind, int Room) NewRoom(string name, long cellScore = 0)
        {
            // above every kind in use: other tests' rooms name kinds that GameKindItem lacks
            int kind = Math.Max(Convert.ToInt32(Db.Scalar("CXServerInfoDB", "SELECT ISNULL(MAX(KindID), 0) + 1 FROM GameKindItem")),
                Convert.ToInt32(Db.Scalar("CXServerInfoDB", "SELECT ISNULL(MAX(KindID), 0) + 1 FROM GameRoomList")));
            // A new ServerID one above the highest in use; the room joins the kind chosen above,
            // with StartStatus 1.
            int room = Convert.ToInt32(Db.Scalar("CXServerInfoDB", "SELECT ISNULL(MAX(ServerID), 0) + 1 FROM GameRoomList"));
            // The kind name is "kind-" plus the room name, which is the text that UGRList is
            // expected to return as ServerName.
            Db.Exec("CXServerInfoDB", "INSERT INTO GameKindItem (KindID, KindName, TypeID) VALUES (@k, @n, 2)", ("@k", kind), ("@n", "kind-" + name));
            // CellScore is stored raw; the endpoints show it divided by 10000, so 20000 is read
            // back as a base bet of 2.
            Db.Exec("CXServerInfoDB", "INSERT INTO GameRoomList (StartStatus, KindID, ServerID, ServerName, CellScore) VALUES (1, @k, @r, @n, @c)",
                ("@k", kind), ("@r", room), ("@n", name), ("@c", cellScore));
            // Callers need both ids, since the record and match endpoints filter on kind and on
            // room separately.
            return (kind, room);
        }

        /// <summary>
        /// Inserts an active (Effective 1) task and returns its id, found by name; callers add a
        /// Guid to the name so that this lookup matches one row.
        /// </summary>
        private static int NewTask(int type, string name, long award = 0, int counts = 1, long endDate = 0, int kind = 0, int room = 0)
        {
            // EndDate is in LongTime seconds; the default of 0 leaves no end date, and kind and
            // room default to 0 when the task is not tied to a room.
            Db.Exec("CXTreasureDB", "INSERT INTO TaskInfo (TaskName, TaskType, KindID, ServerID, Effective, AwardValue, Counts, Complete, EndDate) " +
                "VALUES (@n, @t, @k, @r, 1, @a, @c, 1, @e)", ("@n", name), ("@t", type), ("@a", award), ("@c", counts), ("@e", endDate), ("@k", kind), ("@r", room));
            // The id is looked up by name rather than taken from the insert, so a duplicate name
            // would return whichever row the database gives first.
            return Convert.ToInt32(Db.Scalar("CXTreasureDB", "SELECT TaskID FROM TaskInfo WHERE TaskName = @n", ("@n", name)));
        }

        [Fact]
        public async Task C2_NewsListGivesPagesOfNewsAndNoticesNewestFirst()
        {
            // An eight-character tag marks this test's news rows, so that titles can be checked
            // even though other rows already exist.
            string tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            // Sixteen rows alternating between TypeID 4 and 1, inserted oldest first, so "-16" is
            // the newest and "-1" the oldest.
            for (int i = 1; i <= 16; i++)
                Db.Exec("CXTreasureDB", "INSERT INTO News (TypeID, Title, NewsContent) VALUES (@t, @title, 'x')", ("@t", i % 2 == 0 ? 4 : 1), ("@title", $"{tag}-{i}"));
            // A TypeID 2 row inserted last: it would be the newest row, so its absence from the
            // first row and the count shows that only types 1 and 4 are listed.
            Db.Exec("CXTreasureDB", "INSERT INTO News (TypeID, Title, NewsContent) VALUES (2, @title, 'x')", ("@title", tag + "-other"));
            // The expected total is counted across all rows of types 1 and 4, not only this test's
            // rows.
            int count = Convert.ToInt32(Db.Scalar("CXTreasureDB", "SELECT COUNT(1) FROM News WHERE TypeID IN (1,4)"));
            var site = new Site();

            // currPage 0 is taken as the first page, and the requested pageSize of 2 is ignored.
            var page1 = Json((await site.Post("/AjaxService/GetNewsList", ("currPage", "0"), ("pageSize", "2"))).Body);
            // Page size is fixed at 15 whatever the caller sends.
            Assert.Equal(15, page1.GetProperty("PageSize").GetInt32());
            Assert.Equal(count, page1.GetProperty("RecordCount").GetInt32());
            // Page count rounds up: with 31 matching rows, (31 + 14) / 15 = 3 pages.
            Assert.Equal((count + 14) / 15, page1.GetProperty("PageCount").GetInt32());
            var rows = page1.GetProperty("Rows").EnumerateArray().ToList();
            Assert.Equal(15, rows.Count);
            Assert.Equal($"{tag}-16", rows[0].GetProperty("Title").GetString());
            // The parsed value must equal midnight today, so the endpoint renders only the date
            // part of the insert time.
            Assert.Equal(DateTime.Today, DateTime.Parse(rows[0].GetProperty("CreateTime").GetString(), System.Globalization.CultureInfo.InvariantCulture));

            // Page 2 of 15: page 1 holds "-16" down to "-2", so page 2 starts with "-1".
            var page2 = Json((await site.Post("/AjaxService/GetNewsList", ("currPage", "2"), ("pageSize", "15"))).Body);
            Assert.Equal($"{tag}-1", page2.GetProperty("Rows")[0].GetProperty("Title").GetString());
        }

        [Fact]
        public async Task C4_WsAnnounceGivesTheAnnouncementText()
        {
            // The table is emptied first, because any AnnType 1 row left by other runs would be
            // returned instead.
            Db.Exec("CXTreasureDB", "DELETE FROM Announce");
            var site = new Site();
            // With no rows the body is empty text, not JSON.
            Assert.Equal("", (await site.Get("/AjaxService/GetWsAnnounce")).Body);
            string text = "announce-" + Guid.NewGuid().ToString("N");
            // An AnnType 2 row is inserted before the type 1 row, and only the type 1 content must
            // come back.
            Db.Exec("CXTreasureDB", "INSERT INTO Announce (AnnType, AnnContent) VALUES (2, 'not this')");
            Db.Exec("CXTreasureDB", "INSERT INTO Announce (AnnType, AnnContent) VALUES (1, @c)", ("@c", text));
            Assert.Equal(text, (await site.Get("/AjaxService/GetWsAnnounce")).Body);
        }

        [Fact]
        public async Task A2_CheckAccountTellsWhetherTheAccountIsTaken()
        {
            var (_, account) = Db.NewPlayer();
            var site = new Site();
            // The query parameter is spelled "accout" as the endpoint reads it; s is 1 for a taken
            // account and 0 for a free one.
            Assert.Equal("{\"s\":1}", (await site.Get("/AjaxService/CheckAccount?accout=" + account)).Body);
            Assert.Equal("{\"s\":0}", (await site.Get("/AjaxService/CheckAccount?accout=free" + Guid.NewGuid().ToString("N"))).Body);
        }

        [Fact]
        public async Task A3_CheckLoginAnswersFromTheSession()
        {
            var (_, account) = Db.NewPlayer();
            var site = new Site();
            // The same Site carries the session, so the answer flips from "0" to "1" only after
            // Login on that instance.
            Assert.Equal("0", (await site.Post("/AjaxService/CheckLogin")).Body);
            await site.Login(account, "pass123");
            Assert.Equal("1", (await site.Post("/AjaxService/CheckLogin")).Body);
        }

        [Fact]
        public async Task A7_SaveUserBankInfoBindsTheCardOnce()
        {
            var (userId, account) = Db.NewPlayer();
            // The card binding needs a logged-in session; the user comes from that session, not
            // from a form field.
            var site = await Site.LoggedIn(account);
            string phone = NewPhone();
            var (_, body, _) = await site.Post("/AjaxService/SaveUserBankInfo", ("name_bankName", "工商银行"), ("name_bankNum", "6222000011112222"),
                ("name_bankOpenAddress", "北京"), ("hide_bankaccount", "张三"), ("qq", "12345"), ("mobile", phone));
            // e is 1 when the binding is saved.
            Assert.Equal(1, Json(body).GetProperty("e").GetInt32());
            // All six form fields land in IndividualDatum: hide_bankaccount becomes Compellation,
            // and qq and mobile are stored too.
            Assert.Equal("张三|工商银行|6222000011112222|北京|12345|" + phone, Db.Scalar("CXGameUserDB",
                "SELECT Compellation + '|' + BankName + '|' + BankNum + '|' + BankAddress + '|' + QQ + '|' + MobilePhone FROM IndividualDatum WHERE UserID = @u", ("@u", userId)));

            (_, body, _) = await site.Post("/AjaxService/SaveUserBankInfo", ("name_bankName", "建设银行"), ("name_bankNum", "6227000000000000"),
                ("name_bankOpenAddress", "上海"), ("hide_bankaccount", "李四"), ("qq", ""), ("mobile", ""));
            // A second save with different details gets the already-bound message.
            Assert.Equal("已绑定银行卡，如需修改请联系客服", Json(body).GetProperty("m").GetString());
            // The card number is unchanged after the refused save.
            Assert.Equal("6222000011112222", Db.Scalar("CXGameUserDB", "SELECT BankNum FROM IndividualDatum WHERE UserID = @u", ("@u", userId)));
        }

        [Fact]
        public async Task A12_SaveUserPhoneBindsAValidNumberOnce()
        {
            var (userId, account) = Db.NewPlayer();
            var site = await Site.LoggedIn(account);
            // Seven digits are refused; the message asks for 11 digits, and NewPhone always yields
            // 11: "13" plus a number from 100000000 to 999999998.
            var (_, body, _) = await site.Post("/AjaxService/SaveUserPhone", ("phone", "1380000"));
            Assert.Equal("手机号格式不正确，应为11位数字", Json(body).GetProperty("m").GetString());
            string phone = NewPhone();
            (_, body, _) = await site.Post("/AjaxService/SaveUserPhone", ("phone", phone));
            // A valid number is accepted once and written to MobilePhone.
            Assert.Equal("手机号绑定成功", Json(body).GetProperty("m").GetString());
            Assert.Equal(phone, Db.Scalar("CXGameUserDB", "SELECT MobilePhone FROM IndividualDatum WHERE UserID = @u", ("@u", userId)));
            (_, body, _) = await site.Post("/AjaxService/SaveUserPhone", ("phone", NewPhone()));
            // A later number, even a valid one, is refused with the already-bound message, and the
            // first number stays.
            Assert.Equal("手机号已绑定，请联系客服进行修改", Json(body).GetProperty("m").GetString());
            Assert.Equal(phone, Db.Scalar("CXGameUserDB", "SELECT MobilePhone FROM IndividualDatum WHERE UserID = @u", ("@u", userId)));
        }

        [Fact]
        public async Task A12_SaveUserEmailBindsAValidAddressOnce()
        {
            var (userId, account) = Db.NewPlayer();
            var site = await Site.LoggedIn(account);
            // A string without an address shape is refused with the format message.
            var (_, body, _) = await site.Post("/AjaxService/SaveUserEmail", ("email", "not-an-address"));
            Assert.Equal("邮箱格式不正确", Json(body).GetProperty("m").GetString());
            string email = account + "@example.com";
            (_, body, _) = await site.Post("/AjaxService/SaveUserEmail", ("email", email));
            Assert.Equal("邮箱绑定成功", Json(body).GetProperty("m").GetString());
            (_, body, _) = await site.Post("/AjaxService/SaveUserEmail", ("email", "other@example.com"));
            Assert.Equal("邮箱已绑定，请联系客服进行修改", Json(body).GetProperty("m").GetString());
            Assert.Equal(email, Db.Scalar("CXGameUserDB", "SELECT EMail FROM IndividualDatum WHERE UserID = @u", ("@u", userId)));
        }

        /// <summary>The messages that the SMS gateway stand-in got for a number.</summary>
        public static async Task<string[]> SmsSent(string phone)
        {
            // A short-lived client per call; the reply lists the messages recorded for the number.
            using var client = new HttpClient();
            string text = await client.GetStringAsync("http://127.0.0.1:18080/test/sms?mobile=" + phone);
            // An empty reply means no messages; without this check Split would return one empty
            // string and count as one message.
            return text.Length == 0 ? new string[0] : text.Split('\n');
        }

        [Fact]
        public async Task A12_SendSmsSendsACodeToTheBoundPhoneOnceInThreeMinutes()
        {
            var (userId, account) = Db.NewPlayer();
            string phone = NewPhone();
            // A session with no login gets e 0, and no code is sent.
            Assert.Equal("{\"e\":0}", (await new Site().Get("/AjaxService/SendSMS?tel=" + phone)).Body);
            var site = await Site.LoggedIn(account);
            // Logged in but with no phone bound to the account gets e 3.
            Assert.Equal("{\"e\":3}", (await site.Get("/AjaxService/SendSMS?tel=" + phone)).Body);
            // The phone is bound straight in the database, bypassing SaveUserPhone.
            Db.Exec("CXGameUserDB", "UPDATE IndividualDatum SET MobilePhone = @p WHERE UserID = @u", ("@p", phone), ("@u", userId));
            // A number other than the bound one gets e 4; nothing has reached the bound number at
            // this point.
            Assert.Equal("{\"e\":4}", (await site.Get("/AjaxService/SendSMS?tel=" + NewPhone())).Body);
            Assert.Empty(await SmsSent(phone));

            // The bound number gets e 1 and exactly one message.
            Assert.Equal("{\"e\":1}", (await site.Get("/AjaxService/SendSMS?tel=" + phone)).Body);
            string sms = Assert.Single(await SmsSent(phone));
            // The message carries a four-digit code.
            Assert.Matches("^验证码：[0-9]{4}，请勿将此验证码发给任何号码及其他人$", sms);
            // A repeat request straight away gets e 2 and sends nothing more, so the count stays
            // at one.
            Assert.Equal("{\"e\":2}", (await site.Get("/AjaxService/SendSMS?tel=" + phone)).Body);
            Assert.Single(await SmsSent(phone));
        }

        [Fact]
        public async Task A14_PayRecordListsThePlayersOrdersWithTheirFilters()
        {
            var (userId, account) = Db.NewPlayer();
            // The real name is set so that the listing can be checked to join it into each row as
            // Compellation.
            Db.Exec("CXGameUserDB", "UPDATE IndividualDatum SET Compellation = '王五' WHERE UserID = @u", ("@u", userId));
            // The share rows are inserted only when missing, so the shared table is left as it is
            // when they already exist.
            foreach (var (share, name) in new[] { (19, "汇款"), (3, "易宝") })
                Db.Exec("CXTreasureDB", "INSERT INTO globalshareinfo (ShareID, ShareName) SELECT @s, @n WHERE NOT EXISTS (SELECT 1 FROM globalshareinfo WHERE ShareID = @s)",
                    ("@s", share), ("@n", name));
            // Every order of this player has CardGold 1000000, which is listed as "100.0000".
            void Order(string id, int share, int status, DateTime date) =>
                Db.Exec("CXTreasureDB", "INSERT INTO ONLINEORDER (OrderID, ShareID, UserID, Accounts, CardGold, OrderAmount, PayAmount, OrderStatus, ApplyDate) " +
                    "VALUES (@id, @s, @u, @a, 1000000, 100, 100, @st, @d)", ("@id", id), ("@s", share), ("@u", userId), ("@a", account), ("@st", status), ("@d", date));
            string tag = Guid.NewGuid().ToString("N").Substring(0, 10);
            // An older order on ShareID 19 with status 0, placed ten days back for the date filter
            // below.
            Order("HK" + tag, 19, 0, DateTime.Now.AddDays(-10));
            // A current order on ShareID 3 with status 1.
            Order("YB" + tag, 3, 1, DateTime.Now);
            var site = await Site.LoggedIn(account);

            // With no filters both orders come back, newest first.
            var all = Json((await site.Post("/AjaxService/GetPayRecord")).Body);
            Assert.Equal(2, all.GetProperty("RecordCount").GetInt32());
            var rows = all.GetProperty("Rows");
            Assert.Equal("YB" + tag, rows[0].GetProperty("Orderid").GetString());
            // Status 1 is shown as paid and status 0 as under review.
            Assert.Equal("已付款", rows[0].GetProperty("OrderStatus").GetString());
            Assert.Equal("100.0000", rows[0].GetProperty("Cardgold").GetString());
            Assert.Equal("王五", rows[0].GetProperty("Compellation").GetString());
            Assert.Equal("审核中", rows[1].GetProperty("OrderStatus").GetString());

            // status and pType combine: status 1 on ShareID 3 leaves only the current order.
            var paid = Json((await site.Post("/AjaxService/GetPayRecord", ("status", "1"), ("pType", "3"))).Body);
            Assert.Equal("YB" + tag, Assert.Single(paid.GetProperty("Rows").EnumerateArray()).GetProperty("Orderid").GetString());
            // A window from 11 to 9 days ago takes in only the order placed ten days back.
            var old = Json((await site.Post("/AjaxService/GetPayRecord", ("sTime", DateTime.Today.AddDays(-11).ToString("yyyy-MM-dd")),
                ("eTime", DateTime.Today.AddDays(-9).ToString("yyyy-MM-dd")))).Body);
            Assert.Equal("HK" + tag, Assert.Single(old.GetProperty("Rows").EnumerateArray()).GetProperty("Orderid").GetString());
        }

        [Fact]
        public async Task A14_TranRecordListsThePlayersSales()
        {
            var (userId, account) = Db.NewPlayer();
            string tag = Guid.NewGuid().ToString("N").Substring(0, 10);
            // The older sale has State 2 and ScoreSell 2000000, which is listed as "200.0000".
            Db.Exec("CXTreasureDB", "INSERT INTO Trade (DJM, Userid, ScoreSell, GoldSell, ServerCharge, ReGold, SaleDate, State) VALUES (@d, @u, 2000000, 200, 4, 196, @t, 2)",
                ("@d", "old" + tag), ("@u", userId), ("@t", DateTime.Now.AddHours(-2)));
            // The newer sale has State 1 and a refusal reason, which the listing returns with the
            // row.
            Db.Exec("CXTreasureDB", "INSERT INTO Trade (DJM, Userid, ScoreSell, GoldSell, SaleDate, State, RefuseReason) VALUES (@d, @u, 1000000, 100, @t, 1, N'资料不符')",
                ("@d", "new" + tag), ("@u", userId), ("@t", DateTime.Now));
            var site = await Site.LoggedIn(account);

            // currPage 1 is the first page; rows come newest first.
            var page = Json((await site.Post("/AjaxService/GetTranRecord", ("currPage", "1"))).Body);
            Assert.Equal(2, page.GetProperty("RecordCount").GetInt32());
            var rows = page.GetProperty("Rows");
            Assert.Equal("new" + tag, rows[0].GetProperty("OrderID").GetString());
            // State 1 is shown as refused and State 2 as successful.
            Assert.Equal("拒绝交易", rows[0].GetProperty("State").GetString());
            Assert.Equal("资料不符", rows[0].GetProperty("RefuseReason").GetString());
            Assert.Equal("交易成功", rows[1].GetProperty("State").GetString());
            Assert.Equal("200.0000", rows[1].GetProperty("ScoreSell").GetString());
        }

        [Fact]
        public async Task A14_UserGameRecordListKeepsBothTheGameAndTheRoomFilter()
        {
            var (userId, account) = Db.NewPlayer();
            // Two separate kinds each with one room, so the game filter and the room filter can be
            // told apart.
            var (kind1, room1) = NewRoom("room-a");
            var (kind2, room2) = NewRoom("room-b");
            // Enter and leave time are both set an hour ago in LongTime seconds, inside the
            // one-day window asked for below.
            long hourAgo = LongTime(DateTime.Now.AddHours(-1));
            foreach (var (kind, room) in new[] { (kind1, room1), (kind2, room2) })
                Db.Exec("CXTreasureDB", "INSERT INTO RecordUserGameInfo (UserID, KindID, ServerID, EnterScore, GameScore, Revenue, PlayTimeCount, EnterTime, LeaveTime) " +
                    "VALUES (@u, @k, @r, 50000, 20000, 1000, 120, @t, @t)", ("@u", userId), ("@k", kind), ("@r", room), ("@t", hourAgo));
            var site = await Site.LoggedIn(account);
            // The window bounds contain a space and colons, so they are escaped before going into
            // the query string.
            string from = Uri.EscapeDataString(DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd HH:mm:ss")), to = Uri.EscapeDataString(DateTime.Now.AddDays(1).ToString("yyyy-MM-dd HH:mm:ss"));
            async Task<JsonElement> List(int game, int room) =>
                Json((await site.Get($"/AjaxService/GetUserGameRecordList?sTime={from}&eTime={to}&gameid={game}&roomid={room}")).Body);

            // -1 for both game and room means no filter, so both records are counted.
            Assert.Equal(2, (await List(-1, -1)).GetProperty("RecordCount").GetInt32());
            // Matching kind and room give one row, with the room's name and GameScore 20000 shown
            // as "2.0000".
            var one = Assert.Single((await List(kind1, room1)).GetProperty("Rows").EnumerateArray());
            Assert.Equal("room-a", one.GetProperty("ServerName").GetString());
            Assert.Equal("2.0000", one.GetProperty("GameScoreStr").GetString());
            // kind1 with room2 gives nothing: both filters apply at once, so neither one replaces
            // the other.
            Assert.Equal(0, (await List(kind1, room2)).GetProperty("RecordCount").GetInt32());
        }

        [Fact]
        public async Task A14_NunCountSumsThePlayersGamesInTheWindow()
        {
            var (userId, account) = Db.NewPlayer();
            var (kind, room) = NewRoom("room-count");
            void Game(long score, int seconds, DateTime leave) =>
                Db.Exec("CXTreasureDB", "INSERT INTO RecordUserGameInfo (UserID, KindID, ServerID, GameScore, PlayTimeCount, LeaveTime) VALUES (@u, @k, @r, @s, @p, @t)",
                    ("@u", userId), ("@k", kind), ("@r", room), ("@s", score), ("@p", seconds), ("@t", LongTime(leave)));
            // Two games in the last hours: a win of 20000 over 60 s and a loss of 10000 over 30 s.
            Game(20000, 60, DateTime.Now.AddHours(-1));
            Game(-10000, 30, DateTime.Now.AddHours(-2));
            // A game ten days back is left out: the total time below is only the 90 s of the two
            // recent games.
            Game(90000, 3600, DateTime.Now.AddDays(-10));
            var site = await Site.LoggedIn(account);

            // Filters on this test's own kind and room, so games that other tests record do not
            // enter the sums.
            var (_, body, _) = await site.Post("/AjaxService/GetNunCount", ("gameid", kind.ToString()), ("roomid", room.ToString()));
            // 60 s + 30 s = 90 s is rendered as 0 hours 1 minute 30 seconds; the win of 20000
            // shows as "2.0000" and the loss of 10000 as "-1.0000".
            Assert.Equal(new[] { "0小时1分钟30秒", "3", "2", "2.0000", "-1.0000" }, Json(body).EnumerateArray().Select(x => x.GetString()).ToArray());
        }

        [Fact]
        public async Task A14_UGRListsGiveTheGamesAndTheRoomsOfAGame()
        {
            var (_, account) = Db.NewPlayer();
            // CellScore 20000 is shown in the room label as a base bet of 2.
            var (kind, room) = NewRoom("room-list", 20000);
            var site = await Site.LoggedIn(account);
            // The kind list gives RecordID as the KindID and ServerName as the kind's name.
            var kinds = Json((await site.Get("/AjaxService/UGRList")).Body).EnumerateArray();
            Assert.Contains(kinds, k => k.GetProperty("RecordID").GetInt32() == kind && k.GetProperty("ServerName").GetString() == "kind-room-list");
            // Rooms of a kind: the new kind has exactly one room, labelled with its name and base
            // bet.
            var rooms = Json((await site.Get("/AjaxService/UGRList2?kindId=" + kind)).Body);
            var only = Assert.Single(rooms.EnumerateArray());
            Assert.Equal(room, only.GetProperty("RecordID").GetInt32());
            Assert.Equal("room-list (底注 2)", only.GetProperty("ServerName").GetString());
        }

        [Fact]
        public async Task A14_GameInfoByIdGivesThePlayersScoresAndCounters()
        {
            var (userId, account) = Db.NewPlayer(150000, 20000);
            // The win, loss, draw and flee counts and Revenue are stored here so that their order
            // in the reply can be checked.
            Db.Exec("CXTreasureDB", "INSERT INTO GameScoreInfo (UserID, WinCount, LostCount, DrawCount, FleeCount, Revenue) VALUES (@u, 5, 4, 3, 2, 10000)", ("@u", userId));
            var site = await Site.LoggedIn(account);
            // The reply is a flat array of strings, not an object: the account, three amounts
            // divided by 10000, then the four counts.
            var (_, body, _) = await site.Get("/AjaxService/GetGameInfoByID?userid=" + userId);
            // Revenue 10000 shows as "1.0000"; the counts follow in win, loss, draw, flee order.
            Assert.Equal(new[] { account, "15.0000", "2.0000", "1.0000", "5", "4", "3", "2" }, Json(body).EnumerateArray().Select(x => x.GetString()).ToArray());
        }

        [Fact]
        public async Task R1_PayInfoListsTheBankCardsAndRemittanceTypesTheWaysOfTransfer()
        {
            // A random card number, so that the listed card can be found among the cards already
            // stored.
            string card = "6222" + random.Next(10000000, 99999999);
            Db.Exec("CXTreasureDB", "INSERT INTO BankCardInfo (BankName, BankCardId, AcountName) VALUES (N'农业银行', @c, N'收款人')", ("@c", card));
            var site = new Site();
            // The bank card list needs no login.
            var cards = Json((await site.Post("/AjaxService/GetPayInfo")).Body).EnumerateArray();
            Assert.Contains(cards, c => c.GetProperty("BankCardId").GetString() == card && c.GetProperty("BankName").GetString() == "农业银行"
                && c.GetProperty("AcountName").GetString() == "收款人");
            var types = Json((await site.Post("/AjaxService/GetRemittanceType")).Body).EnumerateArray().Select(x => x.GetString()).ToList();
            // Remittance types come back as names in ID order, one per table row.
            Assert.Equal(Db.Scalar("CXTreasureDB", "SELECT TOP 1 TypeName FROM RemittanceType ORDER BY ID"), types[0]);
            Assert.Equal(Convert.ToInt32(Db.Scalar("CXTreasureDB", "SELECT COUNT(1) FROM RemittanceType")), types.Count);
        }

        [Fact]
        public async Task E2_PaiXingStartsTheTaskAndPaiXingAwardPaysItOnce()
        {
            // The player starts at 10000, and the task awards 30000.
            var (userId, account) = Db.NewPlayer(10000);
            int task = NewTask(2, "paixing-" + Guid.NewGuid().ToString("N"), 30000);
            var site = await Site.LoggedIn(account);
            // The first GetPaiXing on a task answers "1"; asking again answers "0", since the task
            // has already been started.
            Assert.Equal("1", (await site.Post("/AjaxService/GetPaiXing", ("taskid", task.ToString()))).Body);
            Assert.Equal("0", (await site.Post("/AjaxService/GetPaiXing", ("taskid", task.ToString()))).Body);
            // The award is refused while the task is not finished.
            Assert.Equal("0", (await site.Post("/AjaxService/GetPaiXingAward", ("taskid", task.ToString()))).Body);

            // Status 1 is set by hand to mark the task finished for this player.
            Db.Exec("CXTreasureDB", "UPDATE GameUserTask SET Status = 1 WHERE UserID = @u AND TaskID = @t", ("@u", userId), ("@t", task));
            Assert.Equal("1", (await site.Post("/AjaxService/GetPaiXingAward", ("taskid", task.ToString()))).Body);
            // 10000 + 30000 = 40000 after the single payout.
            Assert.Equal(40000, Db.Score(userId));
            // A second claim answers "0" and the score stays at 40000.
            Assert.Equal("0", (await site.Post("/AjaxService/GetPaiXingAward", ("taskid", task.ToString()))).Body);
            Assert.Equal(40000, Db.Score(userId));
        }

        [Fact]
        public async Task E3_DayTaskPaysAClaimableTaskOfAPlayerWithAPhone()
        {
            var (userId, account) = Db.NewPlayer();
            // The task pays 20000 with Counts 2.
            int task = NewTask(3, "day-" + Guid.NewGuid().ToString("N"), 20000, counts: 2);
            // The player's task row starts claimable: Status 1, Progress 5, Counts 0.
            Db.Exec("CXTreasureDB", "INSERT INTO GameUserTask (UserID, TaskID, Status, Progress, Counts) VALUES (@u, @t, 1, 5, 0)", ("@u", userId), ("@t", task));
            var site = await Site.LoggedIn(account);
            async Task<JsonElement> Draw(int id) => Json((await site.Post("/AjaxService/GetDayTask", ("taskid", id.ToString()))).Body);

            // taskid 0 gets status -1.
            Assert.Equal(-1, (await Draw(0)).GetProperty("status").GetInt32());
            // An id with no task behind it gets the "not found or closed" message.
            Assert.Equal("此活动不存在或已经关闭！", (await Draw(task + 1000)).GetProperty("message").GetString());
            // A valid task without a bound phone gets status 103.
            Assert.Equal(103, (await Draw(task)).GetProperty("status").GetInt32());
            Db.Exec("CXGameUserDB", "UPDATE IndividualDatum SET MobilePhone = @p WHERE UserID = @u", ("@p", NewPhone()), ("@u", userId));
            // Once a phone is bound, the claim succeeds and pays the 20000.
            Assert.Equal("活动奖励领取成功！", (await Draw(task)).GetProperty("message").GetString());
            Assert.Equal(20000, Db.Score(userId));
            // After payout the row reads Status 0, Counts 1, Progress 0, so the next claim is
            // refused.
            Assert.Equal("0|1|0", Db.Row("CXTreasureDB", "SELECT Status, Counts, Progress FROM GameUserTask WHERE UserID = @u AND TaskID = @t",
                ("@u", userId), ("@t", task)));
            // The repeat claim is refused and the score stays at 20000.
            Assert.Equal("没有达到领取奖励条件！", (await Draw(task)).GetProperty("message").GetString());
            Assert.Equal(20000, Db.Score(userId));
        }

        [Fact]
        public async Task E4_TrialActivityPaysOnceAfterEnoughPlay()
        {
            var (userId, account) = Db.NewPlayer();
            // The award and the play time are read from the first config row, so the test follows
            // whatever values are stored.
            long award = Convert.ToInt64(Db.Scalar("CXTreasureDB", "SELECT TOP 1 Award FROM YB_TrialActivityConfig"));
            int playTime = Convert.ToInt32(Db.Scalar("CXTreasureDB", "SELECT TOP 1 PlayTime FROM YB_TrialActivityConfig"));
            // Each call adds one game record with only the play time set; the activity sums these
            // for the player.
            void Play(int seconds) => Db.Exec("CXTreasureDB", "INSERT INTO RecordUserGameInfo (UserID, KindID, ServerID, PlayTimeCount) VALUES (@u, 1, 1, @s)", ("@u", userId), ("@s", seconds));
            var site = await Site.LoggedIn(account);
            async Task<JsonElement> Claim() => Json((await site.Post("/AjaxService/GetTrialActivity")).Body);

            // One second short of the required time gets status 102.
            Play(playTime - 1);
            Assert.Equal(102, (await Claim()).GetProperty("status").GetInt32());
            // One more second reaches the requirement exactly; with no phone bound the answer is
            // 103.
            Play(1);
            Assert.Equal(103, (await Claim()).GetProperty("status").GetInt32());
            Db.Exec("CXGameUserDB", "UPDATE IndividualDatum SET MobilePhone = @p WHERE UserID = @u", ("@p", NewPhone()), ("@u", userId));
            // Binding a phone lets the claim through, and the score equals the award since the
            // player started at 0.
            Assert.Equal("恭喜您 试玩时长奖励领取成功！", (await Claim()).GetProperty("message").GetString());
            Assert.Equal(award, Db.Score(userId));
            // A second claim is refused and the score is unchanged.
            Assert.Equal("您已经领取过奖励 无法重复领取!", (await Claim()).GetProperty("message").GetString());
            Assert.Equal(award, Db.Score(userId));
        }

        [Fact]
        public async Task E5_RechargeAwardPaysEachDrawOnceWithinTheDailyLimit()
        {
            // Makes sure a settings row exists, adding one with a limit of 1, so that the daily
            // limit is known.
            if (Db.Scalar("CXTreasureDB", "SELECT TOP 1 MaxGetRechargeTimes FROM RechargeSetting") == null)
                Db.Exec("CXTreasureDB", "INSERT INTO RechargeSetting (IsEnable, MaxGetRechargeTimes) VALUES (1, 1)");
            // max is read from the first row and may differ from 1 when a row already existed.
            int max = Convert.ToInt32(Db.Scalar("CXTreasureDB", "SELECT TOP 1 MaxGetRechargeTimes FROM RechargeSetting"));
            // The player starts with a score of 5000.
            var (userId, account) = Db.NewPlayer(5000, 700);
            // Each draw adds a paid row worth 30000 and returns the player's newest row id.
            int Draw() => Convert.ToInt32(Db.Scalar("CXTreasureDB", "INSERT INTO TaskUserPay (TaskID, UserID, Accounts, RandomNu, PayAmount, Status) VALUES (1, @u, @a, 30000, 100, 1); SELECT MAX(ID) FROM TaskUserPay WHERE UserID = @u",
                ("@u", userId), ("@a", account)));
            var site = await Site.LoggedIn(account);
            async Task<JsonElement> Claim(string id) => Json((await site.Post("/AjaxService/GetRechargeAward", ("id", id))).Body);

            // A non-numeric id is refused with the error message.
            Assert.Equal("领奖错误!", (await Claim("x")).GetProperty("message").GetString());
            for (int i = 0; i < max; i++)
            {
                // Each of the first max claims takes a fresh draw.
                var paid = await Claim(Draw().ToString());
                Assert.Equal("领取成功！", paid.GetProperty("message").GetString());
                // status comes back as 3 on every paid claim.
                Assert.Equal(3m, paid.GetProperty("status").GetDecimal());
            }
            // With max 1: 5000 + 1 × 30000 = 35000.
            Assert.Equal(5000 + max * 30000L, Db.Score(userId));
            // One draw beyond the limit, refused below with a message that states the limit.
            int last = Draw();
            Assert.Equal($"每日最多领取{max}次，您已经达到领取次数，不能再次领取", (await Claim(last.ToString())).GetProperty("message").GetString());

            // Awards of other days don't count against today's limit; a draw is paid only once.
            Db.Exec("CXTreasureDB", "UPDATE SystemAward SET CollectDate = @d WHERE UserID = @u", ("@d", DateTime.Now.AddDays(-1)), ("@u", userId));
            // With today's award rows moved to yesterday, the same draw is paid.
            Assert.Equal("领取成功！", (await Claim(last.ToString())).GetProperty("message").GetString());
            Db.Exec("CXTreasureDB", "UPDATE SystemAward SET CollectDate = @d WHERE UserID = @u", ("@d", DateTime.Now.AddDays(-1)), ("@u", userId));
            // Moving the rows back again does not help here: the draw was already paid, so it is
            // refused.
            Assert.Equal("领奖错误", (await Claim(last.ToString())).GetProperty("message").GetString());
            // max + 1 payouts in all: with max 1, 5000 + 2 × 30000 = 65000.
            Assert.Equal(5000 + (max + 1) * 30000L, Db.Score(userId));
            // The largest ReScore logged with TypeID 7 equals the score before the last payout,
            // 35000 when max is 1.
            Assert.Equal(5000 + max * 30000L, Convert.ToInt64(Db.Scalar("CXTreasureDB", "SELECT MAX(ReScore) FROM ScoreLog WHERE ReUserID = @u AND TypeID = 7", ("@u", userId))));
        }

        [Fact]
        public async Task E7_BindingAwardPaysACompleteBindingOncePerMachine()
        {
            var (userId, account) = Db.NewPlayer();
            // The award amount comes from the first config row.
            long award = Convert.ToInt64(Db.Scalar("CXGameUserDB", "SELECT TOP 1 Award FROM YB_BindingActiveCfg"));
            var site = await Site.LoggedIn(account);
            // With machine binding and personal details still incomplete, the claim is refused.
            Assert.Equal("{\"d\":\"您还没有绑定完成。\"}", (await site.Post("/AjaxService/GetBindingAward")).Body);

            // Machine binding on, with a fresh serial so that no earlier claim shares it.
            Db.Exec("CXGameUserDB", "UPDATE AccountsInfo SET MoorMachine = 1, MachineSerial = @m WHERE UserID = @u", ("@m", Guid.NewGuid().ToString("N")), ("@u", userId));
            // Every IndividualDatum field the award looks at is filled, phone included.
            Db.Exec("CXGameUserDB", "UPDATE IndividualDatum SET EMail = 'mail', BankName = 'bank', BankNum = '6222', BankAddress = 'addr', Compellation = 'name', MobilePhone = @p WHERE UserID = @u",
                ("@p", NewPhone()), ("@u", userId));
            // The replies are JSON with the text under "d".
            Assert.Equal("{\"d\":\"绑定奖励领取成功。\"}", (await site.Post("/AjaxService/GetBindingAward")).Body);
            Assert.Equal(award, Db.Score(userId));
            // A second claim gets the already-claimed text and the score stays at the award.
            Assert.Equal("{\"d\":\"已经领取过奖励。\"}", (await site.Post("/AjaxService/GetBindingAward")).Body);
            Assert.Equal(award, Db.Score(userId));
        }

        [Fact]
        public async Task E8_MatchListCountsPagesAndRewardRules()
        {
            var site = new Site();
            // The count before is kept because other tests add matches too; only the increase by
            // one is checked.
            int before = int.Parse((await site.Post("/AjaxService/GetMatchInfoCount")).Body);
            var (kind, room) = NewRoom("match-room", 10000);
            string name = "match-" + Guid.NewGuid().ToString("N");
            // The match ends a day from now, so it counts as current.
            int task = NewTask(1, name, endDate: LongTime(DateTime.Now.AddDays(1)), kind: kind, room: room);
            // Top ranks 1 and 2 are worth 500000 and 200000, shown as 50 and 20.
            Db.Exec("CXTreasureDB", "INSERT INTO AwardTop (TaskID, TopNum, TopScore) VALUES (@t, 1, 500000)", ("@t", task));
            Db.Exec("CXTreasureDB", "INSERT INTO AwardTop (TaskID, TopNum, TopScore) VALUES (@t, 2, 200000)", ("@t", task));

            Assert.Equal(before + 1, int.Parse((await site.Post("/AjaxService/GetMatchInfoCount")).Body));
            // Page 1 of size 1 must be this match, so the newest match comes first.
            var first = Json((await site.Post("/AjaxService/GetMatchInfoByPage", ("pageIndex", "1"), ("pageSize", "1"))).Body)[0];
            Assert.Equal(name, first.GetProperty("TaskName").GetString());
            Assert.Equal("match-room", first.GetProperty("ServerName").GetString());
            // CellScore 10000 from NewRoom is shown as 1.
            Assert.Equal(1m, first.GetProperty("CellScore").GetDecimal());
            var rules = Json((await site.Post("/AjaxService/GetRewardRules", ("taskid", task.ToString()))).Body);
            // Rules come back in TopNum order with scores divided by 10000.
            Assert.Equal(new[] { (1, 50m), (2, 20m) }, rules.EnumerateArray().Select(r => (r.GetProperty("TopNum").GetInt32(), r.GetProperty("TopScore").GetDecimal())).ToArray());
        }

        [Fact]
        public async Task E8_MatchRanksRunningThenFinalWithRewards()
        {
            var (first, firstAccount) = Db.NewPlayer();
            var (second, _) = Db.NewPlayer();
            // The match still runs for a day; only rank 1 has an award.
            int task = NewTask(1, "rank-" + Guid.NewGuid().ToString("N"), endDate: LongTime(DateTime.Now.AddDays(1)));
            Db.Exec("CXTreasureDB", "INSERT INTO AwardTop (TaskID, TopNum, TopScore) VALUES (@t, 1, 500000)", ("@t", task));
            // The lower score goes in first, so the order below has to come from sorting by score.
            Db.Exec("CXTreasureDB", "INSERT INTO TempMatch (TMTaskID, TMServerID, TMUserID, TMScore) VALUES (@t, 1, @u, 30000)", ("@t", task), ("@u", second));
            Db.Exec("CXTreasureDB", "INSERT INTO TempMatch (TMTaskID, TMServerID, TMUserID, TMScore) VALUES (@t, 1, @u, 90000)", ("@t", task), ("@u", first));
            var site = new Site();
            async Task<JsonElement> Post(string path, params (string, string)[] form) => Json((await site.Post(path, form)).Body);

            // type 1 lists the running ranking, highest score first.
            var running = await Post("/AjaxService/GetCurrentRankInfoByTaskid", ("taskid", task.ToString()), ("type", "1"));
            Assert.Equal(2, running.GetArrayLength());
            // The user id is given through GameapiTests.RandomId rather than as the stored UserID.
            Assert.Equal(GameapiTests.RandomId(first), running[0].GetProperty("TMUserID").GetInt32());
            // The account shows its first seven characters followed by "***".
            Assert.Equal(firstAccount.Substring(0, 7) + "***", running[0].GetProperty("Account").GetString());
            // TMScore 90000 is shown as 9.
            Assert.Equal(9, running[0].GetProperty("TMScore").GetInt64());
            Assert.Equal(2, running[1].GetProperty("RankNum").GetInt32());
            // type 0 lists final results, and it is empty while the match still runs.
            Assert.Empty((await Post("/AjaxService/GetCurrentRankInfoByTaskid", ("taskid", task.ToString()), ("type", "0"))).EnumerateArray());

            // Moving EndDate a minute into the past ends the match.
            Db.Exec("CXTreasureDB", "UPDATE TaskInfo SET EndDate = @e WHERE TaskID = @t", ("@e", LongTime(DateTime.Now.AddMinutes(-1))), ("@t", task));
            var final = await Post("/AjaxService/GetCurrentRankInfoByTaskid", ("taskid", task.ToString()), ("type", "0"));
            // Rank 1 gets the 50 from AwardTop; rank 2 has no AwardTop row, so its reward is 0;
            // Progress is the score divided by 10000.
            Assert.Equal(new[] { (GameapiTests.RandomId(first), 1, 50m, 9m), (GameapiTests.RandomId(second), 2, 0m, 3m) },
                final.EnumerateArray().Select(r => (r.GetProperty("Userid").GetInt32(), r.GetProperty("RankNum").GetInt32(),
                    r.GetProperty("Reward").GetDecimal(), r.GetProperty("Progress").GetDecimal())).ToArray());
            // Only players with a reward are listed, here the first player, with a not-yet-paid
            // status.
            var rewarded = Assert.Single((await Post("/AjaxService/GetMatchRankInfoByTaskid", ("taskid", task.ToString()))).EnumerateArray());
            Assert.Equal("暂未发放", rewarded.GetProperty("Status").GetString());
            Assert.Equal(GameapiTests.RandomId(first), rewarded.GetProperty("Userid").GetInt32());
            // Across matches, the newest match's winner comes first.
            var top = await Post("/AjaxService/GetMatchRankInfo");
            Assert.Equal(GameapiTests.RandomId(first), top[0].GetProperty("Userid").GetInt32());
        }
    }
}
