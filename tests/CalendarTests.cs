using Bunit;
using Codeer.LowCode.Blazor.Extras.Designs;
using Codeer.LowCode.Blazor.Extras.Fields;
using Xunit;

namespace Extras.Tests;

public class CalendarTests
{
    [Fact]
    public void C1_MonthViewShowsRecords()
    {
        using var host = new TestHost();
        var today = DateTime.Today;
        host.AddRecord("Events", ("Title", "Trip"), ("Start", today.AddHours(9)), ("End", today.AddDays(1).AddHours(17)));
        host.AddRecord("Events", ("Title", "Call"), ("Start", today.AddHours(10)), ("End", today.AddHours(11)), ("Color", "red"));
        var (_, cut) = host.RenderField<CalendarField>(host.Design<CalendarFieldDesign>());

        var todayCell = cut.Find(".month-cell-today");
        Assert.Contains("Trip", todayCell.QuerySelector(".month-event-allday")!.TextContent);
        var timed = todayCell.QuerySelector(".month-event-timed")!;
        Assert.Contains("10:00", timed.TextContent);
        Assert.Contains("background:red", timed.GetAttribute("style"));
    }
}
