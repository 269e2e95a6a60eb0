// SKELETON: to be written in full.
using Codeer.LowCode.Blazor.Extras.Designs;
using Codeer.LowCode.Blazor.OperatingModel;
using Codeer.LowCode.Blazor.Repository.Data;

namespace Codeer.LowCode.Blazor.Extras.Fields;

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
    public string ObjectUrl => string.Empty;
    public string ImageExtension => string.Empty;
    public List<Marker> MarkerList { get; private set; } = new();
    public Task AddAsync(int x, int y) => throw new NotImplementedException();
    public Task OnMarkerClickAsync(Marker marker, bool readOnly) => throw new NotImplementedException();
}
