using Codeer.LowCode.Blazor.Extras.Designs;
using Codeer.LowCode.Blazor.Repository.Design;

namespace Example;

/// <summary>A rich text field whose HTML is a value of the page's own record.</summary>
public static class RichTextExample
{
    public static void Add(ModuleDesign page)
    {
        page.Fields.Add(new RichTextFieldDesign { Name = "Notes" });
    }
}
