using Codeer.LowCode.Blazor.Extras.Designs;
using Codeer.LowCode.Blazor.OperatingModel;
using Codeer.LowCode.Blazor.Repository.Data;

namespace Codeer.LowCode.Blazor.Extras.Fields;

/// <summary>One record of the SearchCondition module, read through the design's field names.</summary>
public class Marker
{
    public int X { get; init; }
    public int Y { get; init; }
    public string Label { get; init; } = string.Empty;
    public ModuleData Module { get; init; } = null!;
}

public class MarkerListField : FieldBase<MarkerListFieldDesign>
{
    public MarkerListField(MarkerListFieldDesign design) : base(design) { }

    /// <summary>The picture's base64, empty when the design holds none.</summary>
    public string ObjectUrl => Design.Base64Image;

    public string ImageExtension => Design.ImageExtension;

    public List<Marker> MarkerList { get; private set; } = new();

    public override Task InitializeAsync() => ReloadAsync();

    /// <summary>
    /// Runs the OnDoubleClickPoint script with x and y when one is named; otherwise a new record of
    /// the SearchCondition module at x, y, saved on OK.
    /// </summary>
    public async Task AddAsync(int x, int y)
    {
        if (!string.IsNullOrEmpty(Design.OnDoubleClickPoint))
        {
            await Services.ScriptService.RunAsync(Design.OnDoubleClickPoint, x, y);
            return;
        }
        var record = Services.ModuleDataService.Create(Design.SearchCondition.ModuleName);
        // Stored as decimal, as the host's dialog stores numbers.
        record.SetValue(Design.XField, (decimal)x);
        record.SetValue(Design.YField, (decimal)y);
        await EditAsync(record, false);
    }

    public Task OnMarkerClickAsync(Marker marker, bool readOnly) => EditAsync(marker.Module, readOnly);

    private async Task EditAsync(ModuleData record, bool readOnly)
    {
        if (!await this.ShowDetailAndSubmitAsync(record, Design.DetailLayoutName, readOnly)) return;
        await ReloadAsync();
    }

    private async Task ReloadAsync()
    {
        MarkerList = (await Services.ModuleDataService.SearchAsync(Design.SearchCondition)).Select(record => new Marker
        {
            Module = record,
            X = Convert.ToInt32(record.GetValue(Design.XField)),
            Y = Convert.ToInt32(record.GetValue(Design.YField)),
            Label = record.GetValue(Design.LabelField)?.ToString() ?? string.Empty,
        }).ToList();
    }
}
