/*
 * Adds no members; it only passes the optional tags string on to PartialModelBase.
 */
using System.Web;

namespace JaldeTra.Models.Partial
{
    public class GetScore : PartialModelBase
    {
        public GetScore() { }

        public GetScore(string tags): base(tags) { }
    }
}
