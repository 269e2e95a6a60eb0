// SKELETON: to be written in full.
using Codeer.LowCode.Blazor.OperatingModel;
using Codeer.LowCode.Blazor.Repository.Design;
using Codeer.LowCode.Blazor.Repository.Match;
using Codeer.LowCode.Blazor.Extras.Fields;

namespace Codeer.LowCode.Blazor.Extras.Designs;

public class TaskBoardFieldDesign : FieldDesignBase
{
    public TaskBoardFieldDesign() : base(typeof(TaskBoardFieldDesign).FullName!) { }
    public SearchCondition SearchCondition { get; set; } = new SearchCondition();
    public string DetailLayoutName { get; set; } = string.Empty;
    public List<TaskBoardStatus> Statuses { get; set; } = new();
    public override FieldBase CreateField() => new TaskBoardField(this);
}
