using Codeer.LowCode.Blazor.Extras.Designs;
using Codeer.LowCode.Blazor.OperatingModel;
using Codeer.LowCode.Blazor.Repository.Data;

namespace Codeer.LowCode.Blazor.Extras.Fields;

/// <summary>One column of the board, as the design configures it.</summary>
public class TaskBoardStatus
{
    public string Value { get; set; } = string.Empty;
    public string DisplayText { get; set; } = string.Empty;

    /// <summary>The value a record's status field holds for this column: Value, or DisplayText when Value is empty.</summary>
    public string EffectiveValue => string.IsNullOrEmpty(Value) ? DisplayText : Value;

    public bool CanAdd { get; set; } = true;
    public string Color { get; set; } = string.Empty;
    public string BackgroundColor { get; set; } = string.Empty;
}

/// <summary>One record of the SearchCondition module, shown as a card.</summary>
public class TaskBoardItem
{
    public ModuleData Module { get; init; } = null!;
}

public class TaskBoardField : FieldBase<TaskBoardFieldDesign>
{
    public TaskBoardField(TaskBoardFieldDesign design) : base(design) { }

    /// <summary>The records of the SearchCondition module; the same item objects stay across renders.</summary>
    private List<TaskBoardItem> _items = new();

    public List<TaskBoardStatus> StatusCategories => Design.Statuses;

    public override Task InitializeAsync() => ReloadAsync();

    /// <summary>The cards whose status field holds the status, ordered by the sort-index field.</summary>
    public List<TaskBoardItem> GetColumnItems(string status)
        => _items.Where(item => item.Module.GetValue(Design.StatusField)?.ToString() == status)
            .OrderBy(item => Convert.ToDecimal(item.Module.GetValue(Design.SortIndexField)))
            .ToList();

    /// <summary>A new record with the status, at the end of its column, saved on OK.</summary>
    public async Task AddAsync(string status)
    {
        var record = Services.ModuleDataService.Create(Design.SearchCondition.ModuleName);
        record.SetValue(Design.StatusField, status);
        record.SetValue(Design.SortIndexField, (decimal)GetColumnItems(status).Count);
        await EditAsync(record, false);
    }

    public async Task EditAsync(ModuleData record, bool readOnly)
    {
        if (!await this.ShowDetailAndSubmitAsync(record, Design.DetailLayoutName, readOnly)) return;
        await ReloadAsync();
    }

    /// <summary>
    /// Puts the card at the index of the status's column, then saves the new status and the
    /// renumbered sort indexes of that column and of the column the card left.
    /// </summary>
    public async Task MoveTaskAsync(TaskBoardItem item, string status, int index)
    {
        var sourceStatus = item.Module.GetValue(Design.StatusField)?.ToString() ?? string.Empty;
        var target = GetColumnItems(status);
        target.Remove(item);
        // An index past the end of the column appends.
        target.Insert(Math.Min(index, target.Count), item);
        item.Module.SetValue(Design.StatusField, status);
        await SaveSortIndexesAsync(target);
        if (sourceStatus != status)
        {
            await SaveSortIndexesAsync(GetColumnItems(sourceStatus));
        }
    }

    private async Task SaveSortIndexesAsync(List<TaskBoardItem> column)
    {
        for (var i = 0; i < column.Count; i++)
        {
            column[i].Module.SetValue(Design.SortIndexField, (decimal)i);
            await Services.ModuleDataService.SubmitAsync(column[i].Module);
        }
    }

    private async Task ReloadAsync()
    {
        _items = (await Services.ModuleDataService.SearchAsync(Design.SearchCondition))
            .Select(record => new TaskBoardItem { Module = record }).ToList();
    }
}
