using Codeer.LowCode.Blazor.OperatingModel;
using Codeer.LowCode.Blazor.Repository.Data;
using Codeer.LowCode.Blazor.Repository.Design;
using Codeer.LowCode.Blazor.RequestInterfaces;

namespace Example;

/// <summary>The host's part: makes a field from its design and finds the component that shows it.</summary>
public static class FieldHost
{
    /// <summary>
    /// Creates the field, hands it the services and its data (kept in the page's record under the
    /// field's name, new if the record holds none yet), and lets it read what it shows. A read-only
    /// or disabled layout sets the flags.
    /// </summary>
    public static async Task<FieldBase> CreateFieldAsync(FieldDesignBase design, Services services, ModuleData record, bool viewOnly, bool disabled)
    {
        var field = design.CreateField();
        field.Services = services;
        field.IsViewOnly = viewOnly;
        field.IsEnabled = !disabled;
        var data = record.GetValue(design.Name) as FieldDataBase ?? design.CreateData();
        record.SetValue(design.Name, data);
        await field.SetDataAsync(data);
        await field.InitializeAsync();
        return field;
    }

    public static Type GetComponentType(FieldDesignBase design)
        => design.GetType().Assembly.GetType(design.GetWebComponentTypeFullName(), throwOnError: true)!;
}

/// <summary>Shows on the page each call of a script method that a design names.</summary>
public class ScriptLog
{
    public List<string> Calls { get; } = new();

    public event Action? Changed;

    public Task Add(string call)
    {
        Calls.Add(call);
        Changed?.Invoke();
        return Task.CompletedTask;
    }
}
