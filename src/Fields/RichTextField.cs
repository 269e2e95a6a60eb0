using Codeer.LowCode.Blazor.Extras.Designs;
using Codeer.LowCode.Blazor.OperatingModel;
using Codeer.LowCode.Blazor.Repository.Data;

namespace Codeer.LowCode.Blazor.Extras.Fields;

/// <summary>The value of a rich text field in its record: the editor's HTML.</summary>
public class RichTextFieldData : FieldDataBase
{
    public string? Value { get; set; }
}

public class RichTextField : FieldBase<RichTextFieldDesign>
{
    public RichTextField(RichTextFieldDesign design) : base(design) { }

    public string? Value => (Data as RichTextFieldData)?.Value;

    /// <summary>Set by the component; runs whenever the host sets the field's data from outside the editor.</summary>
    public Func<Task>? OnDataChangedAsync { get; set; }

    public override async Task SetDataAsync(FieldDataBase? data)
    {
        await base.SetDataAsync(data);
        if (OnDataChangedAsync != null) await OnDataChangedAsync();
    }

    /// <summary>Stores the HTML in the field's data, which the record holds, and tells the host.</summary>
    public async Task SetValueAsync(string html)
    {
        if (Data is not RichTextFieldData data) return;
        data.Value = html;
        if (DataChanged != null) await DataChanged();
    }
}
