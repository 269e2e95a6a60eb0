// SKELETON: to be written in full.
using Codeer.LowCode.Blazor.OperatingModel;
using Codeer.LowCode.Blazor.Repository.Design;
using Codeer.LowCode.Blazor.Extras.Fields;

namespace Codeer.LowCode.Blazor.Extras.Designs;

public class RichTextFieldDesign : FieldDesignBase
{
    public RichTextFieldDesign() : base(typeof(RichTextFieldDesign).FullName!) { }
    public override FieldBase CreateField() => new RichTextField(this);
}
