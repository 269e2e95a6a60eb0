// Stand-in for the host framework: a module's design, its fields and its detail layouts.
namespace Codeer.LowCode.Blazor.Repository.Design;

public class ModuleDesign
{
    public string Name { get; set; } = string.Empty;

    public List<FieldDesignBase> Fields { get; set; } = new();

    /// <summary>Detail layouts by name; the empty name is the default layout.</summary>
    public Dictionary<string, DetailLayoutDesign> DetailLayouts { get; set; } = new();
}

public enum ModuleLayoutType
{
    Form,
}

public class DetailLayoutDesign
{
    public LayoutDesignBase Layout { get; set; } = new GridLayoutDesign();
}

public abstract class LayoutDesignBase
{
}

/// <summary>The fields a layout shows, in order.</summary>
public class GridLayoutDesign : LayoutDesignBase
{
    public List<string> Fields { get; set; } = new();
}
