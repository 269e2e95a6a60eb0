// SKELETON: to be written in full.
using Codeer.LowCode.Blazor.Extras.Designs;
using Codeer.LowCode.Blazor.OperatingModel;
using Codeer.LowCode.Blazor.Repository.Data;

namespace Codeer.LowCode.Blazor.Extras.Fields;

public enum GanttViewMode { Day, Week, Month, CustomRange }

public class GanttItem
{
    public string Id { get; init; } = string.Empty;
    public string Text { get; init; } = string.Empty;
    public DateTime Start { get; set; }
    public DateTime End { get; set; }
    public int Progress { get; init; }
    public ModuleData Module { get; init; } = null!;
}

public record GanttDependency(string From, string To, string Key);

public class GanttField : FieldBase<GanttFieldDesign>
{
    public GanttField(GanttFieldDesign design) : base(design) { }
    public List<GanttItem> Items { get; private set; } = new();
    public List<GanttDependency> DependencyList { get; private set; } = new();
    public bool IsDateOnly { get; private set; }
    public GanttViewMode ViewMode { get; private set; }
    public DateTime ViewStart { get; private set; }
    public bool IsCustomRange => ViewMode == GanttViewMode.CustomRange;
    public DateTime CustomRangeStart { get; private set; }
    public DateTime CustomRangeEnd { get; private set; }
    public bool IsViewModeEnabled(GanttViewMode mode) => throw new NotImplementedException();
    public (DateTime Start, DateTime End) GetViewDateRange() => throw new NotImplementedException();
    public Task SetViewStartAsync(DateTime start) => throw new NotImplementedException();
    public Task SetViewModeAsync(GanttViewMode mode) => throw new NotImplementedException();
    public Task SetCustomRangeAsync(DateTime start, DateTime end) => throw new NotImplementedException();
    public Task AddAsync(DateTime date) => throw new NotImplementedException();
    public Task EditAsync(ModuleData record, bool readOnly) => throw new NotImplementedException();
    public Task UpdateTaskDatesAsync(GanttItem item, DateTime start, DateTime end) => throw new NotImplementedException();
    public Task AddDependenciesAsync(string from, string to) => throw new NotImplementedException();
    public Task DeleteDependenciesAsync(string from, string to) => throw new NotImplementedException();
}
