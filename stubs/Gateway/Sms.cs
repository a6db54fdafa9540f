// Stand-in for the SMS gateway that the site's SendSMS posts to (SMS_URL and SMS_Account of Web.config):
// it accepts a message for the example account and keeps it, so that a test can read what was sent.
using System.Collections.Concurrent;

namespace GatewayStandIn
{
    public static class Sms
    {
        private const string Account = "sms-example";

        private static readonly ConcurrentDictionary<string, ConcurrentQueue<string>> sent = new();

        /// <summary>Sends a message: account, mobile, content; answers "ok", or "error" for an unknown account or an empty field.</summary>
        [Route("/sms/send")]
        public static Reply Send(Request request)
        {
            if (request["account"] != Account || string.IsNullOrEmpty(request["mobile"]) || string.IsNullOrEmpty(request["content"]))
                return new("error");
            sent.GetOrAdd(request["mobile"], _ => new()).Enqueue(request["content"]);
            return new("ok");
        }

        /// <summary>For the tests: the messages sent to a mobile number, one a line, oldest first.</summary>
        [Route("/test/sms")]
        public static Reply Sent(Request request) =>
            new(sent.TryGetValue(request["mobile"] ?? "", out var messages) ? string.Join("\n", messages) : "");
    }
}
