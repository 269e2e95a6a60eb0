/*
 * Describes a rich-text field with no settings of its own: it names RichTextFieldComponent as its
 * renderer, creates a RichTextField at run time, and gives each record a RichTextFieldData to hold
 * the value.
 */
using Codeer.LowCode.Blazor.OperatingModel;
using Codeer.LowCode.Blazor.Repository.Design;
using Codeer.LowCode.Blazor.Repository.Data;
using Codeer.LowCode.Blazor.Extras.Fields;
using Codeer.LowCode.Blazor.Extras.Components;

namespace Codeer.LowCode.Blazor.Extras.Designs;

public class RichTextFieldDesign : FieldDesignBase
{
    public RichTextFieldDesign() : base(typeof(RichTextFieldDesign).FullName!) { }

    public override string GetWebComponentTypeFullName()
    {
        return typeof(RichTextFieldComponent).FullName!;
    }

    public override FieldBase CreateField()
    {
        return new RichTextField(this);
    }

    public override FieldDataBase? CreateData()
    {
        // The field's value: its HTML, held in the record under the field's name.
        return new RichTextFieldData();
    }
}
