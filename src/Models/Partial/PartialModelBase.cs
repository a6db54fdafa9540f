/*
 * Base class for the form models, holding an optional Tags string set by constructor and an error
 * message for display.
 */
using System.Web;

namespace JaldeTra.Models.Partial
{
    public class PartialModelBase
    {
        public PartialModelBase() { }

        public PartialModelBase(string tags)
        {
            Tags = tags;
        }

        public string Tags { set; get; }

        public string EerrorMessage { set; get; }
    }
}
