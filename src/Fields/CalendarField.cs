/*
 * Loads every record that the design's SearchCondition finds into ModuleCalendarItems, reading
 * each value through the field names the design gives. It also holds the selected date and view
 * mode for the component. Navigation only sets that state and never reloads. Adding and editing go
 * through the detail dialog, and only a submitted dialog reloads the items and then runs the
 * OnDataChanged script.
 */
using Codeer.LowCode.Blazor.Extras.Designs;
using Codeer.LowCode.Blazor.OperatingModel;
using Codeer.LowCode.Blazor.Repository.Data;
using Codeer.LowCode.Blazor.Repository.Design;

namespace Codeer.LowCode.Blazor.Extras.Fields;

/// <summary>
/// Declaration order matters: the constructor starts in the first enabled mode, checking Month,
/// then Week, then Day.
/// </summary>
public enum CalendarViewMode
{
    Month,
    Week,
    Day,
}

/// <summary>One record of the SearchCondition module, read through the design's field names.</summary>
public class ModuleCalendarItem
{
    public ModuleData Module { get; init; } = null!;
    public string Text { get; init; } = string.Empty;
    public DateTime Start { get; init; }
    public DateTime? End { get; init; }
    public bool AllDay { get; init; }
    public string Color { get; init; } = string.Empty;
    public bool IsDateOnly { get; init; }
}

public class CalendarField : FieldBase<CalendarFieldDesign>
{
    public CalendarField(CalendarFieldDesign design) : base(design)
    {
        // If no mode is enabled, FirstOrDefault gives default(CalendarViewMode), which is Month.
        ViewMode = Enum.GetValues<CalendarViewMode>().FirstOrDefault(IsViewModeEnabled);
    }

    public List<ModuleCalendarItem> Items { get; private set; } = new();

    public DateTime SelectedDate { get; private set; } = DateTime.Today;

    public CalendarViewMode ViewMode { get; private set; }

    /// <summary>
    /// Any value other than Month and Week falls to the Day setting.
    /// </summary>
    public bool IsViewModeEnabled(CalendarViewMode mode) => mode switch
    {
        CalendarViewMode.Month => Design.EnableMonthView,
        CalendarViewMode.Week => Design.EnableWeekView,
        _ => Design.EnableDayView,
    };

    public override Task InitializeAsync() => ReloadAsync();

    public Task SetCurrentDayAsync(DateTime date)
    {
        SelectedDate = date;
        return Task.CompletedTask;
    }

    public Task SetViewModeAsync(CalendarViewMode mode)
    {
        ViewMode = mode;
        return Task.CompletedTask;
    }

    /// <summary>A new record of the SearchCondition module starting at the date, saved on OK.</summary>
    public async Task AddAsync(DateTime date)
    {
        // Only Start is preset, to the date passed in; a click on a month cell passes midnight of
        // that day, as the tests show.
        var record = Services.ModuleDataService.Create(Design.SearchCondition.ModuleName);
        record.SetValue(Design.StartField, date);
        await EditAsync(record, false);
    }

    public async Task EditAsync(ModuleData record, bool readOnly)
    {
        // A false result skips both the reload and the script.
        if (!await this.ShowDetailAndSubmitAsync(record, Design.DetailLayoutName, readOnly)) return;
        await ReloadAsync();
        if (!string.IsNullOrEmpty(Design.OnDataChanged))
        {
            await Services.ScriptService.RunAsync(Design.OnDataChanged);
        }
    }

    private async Task ReloadAsync()
    {
        var module = Services.AppInfoService.GetDesignData().Modules.Find(Design.SearchCondition.ModuleName);
        // A single answer for all items: true only when the module exists and its Start field is a
        // DateFieldDesign, so a missing module or field gives false.
        var isDateOnly = module?.Fields.Find(f => f.Name == Design.StartField) is DateFieldDesign;
        // Values of an unexpected type fall back: Start to default(DateTime), End to null, AllDay
        // to false, and Text and Color to an empty string.
        Items = (await Services.ModuleDataService.SearchAsync(Design.SearchCondition)).Select(record => new ModuleCalendarItem
        {
            Module = record,
            Text = record.GetValue(Design.TextField)?.ToString() ?? string.Empty,
            Start = record.GetValue(Design.StartField) as DateTime? ?? default,
            End = record.GetValue(Design.EndField) as DateTime?,
            AllDay = record.GetValue(Design.AllDayField) is true,
            Color = record.GetValue(Design.ColorField)?.ToString() ?? string.Empty,
            IsDateOnly = isDateOnly,
        }).ToList();
    }
}
