// SKELETON: to be written in full.
using Codeer.LowCode.Blazor.Extras.Designs;
using Codeer.LowCode.Blazor.OperatingModel;

namespace Codeer.LowCode.Blazor.Extras.Fields;

public class RichTextField : FieldBase<RichTextFieldDesign>
{
    public RichTextField(RichTextFieldDesign design) : base(design) { }
    public string? Value => null;
    public Func<Task>? OnDataChangedAsync { get; set; }
    public Task SetValueAsync(string html) => throw new NotImplementedException();
}
