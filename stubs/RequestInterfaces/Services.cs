// Stand-in for the host framework: the services the host hands every field. Records are kept in
// memory; the detail dialog is the DetailDialog component that the host page places.
using Codeer.LowCode.Blazor.Design.Management;
using Codeer.LowCode.Blazor.Repository.Data;
using Codeer.LowCode.Blazor.Repository.Match;

namespace Codeer.LowCode.Blazor.RequestInterfaces;

public class Services
{
    public Services(DesignData designData, bool isDesignMode = false)
    {
        AppInfoService = new AppInfoService(designData, isDesignMode);
        ScriptService = new ScriptService(designData);
    }

    public AppInfoService AppInfoService { get; }

    public ModuleDataService ModuleDataService { get; } = new();

    public UIService UIService { get; } = new();

    public ScriptService ScriptService { get; }
}

public class AppInfoService
{
    private readonly DesignData _designData;

    public AppInfoService(DesignData designData, bool isDesignMode)
    {
        _designData = designData;
        IsDesignMode = isDesignMode;
    }

    public bool IsDesignMode { get; }

    public DesignData GetDesignData() => _designData;
}

public class ModuleDataService
{
    private readonly List<ModuleData> _records = new();

    public ModuleData Create(string moduleName) => new(moduleName);

    /// <summary>The records of the condition's module, in the order they were first submitted.</summary>
    public Task<List<ModuleData>> SearchAsync(ModuleMatchCondition condition)
        => Task.FromResult(_records.Where(r => r.ModuleName == condition.ModuleName).ToList());

    /// <summary>Inserts a new record, or keeps the one already held (its values are the record's own).</summary>
    public Task SubmitAsync(ModuleData record)
    {
        if (!_records.Contains(record)) _records.Add(record);
        return Task.CompletedTask;
    }

    public Task DeleteAsync(ModuleData record)
    {
        _records.Remove(record);
        return Task.CompletedTask;
    }
}

public class UIService
{
    public record DetailRequest(ModuleData Record, string LayoutName, bool IsReadOnly, TaskCompletionSource<bool> Result);

    /// <summary>The record the dialog shows now, if any.</summary>
    public DetailRequest? Current { get; private set; }

    public event Action? CurrentChanged;

    /// <summary>Opens the record in the named detail layout; true when the user accepted it with OK.</summary>
    public async Task<bool> ShowDetailAsync(ModuleData record, string layoutName, bool isReadOnly)
    {
        Current = new DetailRequest(record, layoutName, isReadOnly, new TaskCompletionSource<bool>());
        CurrentChanged?.Invoke();
        var accepted = await Current.Result.Task;
        Current = null;
        CurrentChanged?.Invoke();
        return accepted;
    }
}

public class ScriptService
{
    private readonly DesignData _designData;

    public ScriptService(DesignData designData) => _designData = designData;

    /// <summary>Runs the design data's script method of that name.</summary>
    public Task RunAsync(string methodName, params object?[] args)
        => _designData.ScriptMethods.TryGetValue(methodName, out var method)
            ? method(args)
            : throw new InvalidOperationException($"The script method '{methodName}' does not exist.");
}
