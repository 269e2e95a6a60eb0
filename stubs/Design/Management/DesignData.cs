// Stand-in for the host framework: the whole design the host runs, as the example defines it.
using Codeer.LowCode.Blazor.Repository.Design;

namespace Codeer.LowCode.Blazor.Design.Management;

public class DesignData
{
    public ModuleDesignCollection Modules { get; } = new();

    /// <summary>The script methods by name, each called with the arguments its caller passes.</summary>
    public Dictionary<string, Func<object?[], Task>> ScriptMethods { get; } = new();
}

public class ModuleDesignCollection : List<ModuleDesign>
{
    public ModuleDesign? Find(string name) => Find(m => m.Name == name);
}
