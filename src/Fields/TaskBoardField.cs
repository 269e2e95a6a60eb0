// SKELETON: to be written in full.
using Codeer.LowCode.Blazor.Extras.Designs;
using Codeer.LowCode.Blazor.OperatingModel;
using Codeer.LowCode.Blazor.Repository.Data;

namespace Codeer.LowCode.Blazor.Extras.Fields;

public class TaskBoardStatus
{
    public string Value { get; set; } = string.Empty;
    public string DisplayText { get; set; } = string.Empty;
    public string EffectiveValue => Value;
    public bool CanAdd { get; set; } = true;
    public string Color { get; set; } = string.Empty;
    public string BackgroundColor { get; set; } = string.Empty;
}

public class TaskBoardItem
{
    public ModuleData Module { get; init; } = null!;
}

public class TaskBoardField : FieldBase<TaskBoardFieldDesign>
{
    public TaskBoardField(TaskBoardFieldDesign design) : base(design) { }
    public List<TaskBoardStatus> StatusCategories => Design.Statuses;
    public List<TaskBoardItem> GetColumnItems(string status) => throw new NotImplementedException();
    public Task AddAsync(string status) => throw new NotImplementedException();
    public Task EditAsync(ModuleData record, bool readOnly) => throw new NotImplementedException();
    public Task MoveTaskAsync(TaskBoardItem item, string status, int index) => throw new NotImplementedException();
}
