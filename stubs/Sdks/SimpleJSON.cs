// Stand-in for SimpleJSON: parsing is handed on to System.Text.Json; a node gives its children, its array or
// object view, and its JSON text.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace SimpleJSON
{
    public static class JSON
    {
        public static JSONNode Parse(string aJSON) { return JSONNode.Wrap(JsonNode.Parse(aJSON)); }
    }

    public class JSONNode : IEnumerable
    {
        protected readonly JsonNode node;

        protected JSONNode(JsonNode node) { this.node = node; }

        internal static JSONNode Wrap(JsonNode node)
        {
            if (node is JsonArray) return new JSONArray(node);
            if (node is JsonObject) return new JSONObject(node);
            // A string, number, boolean or JSON null is wrapped as a plain JSONNode with no
            // children and no array or object view; SimpleJSON itself wraps such values in
            // JSONNode subclasses.
            return new JSONNode(node);
        }

        public virtual IEnumerable<JSONNode> Children { get { return Enumerable.Empty<JSONNode>(); } }
        public JSONArray AsArray { get { return this as JSONArray; } }
        public JSONObject AsObject { get { return this as JSONObject; } }

        public IEnumerator GetEnumerator() { return Children.GetEnumerator(); }
        public override string ToString() { return node == null ? "null" : node.ToJsonString(); }
    }

    public class JSONArray : JSONNode
    {
        internal JSONArray(JsonNode node) : base(node) { }
        public int Count { get { return node.AsArray().Count; } }
        public override IEnumerable<JSONNode> Children { get { return node.AsArray().Select(Wrap); } }
    }

    public class JSONObject : JSONNode
    {
        internal JSONObject(JsonNode node) : base(node) { }
        public override IEnumerable<JSONNode> Children { get { return node.AsObject().Select(p => Wrap(p.Value)); } }
    }
}
