/*
 * Checks the task board field, which groups records of the Cards module into status columns
 * ordered by SortIndex, using bUnit against a test host. Board seeds four cards out of order, so
 * any correct order on screen must come from sorting. Helpers read the board back as a column
 * string and find a card, a drop slot or a stored record by title. Drag tests fire dragstart on a
 * card, then dragover and drop on a slot, because the component keeps the dragged card and the
 * hovered slot between those events.
 */
using AngleSharp.Dom;
using Bunit;
using Bunit.Rendering;
using Codeer.LowCode.Blazor.DesignLogic.Check;
using Codeer.LowCode.Blazor.DesignLogic.Refactor;
using Codeer.LowCode.Blazor.Extras.Components;
using Codeer.LowCode.Blazor.Extras.Designs;
using Codeer.LowCode.Blazor.Extras.Fields;
using Xunit;

namespace Extras.Tests;

public class TaskBoardTests
{
    /// <summary>The example's board with A, B, C in "todo" and D in "doing".</summary>
    private static IRenderedComponent<ContainerFragment> Board(TestHost host, bool viewOnly = false)
    {
        // The cards are added in neither title nor index order; A is added last yet must be shown
        // first.
        foreach (var (title, status, index) in new[] { ("B", "todo", 1m), ("D", "doing", 0m), ("C", "todo", 2m), ("A", "todo", 0m) })
        {
            host.AddRecord("Cards", ("Title", title), ("Status", status), ("SortIndex", index));
        }
        // Only the rendered container is kept, since the tests read everything from markup and
        // records.
        return host.RenderField<TaskBoardField>(host.Design<TaskBoardFieldDesign>(), viewOnly).Cut;
    }

    /// <summary>The card titles of each column, e.g. "A,B,C|D|".</summary>
    private static string Columns(IRenderedComponent<ContainerFragment> cut)
        => string.Join("|", cut.FindAll(".taskboard-column").Select(c => string.Join(",", c.QuerySelectorAll(".taskboard-card [data-field=Title]").Select(e => e.TextContent))));

    /// <summary>
    /// Single throws unless exactly one card has the title, so titles must stay unique within a
    /// test.
    /// </summary>
    private static IElement Card(IRenderedComponent<ContainerFragment> cut, string title)
        => cut.FindAll(".taskboard-card").Single(c => c.QuerySelector("[data-field=Title]")!.TextContent == title);

    /// <summary>The element of the column that the selector names; the column itself for an empty selector.</summary>
    private static IElement Zone(IRenderedComponent<ContainerFragment> cut, int column, string selector)
    {
        // Columns are indexed in rendered order: 0 is To do, 1 is Doing and 2 is Done in this
        // design.
        var element = cut.FindAll(".taskboard-column")[column];
        // QuerySelector returns the first match, so a plain slot selector picks the slot of the
        // column's first card.
        return selector == "" ? element : element.QuerySelector(selector)!;
    }

    private static Codeer.LowCode.Blazor.Repository.Data.ModuleData Record(TestHost host, string title)
        => host.Records("Cards").Single(r => (string?)r.GetValue("Title") == title);

    [Fact]
    public void T1_ColumnsShowCardsByStatusAndSortIndex()
    {
        using var host = new TestHost();
        // A card whose status matches no column must appear in none of them.
        host.AddRecord("Cards", ("Title", "X"), ("Status", "other"));
        var cut = Board(host);

        Assert.Equal(new[] { "To do", "Doing", "Done" }, cut.FindAll(".taskboard-column-title").Select(e => e.TextContent));
        // The third column's header uses the design's colour for both background and border, with
        // white text.
        Assert.Equal("background: #2e7d32; border-bottom-color: #2e7d32; color: #ffffff;", cut.FindAll(".taskboard-column-header")[2].GetAttribute("style"));
        Assert.Equal("A,B,C|D|", Columns(cut));
        // A card shows the child values Title and Owner, in that order.
        Assert.Equal(new[] { "Title", "Owner" }, Card(cut, "A").QuerySelectorAll(".child-module-value").Select(e => e.GetAttribute("data-field")));
    }

    [Fact]
    public void T2_AddCreatesRecordWithTheColumnStatus()
    {
        using var host = new TestHost();
        var cut = Board(host);
        var buttons = cut.FindAll(".taskboard-add-btn");
        // The third column's add button keeps its place in the layout but is hidden.
        Assert.Equal("visibility:hidden", buttons[2].GetAttribute("style"));

        // Adding from the second column opens the detail layout, and the saved record gets that
        // column's status.
        buttons[1].Click();
        Assert.Contains("CardDetail", cut.Find(".detail-dialog-title").TextContent);
        cut.AnswerDialog(true, ("Title", "E"));

        Assert.Equal("doing", Record(host, "E").GetValue("Status"));
        // The new card is shown after D in its column.
        Assert.Equal("A,B,C|D,E|", Columns(cut));
        // A second, view-only render of the same design shows no add buttons.
        var viewOnly = host.RenderField<TaskBoardField>(host.Design<TaskBoardFieldDesign>(), viewOnly: true).Cut;
        Assert.Empty(viewOnly.FindAll(".taskboard-add-btn"));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void T3_DoubleClickOpensRecord(bool viewOnly)
    {
        using var host = new TestHost();
        var cut = Board(host, viewOnly);

        Card(cut, "D").DoubleClick();
        // The dialog's inputs are read-only exactly when the board is view-only.
        Assert.Equal(viewOnly, cut.Find(".detail-dialog input[name='Title']").HasAttribute("readonly"));
        cut.AnswerDialog(true, ("Title", "D2"));

        // A view-only dialog's answer is discarded, so D keeps its title.
        Assert.Equal(viewOnly ? "A,B,C|D|" : "A,B,C|D2|", Columns(cut));
    }

    [Fact]
    public void T4_DragToAnotherColumnSavesStatusAndSortIndexes()
    {
        using var host = new TestHost();
        var cut = Board(host);

        Card(cut, "A").DragStart();
        // The slot before the first card of the second column puts A above D.
        Zone(cut, 1, ".taskboard-card-drop-before").DragOver();
        Zone(cut, 1, ".taskboard-card-drop-before").Drop();

        Assert.Equal("B,C|A,D|", Columns(cut));
        Assert.Equal("doing", Record(host, "A").GetValue("Status"));
        // Both affected columns are renumbered from zero in shown order: A 0 and D 1 in Doing,
        // then B 0 and C 1 in To do.
        Assert.Equal(new object[] { 0m, 1m, 0m, 1m }, new[] { "A", "D", "B", "C" }.Select(t => Record(host, t).GetValue("SortIndex")!));
    }

    [Fact]
    public void T5_CheckDesignAndChangeName()
    {
        using var host = new TestHost();
        var design = host.Design<TaskBoardFieldDesign>();
        var context = new DesignCheckContext(host.HostServices.AppInfoService.GetDesignData());
        Assert.Empty(design.CheckDesign(context));

        // Each field and layout rename names the Cards module; afterwards the design uses names
        // the host data lacks, so all three are reported.
        design.ChangeName(new RenameContext(RenameTarget.Field, "Cards", "Status", "State"));
        design.ChangeName(new RenameContext(RenameTarget.Field, "Cards", "SortIndex", "Order"));
        design.ChangeName(new RenameContext(RenameTarget.Layout, "Cards", "CardDetail", "Card"));
        Assert.Equal(("State", "Order", "Card"), (design.StatusField, design.SortIndexField, design.DetailLayoutName));
        Assert.Equal(new[] { "StatusField", "SortIndexField", "DetailLayoutName" }, design.CheckDesign(context).Select(i => i.PropertyName));

        // A module rename passes an empty module name and still reaches the search condition.
        design.ChangeName(new RenameContext(RenameTarget.Module, "", "Cards", "Board"));
        Assert.Equal("Board", design.SearchCondition.ModuleName);
        // The module problem is reported after the others.
        Assert.Equal("SearchCondition.ModuleName", design.CheckDesign(context).Last().PropertyName);
    }

    /// <summary>Drops A or C of "todo" on a slot of a column.</summary>
    [Theory]
    [InlineData("C", 0, ".taskboard-card:nth-child(1) .taskboard-card-drop-before", "C,A,B|D|")]
    [InlineData("A", 0, ".taskboard-card:nth-child(3) .taskboard-card-drop-before", "B,A,C|D|")]
    [InlineData("A", 0, ".taskboard-card:nth-child(2) .taskboard-card-drop-after", "B,A,C|D|")]
    [InlineData("A", 0, ".taskboard-empty-drop", "B,C,A|D|")]
    [InlineData("A", 1, ".taskboard-card-drop-after", "B,C|D,A|")]
    public void DropPutsCardAtTheSlot(string card, int column, string zone, string expected)
    {
        using var host = new TestHost();
        var cut = Board(host);

        // nth-child counts the column's cards, so these selectors hit the Before or After slot of
        // a given card. C before the first card gives C,A,B, and A after the second card, B, gives
        // B,A,C. The empty drop zone at a column's end puts the card last.
        Card(cut, card).DragStart();
        Zone(cut, column, zone).DragOver();
        Zone(cut, column, zone).Drop();

        Assert.Equal(expected, Columns(cut));
    }

    [Fact]
    public void DropWithNoDragOverGoesToTheTop()
    {
        using var host = new TestHost();
        var cut = Board(host);
        Card(cut, "C").DragStart();
        // This first drop leaves the first column as C,A,B.
        Zone(cut, 0, ".taskboard-card-drop-before").DragOver();
        Zone(cut, 0, ".taskboard-card-drop-before").Drop();

        // This drag leaves the slot of the last one (Before) and records none of its own.
        Card(cut, "B").DragStart();
        // With no slot of its own, the drop falls back to the top of the column, above D.
        Zone(cut, 1, "").Drop();

        Assert.Equal("C,A|B,D|", Columns(cut));
    }

    [Fact]
    public void RepeatedDragOverSkipsOneRender()
    {
        using var host = new TestHost();
        var cut = Board(host);
        var board = cut.FindComponent<TaskBoardFieldComponent>();

        Card(cut, "A").DragStart();
        Zone(cut, 1, ".taskboard-empty-drop").DragOver();
        // The render count is taken after the first dragover of this slot.
        var renders = board.RenderCount;
        Zone(cut, 1, ".taskboard-empty-drop").DragOver();
        // A second dragover of the same slot changes nothing and renders nothing.
        Assert.Equal(renders, board.RenderCount);
        Zone(cut, 2, ".taskboard-empty-drop").DragOver();

        // Moving to a different slot renders once and marks the new slot.
        Assert.Equal(renders + 1, board.RenderCount);
        Assert.Contains("drag-over", Zone(cut, 2, ".taskboard-empty-drop").ClassName);
    }

    [Fact]
    public void DragIsRefusedWhenNotEditable()
    {
        using var host = new TestHost();
        var cut = Board(host, viewOnly: true);
        // A view-only card is rendered with draggable set to false.
        Assert.Equal("false", Card(cut, "A").GetAttribute("draggable"));

        Card(cut, "A").DragStart();
        // The drag and drop events still fire in the test, but the board ignores them.
        Zone(cut, 1, "").Drop();

        // A view-only board renders no empty drop zones.
        Assert.Empty(cut.FindAll(".taskboard-empty-drop"));
        Assert.Equal("A,B,C|D|", Columns(cut));
        // The stored record keeps its status.
        Assert.Equal("todo", Record(host, "A").GetValue("Status"));
    }
}
