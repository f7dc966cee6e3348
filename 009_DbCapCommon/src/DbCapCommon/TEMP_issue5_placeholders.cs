// TEMPORARY placeholder for issue 4's types, deleted before issue 5 is finished.
namespace DbCapCommon
{
    public class AccessLevel { public bool ReadOnlyAccess { get; set; } }
    public class admTag { public string Value; public string Name; }
    public class admField { public string Name; public string DisplayName; public void SetData(int v, string[] d, ref int i) { } }
}
