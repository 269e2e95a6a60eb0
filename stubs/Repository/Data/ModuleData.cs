// Stand-in for the host framework: a record of a module, holding its values by field name.
namespace Codeer.LowCode.Blazor.Repository.Data;

public class ModuleData
{
    public ModuleData(string moduleName) => ModuleName = moduleName;

    public string ModuleName { get; }

    private readonly Dictionary<string, object?> _values = new();

    /// <summary>An empty or unknown field name gives null.</summary>
    public object? GetValue(string fieldName) => _values.GetValueOrDefault(fieldName);

    public void SetValue(string fieldName, object? value) => _values[fieldName] = value;
}

/// <summary>The value a field holds in its record, made by the field design's CreateData().</summary>
public abstract class FieldDataBase
{
}
