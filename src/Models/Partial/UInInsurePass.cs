/*
 * Adds nothing to PartialModelBase, so only the inherited tags and error message exist.
 */
using System.Web;

namespace JaldeTra.Models.Partial
{
    public class UInInsurePass : PartialModelBase
    {
    }
}
