/*
 * Carries one agent-linked score change record as plain settable properties, with the pay time
 * kept as a string.
 */
using System.Web;

namespace JaldeTra.Models.Agent
{
    public class AgentNewScoreChange
    {
        public int AgentID { set; get; }

        public decimal CsCount { set; get; }

        public decimal ChangeScore { set; get; }

        public string Account { set; get; }

        public int Userid { set; get; }

        public string PayTime { set; get; }
    }
}
