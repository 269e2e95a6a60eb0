/*
 * Adds a Cards module and a task board over it with three status columns. A card's Status field
 * holds a status Value such as "doing", which picks its column, while DisplayText is the label the
 * column shows. SortIndex orders the cards within a column.
 */
using Codeer.LowCode.Blazor.Design.Management;
using Codeer.LowCode.Blazor.Extras.Designs;
using Codeer.LowCode.Blazor.Extras.Fields;
using Codeer.LowCode.Blazor.Repository.Design;

namespace Example;

/// <summary>A task board over a cards module, with three statuses; "Done" does not allow adding.</summary>
public static class TaskBoardExample
{
    public static void Add(DesignData data, ModuleDesign page)
    {
        // The CardDetail dialog shows only Title and Owner; Status and SortIndex are not among its
        // fields.
        data.Modules.Add(new ModuleDesign
        {
            Name = "Cards",
            Fields =
            {
                new TextFieldDesign { Name = "Title" },
                new TextFieldDesign { Name = "Owner" },
                new TextFieldDesign { Name = "Status" },
                new NumberFieldDesign { Name = "SortIndex" },
            },
            DetailLayouts = { ["CardDetail"] = new DetailLayoutDesign { Layout = new GridLayoutDesign { Fields = { "Title", "Owner" } } } },
        });
        var board = new TaskBoardFieldDesign
        {
            Name = "TaskBoard",
            StatusField = "Status",
            SortIndexField = "SortIndex",
            DetailLayoutName = "CardDetail",
            Statuses =
            {
                new TaskBoardStatus { Value = "todo", DisplayText = "To do", BackgroundColor = "#e3f2fd" },
                new TaskBoardStatus { Value = "doing", DisplayText = "Doing", Color = "#e65100", BackgroundColor = "#fff3e0" },
                new TaskBoardStatus { Value = "done", DisplayText = "Done", CanAdd = false, Color = "#ffffff", BackgroundColor = "#2e7d32" },
            },
        };
        board.SearchCondition.ModuleName = "Cards";
        page.Fields.Add(board);
    }
}
