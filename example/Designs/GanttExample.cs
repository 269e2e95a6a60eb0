/*
 * Builds two Gantt charts for the page through one helper. Per chart, the helper adds a tasks
 * module and a dependencies module named after it, and returns a chart bound to both. The start
 * and end field designs passed in decide the kind of chart: date-time fields give timed bars and
 * date fields give date-only bars. The second chart then opens on a custom range that the user may
 * change.
 */
using Codeer.LowCode.Blazor.Design.Management;
using Codeer.LowCode.Blazor.Extras.Designs;
using Codeer.LowCode.Blazor.Repository.Design;

namespace Example;

/// <summary>Two Gantt charts, each over a tasks module and its dependencies module: timed tasks with
/// the day, week and month views, and date-only phases over a custom range the user can change.</summary>
public static class GanttExample
{
    public static void Add(DesignData data, ModuleDesign page)
    {
        page.Fields.Add(Create(data, "Gantt", "Tasks", new DateTimeFieldDesign { Name = "Start" }, new DateTimeFieldDesign { Name = "End" }));
        // Create adds modules named after its module argument, so each chart needs its own, here
        // "Tasks" and "Phases"; their dependencies modules become "TasksDependencies" and
        // "PhasesDependencies".
        var range = Create(data, "GanttRange", "Phases", new DateFieldDesign { Name = "Start" }, new DateFieldDesign { Name = "End" });
        range.CustomRange = true;
        range.CustomRangeEditable = true;
        // The range runs from a week before today to three weeks after it, 28 days in all.
        range.CustomRangeStart = DateTime.Today.AddDays(-7);
        range.CustomRangeEnd = DateTime.Today.AddDays(21);
        page.Fields.Add(range);
    }

    private static GanttFieldDesign Create(DesignData data, string name, string module, FieldDesignBase start, FieldDesignBase end)
    {
        data.Modules.Add(new ModuleDesign
        {
            Name = module,
            Fields = { new TextFieldDesign { Name = "TaskId" }, new TextFieldDesign { Name = "Name" }, start, end, new NumberFieldDesign { Name = "Progress" } },
            DetailLayouts = { [module + "Detail"] = new DetailLayoutDesign { Layout = new GridLayoutDesign { Fields = { "TaskId", "Name", "Start", "End", "Progress" } } } },
        });
        data.Modules.Add(new ModuleDesign
        {
            Name = module + "Dependencies",
            Fields = { new TextFieldDesign { Name = "FromTask" }, new TextFieldDesign { Name = "ToTask" } },
        });
        // Dependencies join tasks by the text in TaskId: FromTask holds the source task's id and
        // ToTask the destination's.
        var gantt = new GanttFieldDesign
        {
            Name = name,
            IdField = "TaskId",
            TextField = "Name",
            StartField = "Start",
            EndField = "End",
            ProgressField = "Progress",
            DetailLayoutName = module + "Detail",
            DependenciesModule = module + "Dependencies",
            DependencySourceIdField = "FromTask",
            DependencyDestinationIdField = "ToTask",
            FitToWidth = true,
        };
        gantt.SearchCondition.ModuleName = module;
        return gantt;
    }
}
