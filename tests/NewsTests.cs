/*
 * Checks the news list, article and announcement pages against rows added to the News table.
 * AddNews inserts a row of a given TypeID and returns its id, then the page is fetched and
 * searched for that row's text. Rows of types 1 and 4 are the ones the pages show, and rows of
 * other types are added to prove they are left out.
 */
using System;
using System.Threading.Tasks;
using Xunit;

namespace Tests
{
    /// <summary>Jobs C2-C4: the news list, a news article and the announcement.</summary>
    public class NewsTests
    {
        private static int AddNews(int typeId, string title, string content)
        {
            Db.Exec("CXTreasureDB", "INSERT INTO News (TypeID, Title, NewsContent, CreateTime) VALUES (@t, @title, @c, GETDATE())",
                ("@t", typeId), ("@title", title), ("@c", content));
            // MAX(ID) is this row's id only if no other insert into News runs between the two
            // statements.
            return Convert.ToInt32(Db.Scalar("CXTreasureDB", "SELECT MAX(ID) FROM News"));
        }

        [Fact]
        public async Task C2_NewsListCountsNewsAndNotices()
        {
            // Counting first lets the assertion ignore rows from other tests. Only the types 1 and
            // 4 rows added below should raise the count, not the type 2 one.
            int before = Convert.ToInt32(Db.Scalar("CXTreasureDB", "SELECT COUNT(1) FROM News WHERE TypeID IN (1,4)"));
            AddNews(4, "list-news", "a");
            AddNews(1, "list-notice", "b");
            AddNews(2, "list-other", "c");
            string page = await new Site().Page("/News/Index");
            Assert.Contains($"<span id=\"newsCount\">{before + 2}</span>", page);
        }

        [Fact]
        public async Task C3_ArticleShowsItsRowAndOtherIdsGoHome()
        {
            string title = "detail-" + Guid.NewGuid().ToString("N");
            int id = AddNews(4, title, "<p>正文内容</p>");
            var site = new Site();
            string page = await site.Page($"/News/Detail/{id}");
            Assert.Contains($"<h1>{title}</h1>", page);
            Assert.Contains("<p>正文内容</p>", page);

            int other = AddNews(3, "not-news", "x");
            // Both an existing row of type 3 and an id that no row has must redirect to the home
            // page instead of rendering.
            foreach (int missing in new[] { other, id + 1000 })
            {
                var (status, _, location) = await site.Get($"/News/Detail/{missing}");
                Assert.Equal(System.Net.HttpStatusCode.Redirect, status);
                Assert.Equal("/", location);
            }
        }

        [Fact]
        public async Task C4_AnnouncementIsTheNewestNotice()
        {
            AddNews(1, "older", "older-notice");
            AddNews(4, "news", "not-a-notice");
            string text = "notice-" + Guid.NewGuid().ToString("N");
            // The newest type 1 row must win even though a type 4 row is added after it.
            AddNews(1, "newest", text);
            AddNews(4, "later-news", "still-not-a-notice");
            string page = await new Site().Page("/News/Ann");
            Assert.Contains(text, page);
        }
    }
}
