/*
 * Supplies the rendering and date logic behind a calendar field's month, week and day views,
 * always reading Field.Items and Field.SelectedDate fresh and keeping no state of its own.
 * Navigation, view switching, cell clicks and event clicks all hand off to Field methods such as
 * SetCurrentDayAsync, SetViewModeAsync, AddAsync and EditAsync. The month grid is a fixed six rows
 * of seven days, and the week view is the Sunday-start week containing SelectedDate. In the time
 * grid, each day's timed items are clipped to that day, sorted and given overlap layers by
 * AssignLayers. They are then turned into pixel positions that RenderTimeColumn draws.
 */
using Codeer.LowCode.Blazor.Components;
using Codeer.LowCode.Blazor.Extras.Fields;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using static Codeer.LowCode.Blazor.Extras.Properties.Resources;

namespace Codeer.LowCode.Blazor.Extras.Components
{
    public partial class CalendarFieldComponent
    {
        /// <summary>
        /// Vertical scale of the time grid, used for both TopPx and HeightPx: an item starting at
        /// 9:30 sits at 456 px and a 90-minute item is 72 px tall.
        /// </summary>
        private const double PxPerHour = 48.0;
        /// <summary>
        /// Floor for HeightPx so short items stay clickable: a 15-minute item would be 12 px and is
        /// drawn 20 px tall instead.
        /// </summary>
        private const double MinEventHeight = 20;

        /// <summary>
        /// Sunday first, matching the DayOfWeek order (0 to 6) that the month and week grids also
        /// start from.
        /// </summary>
        private static string[] DayNames => [Sun, Mon, Tue, Wed, Thu, Fri, Sat];

        /// <summary>
        /// Culture used for the header titles; the "H:mm" time strings elsewhere pass no culture.
        /// </summary>
        private System.Globalization.CultureInfo Culture => System.Globalization.CultureInfo.CurrentUICulture;

        /// <summary>
        /// Formats with the invariant culture so CSS always gets a dot as the decimal separator,
        /// with at most one decimal: 456.0 gives "456px" and 33.333 gives "33.3px".
        /// </summary>
        private string Px(double v) => v.ToString("0.#", System.Globalization.CultureInfo.InvariantCulture) + "px";

        /// <summary>
        /// Number of the three view modes Field enables, from 0 to 3.
        /// </summary>
        private int EnabledViewModeCount =>
            (Field.IsViewModeEnabled(CalendarViewMode.Day) ? 1 : 0) +
            (Field.IsViewModeEnabled(CalendarViewMode.Week) ? 1 : 0) +
            (Field.IsViewModeEnabled(CalendarViewMode.Month) ? 1 : 0);

        // ───────────────────── 色スタイル ─────────────────────

        /// <summary>ユーザー指定の色のスタイルのみ返す。</summary>
        private string EventColorStyle(ModuleCalendarItem item)
            => !string.IsNullOrEmpty(item.Color) ? $"background:{item.Color};" : "";

        // ───────────────────── 月表示 ─────────────────────

        private RenderFragment RenderMonthEvent(ModuleCalendarItem evt, DateTime cellDate)
        {
            // Only timed items whose end falls on a later calendar date count as multi-day;
            // all-day items never do here, even when they span several days.
            bool isMultiDay = !evt.AllDay && evt.End.HasValue && evt.Start.Date != evt.End.Value.Date;
            // Compared with Start.Date exactly, so cellDate must be a midnight value; for a
            // multi-day item, isStart and isEnd cannot both be true.
            bool isStart = cellDate == evt.Start.Date;
            bool isEnd = evt.End.HasValue && cellDate == evt.End.Value.Date;

            // All-day items and multi-day timed items share the bar style; only single-day timed
            // items get the dot style.
            string extra = (evt.AllDay || isMultiDay)
                ? "month-event-allday"
                : "month-event-timed";

            return __builder =>
            {
                __builder.OpenElement(0, "div");
                __builder.AddAttribute(1, "class", $"month-event {extra}");
                __builder.AddAttribute(2, "style", EventColorStyle(evt));
                __builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnEventClicked(evt)));
                // Keeps the event click from also reaching an enclosing element's onclick, such as
                // a cell handler that would add a new item.
                __builder.AddEventStopPropagationAttribute(4, "onclick", true);
                __builder.AddAttribute(5, "title", GetEventTooltip(evt));

                if (evt.AllDay || isMultiDay)
                {
                    // Single-day all-day items show no time, and neither do middle days of a
                    // multi-day item, since no branch below matches them.
                    if (!isMultiDay)
                    {
                        // 単日終日: 時間表示は不要
                    }
                    else if (isStart)
                    {
                        // 複数日の開始日: 開始時刻
                        if (!evt.IsDateOnly)
                        {
                            __builder.OpenElement(6, "span");
                            __builder.AddAttribute(7, "class", "month-event-time");
                            __builder.AddContent(8, evt.Start.ToString("H:mm"));
                            __builder.AddContent(9, " -");
                            __builder.CloseElement();
                        }
                    }
                    else if (isEnd)
                    {
                        // 複数日の最終日: 終了時刻
                        if (!evt.IsDateOnly)
                        {
                            __builder.OpenElement(9, "span");
                            __builder.AddAttribute(10, "class", "month-event-time");
                            __builder.AddContent(11, "- ");
                            __builder.AddContent(12, evt.End!.Value.ToString("H:mm"));
                            __builder.CloseElement();
                        }
                    }
                }
                else
                {
                    // 時刻あり: ドット＋開始時刻で表示
                    __builder.AddMarkupContent(13, @"<span class=""month-event-dot""></span>");
                    // Date-only items show the dot without a time.
                    if (!evt.IsDateOnly)
                    {
                        __builder.OpenElement(14, "span");
                        __builder.AddAttribute(15, "class", "month-event-time");
                        __builder.AddContent(16, evt.Start.ToString("H:mm"));
                        __builder.CloseElement();
                    }
                }

                // The text span is added after whichever branch ran, so every month event ends
                // with its text.
                __builder.OpenElement(17, "span");
                __builder.AddAttribute(18, "class", "month-event-text");
                __builder.AddContent(19, evt.Text);
                __builder.CloseElement();

                __builder.CloseElement();
            };
        }

        // ───────────────────── 終日帯 ─────────────────────

        private RenderFragment RenderAllDayEvent(ModuleCalendarItem evt) => __builder =>
        {
            // A plain bar whose tooltip is the text alone, with no time, unlike the month and
            // time-grid events.
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "allday-event");
            __builder.AddAttribute(2, "style", EventColorStyle(evt));
            __builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnEventClicked(evt)));
            __builder.AddAttribute(4, "title", evt.Text);
            __builder.AddContent(5, evt.Text);
            __builder.CloseElement();
        };

        // ───────────────────── 時間グリッド ─────────────────────

        private RenderFragment RenderTimeGutter() => __builder =>
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "time-gutter");
            // One row per hour; hour 0 gets an empty label and the rest read "1:00" to "23:00".
            for (int h = 0; h < 24; h++)
            {
                __builder.OpenElement(2, "div");
                __builder.AddAttribute(3, "class", "time-gutter-cell");
                __builder.OpenElement(4, "span");
                __builder.AddAttribute(5, "class", "time-label");
                __builder.AddContent(6, h == 0 ? "" : $"{h}:00");
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
        };

        private RenderFragment RenderTimeColumn(DateTime date, bool isToday) => __builder =>
        {
            // Layout is recomputed on every render from the current Field.Items.
            var events = GetTimedEventsForDay(date);

            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", $"time-column {(isToday ? "time-column-today" : "")}");
            // The cursor hint matches OnCellClicked, which ignores clicks when the field is not
            // editable.
            __builder.AddAttribute(2, "style", IsEditable ? "" : "cursor: default;");
            __builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnCellClicked(date)));

            for (int h = 0; h < 24; h++)
            {
                // Empty hour cells form the background; events are drawn over them with absolute
                // pixel offsets.
                __builder.AddMarkupContent(4, "<div class=\"time-cell\"></div>");
            }

            foreach (var pos in events)
            {
                // Each overlap layer shifts an event 14 px right and narrows it by the same
                // amount. For layer 2, left is 28px, the width is calc(100% - 28px - 2px), and
                // z-index is 3, so higher layers draw on top.
                int leftPx = pos.Layer * 14;
                string timeText = GetTimeEventTimeText(pos);

                __builder.OpenElement(0, "div");
                __builder.AddAttribute(1, "class", "time-event");
                __builder.AddAttribute(2, "style",
                    $"top: {Px(pos.TopPx)}; " +
                    $"left: {Px(leftPx)}; " +
                    $"width: calc(100% - {Px(leftPx)} - 2px); " +
                    $"height: {Px(pos.HeightPx)}; " +
                    $"z-index: {pos.Layer + 1}; " +
                    EventColorStyle(pos.Item));
                __builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnEventClicked(pos.Item)));
                __builder.AddEventStopPropagationAttribute(4, "onclick", true);
                __builder.AddAttribute(5, "title", GetEventTooltip(pos.Item));

                __builder.OpenElement(6, "div");
                __builder.AddAttribute(7, "class", "time-event-title");
                __builder.AddContent(8, pos.Item.Text);
                __builder.CloseElement();

                // The time line is left out for date-only items and for middle days of a multi-day
                // item, where GetTimeEventTimeText returns an empty string.
                if (!string.IsNullOrEmpty(timeText))
                {
                    __builder.OpenElement(9, "div");
                    __builder.AddAttribute(10, "class", "time-event-time");
                    __builder.AddContent(11, timeText);
                    __builder.CloseElement();
                }

                __builder.CloseElement();
            }

            __builder.CloseElement();
        };

        private string GetTitle()
        {
            // Month is the fallback for any mode other than Week and Day.
            return
                Field.ViewMode == CalendarViewMode.Week ? GetWeekTitle() :
                Field.ViewMode == CalendarViewMode.Day ? Field.SelectedDate.ToString(DateFormatDayTitle, Culture) :
                Field.SelectedDate.ToString(DateFormatMonthTitle, Culture);
        }

        private string GetWeekTitle()
        {
            // Steps back to the Sunday of the selected week: a Wednesday (DayOfWeek 3) goes back 3
            // days.
            var start = Field.SelectedDate.Date.AddDays(-(int)Field.SelectedDate.DayOfWeek);
            var end = start.AddDays(6);
            // Three formats: a week within one month, a week crossing months in one year, and a
            // week crossing a year boundary, which shows two short dates.
            if (start.Month == end.Month)
                return string.Format(WeekTitleSameMonth, start.ToString(DateFormatMonthNameFull, Culture), start.Day, end.Day, start.Year);
            if (start.Year == end.Year)
                return string.Format(WeekTitleDiffMonth, start.ToString(DateFormatMonthNameShort, Culture), start.Day, end.ToString(DateFormatMonthNameShort, Culture), end.Day, start.Year);
            return string.Format(RangeTitleFormat, start.ToString(DateFormatDateShort, Culture), end.ToString(DateFormatDateShort, Culture));
        }

        private async Task GoToday() => await Field.SetCurrentDayAsync(DateTime.Now);

        /// <summary>
        /// The month step uses AddMonths, which clamps the day to the target month's length, so the
        /// 31st can become the 30th or the 28th.
        /// </summary>
        private async Task GoPrev()
        {
            var current = Field.SelectedDate;
            var newDate = Field.ViewMode switch
            {
                CalendarViewMode.Week => current.AddDays(-7),
                CalendarViewMode.Day => current.AddDays(-1),
                _ => current.AddMonths(-1),
            };
            await Field.SetCurrentDayAsync(newDate);
        }

        private async Task GoNext()
        {
            var current = Field.SelectedDate;
            var newDate = Field.ViewMode switch
            {
                CalendarViewMode.Week => current.AddDays(7),
                CalendarViewMode.Day => current.AddDays(1),
                _ => current.AddMonths(1),
            };
            await Field.SetCurrentDayAsync(newDate);
        }

        private async Task SetViewMode(CalendarViewMode mode)
        {
            await Field.SetViewModeAsync(mode);
        }

        private bool IsDisabled => !Field.IsEnabled;
        private bool IsViewMode => Field.IsViewOnly;
        private bool IsEditable => !IsViewMode && !IsDisabled;

        /// <summary>
        /// Read-only or disabled fields ignore cell clicks; the time grid passes only the column's
        /// date, not the clicked hour.
        /// </summary>
        private async Task OnCellClicked(DateTime date)
        {
            if (!IsEditable) return;
            await Field.AddAsync(date);
        }

        private async Task OnEventClicked(ModuleCalendarItem item)
        {
            // Clicking an item always opens it; the second argument asks for read-only editing
            // when the field is not editable.
            await Field.EditAsync(item.Module, !IsEditable);
        }

        /// <summary>
        /// Always returns 42 days, starting on the Sunday on or before the 1st. For example, if the
        /// 1st is a Friday (5), the grid starts 5 days earlier. IsCurrentMonth marks the leading
        /// and trailing days from other months.
        /// </summary>
        private List<List<CalendarDay>> GetMonthWeeks()
        {
            var selected = Field.SelectedDate;
            int year = selected.Year;
            int month = selected.Month;
            var firstDay = new DateTime(year, month, 1);
            var firstDayOfWeek = (int)firstDay.DayOfWeek;
            var startDate = firstDay.AddDays(-firstDayOfWeek);

            // Read once so every cell is compared against the same day.
            var today = DateTime.Today;
            var weeks = new List<List<CalendarDay>>();

            for (int w = 0; w < 6; w++)
            {
                var week = new List<CalendarDay>(7);
                for (int d = 0; d < 7; d++)
                {
                    var date = startDate.AddDays(w * 7 + d);
                    week.Add(new CalendarDay(date, date.Year == year && date.Month == month, date.Date == today));
                }
                weeks.Add(week);
            }
            return weeks;
        }

        /// <summary>
        /// Includes both timed and all-day items whose date span covers the day, inclusive at both
        /// ends. Items with a default Start are skipped, and a null End makes the item a single
        /// day.
        /// </summary>
        private List<ModuleCalendarItem> GetMonthDayEvents(DateTime date)
        {
            return Field.Items.Where(item =>
                item.Start != default &&
                date.Date >= item.Start.Date &&
                date.Date <= (item.End ?? item.Start).Date
            ).ToList();
        }

        private List<CalendarDay> GetWeekDays()
        {
            var start = Field.SelectedDate.Date.AddDays(-(int)Field.SelectedDate.DayOfWeek);
            var today = DateTime.Today;
            return Enumerable.Range(0, 7)
                .Select(i =>
                {
                    var d = start.AddDays(i);
                    // In the week view every day counts as current month, so none is dimmed.
                    return new CalendarDay(d, true, d.Date == today);
                })
                .ToList();
        }

        /// <summary>終日帯に表示する予定（終日予定のみ）</summary>
        private List<ModuleCalendarItem> GetAllDayEventsForDay(DateTime date)
        {
            // Same inclusive date-span test as GetMonthDayEvents, restricted to all-day items.
            return Field.Items
                .Where(item =>
                    item.Start != default &&
                    item.AllDay &&
                    date.Date >= item.Start.Date &&
                    date.Date <= (item.End ?? item.Start).Date)
                .ToList();
        }

        /// <summary>時間グリッドに表示する予定（終日でない予定・重なりレイヤー付き）</summary>
        private List<EventPosition> GetTimedEventsForDay(DateTime date)
        {
            var dayStart = date.Date;
            var dayEnd = dayStart.AddDays(1);

            // Keeps timed items that start before the day ends and either start within the day or
            // end after it begins, so items carried over from the previous day are included.
            var clipped = Field.Items
                .Where(item =>
                    item.Start != default &&
                    !item.AllDay &&
                    item.Start < dayEnd &&
                    (item.Start >= dayStart || (item.End ?? item.Start) > dayStart))
                .Select(item =>
                {
                    // Clips to the day: an item from 22:00 the day before until 02:00 becomes 0:00
                    // to 2:00, giving TopPx 0 and HeightPx 96.
                    var start = item.Start < dayStart ? dayStart : item.Start;
                    var end = (item.End ?? item.Start) > dayEnd ? dayEnd : (item.End ?? item.Start);
                    // An item with no End, or an End not after the clipped start, is given 30
                    // minutes (24 px); one starting at 23:50 therefore runs past the day's end.
                    if (end <= start) end = start.AddMinutes(30);
                    return (item, start, end);
                })
                .OrderBy(e => e.start)
                .ThenByDescending(e => e.end - e.start)
                .ToList();

            if (clipped.Count == 0) return [];

            // layers is indexed in parallel with clipped, which is why the Select below uses the
            // index i.
            var layers = AssignLayers(clipped);

            return clipped.Select((e, i) =>
            {
                var multiDay = e.item.End.HasValue && e.item.Start.Date != e.item.End.Value.Date;
                return new EventPosition
                {
                    Item = e.item,
                    Layer = layers[i],
                    TopPx = (e.start - dayStart).TotalHours * PxPerHour,
                    HeightPx = Math.Max((e.end - e.start).TotalHours * PxPerHour, MinEventHeight),
                    IsMultiDay = multiDay,
                    IsStartDay = multiDay && date.Date == e.item.Start.Date,
                    IsEndDay = multiDay && e.item.End.HasValue && date.Date == e.item.End.Value.Date,
                };
            }).ToList();
        }

        /// <summary>
        /// A greedy pass over items sorted by start: each one gets one layer above the highest
        /// layer among earlier items it overlaps, or 0 if it overlaps none. Overlap is strict, so
        /// an item ending at 10:00 does not overlap one starting at 10:00. With A at 9-11 and B at
        /// 9:30-10, A gets layer 0 and B layer 1. C at 10:30-12 overlaps only A, so it gets layer
        /// 1.
        /// </summary>
        private static int[] AssignLayers(List<(ModuleCalendarItem item, DateTime start, DateTime end)> clipped)
        {
            int[] layers = new int[clipped.Count];
            for (int i = 0; i < clipped.Count; i++)
            {
                int maxOverlap = -1;
                for (int j = 0; j < i; j++)
                {
                    if (clipped[i].start < clipped[j].end && clipped[i].end > clipped[j].start)
                        maxOverlap = Math.Max(maxOverlap, layers[j]);
                }
                layers[i] = maxOverlap + 1;
            }
            return layers;
        }

        private static string GetTimeEventTimeText(EventPosition pos)
        {
            if (pos.Item.IsDateOnly) return "";
            // For a single-day item this shows the start and end; if End is null, nothing follows
            // the dash.
            if (!pos.IsMultiDay) return $"{pos.Item.Start:H:mm} - {pos.Item.End:H:mm}";
            if (pos.IsStartDay) return $"{pos.Item.Start:H:mm} -";
            if (pos.IsEndDay) return $"- {pos.Item.End!.Value:H:mm}";
            return "";
        }

        private static string GetEventTooltip(ModuleCalendarItem item)
        {
            // All-day and date-only tooltips are the text alone; timed ones put the start time,
            // plus the end time when present, before the text.
            if (item.AllDay || item.IsDateOnly) return item.Text;
            var end = item.End?.ToString("H:mm") ?? "";
            return string.IsNullOrEmpty(end) ? $"{item.Start:H:mm} {item.Text}" : $"{item.Start:H:mm} - {end} {item.Text}";
        }

        private record CalendarDay(DateTime Date, bool IsCurrentMonth, bool IsToday);

        /// <summary>
        /// Layout result built only by GetTimedEventsForDay; TopPx and HeightPx are measured from
        /// the day's midnight on the clipped span.
        /// </summary>
        private class EventPosition
        {
            public ModuleCalendarItem Item { get; set; } = null!;
            public int Layer { get; set; }
            public double TopPx { get; set; }
            public double HeightPx { get; set; }
            public bool IsMultiDay { get; set; }
            public bool IsStartDay { get; set; }
            public bool IsEndDay { get; set; }
        }
    }
}
