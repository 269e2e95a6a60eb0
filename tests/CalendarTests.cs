/*
 * Renders the calendar field through a test host that holds the Events design and records, then
 * drives it with clicks and dialog answers. The tests check what each view shows, how navigation
 * moves it, how records are added and edited, and how design checks and renames behave. Positions
 * in the week and day views are read back from inline styles, at 48 pixels an hour.
 */
using Bunit;
using Codeer.LowCode.Blazor.DesignLogic.Check;
using Codeer.LowCode.Blazor.DesignLogic.Refactor;
using Codeer.LowCode.Blazor.Extras.Designs;
using Codeer.LowCode.Blazor.Extras.Fields;
using Xunit;

namespace Extras.Tests;

public class CalendarTests
{
    private static readonly DateTime Today = DateTime.Today;

    [Fact]
    public void C1_MonthViewShowsRecords()
    {
        using var host = new TestHost();
        // Trip crosses into tomorrow and appears among the all-day entries of today's cell. Call
        // stays within today and appears as a timed entry with a dot, its start time and its
        // color.
        host.AddRecord("Events", ("Title", "Trip"), ("Start", Today.AddHours(9)), ("End", Today.AddDays(1).AddHours(17)));
        host.AddRecord("Events", ("Title", "Call"), ("Start", Today.AddHours(10)), ("End", Today.AddHours(11)), ("Color", "red"));
        var (_, cut) = host.RenderField<CalendarField>(host.Design<CalendarFieldDesign>());

        var todayCell = cut.Find(".month-cell-today");
        Assert.Contains("Trip", todayCell.QuerySelector(".month-event-allday")!.TextContent);
        var timed = todayCell.QuerySelector(".month-event-timed")!;
        Assert.NotNull(timed.QuerySelector(".month-event-dot"));
        Assert.Contains("10:00", timed.TextContent);
        Assert.Contains("background:red", timed.GetAttribute("style"));
    }

    [Fact]
    public void C2_WeekAndDayViewsPlaceEntriesByHour()
    {
        using var host = new TestHost();
        host.AddRecord("Events", ("Title", "Holiday"), ("Start", Today), ("AllDay", true));
        host.AddRecord("Events", ("Title", "Call"), ("Start", Today.AddHours(9)), ("End", Today.AddHours(10)));
        host.AddRecord("Events", ("Title", "Midnight"), ("Start", Today));
        // Late ends exactly at today's midnight, so it must not show in today's column. Midnight
        // has no End and still gets a half-hour block.
        host.AddRecord("Events", ("Title", "Late"), ("Start", Today.AddHours(-1)), ("End", Today));
        var (_, cut) = host.RenderField<CalendarField>(host.Design<CalendarFieldDesign>());

        // The view switch keeps the date, so both views show today with the same positions. Call
        // at 9:00 gets top 9 × 48 = 432px, and its one hour gets a height of 48px; Midnight gets
        // top 0px and height 24px.
        foreach (var view in new[] { "Week", "Day" })
        {
            cut.FindAll(".view-btn").Single(b => b.TextContent == view).Click();
            Assert.Contains("Holiday", cut.Find(".allday-section").TextContent);
            var styles = cut.FindAll(".time-column-today .time-event").ToDictionary(e => e.QuerySelector(".time-event-title")!.TextContent, e => e.GetAttribute("style"));
            // Only Midnight and Call are in today's column, with Midnight first.
            Assert.Equal(new[] { "Midnight", "Call" }, styles.Keys);
            Assert.Contains("top: 432px;", styles["Call"]);
            Assert.Contains("height: 48px;", styles["Call"]);
            Assert.Contains("top: 0px;", styles["Midnight"]);
            Assert.Contains("height: 24px;", styles["Midnight"]);
        }
        // The loop leaves the Day view open, so Next moves to tomorrow and today's column is gone.
        cut.Find(".toolbar-btn-next").Click();
        Assert.Empty(cut.FindAll(".time-column-today"));
    }

    [Fact]
    public void C2_OnlyEnabledViewsGetASwitcherButton()
    {
        using var host = new TestHost();
        var design = host.Design<CalendarFieldDesign>();
        design.EnableDayView = false;
        var (_, cut) = host.RenderField<CalendarField>(design);
        Assert.Equal(new[] { "Week", "Month" }, cut.FindAll(".view-btn").Select(b => b.TextContent));

        design.EnableMonthView = false;
        // A second render reads the changed design with only Week left enabled, so the field opens
        // in Week and draws no switcher.
        var (field, single) = host.RenderField<CalendarField>(design);
        Assert.Equal(CalendarViewMode.Week, field.ViewMode);
        Assert.Empty(single.FindAll(".view-switcher"));
    }

    [Fact]
    public void C3_TodayPrevNextMoveTheView()
    {
        using var host = new TestHost();
        var (_, cut) = host.RenderField<CalendarField>(host.Design<CalendarFieldDesign>());
        string Title() => cut.Find(".toolbar-title").TextContent;

        // In Month view Next moves a whole month. Switching to Day keeps that date, so Prev lands
        // on the day before today's date next month.
        cut.Find(".toolbar-btn-next").Click();
        Assert.Equal(Today.AddMonths(1).ToString("MMMM yyyy"), Title());
        cut.FindAll(".view-btn").Single(b => b.TextContent == "Day").Click();
        cut.Find(".toolbar-btn-prev").Click();
        Assert.Equal(Today.AddMonths(1).AddDays(-1).ToString("dddd, MMMM d, yyyy"), Title());
        cut.Find(".toolbar-btn-today").Click();
        Assert.Equal(Today.ToString("dddd, MMMM d, yyyy"), Title());
    }

    [Fact]
    public void C4_ClickingAnEmptyDayAddsARecordThere()
    {
        using var host = new TestHost();
        var (_, cut) = host.RenderField<CalendarField>(host.Design<CalendarFieldDesign>());

        // Clicking an empty cell opens the EventDetail dialog for a new record whose Start is
        // midnight of that day.
        cut.Find(".month-cell-today").Click();
        Assert.Contains("EventDetail", cut.Find(".detail-dialog-title").TextContent);
        cut.AnswerDialog(true, ("Title", "Dentist"));

        var record = Assert.Single(host.Records("Events"));
        Assert.Equal(Today, record.GetValue("Start"));
        Assert.Contains("Dentist", cut.Find(".month-cell-today").TextContent);
    }

    [Theory]
    [InlineData(true, false)]
    [InlineData(false, true)]
    public void C4_NothingIsAddedWhenViewOnlyOrDisabled(bool viewOnly, bool disabled)
    {
        using var host = new TestHost();
        // Either view-only or disabled is enough to stop a click from opening the dialog or adding
        // a record.
        var (_, cut) = host.RenderField<CalendarField>(host.Design<CalendarFieldDesign>(), viewOnly, disabled);

        cut.Find(".month-cell-today").Click();
        Assert.Empty(cut.FindAll(".detail-dialog"));
        Assert.Empty(host.Records("Events"));
    }

    [Fact]
    public void C5_ClickingAnEntryEditsIt()
    {
        using var host = new TestHost();
        var record = host.AddRecord("Events", ("Title", "Call"), ("Start", Today.AddHours(9)));
        var (_, cut) = host.RenderField<CalendarField>(host.Design<CalendarFieldDesign>());

        cut.Find(".month-event").Click();
        cut.AnswerDialog(true, ("Title", "Call back"));

        Assert.Equal("Call back", record.GetValue("Title"));
        Assert.Contains("Call back", cut.Find(".month-cell-today").TextContent);
    }

    [Fact]
    public void C5_AViewOnlyCalendarOpensEntriesReadOnlyAndSavesNothing()
    {
        using var host = new TestHost();
        var record = host.AddRecord("Events", ("Title", "Call"), ("Start", Today.AddHours(9)));
        // A view-only calendar still opens the entry, but read-only; the submitted change is not
        // saved, and OnDataChanged never runs.
        var (_, cut) = host.RenderField<CalendarField>(host.Design<CalendarFieldDesign>(), viewOnly: true);

        cut.Find(".month-event").Click();
        Assert.True(cut.Find(".detail-dialog input[name='Title']").HasAttribute("readonly"));
        cut.AnswerDialog(true, ("Title", "Changed"));

        Assert.Equal("Call", record.GetValue("Title"));
        Assert.Empty(host.Log.Calls);
    }

    [Fact]
    public void C6_OnDataChangedRunsAfterTheRecordsChange()
    {
        using var host = new TestHost();
        var (_, cut) = host.RenderField<CalendarField>(host.Design<CalendarFieldDesign>());

        // Opening the dialog alone does not run the script; it runs once, after the record is
        // saved.
        cut.Find(".month-cell-today").Click();
        Assert.Empty(host.Log.Calls);
        cut.AnswerDialog(true, ("Title", "Dentist"));

        Assert.Equal(new[] { "OnEventsChanged()" }, host.Log.Calls);
    }

    [Fact]
    public void C7_CheckDesignReportsMissingNamesAndChangeNameFollowsRenames()
    {
        using var host = new TestHost();
        var design = host.Design<CalendarFieldDesign>();
        var context = new DesignCheckContext(host.HostServices.AppInfoService.GetDesignData());
        Assert.Empty(design.CheckDesign(context));

        // One broken name of each kind (a field, a layout and a script method), and the findings
        // come back in that order.
        design.ColorField = "Colour";
        design.DetailLayoutName = "Missing";
        design.OnDataChanged = "NoSuchScript";
        Assert.Equal(new[] { "ColorField", "DetailLayoutName", "OnDataChanged" },
            design.CheckDesign(context).Select(i => i.PropertyName));

        // Renames apply in sequence, each matching the current name. The layout rename replaces
        // Missing even though that layout was never defined. The module rename comes last, after
        // the field and layout renames that still name Events.
        design.ChangeName(new RenameContext(RenameTarget.Field, "Events", "Title", "Subject"));
        design.ChangeName(new RenameContext(RenameTarget.Layout, "Events", "Missing", "EventForm"));
        design.ChangeName(new RenameContext(RenameTarget.Module, "", "Events", "Appointments"));
        Assert.Equal(("Subject", "EventForm", "Appointments"), (design.TextField, design.DetailLayoutName, design.SearchCondition.ModuleName));
    }

    /// <summary>
    /// 30 September 2026 is a Wednesday, so its week runs from Sunday 27 September to Saturday 3
    /// October. Across a year end, both dates carry their year.
    /// </summary>
    [Theory]
    [InlineData("2026-09-30", "Sep 27 – Oct 3 2026")]
    [InlineData("2026-12-30", "Dec 27, 2026 – Jan 2, 2027")]
    public async Task WeekTitleSpansMonthAndYearEnds(string date, string title)
    {
        using var host = new TestHost();
        var (field, cut) = host.RenderField<CalendarField>(host.Design<CalendarFieldDesign>());
        // The date is set before switching to Week, so the title is computed from it.
        await field.SetCurrentDayAsync(DateTime.Parse(date));

        cut.FindAll(".view-btn").Single(b => b.TextContent == "Week").Click();

        Assert.Equal(title, cut.Find(".toolbar-title").TextContent);
    }

    [Fact]
    public void EntriesCrossingMidnightAreClippedToEachDay()
    {
        using var host = new TestHost();
        // Night runs from 22:00 to 2:00. Today's block is clipped at midnight: top 22 × 48 =
        // 1056px and height 2 × 48 = 96px, with an open end in the time text.
        host.AddRecord("Events", ("Title", "Night"), ("Start", Today.AddHours(22)), ("End", Today.AddDays(1).AddHours(2)));
        var (_, cut) = host.RenderField<CalendarField>(host.Design<CalendarFieldDesign>());
        cut.FindAll(".view-btn").Single(b => b.TextContent == "Day").Click();

        var first = cut.Find(".time-event");
        Assert.Contains("top: 1056px;", first.GetAttribute("style"));
        Assert.Contains("height: 96px;", first.GetAttribute("style"));
        Assert.Equal("22:00 -", first.QuerySelector(".time-event-time")!.TextContent);

        // Tomorrow shows the rest of the entry from 0px, with an open start.
        cut.Find(".toolbar-btn-next").Click();
        var second = cut.Find(".time-event");
        Assert.Contains("top: 0px;", second.GetAttribute("style"));
        Assert.Equal("- 2:00", second.QuerySelector(".time-event-time")!.TextContent);
    }

    [Fact]
    public void OverlappingEntriesAreLayered()
    {
        using var host = new TestHost();
        // A (9:00–11:00) overlaps both B (9:30–10:00) and C (10:30–12:00), which do not overlap
        // each other, so B and C share the same 14px indent beside A.
        host.AddRecord("Events", ("Title", "A"), ("Start", Today.AddHours(9)), ("End", Today.AddHours(11)));
        host.AddRecord("Events", ("Title", "B"), ("Start", Today.AddHours(9.5)), ("End", Today.AddHours(10)));
        host.AddRecord("Events", ("Title", "C"), ("Start", Today.AddHours(10.5)), ("End", Today.AddHours(12)));
        var (_, cut) = host.RenderField<CalendarField>(host.Design<CalendarFieldDesign>());
        cut.FindAll(".view-btn").Single(b => b.TextContent == "Day").Click();

        // The second declaration in the style is taken as the left offset.
        var lefts = cut.FindAll(".time-event").ToDictionary(e => e.QuerySelector(".time-event-title")!.TextContent,
            e => e.GetAttribute("style")!.Split(';')[1].Trim());
        Assert.Equal(new[] { "left: 0px", "left: 14px", "left: 14px" }, new[] { lefts["A"], lefts["B"], lefts["C"] });
    }
}
