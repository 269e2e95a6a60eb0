// SKELETON: to be written in full.
using Codeer.LowCode.Blazor.OperatingModel;
using Codeer.LowCode.Blazor.Repository.Design;
using Codeer.LowCode.Blazor.Extras.Fields;

namespace Codeer.LowCode.Blazor.Extras.Designs;

public class GanttFieldDesign : FieldDesignBase
{
    public GanttFieldDesign() : base(typeof(GanttFieldDesign).FullName!) { }
    public bool FitToWidth { get; set; }
    public bool ShowDetailHeader { get; set; } = true;
    public bool CustomRangeEditable { get; set; }
    public bool ShowToolbar { get; set; } = true;
    public override FieldBase CreateField() => new GanttField(this);
}
