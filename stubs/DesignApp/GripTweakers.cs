// Part of the stand-in for the remote design application: its grip tweakers. GRP_TWK is the forged command through
// which the design application creates, updates and deletes a grip tweaker in the viewer, and through which the
// viewer reports back (created, gripDragged, gripMoved). A script line gives the method and the entries of grip data
// (one per selected entity), separated by " | ":
//   GRP_TWK create|update|delete receiverId=long:R senderId=long:S <field>=<type>:<value> ... | <field>=<type>:<value> ...
// with an entry's own fields (uniqueId, min, max, unitMultiplier, unitDenominator, unitSymbol, transform) as they
// are, and each grip field (id, pos, anchorPos, dir, color, dimension, ...) as one array over the grips named by id.
using System.Diagnostics;
using System.Reflection;
using net.zalvevex.wellania.namedpipe.messaging.command.forged.attribute;
using net.zalvevex.wellania.namedpipe.messaging.message;

namespace DesignApp;

[ForgedCommandInvoker("GRP_TWK", true)]
public interface GripTweakerCommand
{
    void create(long receiverId, long senderId, List<GripTweakerData> data);
    void update(long receiverId, long senderId, List<GripTweakerData> data);
    void delete(long receiverId, long senderId, List<GripTweakerData> data);
}

// One selected entity's grips with its bounds and units (lengths in inches, Z up).
[ForgedComplexType]
public class GripTweakerData
{
    [ForgedComplexElement] internal List<GripData> data = new();
    [ForgedComplexElement] private float[] min = { }, max = { }, transform = { };
    [ForgedComplexElement] private double[] unitMultiplier = { };
    [ForgedComplexElement] private int unitDenominator;
    [ForgedComplexElement] private string[] unitSymbol = { };
    [ForgedComplexElement] private long uniqueId;
}

[ForgedComplexType]
public class GripData
{
    [ForgedComplexElement] private float[] pos = { }, anchorPos = { }, dir = { }, fixedDimensions = { };
    [ForgedComplexElement] private int[] color = { };
    [ForgedComplexElement] private string id = "", displayText = "", attribute = "";
    [ForgedComplexElement] private float dimension, rotation;
    [ForgedComplexElement] private string[] dataKeys = { }, dataValues = { }, gripPainterKeys = { }, gripPainterValues = { };
    [ForgedComplexElement] private bool useFixedDimensions;
}

// What the viewer sends back on GRP_TWK is printed; the tool set that the viewer created for a receiverId takes the
// updates and deletes sent to that receiverId.
[ForgedCommandInvokeable("GRP_TWK")]
public class GripTweakerAction
{
    static readonly Dictionary<long, long> toolSets = new();

    [ForgedCommandMethod]
    public void created(long receiverId, long toolSetId)
    {
        Program.Print("<- GRP_TWK created receiverId=" + receiverId + " toolSetId=" + toolSetId);
        lock (toolSets)
        {
            toolSets[receiverId] = toolSetId;
            Monitor.PulseAll(toolSets);
        }
    }

    [ForgedCommandMethod]
    public void gripDragged(float distance, string gripId, long selectedEntityId) =>
        Program.Print("<- GRP_TWK gripDragged distance=" + distance + " gripId=" + gripId + " selectedEntityId=" + selectedEntityId);

    [ForgedCommandMethod]
    public void gripMoved(float x, float y, float z, string gripId, long selectedEntityId) =>
        Program.Print("<- GRP_TWK gripMoved x=" + x + " y=" + y + " z=" + z + " gripId=" + gripId + " selectedEntityId=" + selectedEntityId);

    // Waits up to 5 s for the viewer's created reply, as the tool set is made on the viewer's main thread.
    internal static long ToolSet(long receiverId)
    {
        lock (toolSets)
        {
            var clock = Stopwatch.StartNew();
            while (!toolSets.ContainsKey(receiverId) && clock.ElapsedMilliseconds < 5000) Monitor.Wait(toolSets, 100);
            return toolSets.GetValueOrDefault(receiverId, receiverId);
        }
    }
}

public static class GripTweakers
{
    static readonly Dictionary<Type, string> types = new() { [typeof(int)] = "Int", [typeof(long)] = "Long", [typeof(float)] = "Float",
        [typeof(double)] = "Double", [typeof(bool)] = "Boolean", [typeof(string)] = "String" };

    public static void Send(GripTweakerCommand to, string line)
    {
        string[] words = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        List<MessageData> entries = (words.Length > 2 ? words[2] : "").Split(" | ").Select(entry => Program.Parse(words[0] + " " + entry).data).ToList();
        List<GripTweakerData> data = entries.Select(Entry).ToList();
        MessageData d = entries[0];
        Action<long, long, List<GripTweakerData>> call = words.Length < 2 ? null : words[1] switch
        {
            "create" => to.create, "update" => to.update, "delete" => to.delete, _ => null
        };
        if (call == null) throw new FormatException("GRP_TWK takes create, update or delete");
        long receiverId = d.getLong("receiverId"), senderId = d.getLong("senderId");
        if (words[1] != "create") receiverId = GripTweakerAction.ToolSet(receiverId);
        Program.Print("-> GRP_TWK " + words[1] + " receiverId=" + receiverId + " senderId=" + senderId + " grips=" + string.Join(",", data.Select(e => e.data.Count)));
        call(receiverId, senderId, data);
        Program.Print("   GRP_TWK " + words[1] + " sent");
    }

    static GripTweakerData Entry(MessageData d)
    {
        var entry = new GripTweakerData();
        string[] ids = (string[])Get(d, "id", typeof(string[])) ?? new string[0];
        foreach (string id in ids) entry.data.Add(new GripData());
        foreach (FieldInfo f in Fields(typeof(GripTweakerData)).Where(f => f.Name != "data"))
        {
            object value = Get(d, f.Name, f.FieldType);
            if (value != null) f.SetValue(entry, value);
        }
        foreach (FieldInfo f in ids.Length > 0 ? Fields(typeof(GripData)) : new FieldInfo[0])
        {
            Type lineType = f.FieldType.IsArray ? f.FieldType : f.FieldType.MakeArrayType();
            if (Get(d, f.Name, lineType) is not Array all) continue;
            int each = all.Length / ids.Length;
            for (int i = 0; i < ids.Length; i++)
            {
                Array part = Array.CreateInstance(lineType.GetElementType(), each);
                Array.Copy(all, i * each, part, 0, each);
                f.SetValue(entry.data[i], f.FieldType.IsArray ? part : part.GetValue(0));
            }
        }
        return entry;
    }

    static FieldInfo[] Fields(Type type) => type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic);

    static object Get(MessageData d, string name, Type type)
    {
        string kind = type.IsArray ? types[type.GetElementType()] + "Array" : types[type];
        object[] args = { name };
        return (bool)typeof(MessageData).GetMethod("contains" + kind).Invoke(d, args) ? typeof(MessageData).GetMethod("get" + kind).Invoke(d, args) : null;
    }
}
