// Stand-in for System.Net.Json (an outside JSON library that no registry serves): only the members
// the site calls. Newtonsoft.Json writes the text.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace System.Net.Json
{
    public class JsonStringValue
    {
        public JsonStringValue(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }

        public string Value { get; private set; }
    }

    /// <summary>A JSON object whose members are added in order.</summary>
    public class JsonObjectCollection
    {
        private readonly JObject json = new JObject();

        public void Add(JsonStringValue value)
        {
            json.Add(value.Name, value.Value);
        }

        public override string ToString()
        {
            return json.ToString(Formatting.None);
        }
    }
}
