// Stand-in for the JSONObject library (global namespace), parsing and printing through System.Text.Json:
// an object of fields, the indexer (null for a missing field) and the number (n) and bool (b) of a value.
using System.Text.Json;
using System.Text.Json.Nodes;

public class JSONObject
{
    readonly JsonNode node;
    public float n;
    public bool b;

    public JSONObject() { node = new JsonObject(); }

    // Text that does not parse gives an empty value (no fields).
    public JSONObject(string str, int maxDepth = -2, bool storeExcessLevels = false, bool strict = false)
    {
        try { node = JsonNode.Parse(str); }
        catch (JsonException) { node = null; }
        Read();
    }

    JSONObject(JsonNode node)
    {
        this.node = node;
        Read();
    }

    void Read()
    {
        if (!(node is JsonValue value)) return;
        if (value.TryGetValue(out double number)) n = (float)number;
        if (value.TryGetValue(out bool flag)) b = flag;
    }

    public void AddField(string name, int val) { ((JsonObject)node)[name] = val; }

    public void AddField(string name, bool val) { ((JsonObject)node)[name] = val; }

    public JSONObject this[string index]
    {
        get { return node is JsonObject obj && obj.TryGetPropertyValue(index, out var v) ? new JSONObject(v) : null; }
    }

    public string Print(bool pretty = false)
    {
        return node == null ? "null" : node.ToJsonString(new JsonSerializerOptions { WriteIndented = pretty });
    }

    public override string ToString() { return Print(); }
}
