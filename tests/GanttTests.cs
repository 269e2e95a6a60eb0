/*
 * Renders the Gantt charts of the example page through the test host and checks the results from
 * SVG attributes and class names. The tests cover what each view draws, how the toolbar, custom
 * range and width fitting behave, and how bars are added, edited, dragged and resized. They also
 * cover how dependencies are linked and removed, and how design checks and renames behave. Month
 * view draws 32 pixels a day, so many expected numbers are whole days times 32.
 */
using System.Globalization;
using Bunit;
using Codeer.LowCode.Blazor.DesignLogic.Check;
using Codeer.LowCode.Blazor.DesignLogic.Refactor;
using Codeer.LowCode.Blazor.Extras.Components;
using Codeer.LowCode.Blazor.Extras.Designs;
using Codeer.LowCode.Blazor.Extras.Fields;
using Microsoft.AspNetCore.Components.Web;
using Xunit;

namespace Extras.Tests;

public class GanttTests
{
    private static readonly DateTime Today = DateTime.Today;
    private static readonly DateTime MonthStart = new(Today.Year, Today.Month, 1);
    /// <summary>
    /// A fixed month of 31 days, so positions in the custom-range tests do not depend on today.
    /// </summary>
    private static readonly DateTime March = new(2025, 3, 1);

    /// <summary>"Gantt": timed Tasks, opening in Month view (32px a day); "GanttRange": date-only Phases over a custom range.</summary>
    private static GanttFieldDesign Design(TestHost host, string name = "Gantt")
        => (GanttFieldDesign)host.HostServices.AppInfoService.GetDesignData().Modules.Find("Page")!.Fields.Single(f => f.Name == name);

    /// <summary>GanttRange over March 2025: 31 columns of 32px.</summary>
    private static GanttFieldDesign MarchRange(TestHost host)
    {
        // The stored range is replaced with 1 March to 1 April; the range button later shows 31
        // March as the last day.
        var design = Design(host, "GanttRange");
        (design.CustomRangeStart, design.CustomRangeEnd) = (March, March.AddMonths(1));
        return design;
    }

    /// <summary>
    /// SVG attributes are read with the invariant culture, which matches the decimal point the
    /// chart writes under any culture.
    /// </summary>
    private static double Num(AngleSharp.Dom.IElement e, string name) => double.Parse(e.GetAttribute(name)!, CultureInfo.InvariantCulture);

    private static void View(IRenderedComponent<Bunit.Rendering.ContainerFragment> cut, string view)
        => cut.FindAll(".gantt-view-btn").Single(b => b.TextContent == view).Click();

    [Fact]
    public void G1_TasksShowAsRowsAndBarsInEachView()
    {
        using var host = new TestHost();
        CultureInfo.CurrentCulture = new CultureInfo("de-DE"); // SVG numbers keep the point under a decimal comma.
        // Design runs from day 2 to day 4 of the month: x = 2 × 32 = 64, width = 2 × 32 = 64, and
        // 40% progress fills 0.4 × 64 = 25.6.
        host.AddRecord("Tasks", ("TaskId", "T1"), ("Name", "Design"), ("Start", MonthStart.AddDays(2)), ("End", MonthStart.AddDays(4)), ("Progress", 40m));
        var (_, cut) = host.RenderField<GanttField>(Design(host));

        Assert.Equal("Design40%", cut.Find(".gantt-label-row").TextContent);
        var bar = cut.Find(".gantt-task-bar");
        Assert.Equal((64, 64), (Num(bar, "x"), Num(bar, "width")));
        Assert.Equal(25.6, Num(cut.Find(".gantt-task-progress"), "width"));
        Assert.Contains("Design", cut.Find(".gantt-task-text").TextContent);
        Assert.NotEmpty(cut.FindAll(".gantt-grid-weekend"));
        Assert.Single(cut.FindAll(".gantt-today-line"));
        // Month view has one day header per day of the current month; Week shows 7 date headers
        // and Day shows 24 hour headers, 0 to 23.
        Assert.Equal(DateTime.DaysInMonth(Today.Year, Today.Month), cut.FindAll(".gantt-header-day-text").Count);

        View(cut, "Week");
        Assert.Equal(7, cut.FindAll(".gantt-header-date-text").Count);
        View(cut, "Day");
        Assert.Equal(Enumerable.Range(0, 24).Select(h => $"{h}"), cut.FindAll(".gantt-header-hour-text").Select(t => t.TextContent));
    }

    /// <summary>
    /// Date-only bars include their end day. Start -5, end 2: the bar is clipped to 1 March and
    /// ends after 3 March, so 3 days give x 0 and width 96. Start 29, end 40: x = 29 × 32 = 928,
    /// and the bar is cut at 1 April after 2 days, width 64. Start -10, end -2 lies wholly before
    /// March and draws no bar.
    /// </summary>
    [Theory]
    [InlineData(-5, 2, 0, 96)]
    [InlineData(29, 40, 928, 64)]
    [InlineData(-10, -2, 0, 0)]
    public void DateOnlyBarsSpanWholeDaysClippedToTheView(int start, int end, double x, double width)
    {
        using var host = new TestHost();
        host.AddRecord("Phases", ("TaskId", "P1"), ("Start", March.AddDays(start)), ("End", March.AddDays(end)));
        var (field, cut) = host.RenderField<GanttField>(MarchRange(host));

        Assert.True(field.IsDateOnly);
        var bars = cut.FindAll(".gantt-task-bar");
        Assert.Equal(width > 0 ? new[] { (x, width) } : [], bars.Select(b => (Num(b, "x"), Num(b, "width"))));
    }

    [Fact]
    public void G2_TodayPrevNextAndViewSwitch()
    {
        using var host = new TestHost();
        var (field, cut) = host.RenderField<GanttField>(Design(host));
        string Title() => cut.Find(".gantt-toolbar-title").TextContent;

        // Next in Month view moves to the next month. After switching to Day, Prev shows yesterday
        // and Today sets the range to today alone. Week then starts on the Sunday of today's week.
        cut.Find(".gantt-toolbar-btn-next").Click();
        Assert.Equal(MonthStart.AddMonths(1).ToString("MMMM", CultureInfo.InvariantCulture), Title());
        View(cut, "Day");
        cut.Find(".gantt-toolbar-btn-prev").Click();
        Assert.Equal(Today.AddDays(-1).ToString("MMM d", CultureInfo.InvariantCulture), Title());
        cut.Find(".gantt-toolbar-btn-today").Click();
        Assert.Equal((Today, Today.AddDays(1)), field.GetViewDateRange());
        View(cut, "Week");
        Assert.Equal(Today.AddDays(-(int)Today.DayOfWeek), field.ViewStart);
    }

    /// <summary>
    /// Start 5 and end 12 pick 6 and 13 March, and the button shows 12 March as the last day. Equal
    /// dates are refused: the popup stays open and the range keeps 1 to 31 March.
    /// </summary>
    [Theory]
    [InlineData(5, 12, "Mar 6, 2025 – Mar 12, 2025")]
    [InlineData(12, 12, null)]
    public void G2_CustomRangePopupRefusesStartNotBeforeEnd(int start, int end, string? title)
    {
        using var host = new TestHost();
        var (_, cut) = host.RenderField<GanttField>(MarchRange(host));

        cut.Find(".gantt-range-btn").Click();
        var inputs = cut.FindAll(".gantt-range-input");
        Assert.Equal(new[] { "2025-03-01", "2025-04-01" }, inputs.Select(i => i.GetAttribute("value")));
        inputs[0].Change(March.AddDays(start).ToString("yyyy-MM-dd"));
        cut.FindAll(".gantt-range-input")[1].Change(March.AddDays(end).ToString("yyyy-MM-dd"));
        cut.Find(".gantt-range-popup-ok").Click();

        // An accepted range closes the popup; a refused one leaves exactly one popup open.
        Assert.Equal(title == null, cut.FindAll(".gantt-range-popup").Count == 1);
        Assert.Equal(title ?? "Mar 1, 2025 – Mar 31, 2025", cut.Find(".gantt-range-btn").TextContent);
    }

    /// <summary>
    /// FitToWidth sizes the SVG to the width reported through the JavaScript module (1000 from the
    /// mock), and afterwards to each width passed to OnContainerResized. For the 31 days of March
    /// there is one header per day at 1000px, 16 headers at 600px and 3 at 10px.
    /// </summary>
    [Theory]
    [InlineData(1000, 31)]
    [InlineData(600, 16)]
    [InlineData(10, 3)]
    public void G2_FitToWidthFollowsTheTimelineWidthAndPicksTheColumnStep(int width, int columns)
    {
        using var host = new TestHost();
        var js = host.JSInterop.SetupModule("./_content/Codeer.LowCode.Blazor.Extras/gantt-interop.js");
        js.Setup<int>("getTimelineWidth", _ => true).SetResult(1000);
        var (_, cut) = host.RenderField<GanttField>(MarchRange(host));
        Assert.Single(js.Invocations, i => i.Identifier == "observeResize");
        Assert.Equal("1000", cut.Find("svg").GetAttribute("width"));

        var component = cut.FindComponent<GanttFieldComponent>();
        cut.InvokeAsync(() => component.Instance.OnContainerResized(width));

        Assert.Equal($"{width}", cut.Find("svg").GetAttribute("width"));
        Assert.Equal(columns, cut.FindAll(".gantt-header-day-text").Count);
    }

    [Fact]
    public void G2_ToolbarAndDetailHeaderAsTheDesignSays()
    {
        using var host = new TestHost();
        var design = Design(host);
        design.ShowToolbar = false;
        design.ShowDetailHeader = false;
        var (_, cut) = host.RenderField<GanttField>(design);

        Assert.Empty(cut.FindAll(".gantt-toolbar"));
        Assert.Empty(cut.FindAll(".gantt-header-day-text"));
        // With the detail header hidden, the label header shrinks to a single 24px row.
        Assert.Equal("height: 24px;", cut.Find(".gantt-label-header").GetAttribute("style"));
    }

    [Fact]
    public void G3_AddCreatesATaskAndClickingARowEditsIt()
    {
        using var host = new TestHost();
        var (_, cut) = host.RenderField<GanttField>(Design(host));

        cut.Find(".gantt-toolbar-btn-add").Click();
        Assert.Contains("TasksDetail", cut.Find(".detail-dialog-title").TextContent);
        // Submitting the add dialog saves one task whose Start falls on today; only the date part
        // is compared.
        cut.AnswerDialog(true, ("TaskId", "T1"), ("Name", "Build"));
        var record = Assert.Single(host.Records("Tasks"));
        Assert.Equal(Today, ((DateTime)record.GetValue("Start")!).Date);

        cut.Find(".gantt-label-row").Click();
        cut.AnswerDialog(true, ("Name", "Build it"));
        Assert.Equal("Build it", cut.Find(".gantt-label-row").TextContent);
    }

    [Theory]
    [InlineData(true, false)]
    [InlineData(false, true)]
    public void G3_RowsOpenReadOnlyWhenNotEditable(bool viewOnly, bool disabled)
    {
        using var host = new TestHost();
        var record = host.AddRecord("Tasks", ("TaskId", "T1"), ("Name", "Build"));
        // View-only or disabled hides Add. Rows still open, but read-only, and the submitted
        // change is not saved.
        var (_, cut) = host.RenderField<GanttField>(Design(host), viewOnly, disabled);

        Assert.Empty(cut.FindAll(".gantt-toolbar-btn-add"));
        cut.Find(".gantt-label-row").Click();
        Assert.True(cut.Find(".detail-dialog input[name='Name']").HasAttribute("readonly"));
        cut.AnswerDialog(true, ("Name", "Changed"));
        Assert.Equal("Build", record.GetValue("Name"));
    }

    /// <summary>
    /// In Month, 69px at 32px a day is about 2.16 days, which snaps to 2 days. Week moves 30px by 2
    /// hours and Day by 45 minutes. The 3-hour length is kept, so End moves by the same amount.
    /// </summary>
    [Theory]
    [InlineData("Month", 69, 48 * 60)]
    [InlineData("Week", 30, 2 * 60)]
    [InlineData("Day", 30, 45)]
    public void G4_DraggingABarMovesItSnappedAndSavesOnMouseUp(string view, double dx, int minutes)
    {
        using var host = new TestHost();
        var viewStart = view switch { "Day" => Today, "Week" => MonthStart.AddDays(-(int)MonthStart.DayOfWeek), _ => MonthStart };
        var start = viewStart.AddHours(9);
        var record = host.AddRecord("Tasks", ("TaskId", "T1"), ("Start", start), ("End", start.AddHours(3)));
        var (_, cut) = host.RenderField<GanttField>(Design(host));
        if (view != "Month") View(cut, view);

        cut.Find(".gantt-task-bar").MouseDown(new MouseEventArgs { ClientX = 100 });
        cut.Find("svg").MouseMove(new MouseEventArgs { ClientX = 100 + dx });
        // Moving alone saves nothing; the record changes only on mouse up.
        Assert.Equal(start, record.GetValue("Start"));
        cut.Find("svg").MouseUp(new MouseEventArgs());

        Assert.Equal((start.AddMinutes(minutes), start.AddMinutes(minutes + 180)), (record.GetValue("Start"), record.GetValue("End")));
    }

    /// <summary>
    /// Handle 0 is the start of a one-day bar and handle 1 its end. In Gantt, -32px moves the start
    /// a day earlier and 20px moves the end 12 hours later. 100px or -100px would carry one end
    /// past the other, so nothing changes. In the date-only GanttRange, -40px moves the end a day
    /// back onto the start day, which still draws as one whole day.
    /// </summary>
    [Theory]
    [InlineData("Gantt", 0, -32, -24, 0)]
    [InlineData("Gantt", 1, 20, 0, 12)]
    [InlineData("Gantt", 0, 100, 0, 0)]
    [InlineData("Gantt", 1, -100, 0, 0)]
    [InlineData("GanttRange", 1, -40, 0, -24)]
    public void G4_DraggingAnEndResizesItButNeverPastTheOtherEnd(string name, int handle, double dx, int startHours, int endHours)
    {
        using var host = new TestHost();
        var (module, start) = name == "Gantt" ? ("Tasks", MonthStart.AddDays(2)) : ("Phases", March.AddDays(2));
        var record = host.AddRecord(module, ("TaskId", "T1"), ("Start", start), ("End", start.AddDays(1)));
        var (_, cut) = host.RenderField<GanttField>(name == "Gantt" ? Design(host) : MarchRange(host));

        cut.FindAll(".gantt-resize-handle")[handle].MouseDown(new MouseEventArgs { ClientX = 100 });
        cut.Find("svg").MouseMove(new MouseEventArgs { ClientX = 100 + dx });
        cut.Find("svg").MouseUp(new MouseEventArgs());

        Assert.Equal((start.AddHours(startHours), start.AddDays(1).AddHours(endHours)), (record.GetValue("Start"), record.GetValue("End")));
    }

    /// <summary>
    /// T1 covers days 1 to 3 of the month and T2 days 4 to 6, with one dependency from T1 to T2.
    /// The caller disposes the host.
    /// </summary>
    private static (TestHost, IRenderedComponent<Bunit.Rendering.ContainerFragment>) TwoTasksAndADependency()
    {
        var host = new TestHost();
        host.AddRecord("Tasks", ("TaskId", "T1"), ("Start", MonthStart.AddDays(1)), ("End", MonthStart.AddDays(3)));
        host.AddRecord("Tasks", ("TaskId", "T2"), ("Start", MonthStart.AddDays(4)), ("End", MonthStart.AddDays(6)));
        host.AddRecord("TasksDependencies", ("FromTask", "T1"), ("ToTask", "T2"));
        return (host, host.RenderField<GanttField>(Design(host)).Cut);
    }

    [Fact]
    public void G5_AddDependencyFromTheContextMenuIgnoringTheSourceBar()
    {
        var (host, cut) = TwoTasksAndADependency();
        using var _ = host;
        Assert.Single(cut.FindAll(".gantt-dep-line"));

        // The context menu on T2 starts linking with T2 as the source. A press on T2 again is
        // ignored, and the linking marker stays.
        cut.FindAll(".gantt-task-bar")[1].ContextMenu();
        cut.Find(".gantt-context-menu-item").Click();
        cut.FindAll(".gantt-task-bar")[1].MouseDown();
        // A click on the source bar must not reach the container, whose click cancels linking.
        Assert.Throws<MissingEventHandlerException>(() => cut.FindAll(".gantt-task-bar")[1].Click());
        Assert.Single(cut.FindAll(".gantt-dep-linking-stub"));
        // Pressing on T1 completes the link, which is added as a new record from T2 to T1.
        cut.FindAll(".gantt-task-bar")[0].MouseDown();

        var added = host.Records("TasksDependencies")[1];
        Assert.Equal(("T2", "T1"), (added.GetValue("FromTask"), added.GetValue("ToTask")));
        Assert.Equal(2, cut.FindAll(".gantt-dep-line").Count);
    }

    [Fact]
    public void G5_EscapeCancelsAddingADependency()
    {
        var (host, cut) = TwoTasksAndADependency();
        using var _ = host;

        cut.FindAll(".gantt-task-bar")[1].ContextMenu();
        cut.Find(".gantt-context-menu-item").Click();
        // Escape on the container ends linking, so the later press on T1 adds nothing.
        cut.Find(".gantt-container").KeyDown(new KeyboardEventArgs { Key = "Escape" });
        cut.FindAll(".gantt-task-bar")[0].MouseDown();

        Assert.Single(host.Records("TasksDependencies"));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void G5_DeleteRemovesTheSelectedDependencyOnly(bool select)
    {
        var (host, cut) = TwoTasksAndADependency();
        using var _ = host;

        // Clicking the wide hit area selects the dependency, and Delete then removes that record
        // and its line. With nothing selected, Delete removes nothing.
        if (select) cut.Find(".gantt-dep-hit-area").Click();
        Assert.Equal(select, cut.Find(".gantt-dep-line").ClassList.Contains("gantt-dep-selected"));
        cut.Find(".gantt-container").KeyDown(new KeyboardEventArgs { Key = "Delete" });

        Assert.Equal(select ? 0 : 1, host.Records("TasksDependencies").Count);
        Assert.Equal(select ? 0 : 1, cut.FindAll(".gantt-dep-line").Count);
    }

    [Fact]
    public void G6_CheckDesignReportsMissingNamesAndChangeNameFollowsRenames()
    {
        using var host = new TestHost();
        var design = Design(host);
        var context = new DesignCheckContext(host.HostServices.AppInfoService.GetDesignData());
        Assert.Empty(design.CheckDesign(context));

        // One broken name each for a field of Tasks, a layout, and a field of the dependencies
        // module; the findings come back in this order.
        design.ProgressField = "Done";
        design.DetailLayoutName = "Missing";
        design.DependencyDestinationIdField = "Target";
        Assert.Equal(new[] { "ProgressField", "DetailLayoutName", "DependencyDestinationIdField" },
            design.CheckDesign(context).Select(i => i.PropertyName));
        // An unknown dependencies module is reported under DependenciesModule itself.
        design.DependenciesModule = "Links";
        Assert.Contains(design.CheckDesign(context), i => i.PropertyName == "DependenciesModule");

        // Field renames apply to the module each name belongs to: Start in Tasks, and FromTask in
        // Links even though Links is not in the design data. The module renames then carry both
        // module names forward.
        design.ChangeName(new RenameContext(RenameTarget.Field, "Tasks", "Start", "Begin"));
        design.ChangeName(new RenameContext(RenameTarget.Layout, "Tasks", "Missing", "TaskForm"));
        design.ChangeName(new RenameContext(RenameTarget.Field, "Links", "FromTask", "Source"));
        design.ChangeName(new RenameContext(RenameTarget.Module, "", "Links", "Dependencies"));
        design.ChangeName(new RenameContext(RenameTarget.Module, "", "Tasks", "Jobs"));
        Assert.Equal(("Begin", "TaskForm", "Source", "Dependencies", "Jobs"),
            (design.StartField, design.DetailLayoutName, design.DependencySourceIdField, design.DependenciesModule, design.SearchCondition.ModuleName));
    }
}
