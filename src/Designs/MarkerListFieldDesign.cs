// SKELETON: to be written in full.
using Codeer.LowCode.Blazor.OperatingModel;
using Codeer.LowCode.Blazor.Repository.Design;
using Codeer.LowCode.Blazor.Extras.Fields;

namespace Codeer.LowCode.Blazor.Extras.Designs;

public class MarkerListFieldDesign : FieldDesignBase
{
    public MarkerListFieldDesign() : base(typeof(MarkerListFieldDesign).FullName!) { }
    public string OnDoubleClickPoint { get; set; } = string.Empty;
    public override FieldBase CreateField() => new MarkerListField(this);
}
