using Codeer.LowCode.Blazor.Extras.Designs;
using Codeer.LowCode.Blazor.OperatingModel;
using Codeer.LowCode.Blazor.Repository.Data;
using Codeer.LowCode.Blazor.Repository.Design;
using Codeer.LowCode.Blazor.Repository.Match;

namespace Codeer.LowCode.Blazor.Extras.Fields;

public enum GanttViewMode
{
    Day,
    Week,
    Month,
    CustomRange,
}

/// <summary>One task: a record of the SearchCondition module, read through the design's field names.</summary>
public class GanttItem
{
    public ModuleData Module { get; init; } = null!;
    public string Id { get; init; } = string.Empty;
    public string Text { get; init; } = string.Empty;
    public DateTime Start { get; set; }

    /// <summary>Exclusive: for date-only tasks the day after the record's (inclusive) end date.</summary>
    public DateTime End { get; set; }

    /// <summary>0 to 100.</summary>
    public int Progress { get; init; }
}

/// <summary>One record of the dependencies module: task From must finish before task To.</summary>
public record GanttDependency(string From, string To, string Key);

public class GanttField : FieldBase<GanttFieldDesign>
{
    public GanttField(GanttFieldDesign design) : base(design)
    {
        ViewMode = design.CustomRange ? GanttViewMode.CustomRange
            : new[] { GanttViewMode.Month, GanttViewMode.Week, GanttViewMode.Day }.FirstOrDefault(IsViewModeEnabled);
        ViewStart = ViewMode switch
        {
            GanttViewMode.Day => DateTime.Today,
            GanttViewMode.Month => new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1),
            _ => DateTime.Today.AddDays(-(int)DateTime.Today.DayOfWeek),
        };
        CustomRangeStart = design.CustomRangeStart;
        CustomRangeEnd = design.CustomRangeEnd;
    }

    public List<GanttItem> Items { get; private set; } = new();

    public List<GanttDependency> DependencyList { get; private set; } = new();

    /// <summary>True when the start and end fields are date fields: tasks then span whole days.</summary>
    public bool IsDateOnly { get; private set; }

    public GanttViewMode ViewMode { get; private set; }

    /// <summary>The first day shown by the day, week or month view.</summary>
    public DateTime ViewStart { get; private set; }

    public bool IsCustomRange => ViewMode == GanttViewMode.CustomRange;

    public DateTime CustomRangeStart { get; private set; }

    /// <summary>Exclusive.</summary>
    public DateTime CustomRangeEnd { get; private set; }

    public bool IsViewModeEnabled(GanttViewMode mode) => mode switch
    {
        GanttViewMode.Day => Design.EnableDayView,
        GanttViewMode.Week => Design.EnableWeekView,
        GanttViewMode.Month => Design.EnableMonthView,
        _ => Design.CustomRange,
    };

    /// <summary>The shown period; End is exclusive.</summary>
    public (DateTime Start, DateTime End) GetViewDateRange() => ViewMode switch
    {
        GanttViewMode.Day => (ViewStart.Date, ViewStart.Date.AddDays(1)),
        GanttViewMode.Week => (ViewStart, ViewStart.AddDays(7)),
        GanttViewMode.Month => (ViewStart, ViewStart.AddMonths(1)),
        _ => (CustomRangeStart, CustomRangeEnd),
    };

    public override Task InitializeAsync() => ReloadAsync();

    public Task SetViewStartAsync(DateTime start)
    {
        ViewStart = start;
        return Task.CompletedTask;
    }

    public Task SetViewModeAsync(GanttViewMode mode)
    {
        ViewMode = mode;
        return Task.CompletedTask;
    }

    public Task SetCustomRangeAsync(DateTime start, DateTime end)
    {
        CustomRangeStart = start;
        CustomRangeEnd = end;
        return Task.CompletedTask;
    }

    /// <summary>A new task starting at the date, opened in the detail layout and saved on OK.</summary>
    public async Task AddAsync(DateTime date)
    {
        var record = Services.ModuleDataService.Create(Design.SearchCondition.ModuleName);
        record.SetValue(Design.StartField, IsDateOnly ? date.Date : date);
        await EditAsync(record, false);
    }

    public async Task EditAsync(ModuleData record, bool readOnly)
    {
        if (!await this.ShowDetailAndSubmitAsync(record, Design.DetailLayoutName, readOnly)) return;
        await ReloadAsync();
    }

    /// <summary>Saves the dates a drag gave the task; end is exclusive, as in GanttItem.</summary>
    public async Task UpdateTaskDatesAsync(GanttItem item, DateTime start, DateTime end)
    {
        item.Module.SetValue(Design.StartField, start);
        item.Module.SetValue(Design.EndField, IsDateOnly ? end.AddDays(-1) : end);
        await Services.ModuleDataService.SubmitAsync(item.Module);
        await ReloadAsync();
    }

    public async Task AddDependenciesAsync(string from, string to)
    {
        var record = Services.ModuleDataService.Create(Design.DependenciesModule);
        record.SetValue(Design.DependencySourceIdField, from);
        record.SetValue(Design.DependencyDestinationIdField, to);
        await Services.ModuleDataService.SubmitAsync(record);
        await ReloadAsync();
    }

    /// <summary>Deletes the dependency records from the task from to the task to.</summary>
    public async Task DeleteDependenciesAsync(string from, string to)
    {
        foreach (var record in await SearchDependenciesAsync())
        {
            if (SourceId(record) == from && DestinationId(record) == to)
            {
                await Services.ModuleDataService.DeleteAsync(record);
            }
        }
        await ReloadAsync();
    }

    private async Task ReloadAsync()
    {
        var module = Services.AppInfoService.GetDesignData().Modules.Find(Design.SearchCondition.ModuleName);
        IsDateOnly = module?.Fields.Find(f => f.Name == Design.StartField) is DateFieldDesign
            && module.Fields.Find(f => f.Name == Design.EndField) is DateFieldDesign;
        Items = (await Services.ModuleDataService.SearchAsync(Design.SearchCondition)).Select(record =>
        {
            var start = record.GetValue(Design.StartField) as DateTime? ?? default;
            // A task without an end ends where it starts: not drawn when timed, one day when date-only.
            var end = record.GetValue(Design.EndField) as DateTime? ?? start;
            return new GanttItem
            {
                Module = record,
                Id = record.GetValue(Design.IdField)?.ToString() ?? string.Empty,
                Text = record.GetValue(Design.TextField)?.ToString() ?? string.Empty,
                Start = start,
                End = IsDateOnly ? end.AddDays(1) : end,
                Progress = record.GetValue(Design.ProgressField) is { } progress ? Convert.ToInt32(progress) : 0,
            };
        }).ToList();
        DependencyList = (await SearchDependenciesAsync())
            .Select(record => new GanttDependency(SourceId(record), DestinationId(record), $"{SourceId(record)}->{DestinationId(record)}"))
            .ToList();
    }

    private Task<List<ModuleData>> SearchDependenciesAsync()
        => Services.ModuleDataService.SearchAsync(new ModuleMatchCondition { ModuleName = Design.DependenciesModule });

    private string SourceId(ModuleData record) => record.GetValue(Design.DependencySourceIdField)?.ToString() ?? string.Empty;

    private string DestinationId(ModuleData record) => record.GetValue(Design.DependencyDestinationIdField)?.ToString() ?? string.Empty;
}
