/*
 * Adds no members; it only passes the optional tag string on to PartialModelBase.
 */
using System.Web;

namespace JaldeTra.Models.Partial
{
    public class SaveScore : PartialModelBase
    {
        public SaveScore() { }

        public SaveScore(string tag): base(tag) { }
    }
}
