// A small working replacement for the ink runtime's Story (Ink.Runtime): it reads compiled ink JSON
// for real. `root` is a container whose last element names the knots. Text ("^…"), newlines, tags
// ("#", "^…", "/#", or the older {"#": "…"}) and nested containers are read; "done" and "end" stop
// the flow; other control content is passed over.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace Ink.Runtime
{
    public class Story
    {
        // Each knot flattened to "^text", "\n", "#tag", "done" or "end", in order.
        readonly OrderedDictionary<string, List<string>> knots = new OrderedDictionary<string, List<string>>();
        List<string> flow = new List<string>();
        int position;
        StringBuilder tag;

        public Story(string json)
        {
            JsonElement root = JsonDocument.Parse(json).RootElement.GetProperty("root");
            foreach (JsonProperty knot in root[root.GetArrayLength() - 1].EnumerateObject())
            {
                if (knot.Name.StartsWith("#")) continue;
                knots[knot.Name] = new List<string>();
                Read(knot.Value, knots[knot.Name]);
            }
        }

        void Read(JsonElement container, List<string> content)
        {
            foreach (JsonElement item in container.EnumerateArray())
            {
                if (item.ValueKind == JsonValueKind.Array) Read(item, content);
                else if (item.ValueKind == JsonValueKind.Object && item.TryGetProperty("#", out JsonElement old)) content.Add("#" + old.GetString());
                if (item.ValueKind != JsonValueKind.String) continue;
                string text = item.GetString();
                if (text == "#") tag = new StringBuilder();
                else if (text == "/#") { content.Add("#" + tag); tag = null; }
                else if (text.StartsWith("^") && tag != null) tag.Append(text.Substring(1));
                else if (text.StartsWith("^") || text is "\n" or "done" or "end") content.Add(text);
            }
        }

        List<string> Knot(string path) =>
            knots.TryGetValue(path, out List<string> knot) ? knot : throw new ArgumentException($"ink: no knot named '{path}'");

        public List<string> GetAllKnots() => knots.Keys.ToList();

        public List<string> TagsForContentAtPath(string path)
        {
            List<string> tags = Knot(path).TakeWhile(c => !c.StartsWith("^")).Where(c => c.StartsWith("#")).Select(c => c.Substring(1)).ToList();
            return tags.Count > 0 ? tags : null;
        }

        public void ChoosePathString(string path)
        {
            flow = Knot(path);
            position = 0;
        }

        public string Continue()
        {
            var line = new StringBuilder();
            while (position < flow.Count && flow[position] is not ("done" or "end"))
            {
                string content = flow[position++];
                if (content == "\n") return line.Append(content).ToString();
                if (content.StartsWith("^")) line.Append(content.Substring(1));
            }
            return line.ToString();
        }

        public string ContinueMaximally()
        {
            string text = "", line;
            while ((line = Continue()).Length > 0) text += line;
            return text;
        }
    }
}
