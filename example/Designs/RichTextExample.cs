using Codeer.LowCode.Blazor.Design.Management;
using Codeer.LowCode.Blazor.Extras.Designs;
using Codeer.LowCode.Blazor.Repository.Design;

namespace Example;

/// <summary>A rich text field whose HTML is a value of the page's own record.</summary>
public static class RichTextExample
{
    public static void Add(DesignData data, ModuleDesign page, ScriptLog log)
    {
        page.Fields.Add(new RichTextFieldDesign { Name = "Notes" });
    }
}
