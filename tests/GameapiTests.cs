/*
 * Drives the game client's JSON endpoints end to end. Tests seed rows straight into the databases
 * through Db, call an endpoint through a new Site, and then either parse the answer as JSON with
 * Get or compare the raw body. Each test creates its own players, rooms and numbers, then picks
 * its rows out of the response by those ids, so rows left by other tests do not disturb the
 * checks. RandomId reproduces the public number the server shows in place of a user id. G6 uses it
 * both to build the query and to check the ranked results; for example, RandomId(1) is 1 * 7919 %
 * 8999999 + 1000000 = 1007919.
 */
using System;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Xunit;

namespace Tests
{
    /// <summary>Jobs G1-G6: the game client's JSON API (Gameapi), called with GET and query values.</summary>
    public class GameapiTests
    {
        /// <summary>The number a player is shown instead of his user id (ProcessManage.RandomId).</summary>
        public static int RandomId(long userId) => (int)(userId * 7919 % 8999999 + 1000000);

        /// <summary>
        /// Each call makes a new Site and parses the whole body as JSON, so it suits only endpoints
        /// that answer JSON. G3 and G5 read Body directly because those answers are plain text.
        /// </summary>
        private static async Task<JsonElement> Get(string path) => JsonDocument.Parse((await new Site().Get(path)).Body).RootElement;

        [Fact]
        public async Task G1_FriendsAndFriendRequestsOfAUid()
        {
            var (me, _) = Db.NewPlayer();
            var (friend, friendAccount) = Db.NewPlayer();
            var (asker, askerAccount) = Db.NewPlayer();
            // The friend and the asker are stored as InitiativeID with me as PassiveID. The two
            // Single asserts below require GetFriendList to return only the Status 1 row and
            // GetFriendAddRequest only the Status 0 row.
            Db.Exec("CXGameUserDB", "INSERT INTO PlatformFriend (InitiativeID, PassiveID, Status, Remark, Describe) VALUES (@f, @me, 1, N'老朋友', 'd1')", ("@f", friend), ("@me", me));
            Db.Exec("CXGameUserDB", "INSERT INTO PlatformFriend (InitiativeID, PassiveID, Status, Remark) VALUES (@a, @me, 0, N'加我')", ("@a", asker), ("@me", me));

            var friends = await Get("/Gameapi/GetFriendList?uid=" + me);
            Assert.Equal(1, friends.GetProperty("Status").GetInt32());
            var f = Assert.Single(friends.GetProperty("Data").EnumerateArray());
            // Gender is never set in this test, so the expected 1 depends on the account row that
            // Db.NewPlayer creates.
            Assert.Equal((friend, friendAccount, 1, "老朋友", "d1", 1), (f.GetProperty("FriendID").GetInt32(), f.GetProperty("FriendName").GetString(),
                f.GetProperty("Status").GetInt32(), f.GetProperty("Remark").GetString(), f.GetProperty("Describe").GetString(), f.GetProperty("Gender").GetInt32()));
            var requests = await Get("/Gameapi/GetFriendAddRequest?uid=" + me);
            var r = Assert.Single(requests.GetProperty("Data").EnumerateArray());
            Assert.Equal((asker, askerAccount, 0, "加我"), (r.GetProperty("FriendID").GetInt32(), r.GetProperty("FriendName").GetString(),
                r.GetProperty("Status").GetInt32(), r.GetProperty("Remark").GetString()));

            // Failures are told apart by Status: 0 when uid is absent and 2 when it is present but
            // not a number, each with its own Message.
            var missing = await Get("/Gameapi/GetFriendList");
            Assert.Equal((0, "缺少参数。"), (missing.GetProperty("Status").GetInt32(), missing.GetProperty("Message").GetString()));
            var bad = await Get("/Gameapi/GetFriendAddRequest?uid=x");
            Assert.Equal((2, "参数不正确。"), (bad.GetProperty("Status").GetInt32(), bad.GetProperty("Message").GetString()));
        }

        [Fact]
        public async Task G2_RoomListPlayerCountsAndInvitableRooms()
        {
            // The expected StartStatus 1 and CellScore 20000 in the joined string below come from
            // the room row that NewRoom creates.
            var (kind, open) = AjaxServiceTests.NewRoom("open-room", 20000);
            // Each column gets a different value, so a field mapped to the wrong JSON name shows
            // up as a mismatch in the joined string.
            Db.Exec("CXServerInfoDB", "UPDATE GameRoomList SET ListIndex = 3, SortID = 4, StationID = 5, ServerPort = 8100, OnLineCount = 7, RoomLessScore = 100000, " +
                "RoomType = 2, Revenue = 6, DxServerAddr = 2130706433, WtServerAddr = 2130706434, SetOnlineCount = 10, IsInvitable = 1 WHERE ServerID = @r", ("@r", open));
            // The next unused ServerID. This room keeps StartStatus 0, unlike the open one, and is
            // also marked invitable.
            int closed = Convert.ToInt32(Db.Scalar("CXServerInfoDB", "SELECT MAX(ServerID) + 1 FROM GameRoomList"));
            Db.Exec("CXServerInfoDB", "INSERT INTO GameRoomList (StartStatus, KindID, ServerID, ServerName, OnLineCount, RoomType, IsInvitable) VALUES (0, @k, @r, 'closed-room', 50, 2, 1)",
                ("@k", kind), ("@r", closed));

            var rooms = (await Get("/Gameapi/GetRoomList")).GetProperty("Data").EnumerateArray().ToList();
            var room = rooms.Single(x => x.GetProperty("ServerId").GetInt32() == open);
            // Sixteen fields are compared in one assertion by joining their text in column order.
            // The two server addresses come back as the raw integers stored.
            Assert.Equal("3 1 4 " + kind + " " + open + " 5 8100 7 100000 2 20000 6 2130706433 2130706434 open-room 10",
                string.Join(" ", new[] { "ListIndex", "StartStatus", "SortID", "KindId", "ServerId", "StationID", "ServerPort", "OnLineCount", "RoomLessScore",
                    "RoomType", "CellScore", "Revenue", "DxServerAddr", "WtServerAddr", "ServerName", "SetOnlineCount" }.Select(n => room.GetProperty(n).ToString())));
            // GetRoomList still lists a room whose StartStatus is 0.
            Assert.Contains(rooms, x => x.GetProperty("ServerId").GetInt32() == closed);

            var counts = (await Get("/Gameapi/GetPlayerCount")).GetProperty("Data").EnumerateArray();
            // 17 equals the open room's OnLineCount 7 plus its SetOnlineCount 10; the closed
            // room's 50 does not appear in the total.
            Assert.Equal(17, counts.Single(x => x.GetProperty("KindID").GetInt32() == kind).GetProperty("Count").GetInt32());

            var invitable = (await Get("/Gameapi/GetInviteRoom")).GetProperty("Data").EnumerateArray().ToList();
            // Single on the kind requires the closed room to be left out, even though its
            // IsInvitable is also 1.
            Assert.Equal("open-room", invitable.Single(x => x.GetProperty("KindId").GetInt32() == kind).GetProperty("ServerName").GetString());
        }

        [Fact]
        public async Task G2_CustomRoomRecordListsTheOpenedPrivateTables()
        {
            var (userId, _) = Db.NewPlayer();
            // A random six-digit RoomID is used to find this test's row among the records already
            // in the table.
            string roomId = new Random().Next(100000, 999999).ToString();
            Db.Exec("CXGameUserDB", "INSERT INTO YB_CustomRoomRecord (KindID, ServerID, Prot, ReScore, PlayerCount, RuleNum, RoomID, Userid, STime, ETime) " +
                "VALUES (6, 601, 8601, 50000, 4, 'r8', @room, @u, 1700000000, 1700003600)", ("@room", roomId), ("@u", userId));
            var data = (await Get("/Gameapi/GetCustomRoomRecord")).GetProperty("Data").EnumerateArray();
            var r = data.Single(x => x.GetProperty("RoomID").GetString() == roomId);
            // Every other column must come back as stored. RoomID is matched with GetString
            // because it was inserted as text.
            Assert.Equal("6 601 8601 50000 4 r8 " + userId + " 1700000000 1700003600",
                string.Join(" ", new[] { "KindID", "ServerID", "Prot", "ReScore", "PlayerCount", "RuleNum", "Userid", "STime", "ETime" }.Select(n => r.GetProperty(n).ToString())));
        }

        [Fact]
        public async Task G3_MessageGivesTheNoticeTextOfItsNumber()
        {
            // One above the highest MessageByte in use, so the number has no notice yet.
            int number = Convert.ToInt32(Db.Scalar("CXMessageDB", "SELECT ISNULL(MAX(MessageByte), 0) + 1 FROM MessageBoxRecoid"));
            Db.Exec("CXMessageDB", "INSERT INTO MessageBoxRecoid (MessageByte, MessageStr) VALUES (@n, N'今晚维护')", ("@n", number));
            var site = new Site();
            // GetMessage answers with the bare notice text rather than JSON. A MessageByte that is
            // not a number gives an empty body.
            Assert.Equal("今晚维护", (await site.Get("/Gameapi/GetMessage?MessageByte=" + number)).Body);
            Assert.Equal("", (await site.Get("/Gameapi/GetMessage?MessageByte=x")).Body);
        }

        [Fact]
        public async Task G4_VerifyPhoneSendsACodeAndKeepsItUnlessThePhoneIsBound()
        {
            var (userId, _) = Db.NewPlayer();
            string phone = AjaxServiceTests.NewPhone();
            // Status 1 with an empty Message means a code was made and sent.
            var sent = await Get($"/Gameapi/VerifyPhone?userid={userId}&phonenum={phone}");
            Assert.Equal((1, ""), (sent.GetProperty("Status").GetInt32(), sent.GetProperty("Message").GetString()));
            // The code is read back by both user and phone, so the row must be keyed on the pair.
            string code = Convert.ToString(Db.Scalar("CXGameUserDB", "SELECT VerifyCode FROM YB_VerifyPhone WHERE Userid = @u AND PhoneNum = @p", ("@u", userId), ("@p", phone)));
            Assert.Matches("^[0-9]{4}$", code);
            // The single SMS to this phone must carry exactly the code stored in YB_VerifyPhone.
            Assert.Equal($"验证码：{code}，请勿将此验证码发给任何号码及其他人", Assert.Single(await AjaxServiceTests.SmsSent(phone)));

            // Once the phone is stored as the user's MobilePhone, a new request for it must be
            // refused.
            Db.Exec("CXGameUserDB", "UPDATE IndividualDatum SET MobilePhone = @p WHERE UserID = @u", ("@p", phone), ("@u", userId));
            var bound = await Get($"/Gameapi/VerifyPhone?userid={userId}&phonenum={phone}");
            Assert.Equal((0, "此手机号已经绑定过。"), (bound.GetProperty("Status").GetInt32(), bound.GetProperty("Message").GetString()));
            Assert.Equal("用户ID格式不正确。", (await Get($"/Gameapi/VerifyPhone?userid=x&phonenum={phone}")).GetProperty("Message").GetString());
            // Neither the refused request nor the malformed user id sends another SMS, so the
            // phone still has only one message.
            Assert.Single(await AjaxServiceTests.SmsSent(phone));
        }

        [Fact]
        public async Task G5_DeviceRowIsWrittenOnLoginAndUpdatedOnExit()
        {
            // A fresh serial per run, so RecordMACCount holds no earlier row for it.
            string mac = Guid.NewGuid().ToString("N");
            var site = new Site();
            // A request without machineSerial is refused with the same body by both endpoints.
            Assert.Equal("parms fail", (await site.Get("/Gameapi/WapRecordMAC?spreader=s")).Body);
            Assert.Equal("parms fail", (await site.Get("/Gameapi/WapRecordExitTime")).Body);

            Assert.Equal("succeed", (await site.Get($"/Gameapi/WapRecordMAC?machineSerial={mac}&spreader=agent1")).Body);
            // COUNT counts only non-null values. After the first visit the row has its spreader,
            // but both timestamps are still null.
            Assert.Equal("agent1|0|0", Db.Row("CXGameUserDB", "SELECT mspreader, COUNT(mlastlogintime), COUNT(mlastendtime) FROM RecordMACCount WHERE mac = @m GROUP BY mspreader", ("@m", mac)));
            Assert.Equal("succeed", (await site.Get($"/Gameapi/WapRecordMAC?machineSerial={mac}&spreader=agent2")).Body);
            Assert.Equal("succeed", (await site.Get($"/Gameapi/WapRecordExitTime?machineSerial={mac}")).Body);
            // The second visit sets mlastlogintime but keeps agent1 rather than agent2, and the
            // exit call sets mlastendtime.
            Assert.Equal("agent1|1|1", Db.Row("CXGameUserDB", "SELECT mspreader, COUNT(mlastlogintime), COUNT(mlastendtime) FROM RecordMACCount WHERE mac = @m GROUP BY mspreader", ("@m", mac)));
        }

        [Fact]
        public async Task G6_MatchRankGivesTheTopTenMaskedAndTheCallersOwnRank()
        {
            // Server and task ids 1000 above any in TempMatch, so no older rows fall into this
            // ranking.
            int server = Convert.ToInt32(Db.Scalar("CXTreasureDB", "SELECT ISNULL(MAX(TMServerID), 0) + 1000 FROM TempMatch"));
            int task = Convert.ToInt32(Db.Scalar("CXTreasureDB", "SELECT ISNULL(MAX(TMTaskID), 0) + 1000 FROM TempMatch"));
            var players = Enumerable.Range(1, 12).Select(i => Db.NewPlayer()).ToList();
            // The last player gets the highest score but under a different task id. The count of
            // 11 below requires the ranking to cover only the task + 1 rows.
            Db.Exec("CXTreasureDB", "INSERT INTO TempMatch (TMTaskID, TMServerID, TMUserID, TMScore) VALUES (@t, @s, @u, 990000)", ("@t", task), ("@s", server), ("@u", players[11].UserId));
            // Scores run from (20 - 0) * 10000 = 200000 for players[0] down to (20 - 10) * 10000 =
            // 100000 for players[10].
            for (int i = 0; i < 11; i++)
                Db.Exec("CXTreasureDB", "INSERT INTO TempMatch (TMTaskID, TMServerID, TMUserID, TMScore) VALUES (@t, @s, @u, @score)",
                    ("@t", task + 1), ("@s", server), ("@u", players[i].UserId), ("@score", (20 - i) * 10000L));
            var last = players[10];

            // userid is passed as the public RandomId number, not the real user id.
            var rank = await Get($"/Gameapi/GetMatchRank?serverid={server}&userid={RandomId(last.UserId)}");
            Assert.Equal(0, rank.GetProperty("Status").GetInt32());
            var data = rank.GetProperty("Data").EnumerateArray().ToList();
            Assert.Equal(11, data.Count);
            // TMScore comes back divided by 10000 (200000 gives 20). The expected account keeps
            // its first character and everything from index 12, with *** in between, so NewPlayer
            // accounts must be at least 12 characters long.
            Assert.Equal((RandomId(players[0].UserId), players[0].Account.Substring(0, 1) + "***" + players[0].Account.Substring(12), 20L, 1),
                (data[0].GetProperty("TMUserID").GetInt32(), data[0].GetProperty("Account").GetString(), data[0].GetProperty("TMScore").GetInt64(), data[0].GetProperty("RankNum").GetInt32()));
            // Ranks 1 to 10 are the top ten, and rank 11 is the caller, who has the lowest score.
            Assert.Equal(Enumerable.Range(1, 11), data.Select(x => x.GetProperty("RankNum").GetInt32()));
            Assert.Equal((RandomId(last.UserId), 10L), (data[10].GetProperty("TMUserID").GetInt32(), data[10].GetProperty("TMScore").GetInt64()));

            // Without a userid the endpoint returns an empty Data array, not even the top ten.
            Assert.Empty((await Get($"/Gameapi/GetMatchRank?serverid={server}")).GetProperty("Data").EnumerateArray());
        }
    }
}
