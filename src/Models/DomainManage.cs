using System.Net;

namespace JaldeTra.Models
{
    /// <summary>An agent's site is reached at {agent}.{site domain}: the agent is the first label of the host.</summary>
    public static class DomainManage
    {
        public static string GetDomain(string host)
        {
            IPAddress address;
            string[] labels = host.Split('.');
            return labels.Length < 3 || IPAddress.TryParse(host, out address) ? "" : labels[0].ToLower();
        }
    }
}
