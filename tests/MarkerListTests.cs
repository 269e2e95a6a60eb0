/*
 * Exercises the marker list field through a test host that seeds records of the Markers module,
 * builds the field's design and renders it with bUnit. Each test renders first, then drives the
 * markup with clicks, double-clicks and dialog answers. It then checks both the markup and the
 * records the host holds, so a change to the field's CSS classes or dialog flow fails here. The
 * design checks run against the host's design data, where the example's names all resolve until
 * they are renamed.
 */
using Bunit;
using Codeer.LowCode.Blazor.DesignLogic.Check;
using Codeer.LowCode.Blazor.DesignLogic.Refactor;
using Codeer.LowCode.Blazor.Extras.Designs;
using Codeer.LowCode.Blazor.Extras.Fields;
using Microsoft.AspNetCore.Components.Web;
using Xunit;

namespace Extras.Tests;

public class MarkerListTests
{
    [Fact]
    public void M1_PictureShowsMarkersAtTheirPoints()
    {
        using var host = new TestHost();
        host.AddRecord("Markers", ("X", 40m), ("Y", 50m), ("Label", "Desk"));
        var design = host.Design<MarkerListFieldDesign>();
        var (_, cut) = host.RenderField<MarkerListField>(design);

        // The picture is a PNG data URL built directly from the design's stored base64 text.
        Assert.Equal("data:image/png;base64," + design.Base64Image, cut.Find(".base-img").GetAttribute("src"));
        var marker = cut.Find(".marker");
        // The record's X and Y land unchanged as pixel offsets in the inline style, so 40 and 50
        // give left:40px and top:50px.
        Assert.Equal("left:40px; top:50px;", marker.GetAttribute("style"));
        Assert.NotNull(marker.QuerySelector(".circle"));
        Assert.Equal("Desk", marker.QuerySelector(".label")!.TextContent);
    }

    [Fact]
    public void M2_DoubleClickAddsRecordAtPoint()
    {
        using var host = new TestHost();
        var (_, cut) = host.RenderField<MarkerListField>(host.Design<MarkerListFieldDesign>());

        // The overlay over the picture takes the double-click, and its mouse offsets become the
        // new point.
        cut.Find(".img-overlay").DoubleClick(new MouseEventArgs { OffsetX = 120, OffsetY = 80 });
        // With no script configured for the point, the field opens the design's detail layout as a
        // dialog, prefilled with the point.
        Assert.Equal("MarkerDetail", host.HostServices.UIService.Current!.LayoutName);
        Assert.Equal("120", cut.Find(".detail-dialog input[name='X']").GetAttribute("value"));
        // Answering true saves the new record; only then does it exist in the module and show as a
        // marker.
        cut.AnswerDialog(true, ("Label", "Lamp"));

        var record = Assert.Single(host.Records("Markers"));
        Assert.Equal(80m, record.GetValue("Y"));
        Assert.Equal("Lamp", cut.Find(".marker .label").TextContent);
        Assert.Equal("left:120px; top:80px;", cut.Find(".marker").GetAttribute("style"));
    }

    [Theory]
    [InlineData(false, false)]
    [InlineData(true, false)]
    [InlineData(false, true)]
    public void M3_MarkerClickOpensRecord_ReadOnlyWhenNotEditable(bool viewOnly, bool disabled)
    {
        using var host = new TestHost();
        var record = host.AddRecord("Markers", ("X", 10m), ("Y", 20m), ("Label", "Desk"));
        // The three cases cover editable, view-only and disabled; either flag alone makes the
        // opened record read-only.
        var (_, cut) = host.RenderField<MarkerListField>(host.Design<MarkerListFieldDesign>(), viewOnly, disabled);

        // A marker's double-click stops there and adds no point through the picture.
        Assert.Throws<MissingEventHandlerException>(() => cut.Find(".marker .circle").DoubleClick());
        cut.Find(".marker .circle").Click();
        var editable = !viewOnly && !disabled;
        Assert.Equal(!editable, cut.Find(".detail-dialog input[name='Label']").HasAttribute("readonly"));
        cut.AnswerDialog(true, ("Label", "Chair"));

        // When the field is not editable the dialog's answer is dropped, so both the record and
        // the shown label keep Desk.
        var label = editable ? "Chair" : "Desk";
        Assert.Equal(label, record.GetValue("Label"));
        Assert.Equal(label, cut.Find(".marker .label").TextContent);
    }

    [Fact]
    public void M4_CheckDesignReportsMissingNames_ChangeNameFollowsRenames()
    {
        using var host = new TestHost();
        var design = host.Design<MarkerListFieldDesign>();
        var context = new DesignCheckContext(host.HostServices.AppInfoService.GetDesignData());
        Assert.Empty(design.CheckDesign(context));

        // Each rename names the Markers module, and each of field, layout and module renames must
        // reach the matching design property.
        foreach (var (target, oldName, newName) in new[]
        {
            (RenameTarget.Field, "X", "Left"),
            (RenameTarget.Field, "Y", "Top"),
            (RenameTarget.Field, "Label", "Name"),
            (RenameTarget.Layout, "MarkerDetail", "Pin"),
            (RenameTarget.Module, "Markers", "Pins"),
        })
        {
            design.ChangeName(new RenameContext(target, "Markers", oldName, newName));
        }
        Assert.Equal(("Left", "Top", "Name", "Pin", "Pins"),
            (design.XField, design.YField, design.LabelField, design.DetailLayoutName, design.SearchCondition.ModuleName));

        // A script handler name that resolves to nothing must also be reported.
        design.OnDoubleClickPoint = "Missing";
        // The host's data still holds the old names, so every renamed property now fails the
        // check, reported in this order with the handler between the layout and the module.
        Assert.Equal(
            new[] { "XField", "YField", "LabelField", "DetailLayoutName", "OnDoubleClickPoint", "SearchCondition.ModuleName" },
            design.CheckDesign(context).Select(i => i.PropertyName));
    }

    [Theory]
    [InlineData(true, true)]
    [InlineData(false, false)]
    public void NoPicture_PlaceholderOnlyInDesignMode(bool isDesignMode, bool placeholder)
    {
        using var host = new TestHost(isDesignMode);
        var design = host.Design<MarkerListFieldDesign>();
        // An empty image string means there is no picture.
        design.Base64Image = "";
        var (_, cut) = host.RenderField<MarkerListField>(design);

        // The placeholder text appears only in design mode; in either mode the overlay that takes
        // double-clicks is left out.
        Assert.Equal(placeholder, cut.Markup.Contains("<span b-canda3cnyo>MarkerList</span>"));
        Assert.Empty(cut.FindAll(".img-overlay"));
    }

    /// <summary>The offsets are rounded; without a script a field that is not editable refuses.</summary>
    [Theory]
    [InlineData(false, "MarkerListScript", "OnFloorPlanPoint(13, 7)")]
    [InlineData(true, "MarkerListScript", "OnFloorPlanPoint(13, 7)")]
    [InlineData(true, "MarkerList", null)]
    public void DoubleClick_RunsScriptWithRoundedPoint_RefusedWhenNotEditableWithoutScript(bool viewOnly, string name, string? call)
    {
        using var host = new TestHost();
        // The design variant named by the case decides whether a double-click script is
        // configured.
        var (_, cut) = host.RenderField<MarkerListField>(host.Design<MarkerListFieldDesign>(name), viewOnly);

        // 12.6 rounds to 13 and 7.4 rounds to 7, which gives the call the script log expects.
        cut.Find(".img-overlay").DoubleClick(new MouseEventArgs { OffsetX = 12.6, OffsetY = 7.4 });

        // A configured script runs even for a view-only field; without one, a view-only field does
        // nothing.
        Assert.Equal(call == null ? [] : [call], host.Log.Calls);
        // In every case no dialog opens and no record is added.
        Assert.Empty(cut.FindAll(".detail-dialog"));
        Assert.Empty(host.Records("Markers"));
    }
}
