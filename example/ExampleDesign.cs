using Codeer.LowCode.Blazor.Design.Management;
using Codeer.LowCode.Blazor.Repository.Design;

namespace Example;

/// <summary>The design data the example runs: the page module that holds one field of each kind,
/// and the modules whose records those fields show.</summary>
public static class ExampleDesign
{
    public const string PageModule = "Page";

    public static DesignData Create(ScriptLog log)
    {
        var data = new DesignData();
        var page = new ModuleDesign { Name = PageModule };
        data.Modules.Add(page);
        CalendarExample.Add(data, page, log);
        GanttExample.Add(data, page);
        TaskBoardExample.Add(data, page);
        MarkerListExample.Add(data, page, log);
        RichTextExample.Add(page);
        return data;
    }
}
