using Codeer.LowCode.Blazor.Design.Management;
using Codeer.LowCode.Blazor.Extras.Designs;
using Codeer.LowCode.Blazor.Repository.Design;

namespace Example;

/// <summary>Two marker lists over a floor plan (floorplan.png, embedded in the example), one marker per
/// record of a markers module. The first names no OnDoubleClickPoint, so a double-click adds a record;
/// the second names one, so a double-click runs that script with x, y.</summary>
public static class MarkerListExample
{
    public static void Add(DesignData data, ModuleDesign page, ScriptLog log)
    {
        data.Modules.Add(new ModuleDesign
        {
            Name = "Markers",
            Fields =
            {
                new NumberFieldDesign { Name = "X" },
                new NumberFieldDesign { Name = "Y" },
                new TextFieldDesign { Name = "Label" },
            },
            DetailLayouts = { ["MarkerDetail"] = new DetailLayoutDesign { Layout = new GridLayoutDesign { Fields = { "Label", "X", "Y" } } } },
        });
        using var picture = new MemoryStream();
        typeof(MarkerListExample).Assembly.GetManifestResourceStream("Example.Designs.floorplan.png")!.CopyTo(picture);
        data.ScriptMethods["OnFloorPlanPoint"] = args => log.Add($"OnFloorPlanPoint({args[0]}, {args[1]})");
        foreach (var (name, script) in new[] { ("MarkerList", ""), ("MarkerListScript", "OnFloorPlanPoint") })
        {
            var markerList = new MarkerListFieldDesign
            {
                Name = name,
                Base64Image = Convert.ToBase64String(picture.ToArray()),
                ImageExtension = "png",
                XField = "X",
                YField = "Y",
                LabelField = "Label",
                DetailLayoutName = "MarkerDetail",
                OnDoubleClickPoint = script,
            };
            markerList.SearchCondition.ModuleName = "Markers";
            page.Fields.Add(markerList);
        }
    }
}
