using Codeer.LowCode.Blazor.Design.Management;
using Codeer.LowCode.Blazor.Extras.Designs;
using Codeer.LowCode.Blazor.Repository.Design;

namespace Example;

/// <summary>A marker list over a floor plan (floorplan.png, embedded in the example), one marker per
/// record of a markers module. No OnDoubleClickPoint is named, so a double-click adds a record.</summary>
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
        var markerList = new MarkerListFieldDesign
        {
            Name = "MarkerList",
            Base64Image = Convert.ToBase64String(picture.ToArray()),
            ImageExtension = "png",
            XField = "X",
            YField = "Y",
            LabelField = "Label",
            DetailLayoutName = "MarkerDetail",
        };
        markerList.SearchCondition.ModuleName = "Markers";
        page.Fields.Add(markerList);
    }
}
