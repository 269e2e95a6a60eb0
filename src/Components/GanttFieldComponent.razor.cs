/*
 * Draws a GanttField as a Gantt chart: an HTML column of task labels next to an SVG timeline of
 * header, grid, today line, task bars and dependency arrows. Each render calls CalcLayout once,
 * which derives the column dates, sizes and time unit from the field's view range, view mode and
 * the measured container width. Every drawing helper takes that same LayoutParams, so header
 * cells, grid lines and bars agree on where a time falls. Toolbar buttons, the range popup,
 * dependency selection and the keyboard either change component fields or call the field's async
 * methods. A bar drag writes new dates straight onto the item on each mouse move and commits them
 * through the field only on mouse-up or when the pointer leaves the SVG. When the chart fits to
 * width, a JavaScript module measures the container after the first render and reports later
 * resizes back through OnContainerResized.
 */
using System.Globalization;
using Codeer.LowCode.Blazor.Components;
using Codeer.LowCode.Blazor.Extras.Fields;
using Codeer.LowCode.Blazor.Extras.Properties;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace Codeer.LowCode.Blazor.Extras.Components
{
    /// <summary>
    /// ガントチャートフィールドのBlazorコンポーネント。
    /// </summary>
    public class GanttFieldComponent : FieldComponentBase<GanttField>
    {
        /// <summary>
        /// Row height in pixels, shared by the label rows and the SVG rows so the two columns line
        /// up. With BarPadding of 6 above and below, each bar is 40 - 12 = 28 px tall. In Day view
        /// this value is also the default column width.
        /// </summary>
        private const int RowHeight = 40;
        private const int BarPadding = 6;

        [Inject] private IJSRuntime JSRuntime { get; set; } = null!;
        /// <summary>
        /// Loaded only on the first render and only when IsFitToWidth holds, so it can stay null.
        /// DisposeAsync checks for null before calling into it.
        /// </summary>
        private IJSObjectReference? _jsModule;
        /// <summary>
        /// Measured timeline width in pixels. It stays 0 until the JS module reports a width. While
        /// it is 0, GetMaxColumns allows any number of columns and CalcLayout falls back to the
        /// default column width.
        /// </summary>
        private int _containerWidth;

        /// <summary>
        /// Drag state. _dragIdx indexes Field.Items. _dragOrigStart and _dragOrigEnd keep the
        /// item's dates from mouse-down, so each move applies its total offset to the originals
        /// instead of adding up step by step. _dragPxPerSecond is fixed when the drag starts.
        /// </summary>
        private bool _dragging;
        private int _dragIdx;
        private DragMode _dragMode;
        private double _dragStartX;
        private DateTime _dragOrigStart;
        private DateTime _dragOrigEnd;
        private double _dragPxPerSecond;

        /// <summary>
        /// Context-menu state. _contextMenuTaskId remembers the right-clicked bar. Choosing the
        /// menu item moves that id into _depLinkingSourceId. Linking mode then lasts until another
        /// bar is pressed, the container is clicked, or Escape is pressed.
        /// </summary>
        private bool _contextMenuVisible;
        private double _contextMenuX;
        private double _contextMenuY;
        private string? _contextMenuTaskId;
        private string? _depLinkingSourceId;
        /// <summary>
        /// Key of the dependency line chosen for deletion with the Delete key; null when none is
        /// selected.
        /// </summary>
        private string? _selectedDepKey;
        /// <summary>
        /// Handed to the JS resize observer so it can call OnContainerResized. It is disposed in
        /// DisposeAsync only after the observer has been told to stop.
        /// </summary>
        private DotNetObjectReference<GanttFieldComponent>? _dotNetRef;

        /// <summary>
        /// Working copies of the custom range while the popup is open. The field receives them only
        /// when OK is pressed and the start lies before the end.
        /// </summary>
        private bool _rangePopupOpen;
        private DateTime _rangeEditStart;
        private DateTime _rangeEditEnd;

        /// <summary>
        /// フィールドのレイアウトパラメータ。
        /// </summary>
        private record LayoutParams(List<DateTime> Dates, int HeaderHeight, double ColWidth, int RowHeight, int BodyHeight, int TotalHeight, double TimelineWidth, TimeSpan TimeUnit);

        /// <summary>
        /// 月ヘッダー用のグループ計算結果。
        /// </summary>
        private record MonthGroup(string Label, int Days);

        /// <summary>
        /// 1日ヘッダー用のグループ計算結果。
        /// </summary>
        private record DayGroup(string Label, DateTime Date, int Hours);

        /// <summary>
        /// Which part of a bar a drag changes. Move shifts both dates by the same snapped offset;
        /// ResizeLeft changes only the start and ResizeRight only the end.
        /// </summary>
        private enum DragMode
        {
            Move,
            ResizeLeft,
            ResizeRight,
        }

        /// <summary>
        /// A custom range always fits to width, whatever the design flag says, so the whole chosen
        /// period is squeezed into the measured container.
        /// </summary>
        private bool IsFitToWidth => Field.Design.FitToWidth || Field.IsCustomRange;

        private bool IsDisabled => !Field.IsEnabled;

        private bool IsViewMode => Field.IsViewOnly;

        /// <summary>
        /// Editing needs the field to be neither view-only nor disabled. Adding, dragging, the
        /// context menu, dependency selection and the keyboard handler all check this first.
        /// </summary>
        private bool IsEditable => !IsViewMode && !IsDisabled;

        /// <summary>
        /// Counts the enabled Day, Week and Month modes. The view switcher appears only when at
        /// least two are enabled and the field is not in custom-range mode.
        /// </summary>
        private int EnabledViewModeCount =>
            (Field.IsViewModeEnabled(GanttViewMode.Day) ? 1 : 0)
            + (Field.IsViewModeEnabled(GanttViewMode.Week) ? 1 : 0)
            + (Field.IsViewModeEnabled(GanttViewMode.Month) ? 1 : 0);

        /// <summary>
        /// Culture for header and title date labels; SVG numbers use the invariant culture through
        /// F and Px instead.
        /// </summary>
        private CultureInfo Culture => CultureInfo.CurrentUICulture;

        private bool ShowDetailHeader => Field.Design.ShowDetailHeader;

        /// <summary>
        /// The container has tabindex 0 so it can take focus and receive Delete and Escape
        /// keydowns. Its default context-menu action is prevented, so the browser menu never opens
        /// over the chart. Children appear in order: optional toolbar, range popup, the body with
        /// labels and timeline, then the context menu.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "gantt-container");
            __builder.AddAttribute(2, "tabindex", "0");
            __builder.AddAttribute(3, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyDown));
            __builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnContainerClick));
            __builder.AddEventPreventDefaultAttribute(5, "oncontextmenu", true);
            __builder.AddAttribute(6, "b-uig8t8vxua");
            __builder.AddElementReferenceCapture(7, (__value) => {
            Element = __value;
            }
            );
            // The toolbar is split into a left part (navigation or range title) and a right part
            // (Add button and view switcher).
            if (Field.Design.ShowToolbar)
            {
                __builder.OpenElement(8, "div");
                __builder.AddAttribute(9, "class", "gantt-toolbar");
                __builder.AddAttribute(10, "b-uig8t8vxua");
                __builder.OpenElement(11, "div");
                __builder.AddAttribute(12, "class", "gantt-toolbar-left");
                __builder.AddAttribute(13, "b-uig8t8vxua");
                if (Field.IsCustomRange)
                {
                    // ユーザー指定の場合: 表示範囲を直接変更可能
                    if (Field.Design.CustomRangeEditable)
                    {
                        // With an editable custom range the title itself is the button that opens
                        // the range popup; otherwise it is plain text.
                        __builder.OpenElement(14, "button");
                        __builder.AddAttribute(15, "type", "button");
                        __builder.AddAttribute(16, "class", "gantt-range-btn");
                        __builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenRangePopup));
                        __builder.AddAttribute(18, "b-uig8t8vxua");
                        __builder.AddContent(19, GetTitle());
                        __builder.CloseElement();
                    }
                    else
                    {
                        __builder.OpenElement(20, "span");
                        __builder.AddAttribute(21, "class", "gantt-toolbar-title");
                        __builder.AddAttribute(22, "b-uig8t8vxua");
                        __builder.AddContent(23, GetTitle());
                        __builder.CloseElement();
                    }
                }
                else
                {
                    // Outside custom-range mode the left side offers Today, previous and next.
                    // Each of these sets Field.ViewStart from the current view mode's period.
                    __builder.OpenElement(24, "button");
                    __builder.AddAttribute(25, "type", "button");
                    __builder.AddAttribute(26, "class", "gantt-toolbar-btn gantt-toolbar-btn-today");
                    __builder.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GoToday));
                    __builder.AddAttribute(28, "b-uig8t8vxua");
                    __builder.AddContent(29, Resources.Today);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(30, "\r\n          ");
                    __builder.OpenElement(31, "button");
                    __builder.AddAttribute(32, "type", "button");
                    __builder.AddAttribute(33, "class", "gantt-toolbar-btn gantt-toolbar-btn-prev");
                    __builder.AddAttribute(34, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GoPrev));
                    __builder.AddAttribute(35, "b-uig8t8vxua");
                    __builder.AddContent(36, "◀");
                    __builder.CloseElement();
                    __builder.AddMarkupContent(37, "\r\n          ");
                    __builder.OpenElement(38, "button");
                    __builder.AddAttribute(39, "type", "button");
                    __builder.AddAttribute(40, "class", "gantt-toolbar-btn gantt-toolbar-btn-next");
                    __builder.AddAttribute(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GoNext));
                    __builder.AddAttribute(42, "b-uig8t8vxua");
                    __builder.AddContent(43, "▶");
                    __builder.CloseElement();
                    __builder.AddMarkupContent(44, "\r\n          ");
                    __builder.OpenElement(45, "span");
                    __builder.AddAttribute(46, "class", "gantt-toolbar-title");
                    __builder.AddAttribute(47, "b-uig8t8vxua");
                    __builder.AddContent(48, GetTitle());
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                __builder.AddMarkupContent(49, "\r\n      ");
                __builder.OpenElement(50, "div");
                __builder.AddAttribute(51, "class", "gantt-toolbar-right");
                __builder.AddAttribute(52, "b-uig8t8vxua");
                // The Add button is rendered only for an editable field, and OnAddClicked checks
                // IsEditable again before adding.
                if (IsEditable)
                {
                    __builder.OpenElement(53, "button");
                    __builder.AddAttribute(54, "type", "button");
                    __builder.AddAttribute(55, "class", "gantt-toolbar-btn gantt-toolbar-btn-add");
                    __builder.AddAttribute(56, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnAddClicked));
                    __builder.AddAttribute(57, "b-uig8t8vxua");
                    __builder.AddContent(58, Resources.Add);
                    __builder.CloseElement();
                }
                // Switching mode is hidden for a custom range, which has its own fixed period.
                if (!Field.IsCustomRange && EnabledViewModeCount > 1)
                {
                    __builder.OpenElement(59, "div");
                    __builder.AddAttribute(60, "class", "gantt-view-switcher");
                    __builder.AddAttribute(61, "b-uig8t8vxua");
                    if (Field.IsViewModeEnabled(GanttViewMode.Day))
                    {
                        __builder.OpenElement(62, "button");
                        __builder.AddAttribute(63, "type", "button");
                        // The button for the current mode gets the extra "active" class; the
                        // others keep a trailing space with no class after it.
                        __builder.AddAttribute(64, "class", "gantt-view-btn " + (Field.ViewMode == GanttViewMode.Day ? "active" : ""));
                        __builder.AddAttribute(65, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetViewMode(GanttViewMode.Day)));
                        __builder.AddAttribute(66, "b-uig8t8vxua");
                        __builder.AddContent(67, Resources.Day);
                        __builder.CloseElement();
                    }
                    if (Field.IsViewModeEnabled(GanttViewMode.Week))
                    {
                        __builder.OpenElement(68, "button");
                        __builder.AddAttribute(69, "type", "button");
                        __builder.AddAttribute(70, "class", "gantt-view-btn " + (Field.ViewMode == GanttViewMode.Week ? "active" : ""));
                        __builder.AddAttribute(71, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetViewMode(GanttViewMode.Week)));
                        __builder.AddAttribute(72, "b-uig8t8vxua");
                        __builder.AddContent(73, Resources.Week);
                        __builder.CloseElement();
                    }
                    if (Field.IsViewModeEnabled(GanttViewMode.Month))
                    {
                        __builder.OpenElement(74, "button");
                        __builder.AddAttribute(75, "type", "button");
                        __builder.AddAttribute(76, "class", "gantt-view-btn " + (Field.ViewMode == GanttViewMode.Month ? "active" : ""));
                        __builder.AddAttribute(77, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetViewMode(GanttViewMode.Month)));
                        __builder.AddAttribute(78, "b-uig8t8vxua");
                        __builder.AddContent(79, Resources.Month);
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                __builder.CloseElement();
            }
            // Clicking the overlay closes the popup without applying. The inner popup stops click
            // propagation, so clicks on its inputs and buttons do not reach the overlay.
            if (_rangePopupOpen)
            {
                __builder.OpenElement(80, "div");
                __builder.AddAttribute(81, "class", "gantt-range-overlay");
                __builder.AddAttribute(82, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseRangePopup));
                __builder.AddAttribute(83, "b-uig8t8vxua");
                __builder.OpenElement(84, "div");
                __builder.AddAttribute(85, "class", "gantt-range-popup");
                __builder.AddEventStopPropagationAttribute(86, "onclick", true);
                __builder.AddAttribute(87, "b-uig8t8vxua");
                __builder.OpenElement(88, "div");
                __builder.AddAttribute(89, "class", "gantt-range-popup-row");
                __builder.AddAttribute(90, "b-uig8t8vxua");
                __builder.OpenElement(91, "label");
                __builder.AddAttribute(92, "class", "gantt-range-popup-label");
                __builder.AddAttribute(93, "b-uig8t8vxua");
                __builder.AddContent(94, Resources.GanttFieldCustomRangeStart);
                __builder.CloseElement();
                __builder.AddMarkupContent(95, "\r\n          ");
                __builder.OpenElement(96, "input");
                __builder.AddAttribute(97, "type", "date");
                __builder.AddAttribute(98, "class", "gantt-range-input");
                // The date input expects its value as yyyy-MM-dd, so the working date is written
                // in that fixed pattern.
                __builder.AddAttribute(99, "value", _rangeEditStart.ToString("yyyy-MM-dd"));
                __builder.AddAttribute(100, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (__e) => {
                    // An empty or unparsable value leaves the previous working start unchanged
                    // rather than clearing it.
                    if (DateTime.TryParse(__e.Value?.ToString(), out var d)) { _rangeEditStart = d; }
                }
                ));
                __builder.AddAttribute(101, "b-uig8t8vxua");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(102, "\r\n        ");
                __builder.OpenElement(103, "div");
                __builder.AddAttribute(104, "class", "gantt-range-popup-row");
                __builder.AddAttribute(105, "b-uig8t8vxua");
                __builder.OpenElement(106, "label");
                __builder.AddAttribute(107, "class", "gantt-range-popup-label");
                __builder.AddAttribute(108, "b-uig8t8vxua");
                __builder.AddContent(109, Resources.GanttFieldCustomRangeEnd);
                __builder.CloseElement();
                __builder.AddMarkupContent(110, "\r\n          ");
                __builder.OpenElement(111, "input");
                __builder.AddAttribute(112, "type", "date");
                __builder.AddAttribute(113, "class", "gantt-range-input");
                __builder.AddAttribute(114, "value", _rangeEditEnd.ToString("yyyy-MM-dd"));
                __builder.AddAttribute(115, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (__e) => {
                    // Same handling for the end date: a failed parse keeps the earlier working
                    // end.
                    if (DateTime.TryParse(__e.Value?.ToString(), out var d)) { _rangeEditEnd = d; }
                }
                ));
                __builder.AddAttribute(116, "b-uig8t8vxua");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(117, "\r\n        ");
                __builder.OpenElement(118, "div");
                __builder.AddAttribute(119, "class", "gantt-range-popup-buttons");
                __builder.AddAttribute(120, "b-uig8t8vxua");
                __builder.OpenElement(121, "button");
                __builder.AddAttribute(122, "type", "button");
                __builder.AddAttribute(123, "class", "gantt-range-popup-cancel");
                __builder.AddAttribute(124, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseRangePopup));
                __builder.AddAttribute(125, "b-uig8t8vxua");
                __builder.AddContent(126, Resources.Cancel);
                __builder.CloseElement();
                __builder.AddMarkupContent(127, "\r\n          ");
                __builder.OpenElement(128, "button");
                __builder.AddAttribute(129, "type", "button");
                __builder.AddAttribute(130, "class", "gantt-range-popup-ok");
                // OK goes through ApplyRangePopup, which leaves the popup open when the start is
                // not before the end.
                __builder.AddAttribute(131, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ApplyRangePopup));
                __builder.AddAttribute(132, "b-uig8t8vxua");
                __builder.AddContent(133, Resources.OK);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.OpenElement(134, "div");
            __builder.AddAttribute(135, "class", "gantt-body");
            __builder.AddAttribute(136, "b-uig8t8vxua");
            // Computed once per render and shared by the label column and every SVG helper. This
            // keeps the label header height and row heights equal to those of the timeline.
            LayoutParams lp = CalcLayout();
            __builder.OpenElement(137, "div");
            __builder.AddAttribute(138, "class", "gantt-labels");
            __builder.AddAttribute(139, "b-uig8t8vxua");
            __builder.OpenElement(140, "div");
            __builder.AddAttribute(141, "class", "gantt-label-header");
            __builder.AddAttribute(142, "style", "height: " + (
              Px(lp.HeaderHeight)
            ) + ";");
            __builder.AddAttribute(143, "b-uig8t8vxua");
            __builder.OpenElement(144, "span");
            __builder.AddAttribute(145, "b-uig8t8vxua");
            __builder.AddContent(146, Resources.Task);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(147, "\r\n      ");
            __builder.OpenElement(148, "div");
            __builder.AddAttribute(149, "class", "gantt-label-body");
            __builder.AddAttribute(150, "b-uig8t8vxua");
             // One label row per item, in Field.Items order. That order is the same row index
             // GetBarPosition uses for the bar's Y. Clicking a row opens the item for editing,
             // read-only when the field is not editable.
             foreach (GanttItem item in Field.Items)
            {
                __builder.OpenElement(151, "div");
                __builder.AddAttribute(152, "class", "gantt-label-row");
                __builder.AddAttribute(153, "style", "height: " + (
                               Px(lp.RowHeight)
                ) + ";");
                __builder.AddAttribute(154, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnTaskClicked(item)));
                __builder.AddAttribute(155, "title", 
                                                                                                       item.Text
                );
                __builder.AddAttribute(156, "b-uig8t8vxua");
                __builder.OpenElement(157, "span");
                __builder.AddAttribute(158, "class", "gantt-label-text");
                __builder.AddAttribute(159, "b-uig8t8vxua");
                __builder.AddContent(160, item.Text);
                __builder.CloseElement();
                // The percentage is shown only when the progress is above zero, matching the
                // progress fill on the bar.
                if (item.Progress > 0)
                {
                    __builder.OpenElement(161, "span");
                    __builder.AddAttribute(162, "class", "gantt-label-progress");
                    __builder.AddAttribute(163, "b-uig8t8vxua");
                    __builder.AddContent(164, item.Progress);
                    __builder.AddContent(165, "%");
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(166, "\r\n\r\n    ");
            __builder.OpenElement(167, "div");
            __builder.AddAttribute(168, "class", "gantt-timeline-scroll");
            // Both colour stops sit at the header height, which makes a hard edge: a grey band
            // behind the header and white behind the rows.
            __builder.AddAttribute(169, "style", "background: linear-gradient(to bottom, #f8f9fa " + (
                                                                                     Px(lp.HeaderHeight)
            ) + ", #fff " + (
                                                                                                            Px(lp.HeaderHeight)
            ) + ");");
            __builder.AddAttribute(170, "b-uig8t8vxua");
            __builder.OpenElement(171, "svg");
            __builder.AddAttribute(172, "class", "gantt-timeline-svg");
            // The SVG is as wide as the layout's timeline width and as tall as header plus body.
            // In fit mode that is the container width; otherwise it is column count times column
            // width, and the scroll wrapper can scroll it.
            __builder.AddAttribute(173, "width", F(lp.TimelineWidth));
            __builder.AddAttribute(174, "height", 
                            lp.TotalHeight
            );
            // Drag tracking listens on the whole SVG rather than on the bar, so the pointer can
            // leave the bar while dragging. Leaving the SVG ends the drag just like releasing the
            // button, and any change is committed.
            __builder.AddAttribute(175, "onmousemove", EventCallback.Factory.Create<MouseEventArgs>(this, OnMouseMove));
            __builder.AddAttribute(176, "onmouseup", EventCallback.Factory.Create<MouseEventArgs>(this, OnMouseUp));
            __builder.AddAttribute(177, "onmouseleave", EventCallback.Factory.Create<MouseEventArgs>(this, OnMouseUp));
            __builder.AddAttribute(178, "b-uig8t8vxua");
            // Two arrowhead markers, a grey one and a red one for the selected line.
            // RenderDependencyArrows refers to them by id through marker-end.
            __builder.AddMarkupContent(179, "<defs b-uig8t8vxua><marker id=\"dep-arrow\" markerWidth=\"8\" markerHeight=\"8\" refX=\"7\" refY=\"4\" orient=\"auto\" markerUnits=\"strokeWidth\" b-uig8t8vxua><path d=\"M0,0 L8,4 L0,8 Z\" fill=\"#6b7280\" b-uig8t8vxua></path></marker>\r\n          <marker id=\"dep-arrow-selected\" markerWidth=\"8\" markerHeight=\"8\" refX=\"7\" refY=\"4\" orient=\"auto\" markerUnits=\"strokeWidth\" b-uig8t8vxua><path d=\"M0,0 L8,4 L0,8 Z\" fill=\"#ea4335\" b-uig8t8vxua></path></marker></defs>\r\n\r\n        ");
            // Parts are drawn in this order, so later ones paint over earlier ones. Grid and today
            // line sit under the bars, and dependency arrows lie on top of the bars.
            __builder.AddContent(180, 
         RenderHeader(lp)
            );
            __builder.AddMarkupContent(181, "\r\n        ");
            __builder.AddContent(182, 
         RenderGrid(lp)
            );
            __builder.AddMarkupContent(183, "\r\n        ");
            __builder.AddContent(184, 
         RenderTodayLine(lp)
            );
            __builder.AddMarkupContent(185, "\r\n        ");
            __builder.AddContent(186, 
         RenderTaskBars(lp)
            );
            __builder.AddMarkupContent(187, "\r\n        ");
            __builder.AddContent(188, 
         RenderDependencyArrows(lp)
            );
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            // The context menu is an overlay whose click closes the menu. The menu box stops
            // propagation so its own item click is not also taken as a close.
            if (_contextMenuVisible)
            {
                __builder.OpenElement(189, "div");
                __builder.AddAttribute(190, "class", "gantt-context-menu-overlay");
                __builder.AddAttribute(191, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseContextMenu));
                __builder.AddAttribute(192, "b-uig8t8vxua");
                __builder.OpenElement(193, "div");
                __builder.AddAttribute(194, "class", "gantt-context-menu");
                // Placed at the client coordinates of the right-click captured in
                // OnBarContextMenu.
                __builder.AddAttribute(195, "style", "left: " + (
                                 Px(_contextMenuX)
                ) + "; top: " + (
                                                          Px(_contextMenuY)
                ) + ";");
                __builder.AddEventStopPropagationAttribute(196, "onclick", true);
                __builder.AddAttribute(197, "b-uig8t8vxua");
                __builder.OpenElement(198, "div");
                __builder.AddAttribute(199, "class", "gantt-context-menu-item");
                __builder.AddAttribute(200, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnContextMenuAddDep));
                __builder.AddAttribute(201, "b-uig8t8vxua");
                __builder.AddContent(202, Resources.AddDependency);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }

        #region JS連携

        /// <summary>
        /// Width measurement runs only on the first render and only in fit-to-width mode. That
        /// first render used _containerWidth 0 and default column widths. The module reports the
        /// real width and registers a resize observer. StateHasChanged then re-renders with the
        /// measured width.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            await base.OnAfterRenderAsync(firstRender);
            if (firstRender && IsFitToWidth)
            {
                _jsModule = await JSRuntime.InvokeAsync<IJSObjectReference>("import", "./_content/Codeer.LowCode.Blazor.Extras/gantt-interop.js");
                _containerWidth = await _jsModule.InvokeAsync<int>("getTimelineWidth", Element);
                _dotNetRef = DotNetObjectReference.Create(this);
                await _jsModule.InvokeVoidAsync("observeResize", Element, _dotNetRef);
                StateHasChanged();
            }
        }

        /// <summary>コンテナの幅が変わった時にJS側から呼び出されます。</summary>
        [JSInvokable]
        public void OnContainerResized(int width)
        {
            // Ignores a report of the width already in use, so a repeated observer callback causes
            // no extra render.
            if (width == _containerWidth) return;
            _containerWidth = width;
            StateHasChanged();
        }

        /// <summary>
        /// The observer is removed before the module is disposed, because that call still needs the
        /// module. Any exception from either JS call is swallowed so the .NET reference and the
        /// base class are still disposed.
        /// </summary>
        public override async ValueTask DisposeAsync()
        {
            if (_jsModule != null)
            {
                try
                {
                    await _jsModule.InvokeVoidAsync("disposeResize", Element);
                    await _jsModule.DisposeAsync();
                }
                catch
                {
                }
            }
            _dotNetRef?.Dispose();
            await base.DisposeAsync();
        }

        #endregion

        #region ヘッダー描画

        /// <summary>
        /// Chooses a header layout by mode. Month, CustomRange and date-only Week use a month row
        /// with an optional day row. Week with times uses a date row with an optional hour row. Day
        /// view uses a single row of hours. A separator line at the header height always follows.
        /// </summary>
        private RenderFragment RenderHeader(LayoutParams lp) => __builder =>
        {
            if (Field.ViewMode is GanttViewMode.Month or GanttViewMode.CustomRange
                || (Field.ViewMode == GanttViewMode.Week && Field.IsDateOnly))
            {
                RenderMonthGroupHeader(lp)(__builder);
                if (ShowDetailHeader)
                {
                    // The detail row starts at y 24. Month and custom range give it 24 px (total
                    // 48); date-only Week gives it 20 px (total 44). These totals match
                    // GetHeaderHeight.
                    var detailHeight = Field.ViewMode is GanttViewMode.Month or GanttViewMode.CustomRange ? 24 : 20;
                    var textY = Field.ViewMode is GanttViewMode.Month or GanttViewMode.CustomRange ? 40 : 38;
                    RenderDayDetailHeader(lp, detailHeight, textY)(__builder);
                }
            }
            else if (Field.ViewMode == GanttViewMode.Week)
            {
                RenderDayGroupHeader(lp)(__builder);
                if (ShowDetailHeader)
                {
                    RenderHourDetailHeader(lp)(__builder);
                }
            }
            else
            {
                RenderDayViewHeader(lp)(__builder);
            }

            __builder.OpenElement(203, "line");
            __builder.AddAttribute(204, "x1", "0");
            __builder.AddAttribute(205, "y1", lp.HeaderHeight);
            __builder.AddAttribute(206, "x2", F(lp.TimelineWidth));
            __builder.AddAttribute(207, "y2", lp.HeaderHeight);
            __builder.AddAttribute(208, "class", "gantt-header-sep");
            __builder.AddAttribute(209, "b-uig8t8vxua");
            __builder.CloseElement();
        };

        /// <summary>
        /// One header cell per run of consecutive columns in the same month, laid out left to
        /// right. A cell's width is its column count times the column width, so the cells tile
        /// exactly over the grid.
        /// </summary>
        private RenderFragment RenderMonthGroupHeader(LayoutParams lp) => __builder =>
        {
            var groups = GetMonthGroups(lp.Dates);
            double x = 0;
            foreach (var g in groups)
            {
                // g.Days counts columns, not calendar days. With a 2-day step, 15 columns in one
                // month give a cell 15 × ColWidth wide.
                var w = g.Days * lp.ColWidth;
                __builder.OpenElement(210, "rect");
                __builder.AddAttribute(211, "x", F(x));
                __builder.AddAttribute(212, "y", "0");
                __builder.AddAttribute(213, "width", F(w));
                __builder.AddAttribute(214, "height", "24");
                __builder.AddAttribute(215, "class", "gantt-header-month-bg");
                __builder.AddAttribute(216, "b-uig8t8vxua");
                __builder.CloseElement();
                __builder.AddMarkupContent(217, "\r\n      ");
                __builder.OpenElement(218, "g");
                __builder.AddAttribute(219, "b-uig8t8vxua");
                __builder.OpenElement(220, "text");
                // The label is centred in its month cell.
                __builder.AddAttribute(221, "x", F(x + w / 2.0));
                __builder.AddAttribute(222, "y", "16");
                __builder.AddAttribute(223, "class", "gantt-header-month-text");
                __builder.AddAttribute(224, "b-uig8t8vxua");
                __builder.AddContent(225, g.Label);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(226, "\r\n      ");
                __builder.OpenElement(227, "line");
                __builder.AddAttribute(228, "x1", F(x));
                __builder.AddAttribute(229, "y1", "0");
                __builder.AddAttribute(230, "x2", F(x));
                __builder.AddAttribute(231, "y2", "24");
                __builder.AddAttribute(232, "class", "gantt-header-sep");
                __builder.AddAttribute(233, "b-uig8t8vxua");
                __builder.CloseElement();
                x += w;
            }
        };

        /// <summary>
        /// One cell per column in the row below the month row, labelled with the day of the month.
        /// Saturday and Sunday columns get the weekend background class.
        /// </summary>
        private RenderFragment RenderDayDetailHeader(LayoutParams lp, int detailHeight, int textY) => __builder =>
        {
            for (int i = 0; i < lp.Dates.Count; i++)
            {
                var x = i * lp.ColWidth;
                var d = lp.Dates[i];
                var isWeekend = d.DayOfWeek == DayOfWeek.Saturday || d.DayOfWeek == DayOfWeek.Sunday;
                __builder.OpenElement(234, "rect");
                __builder.AddAttribute(235, "x", F(x));
                __builder.AddAttribute(236, "y", "24");
                __builder.AddAttribute(237, "width", F(lp.ColWidth));
                __builder.AddAttribute(238, "height", detailHeight);
                __builder.AddAttribute(239, "class", isWeekend ? "gantt-header-weekend-bg" : "gantt-header-day-bg");
                __builder.AddAttribute(240, "b-uig8t8vxua");
                __builder.CloseElement();
                __builder.AddMarkupContent(241, "\r\n      ");
                __builder.OpenElement(242, "g");
                __builder.AddAttribute(243, "b-uig8t8vxua");
                __builder.OpenElement(244, "text");
                __builder.AddAttribute(245, "x", F(x + lp.ColWidth / 2));
                __builder.AddAttribute(246, "y", textY);
                __builder.AddAttribute(247, "class", "gantt-header-day-text");
                __builder.AddAttribute(248, "b-uig8t8vxua");
                __builder.AddContent(249, d.Day);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(250, "\r\n      ");
                __builder.OpenElement(251, "line");
                __builder.AddAttribute(252, "x1", F(x));
                __builder.AddAttribute(253, "y1", "24");
                __builder.AddAttribute(254, "x2", F(x));
                __builder.AddAttribute(255, "y2", 24 + detailHeight);
                __builder.AddAttribute(256, "class", "gantt-header-sep-light");
                __builder.AddAttribute(257, "b-uig8t8vxua");
                __builder.CloseElement();
            }
            // A full-width rule at y 24 separates the month row from the day row.
            __builder.OpenElement(258, "line");
            __builder.AddAttribute(259, "x1", "0");
            __builder.AddAttribute(260, "y1", "24");
            __builder.AddAttribute(261, "x2", F(lp.TimelineWidth));
            __builder.AddAttribute(262, "y2", "24");
            __builder.AddAttribute(263, "class", "gantt-header-sep");
            __builder.AddAttribute(264, "b-uig8t8vxua");
            __builder.CloseElement();
        };

        /// <summary>
        /// Groups hourly columns by calendar date into the top row of Week view. The cell width is
        /// the column count for that date times the column width; weekend dates get the weekend
        /// background.
        /// </summary>
        private RenderFragment RenderDayGroupHeader(LayoutParams lp) => __builder =>
        {
            var groups = GetDayGroups(lp.Dates);
            double x = 0;
            foreach (var g in groups)
            {
                // g.Hours is the number of columns on that date. With a 6-hour step a full day
                // gives 4 columns, so the cell is 4 × ColWidth wide.
                var w = g.Hours * lp.ColWidth;
                var isWeekend = g.Date.DayOfWeek == DayOfWeek.Saturday || g.Date.DayOfWeek == DayOfWeek.Sunday;
                __builder.OpenElement(265, "rect");
                __builder.AddAttribute(266, "x", F(x));
                __builder.AddAttribute(267, "y", "0");
                __builder.AddAttribute(268, "width", F(w));
                __builder.AddAttribute(269, "height", "24");
                __builder.AddAttribute(270, "class", isWeekend ? "gantt-header-weekend-bg" : "gantt-header-day-bg");
                __builder.AddAttribute(271, "b-uig8t8vxua");
                __builder.CloseElement();
                __builder.AddMarkupContent(272, "\r\n      ");
                __builder.OpenElement(273, "g");
                __builder.AddAttribute(274, "b-uig8t8vxua");
                __builder.OpenElement(275, "text");
                __builder.AddAttribute(276, "x", F(x + w / 2.0));
                __builder.AddAttribute(277, "y", "16");
                __builder.AddAttribute(278, "class", "gantt-header-date-text");
                __builder.AddAttribute(279, "b-uig8t8vxua");
                __builder.AddContent(280, g.Label);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(281, "\r\n      ");
                __builder.OpenElement(282, "line");
                __builder.AddAttribute(283, "x1", F(x));
                __builder.AddAttribute(284, "y1", "0");
                __builder.AddAttribute(285, "x2", F(x));
                __builder.AddAttribute(286, "y2", "24");
                __builder.AddAttribute(287, "class", "gantt-header-sep");
                __builder.AddAttribute(288, "b-uig8t8vxua");
                __builder.CloseElement();
                x += w;
            }
        };

        /// <summary>
        /// Draws a light tick at every column, but a label only when the hour is divisible by 6.
        /// With a 1-hour step, 0, 6, 12 and 18 are labelled; with a 6-hour step every column is.
        /// Labels sit 4 px above the header's bottom edge.
        /// </summary>
        private RenderFragment RenderHourDetailHeader(LayoutParams lp) => __builder =>
        {
            for (int i = 0; i < lp.Dates.Count; i++)
            {
                var x = i * lp.ColWidth;
                var hour = lp.Dates[i].Hour;
                if (hour % 6 == 0)
                {
                    __builder.OpenElement(289, "g");
                    __builder.AddAttribute(290, "b-uig8t8vxua");
                    __builder.OpenElement(291, "text");
                    __builder.AddAttribute(292, "x", F(x + lp.ColWidth / 2));
                    __builder.AddAttribute(293, "y", lp.HeaderHeight - 4);
                    __builder.AddAttribute(294, "class", "gantt-header-hour-text");
                    __builder.AddAttribute(295, "b-uig8t8vxua");
                    __builder.AddContent(296, hour);
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                __builder.OpenElement(297, "line");
                __builder.AddAttribute(298, "x1", F(x));
                __builder.AddAttribute(299, "y1", "24");
                __builder.AddAttribute(300, "x2", F(x));
                __builder.AddAttribute(301, "y2", lp.HeaderHeight);
                __builder.AddAttribute(302, "class", "gantt-header-sep-light");
                __builder.AddAttribute(303, "b-uig8t8vxua");
                __builder.CloseElement();
            }
            __builder.OpenElement(304, "line");
            __builder.AddAttribute(305, "x1", "0");
            __builder.AddAttribute(306, "y1", "24");
            __builder.AddAttribute(307, "x2", F(lp.TimelineWidth));
            __builder.AddAttribute(308, "y2", "24");
            __builder.AddAttribute(309, "class", "gantt-header-sep");
            __builder.AddAttribute(310, "b-uig8t8vxua");
            __builder.CloseElement();
        };

        /// <summary>
        /// Each column is one time slot of the single day shown, labelled with its hour. Hours 9 to
        /// 16 (start before 17) get the normal background and all other hours the off-hour
        /// background.
        /// </summary>
        private RenderFragment RenderDayViewHeader(LayoutParams lp) => __builder =>
        {
            for (int i = 0; i < lp.Dates.Count; i++)
            {
                var x = i * lp.ColWidth;
                var hour = lp.Dates[i].Hour;
                __builder.OpenElement(311, "rect");
                __builder.AddAttribute(312, "x", F(x));
                __builder.AddAttribute(313, "y", "0");
                __builder.AddAttribute(314, "width", F(lp.ColWidth));
                __builder.AddAttribute(315, "height", lp.HeaderHeight);
                __builder.AddAttribute(316, "class", hour >= 9 && hour < 17 ? "gantt-header-day-bg" : "gantt-header-offhour-bg");
                __builder.AddAttribute(317, "b-uig8t8vxua");
                __builder.CloseElement();
                __builder.AddMarkupContent(318, "\r\n      ");
                __builder.OpenElement(319, "g");
                __builder.AddAttribute(320, "b-uig8t8vxua");
                __builder.OpenElement(321, "text");
                __builder.AddAttribute(322, "x", F(x + lp.ColWidth / 2));
                __builder.AddAttribute(323, "y", lp.HeaderHeight - 6);
                __builder.AddAttribute(324, "class", "gantt-header-hour-text");
                __builder.AddAttribute(325, "b-uig8t8vxua");
                __builder.AddContent(326, hour);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(327, "\r\n      ");
                __builder.OpenElement(328, "line");
                __builder.AddAttribute(329, "x1", F(x));
                __builder.AddAttribute(330, "y1", "0");
                __builder.AddAttribute(331, "x2", F(x));
                __builder.AddAttribute(332, "y2", lp.HeaderHeight);
                __builder.AddAttribute(333, "class", "gantt-header-sep-light");
                __builder.AddAttribute(334, "b-uig8t8vxua");
                __builder.CloseElement();
            }
        };

        #endregion

        #region グリッド・当日線・バー描画

        /// <summary>
        /// Grid under the bars: weekend shading, vertical column lines, then horizontal row lines.
        /// </summary>
        private RenderFragment RenderGrid(LayoutParams lp) => __builder =>
        {
            for (int i = 0; i < lp.Dates.Count; i++)
            {
                var x = i * lp.ColWidth;
                var d = lp.Dates[i];

                // Weekend shading applies only when columns are days, that is in Month or
                // CustomRange mode or for date-only fields. Hourly columns that fall on a weekend
                // are not shaded here.
                var isWeekend = (Field.ViewMode is GanttViewMode.Month or GanttViewMode.CustomRange || Field.IsDateOnly)
                    && (d.DayOfWeek == DayOfWeek.Saturday || d.DayOfWeek == DayOfWeek.Sunday);
                if (isWeekend)
                {
                    __builder.OpenElement(335, "rect");
                    __builder.AddAttribute(336, "x", F(x));
                    __builder.AddAttribute(337, "y", lp.HeaderHeight);
                    __builder.AddAttribute(338, "width", F(lp.ColWidth));
                    __builder.AddAttribute(339, "height", lp.BodyHeight);
                    __builder.AddAttribute(340, "class", "gantt-grid-weekend");
                    __builder.AddAttribute(341, "b-uig8t8vxua");
                    __builder.CloseElement();
                }

                // No line at the first column, whose left edge is the chart's border. Lines picked
                // by IsMainGridLine get the stronger style.
                if (i > 0)
                {
                    __builder.OpenElement(342, "line");
                    __builder.AddAttribute(343, "x1", F(x));
                    __builder.AddAttribute(344, "y1", lp.HeaderHeight);
                    __builder.AddAttribute(345, "x2", F(x));
                    __builder.AddAttribute(346, "y2", lp.TotalHeight);
                    __builder.AddAttribute(347, "class", IsMainGridLine(d) ? "gantt-grid-line-main" : "gantt-grid-line");
                    __builder.AddAttribute(348, "b-uig8t8vxua");
                    __builder.CloseElement();
                }
            }

            // There are Items.Count + 1 lines, one at the top and one below each row. With no
            // items only the top line is drawn, although the body still keeps one empty row of
            // height.
            for (int i = 0; i <= Field.Items.Count; i++)
            {
                var y = lp.HeaderHeight + i * lp.RowHeight;
                __builder.OpenElement(349, "line");
                __builder.AddAttribute(350, "x1", "0");
                __builder.AddAttribute(351, "y1", y);
                __builder.AddAttribute(352, "x2", F(lp.TimelineWidth));
                __builder.AddAttribute(353, "y2", y);
                __builder.AddAttribute(354, "class", "gantt-grid-row-line");
                __builder.AddAttribute(355, "b-uig8t8vxua");
                __builder.CloseElement();
            }
        };

        /// <summary>
        /// The line and its downward triangle are drawn only when GetTodayX returns a position
        /// within the timeline; out-of-range times come back as -1.
        /// </summary>
        private RenderFragment RenderTodayLine(LayoutParams lp) => __builder =>
        {
            var x = GetTodayX(lp);
            if (x >= 0 && x <= lp.TimelineWidth)
            {
                __builder.OpenElement(356, "line");
                __builder.AddAttribute(357, "x1", F(x));
                __builder.AddAttribute(358, "y1", lp.HeaderHeight);
                __builder.AddAttribute(359, "x2", F(x));
                __builder.AddAttribute(360, "y2", lp.TotalHeight);
                __builder.AddAttribute(361, "class", "gantt-today-line");
                __builder.AddAttribute(362, "b-uig8t8vxua");
                __builder.CloseElement();
                __builder.AddMarkupContent(363, "\r\n      ");
                __builder.OpenElement(364, "polygon");
                __builder.AddAttribute(365, "points", TodayMarker(x, lp.HeaderHeight));
                __builder.AddAttribute(366, "class", "gantt-today-marker");
                __builder.AddAttribute(367, "b-uig8t8vxua");
                __builder.CloseElement();
            }
        };

        /// <summary>
        /// For each item, draws the bar, its progress fill, its text, resize handles when editable,
        /// and the linking stub for the source of a dependency being created.
        /// </summary>
        private RenderFragment RenderTaskBars(LayoutParams lp) => __builder =>
        {
            for (int i = 0; i < Field.Items.Count; i++)
            {
                // Copies of the item and index for the event lambdas, so each handler refers to
                // its own row rather than the shared loop variable.
                var capturedItem = Field.Items[i];
                var capturedIdx = i;
                var bar = GetBarPosition(capturedItem, lp, i);

                // A zero-width result means the item lies wholly outside the visible range or ends
                // no later than it starts. It then has no bar, handles or text.
                if (bar.Width <= 0)
                    continue;

                __builder.OpenElement(368, "rect");
                __builder.AddAttribute(369, "x", F(bar.X));
                __builder.AddAttribute(370, "y", bar.Y);
                __builder.AddAttribute(371, "width", F(bar.Width));
                __builder.AddAttribute(372, "height", bar.Height);
                __builder.AddAttribute(373, "rx", "4");
                __builder.AddAttribute(374, "ry", "4");
                __builder.AddAttribute(375, "class", "gantt-task-bar");
                __builder.AddAttribute(376, "style", IsEditable ? "cursor: grab;" : "");
                // Mousedown on the body of a bar either finishes dependency linking or starts a
                // Move drag, as decided in OnBarMouseDown. Stopping propagation keeps the press
                // from reaching the SVG and container handlers.
                __builder.AddAttribute(377, "onmousedown", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs e) => OnBarMouseDown(e, capturedIdx, capturedItem)));
                __builder.AddEventPreventDefaultAttribute(378, "onmousedown", true);
                __builder.AddEventStopPropagationAttribute(379, "onmousedown", true);
                // Stops the bar's click from reaching the container. The container's click handler
                // would otherwise clear the selection and linking mode that the bar press just
                // worked with, for example when the source bar itself is pressed during linking.
                __builder.AddEventStopPropagationAttribute(463, "onclick", true);
                // The context menu is handled here with the default and propagation suppressed, so
                // neither the browser menu nor an outer handler fires.
                __builder.AddAttribute(380, "oncontextmenu", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs e) => OnBarContextMenu(e, capturedItem)));
                __builder.AddEventPreventDefaultAttribute(381, "oncontextmenu", true);
                __builder.AddEventStopPropagationAttribute(382, "oncontextmenu", true);
                __builder.AddAttribute(383, "b-uig8t8vxua");
                __builder.CloseElement();

                if (capturedItem.Progress > 0)
                {
                    // Progress is a percentage of the drawn width. For example, an 80 px bar at 50
                    // % gets a 40 px fill starting at the bar's left edge.
                    var progressW = bar.Width * capturedItem.Progress / 100;
                    __builder.OpenElement(384, "rect");
                    __builder.AddAttribute(385, "x", F(bar.X));
                    __builder.AddAttribute(386, "y", bar.Y);
                    __builder.AddAttribute(387, "width", F(progressW));
                    __builder.AddAttribute(388, "height", bar.Height);
                    __builder.AddAttribute(389, "rx", "4");
                    __builder.AddAttribute(390, "ry", "4");
                    __builder.AddAttribute(391, "class", "gantt-task-progress");
                    __builder.AddAttribute(392, "b-uig8t8vxua");
                    __builder.CloseElement();
                    // While the fill is shorter than the bar, a 4 px rectangle without rounding
                    // covers the fill's last 4 px. This squares off the fill's right end where it
                    // meets the unfinished part; a full bar keeps its rounded right end.
                    if (progressW < bar.Width)
                    {
                        __builder.OpenElement(393, "rect");
                        __builder.AddAttribute(394, "x", F(bar.X + progressW - 4));
                        __builder.AddAttribute(395, "y", bar.Y);
                        __builder.AddAttribute(396, "width", "4");
                        __builder.AddAttribute(397, "height", bar.Height);
                        __builder.AddAttribute(398, "class", "gantt-task-progress");
                        __builder.AddAttribute(399, "b-uig8t8vxua");
                        __builder.CloseElement();
                    }
                }

                __builder.OpenElement(400, "g");
                __builder.AddAttribute(401, "b-uig8t8vxua");
                __builder.OpenElement(402, "text");
                __builder.AddAttribute(403, "x", F(bar.X + 8));
                // Baseline about 4 px below the bar's vertical centre. Pointer events are off so
                // clicks on the text reach the bar underneath.
                __builder.AddAttribute(404, "y", F(bar.Y + bar.Height / 2.0 + 4));
                __builder.AddAttribute(405, "class", "gantt-task-text");
                __builder.AddAttribute(406, "pointer-events", "none");
                __builder.AddAttribute(407, "b-uig8t8vxua");
                __builder.AddContent(408, TruncateText(capturedItem.Text, bar.Width));
                __builder.CloseElement();
                __builder.CloseElement();

                // Handles appear only on editable bars at least 20 px wide, leaving room for a
                // press on the middle to move the bar.
                if (IsEditable && bar.Width >= 20)
                {
                    // 20 % of the bar width, clamped to 4 to 6 px: a 20 px bar gets 4 px, a 25 px
                    // bar 5 px, and any bar of 30 px or more 6 px.
                    var handleW = Math.Max(4, Math.Min(6, bar.Width * 0.2));
                    __builder.OpenElement(409, "rect");
                    __builder.AddAttribute(410, "x", F(bar.X));
                    __builder.AddAttribute(411, "y", bar.Y);
                    __builder.AddAttribute(412, "width", F(handleW));
                    __builder.AddAttribute(413, "height", bar.Height);
                    __builder.AddAttribute(414, "class", "gantt-resize-handle");
                    __builder.AddAttribute(415, "rx", "2");
                    __builder.AddAttribute(416, "ry", "2");
                    // The handles are drawn after the bar, so they sit on top of it and take
                    // mousedown at its ends. They start a resize drag directly instead of a Move
                    // drag.
                    __builder.AddAttribute(417, "onmousedown", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs e) => StartDrag(e, capturedIdx, DragMode.ResizeLeft)));
                    __builder.AddEventPreventDefaultAttribute(418, "onmousedown", true);
                    __builder.AddEventStopPropagationAttribute(419, "onmousedown", true);
                    __builder.AddAttribute(420, "b-uig8t8vxua");
                    __builder.CloseElement();
                    __builder.AddMarkupContent(421, "\r\n        ");
                    __builder.OpenElement(422, "rect");
                    __builder.AddAttribute(423, "x", F(bar.X + bar.Width - handleW));
                    __builder.AddAttribute(424, "y", bar.Y);
                    __builder.AddAttribute(425, "width", F(handleW));
                    __builder.AddAttribute(426, "height", bar.Height);
                    __builder.AddAttribute(427, "class", "gantt-resize-handle");
                    __builder.AddAttribute(428, "rx", "2");
                    __builder.AddAttribute(429, "ry", "2");
                    __builder.AddAttribute(430, "onmousedown", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs e) => StartDrag(e, capturedIdx, DragMode.ResizeRight)));
                    __builder.AddEventPreventDefaultAttribute(431, "onmousedown", true);
                    __builder.AddEventStopPropagationAttribute(432, "onmousedown", true);
                    __builder.AddAttribute(433, "b-uig8t8vxua");
                    __builder.CloseElement();
                }

                // While this item is the source of a new dependency, a short 30 px stub with a dot
                // sticks out of its right end as a cue. Neither part reacts to the pointer.
                if (_depLinkingSourceId == capturedItem.Id)
                {
                    var endX = bar.X + bar.Width;
                    var cy = bar.Y + bar.Height / 2.0;
                    __builder.OpenElement(434, "line");
                    __builder.AddAttribute(435, "x1", F(endX));
                    __builder.AddAttribute(436, "y1", F(cy));
                    __builder.AddAttribute(437, "x2", F(endX + 30));
                    __builder.AddAttribute(438, "y2", F(cy));
                    __builder.AddAttribute(439, "class", "gantt-dep-linking-stub");
                    __builder.AddAttribute(440, "pointer-events", "none");
                    __builder.AddAttribute(441, "b-uig8t8vxua");
                    __builder.CloseElement();
                    __builder.AddMarkupContent(442, "\r\n        ");
                    __builder.OpenElement(443, "circle");
                    __builder.AddAttribute(444, "cx", F(endX + 30));
                    __builder.AddAttribute(445, "cy", F(cy));
                    __builder.AddAttribute(446, "r", "3");
                    __builder.AddAttribute(447, "class", "gantt-dep-linking-dot");
                    __builder.AddAttribute(448, "b-uig8t8vxua");
                    __builder.CloseElement();
                }
            }
        };

        /// <summary>
        /// Each dependency is drawn as a right-angled path from the middle of the source bar's
        /// right end to the middle of the target bar's left end.
        /// </summary>
        private RenderFragment RenderDependencyArrows(LayoutParams lp) => __builder =>
        {
            // Maps item ids to row indexes. If two items share an id, the later row wins.
            var itemIndex = new Dictionary<string, int>();
            for (int i = 0; i < Field.Items.Count; i++)
                itemIndex[Field.Items[i].Id] = i;

            foreach (var dep in Field.DependencyList)
            {
                // A dependency whose source or target is not among the items is skipped silently.
                if (!itemIndex.TryGetValue(dep.From, out var fromIdx) || !itemIndex.TryGetValue(dep.To, out var toIdx))
                    continue;

                var fromBar = GetBarPosition(Field.Items[fromIdx], lp, fromIdx);
                var toBar = GetBarPosition(Field.Items[toIdx], lp, toIdx);

                // Both ends need a visible bar. A dependency to an item outside the view range is
                // not drawn at all.
                if (fromBar.Width <= 0 || toBar.Width <= 0)
                    continue;

                var x1 = fromBar.X + fromBar.Width;
                var y1 = fromBar.Y + fromBar.Height / 2.0;
                var x2 = toBar.X;
                var y2 = toBar.Y + toBar.Height / 2.0;
                // The path first runs 12 px right of the source bar, goes vertically to the target
                // row, then horizontally to the target's start. If the target starts left of that
                // turn, the last segment runs leftwards.
                var midX = x1 + 12;

                var isSelected = _selectedDepKey == dep.Key;
                var capturedKey = dep.Key;

                var pathD = $"M {F(x1)},{F(y1)} L {F(midX)},{F(y1)} L {F(midX)},{F(y2)} L {F(x2)},{F(y2)}";

                // The first copy of the path carries the click handler for selecting the line and
                // stops propagation, so the container does not clear the selection at once. The
                // second copy, drawn on top with pointer events off, is the visible line with the
                // arrowhead.
                __builder.OpenElement(449, "path");
                __builder.AddAttribute(450, "d", pathD);
                __builder.AddAttribute(451, "class", "gantt-dep-hit-area");
                __builder.AddAttribute(452, "style", IsEditable ? "" : "cursor: default;");
                __builder.AddAttribute(453, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnDepLineClick(capturedKey)));
                __builder.AddEventStopPropagationAttribute(454, "onclick", true);
                __builder.AddAttribute(455, "b-uig8t8vxua");
                __builder.CloseElement();
                __builder.AddMarkupContent(456, "\r\n      ");
                __builder.OpenElement(457, "path");
                __builder.AddAttribute(458, "d", pathD);
                // The selected line gets the extra selected class and the red arrowhead marker.
                __builder.AddAttribute(459, "class", isSelected ? "gantt-dep-line gantt-dep-selected" : "gantt-dep-line");
                __builder.AddAttribute(460, "marker-end", isSelected ? "url(#dep-arrow-selected)" : "url(#dep-arrow)");
                __builder.AddAttribute(461, "pointer-events", "none");
                __builder.AddAttribute(462, "b-uig8t8vxua");
                __builder.CloseElement();
            }
        };

        #endregion

        #region 表示範囲操作・イベントハンドラ

        /// <summary>表示タイトルを取得します。</summary>
        private string GetTitle()
        {
            // The range end is treated as exclusive, so the last shown day is one day before it.
            // Month and week titles compare the first and last day's months to choose a
            // single-month or a two-sided format.
            var (firstDay, end) = Field.GetViewDateRange();
            var lastDay = end.AddDays(-1);

            if (Field.ViewMode == GanttViewMode.CustomRange)
            {
                return string.Format(Resources.RangeTitleFormat,
                    firstDay.ToString(Resources.DateFormatDateShort, Culture),
                    lastDay.ToString(Resources.DateFormatDateShort, Culture));
            }

            // Day view shows the start's month and day. Month view shows one month name, or a
            // range when the view spans two months. Week and any other mode show the month with
            // first and last day numbers, or a month-day range across a month boundary.
            return Field.ViewMode switch
            {
                GanttViewMode.Day => firstDay.ToString(Resources.DateFormatMonthDayShort, Culture),
                GanttViewMode.Month => firstDay.Month == lastDay.Month
                    ? firstDay.ToString(Resources.DateFormatMonthNameFull, Culture)
                    : string.Format(Resources.RangeTitleFormat,
                        firstDay.ToString(Resources.DateFormatMonthNameShort, Culture),
                        lastDay.ToString(Resources.DateFormatMonthNameFull, Culture)),
                _ => firstDay.Month == lastDay.Month
                    ? string.Format(Resources.WeekTitleSameMonth, firstDay.ToString(Resources.DateFormatMonthNameFull, Culture), firstDay.Day, lastDay.Day, "")
                    : string.Format(Resources.RangeTitleFormat,
                        firstDay.ToString(Resources.DateFormatMonthDayShort, Culture),
                        lastDay.ToString(Resources.DateFormatMonthDayShort, Culture)),
            };
        }

        /// <summary>ToDayボタンのクリック処理を行います。</summary>
        private async Task GoToday()
        {
            // Week view starts on Sunday, as DayOfWeek Sunday is 0. For a Wednesday (3) the start
            // moves back 3 days. Month view starts on the first of the current month and Day view
            // on today.
            var newStart = Field.ViewMode switch
            {
                GanttViewMode.Day => DateTime.Today,
                GanttViewMode.Month => new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1),
                _ => DateTime.Today.AddDays(-(int)DateTime.Today.DayOfWeek),
            };
            await Field.SetViewStartAsync(newStart);
        }

        /// <summary>前期間ボタンのクリック処理を行います。</summary>
        private async Task GoPrev()
        {
            // Steps back one period of the current mode: one day, one calendar month, or seven
            // days.
            var newStart = Field.ViewMode switch
            {
                GanttViewMode.Day => Field.ViewStart.AddDays(-1),
                GanttViewMode.Month => Field.ViewStart.AddMonths(-1),
                _ => Field.ViewStart.AddDays(-7),
            };
            await Field.SetViewStartAsync(newStart);
        }

        /// <summary>次期間ボタンのクリック処理を行います。</summary>
        private async Task GoNext()
        {
            // Steps forward one period of the current mode: one day, one calendar month, or seven
            // days.
            var newStart = Field.ViewMode switch
            {
                GanttViewMode.Day => Field.ViewStart.AddDays(1),
                GanttViewMode.Month => Field.ViewStart.AddMonths(1),
                _ => Field.ViewStart.AddDays(7),
            };
            await Field.SetViewStartAsync(newStart);
        }

        /// <summary>表示モードを変更します。</summary>
        private async Task SetViewMode(GanttViewMode mode)
        {
            // The new start is worked out from the current ViewStart before the mode changes.
            // Month snaps to the first of that month, Week to the Sunday on or before that date,
            // and Day jumps to today.
            var newStart = mode switch
            {
                GanttViewMode.Day => DateTime.Today,
                GanttViewMode.Month => new DateTime(Field.ViewStart.Year, Field.ViewStart.Month, 1),
                _ => Field.ViewStart.Date.AddDays(-(int)Field.ViewStart.DayOfWeek),
            };
            // The mode is set before the start, so the start is applied under the new mode.
            await Field.SetViewModeAsync(mode);
            await Field.SetViewStartAsync(newStart);
        }

        /// <summary>期間指定ポップアップを開きます。</summary>
        private void OpenRangePopup()
        {
            // The popup opens on the field's current custom range, so Cancel or a click outside
            // leaves the field unchanged.
            _rangeEditStart = Field.CustomRangeStart;
            _rangeEditEnd = Field.CustomRangeEnd;
            _rangePopupOpen = true;
        }

        /// <summary>期間指定ポップアップを閉じます。</summary>
        private void CloseRangePopup()
        {
            _rangePopupOpen = false;
        }

        /// <summary>期間指定ポップアップの入力を適用します。</summary>
        private async Task ApplyRangePopup()
        {
            // A start on or after the end is rejected without any message, and the popup stays
            // open for correction.
            if (_rangeEditStart >= _rangeEditEnd) return;
            _rangePopupOpen = false;
            await Field.SetCustomRangeAsync(_rangeEditStart, _rangeEditEnd);
        }

        /// <summary>タスクを追加するボタンのクリック処理を行います。</summary>
        private async Task OnAddClicked()
        {
            if (!IsEditable)
            {
                return;
            }

            // The new task is based on the current local time; what it becomes is decided by the
            // field's AddAsync.
            await Field.AddAsync(DateTime.Now);
        }

        /// <summary>ガントチャートの行がクリックされた時の処理を行います。</summary>
        private async Task OnTaskClicked(GanttItem item)
        {
            // The second argument asks for read-only editing when the chart is not editable.
            await Field.EditAsync(item.Module, !IsEditable);
        }

        /// <summary>コンテナの空き領域がクリックされた時の処理を行います。</summary>
        private void OnContainerClick()
        {
            // Any click that reaches the container, not stopped by a bar or dependency line, drops
            // the selected line and cancels linking mode.
            _selectedDepKey = null;
            _depLinkingSourceId = null;
        }

        /// <summary>バードラッグ開始処理を行います。</summary>
        private async Task OnBarMouseDown(MouseEventArgs e, int idx, GanttItem item)
        {
            if (!IsEditable)
            {
                return;
            }

            // In linking mode, a press on a different bar creates a dependency from the source to
            // that bar. A press on the source bar itself does nothing, so linking mode stays
            // active.
            if (_depLinkingSourceId != null)
            {
                if (item.Id != _depLinkingSourceId)
                {
                    // The source id is cleared before the awaited call, so linking mode ends even
                    // while the dependency is still being added.
                    var from = _depLinkingSourceId;
                    _depLinkingSourceId = null;
                    await Field.AddDependenciesAsync(from, item.Id);
                }
            }
            else
            {
                _selectedDepKey = null;
                // Only the primary button (0) starts a Move drag; other buttons just clear the
                // dependency selection.
                if (e.Button == 0)
                {
                    StartDrag(e, idx, DragMode.Move);
                }
            }
        }

        /// <summary>バーの右クリックメニューを表示します。</summary>
        private void OnBarContextMenu(MouseEventArgs e, GanttItem item)
        {
            // No menu while linking, so a right-click cannot replace the pending source.
            if (!IsEditable || _depLinkingSourceId != null)
            {
                return;
            }

            _contextMenuVisible = true;
            // Client coordinates of the pointer, used directly as the menu's left and top in
            // pixels.
            _contextMenuX = e.ClientX;
            _contextMenuY = e.ClientY;
            _contextMenuTaskId = item.Id;
            _selectedDepKey = null;
        }

        /// <summary>コンテキストメニューを閉じます。</summary>
        private void CloseContextMenu()
        {
            _contextMenuVisible = false;
            _contextMenuTaskId = null;
        }

        /// <summary>コンテキストメニューの「依存関係を追加」を選択した時の処理を行います。</summary>
        private void OnContextMenuAddDep()
        {
            // Enters linking mode with the right-clicked bar as source; the next press on another
            // bar completes the dependency.
            _depLinkingSourceId = _contextMenuTaskId;
            _contextMenuVisible = false;
            _contextMenuTaskId = null;
        }

        /// <summary>依存線のヒットエリアがクリックされた時の選択処理を行います。</summary>
        private void OnDepLineClick(string key)
        {
            if (!IsEditable)
            {
                return;
            }
            // Clicking the selected line again deselects it. Selecting a line always cancels
            // linking mode.
            _selectedDepKey = _selectedDepKey == key ? null : key;
            _depLinkingSourceId = null;
            StateHasChanged();
        }

        /// <summary>キーボード入力を処理します（Delete: 選択した依存線を削除、Escape: 選択解除）。</summary>
        private async Task OnKeyDown(KeyboardEventArgs e)
        {
            if (!IsEditable)
            {
                return;
            }

            // Delete removes the selected dependency by its From and To ids. If no dependency with
            // that key exists anymore, nothing is deleted and the selection remains.
            if (e.Key == "Delete" && _selectedDepKey != null)
            {
                var dep = Field.DependencyList.FirstOrDefault(x => x.Key == _selectedDepKey);
                if (dep != null)
                {
                    _selectedDepKey = null;
                    await Field.DeleteDependenciesAsync(dep.From, dep.To);
                }
            }
            else if (e.Key == "Escape")
            {
                // Escape leaves linking mode and clears the line selection; no other keys are
                // handled.
                _depLinkingSourceId = null;
                _selectedDepKey = null;
                StateHasChanged();
            }
        }

        #endregion

        #region 計算

        /// <summary>
        /// Outside fit mode, or before a width is measured, there is no column limit. Otherwise it
        /// is how many default-width columns fit, at least 1. For example, 700 px in Month view
        /// with 32 px columns allows 21 columns; in Week view with 14 px columns, 50.
        /// </summary>
        private int GetMaxColumns()
        {
            if (!IsFitToWidth || _containerWidth <= 0) return int.MaxValue;
            int colWidth = GetDefaultColumnWidth();
            return Math.Max(1, _containerWidth / colWidth);
        }

        /// <summary>
        /// Picks the column step list per mode and asks GenerateDateList for the column start
        /// times. Date-only fields always use day steps of 1, 2, 7 or 14, whatever the mode.
        /// </summary>
        private List<DateTime> GetDates()
        {
            var (start, end) = Field.GetViewDateRange();
            var maxCols = GetMaxColumns();

            if (Field.IsDateOnly)
            {
                return GenerateDateList(start, end, maxCols, [1, 2, 7, 14], s => TimeSpan.FromDays(s));
            }

            return Field.ViewMode switch
            {
                GanttViewMode.Day => GenerateDateList(start.Date, start.Date.AddDays(1), maxCols, [1, 2, 3, 6, 12], s => TimeSpan.FromHours(s)),
                GanttViewMode.Week => GenerateDateList(start, end, maxCols, [1, 2, 3, 6, 12, 24], s => TimeSpan.FromHours(s)),
                GanttViewMode.CustomRange => GenerateDateList(start.Date, end, maxCols, [1, 2, 7, 14, 28], s => TimeSpan.FromDays(s)),
                _ => GenerateDateList(start.Date, end, maxCols, [1, 2, 7, 14], s => TimeSpan.FromDays(s)),
            };
        }

        /// <summary>
        /// Tries each step in order and keeps the first whose column count fits maxCols. If none
        /// fits, the last and largest step is used. For a 31-day month with maxCols 21, a 1-day
        /// step gives 31 and a 2-day step 15, so 2 days is used and 16 columns are produced,
        /// starting at start, start+2 and so on while below end.
        /// </summary>
        private static List<DateTime> GenerateDateList(DateTime start, DateTime end, int maxCols, int[] steps, Func<int, TimeSpan> toSpan)
        {
            var totalSpan = end - start;
            var step = toSpan(steps[0]);
            foreach (var s in steps)
            {
                step = toSpan(s);
                // TimeSpan divided by TimeSpan gives a double, which is truncated before
                // comparing. A partial last column therefore does not count against the limit,
                // though the loop below still creates it.
                if ((int)(totalSpan / step) <= maxCols) break;
            }
            var list = new List<DateTime>();
            // An end at or before the start gives an empty list. Every layout consumer handles
            // that case.
            for (var d = start; d < end; d += step)
            {
                list.Add(d);
            }
            return list;
        }

        /// <summary>
        /// Run-length grouping of consecutive columns by year and month, labelled with the full
        /// month name. For example, columns on Jan 30, Jan 31, Feb 1, Feb 2 and Feb 3 give January
        /// with 2 and February with 3.
        /// </summary>
        private List<MonthGroup> GetMonthGroups(List<DateTime> dates)
        {
            var groups = new List<MonthGroup>();
            if (dates.Count == 0) return groups;
            int curMonth = dates[0].Month, curYear = dates[0].Year, count = 0;
            foreach (var d in dates)
            {
                if (d.Month != curMonth || d.Year != curYear)
                {
                    groups.Add(new MonthGroup(new DateTime(curYear, curMonth, 1).ToString(Resources.DateFormatMonthNameFull, Culture), count));
                    curMonth = d.Month;
                    curYear = d.Year;
                    count = 0;
                }
                count++;
            }
            // The last open run is added after the loop; for a non-empty list it always has at
            // least one column.
            if (count > 0)
            {
                groups.Add(new MonthGroup(new DateTime(curYear, curMonth, 1).ToString(Resources.DateFormatMonthNameFull, Culture), count));
            }
            return groups;
        }

        /// <summary>
        /// Same run-length grouping, by calendar date, for the Week header. The group's count is
        /// the number of columns on that date.
        /// </summary>
        private List<DayGroup> GetDayGroups(List<DateTime> dates)
        {
            var groups = new List<DayGroup>();
            if (dates.Count == 0) return groups;
            var cur = dates[0].Date;
            int count = 0;
            foreach (var d in dates)
            {
                if (d.Date != cur)
                {
                    groups.Add(new DayGroup(
                        cur.ToString(Resources.DateFormatDayGroupShort, Culture),
                        cur, count));
                    cur = d.Date;
                    count = 0;
                }
                count++;
            }
            if (count > 0)
            {
                groups.Add(new DayGroup(
                        cur.ToString(Resources.DateFormatDayGroupShort, Culture),
                        cur, count));
            }
            return groups;
        }

        /// <summary>
        /// Chooses where stronger grid lines go: Mondays when columns are days, midnight in Week
        /// view, and every sixth hour in Day view.
        /// </summary>
        private bool IsMainGridLine(DateTime d)
        {
            if (Field.IsDateOnly) return d.DayOfWeek == DayOfWeek.Monday;
            return Field.ViewMode switch
            {
                GanttViewMode.Week => d.Hour == 0,
                GanttViewMode.Month or GanttViewMode.CustomRange => d.DayOfWeek == DayOfWeek.Monday,
                _ => d.Hour % 6 == 0,
            };
        }

        /// <summary>今日の日付のX座標を求めます（タイムライン範囲外はマイナス値を返します）。</summary>
        private double GetTodayX(LayoutParams lp)
        {
            // The visible span runs from the first column to the end of the last one, so it can
            // pass the view range end. For example, 16 two-day columns cover 32 days.
            if (lp.Dates.Count == 0) return -1;
            var now = DateTime.Now;
            var viewStart = lp.Dates[0];
            var viewEnd = lp.Dates[^1].Add(lp.TimeUnit);

            if (now < viewStart || now > viewEnd) return -1;
            var unitCount = (viewEnd - viewStart).TotalSeconds / lp.TimeUnit.TotalSeconds;
            // This is the fraction of the whole span that has passed. With 2-day units, 16 units
            // and now 10 days in, it is 5 / 16, giving x = 218.75 on a 700 px timeline.
            var nowFraction = (now - viewStart).TotalSeconds / lp.TimeUnit.TotalSeconds / unitCount;
            return nowFraction * lp.TimelineWidth;
        }

        /// <summary>
        /// A downward triangle 10 px wide whose tip lies 6 px below the header line at x.
        /// </summary>
        private string TodayMarker(double x, int headerHeight)
            => $"{F(x - 5)},{headerHeight} {F(x + 5)},{headerHeight} {F(x)},{headerHeight + 6}";

        /// <summary>バーの座標・サイズを求めます。</summary>
        private BarPosition GetBarPosition(GanttItem item, LayoutParams lp, int rowIdx)
        {
            // Converts the item's dates into units of lp.TimeUnit from the first column, clamps
            // them to the visible span, and scales them by the timeline width.
            if (lp.Dates.Count == 0) return new BarPosition(0, 0, 0, 0);
            var viewStart = lp.Dates[0];
            // The visible end is the end of the last column, the same span used by GetTodayX and
            // StartDrag, so bars, today line and drags share one scale.
            var viewEnd = lp.Dates[lp.Dates.Count - 1].Add(lp.TimeUnit);
            var unitCount = (viewEnd - viewStart).TotalSeconds / lp.TimeUnit.TotalSeconds;
            // 表示期間の開始より前に始まるバーは表示範囲の左端から、終了が後ろにあるバーは右端までに制限する。
            var startFraction = Math.Max(0, (item.Start - viewStart).TotalSeconds / lp.TimeUnit.TotalSeconds);
            var endFraction = Math.Min(unitCount, (item.End - viewStart).TotalSeconds / lp.TimeUnit.TotalSeconds);

            // An item wholly before or after the span, or one whose end is not after its start,
            // gets an all-zero position. Callers treat that as not drawn.
            if (endFraction <= startFraction) return new BarPosition(0, 0, 0, 0);

            // Example: 30 one-day units on a 960 px timeline give 32 px per unit. An item from day
            // 2 at noon (2.5) to day 5 (5.0) gets x = 80 and width = 80. In row 1 under a 48 px
            // header its y is 48 + 40 + 6 = 94, and its height is 28.
            var pxPerFraction = lp.TimelineWidth / unitCount;
            var x = startFraction * pxPerFraction;
            var y = lp.HeaderHeight + rowIdx * lp.RowHeight + BarPadding;
            // A visible item is at least 4 px wide, so a very short task can still be seen and
            // clicked.
            var width = Math.Max((endFraction - startFraction) * pxPerFraction, 4);
            var height = lp.RowHeight - BarPadding * 2;

            return new BarPosition(x, y, width, height);
        }

        /// <summary>
        /// Pixel rectangle of a bar inside the SVG; all zero means the item has no visible bar.
        /// </summary>
        private record BarPosition(double X, double Y, double Width, double Height);

        /// <summary>バードラッグ中に指定できるスナップ単位を求めます。</summary>
        private TimeSpan GetDragSnapUnit()
        {
            // Drag steps follow the column scale: whole days for date-only fields, 1 hour in Week
            // view, 12 hours in Month or custom range, 15 minutes in Day view.
            if (Field.IsDateOnly) return TimeSpan.FromDays(1);
            return Field.ViewMode switch
            {
                GanttViewMode.Week => TimeSpan.FromHours(1),
                GanttViewMode.Month or GanttViewMode.CustomRange => TimeSpan.FromHours(12),
                _ => TimeSpan.FromMinutes(15),
            };
        }

        /// <summary>バードラッグ処理の開始 (移動/リサイズ) を行います。</summary>
        private void StartDrag(MouseEventArgs e, int idx, DragMode mode)
        {
            // No drag is started on a read-only chart or while linking a dependency.
            if (!IsEditable || _depLinkingSourceId != null) return;
            _dragging = true;
            _dragIdx = idx;
            _dragMode = mode;
            _dragStartX = e.ClientX;
            // The item's dates at the start are kept so OnMouseMove can apply its offset to them
            // and OnMouseUp can tell whether anything changed.
            _dragOrigStart = Field.Items[idx].Start;
            _dragOrigEnd = Field.Items[idx].End;

            // ドラッグ中の座標計算用に、1秒あたりのピクセル幅を計算しておく
            var lp = CalcLayout();
            // This uses the extent of the drawn columns, as GetBarPosition does, so a bar follows the cursor.
            var (startDate, endDate) = lp.Dates.Count > 0 ? (lp.Dates[0], lp.Dates[^1].Add(lp.TimeUnit)) : Field.GetViewDateRange();
            var totalSeconds = (endDate - startDate).TotalSeconds;
            // If the span has no length, the scale falls back to 1 px per second to avoid dividing
            // by zero in OnMouseMove. Example: 31 daily columns at 32 px give 992 px over
            // 2,678,400 s, exactly 32 px per day.
            _dragPxPerSecond = totalSeconds > 0 ? lp.TimelineWidth / totalSeconds : 1;
        }

        /// <summary>マウスドラッグ中の処理 (バー移動/リサイズ) を行います。</summary>
        private void OnMouseMove(MouseEventArgs e)
        {
            // Ignores moves when no drag is active or when the item list has shrunk so the index
            // is no longer valid.
            if (!_dragging || _dragIdx < 0 || _dragIdx >= Field.Items.Count) return;
            var snapUnit = GetDragSnapUnit();
            var deltaX = e.ClientX - _dragStartX;
            // Pixel offset to seconds to snap units, rounded by Math.Round's default to even. In
            // Month view at 32 px per day a 12-hour snap is 16 px. So 40 px gives 2.5 snaps,
            // rounded to 2 (24 hours), and 56 px gives 3.5, rounded to 4.
            var deltaSnapUnits = (long)Math.Round(deltaX / _dragPxPerSecond / snapUnit.TotalSeconds);
            var deltaSpan = TimeSpan.FromTicks(snapUnit.Ticks * deltaSnapUnits);

            var item = Field.Items[_dragIdx];
            // Move keeps the duration. A left resize is applied only while the new start stays
            // before the original end, and a right resize only while the new end stays after the
            // original start; otherwise the last valid value remains.
            switch (_dragMode)
            {
                case DragMode.Move:
                    item.Start = _dragOrigStart + deltaSpan;
                    item.End = _dragOrigEnd + deltaSpan;
                    break;
                case DragMode.ResizeLeft:
                    var newStartL = _dragOrigStart + deltaSpan;
                    if (newStartL < _dragOrigEnd) item.Start = newStartL;
                    break;
                case DragMode.ResizeRight:
                    var newEndR = _dragOrigEnd + deltaSpan;
                    if (newEndR > _dragOrigStart) item.End = newEndR;
                    break;
            }

            // The item was changed in place, so re-rendering shows the bar at its new position
            // before anything is saved.
            StateHasChanged();
        }

        /// <summary>マウスドラッグ終了時の処理 (バー移動/リサイズの確定) を行います。</summary>
        private async Task OnMouseUp(MouseEventArgs e)
        {
            // Ends the drag even if nothing is committed, so later mouse moves are ignored.
            if (!_dragging) return;
            _dragging = false;

            if (_dragIdx >= 0 && _dragIdx < Field.Items.Count)
            {
                var item = Field.Items[_dragIdx];
                // Dates are committed only when they differ from the ones saved at mouse-down. A
                // drag that snaps back to zero offset triggers no update.
                if (item.Start != _dragOrigStart || item.End != _dragOrigEnd)
                {
                    await Field.UpdateTaskDatesAsync(item, item.Start, item.End);
                }
            }
        }

        /// <summary>ヘッダー高さを求めます。</summary>
        private int GetHeaderHeight()
        {
            // Header heights match what RenderHeader draws: 28 for the single-row Day header, 24
            // for a month or date row without a detail row, and 24 plus a 24 or 20 px detail row
            // otherwise.
            if (Field.ViewMode == GanttViewMode.Day) return 28; // 日ビューは時間のみ1行
            if (!ShowDetailHeader) return 24; // ダブルヘッダーしないので24のみ
            if (Field.IsDateOnly) return Field.ViewMode is GanttViewMode.Month or GanttViewMode.CustomRange ? 48 : 44;
            return Field.ViewMode switch
            {
                GanttViewMode.Week => 44,
                GanttViewMode.Month or GanttViewMode.CustomRange => 48,
                _ => 28,
            };
        }

        private int GetDefaultColumnWidth()
        {
            // Default column widths in pixels: 32 for day columns, 14 for hourly Week columns, and
            // RowHeight (40) for Day view slots. GetMaxColumns divides the container width by
            // these.
            if (Field.IsDateOnly) return 32;
            return Field.ViewMode switch
            {
                GanttViewMode.Week => 14,
                GanttViewMode.Month or GanttViewMode.CustomRange => 32,
                _ => RowHeight,
            };
        }

        private TimeSpan GetDefaultTimeUnit()
        {
            // Fallback time unit when fewer than two columns exist, so a one-column layout still
            // has a nonzero unit for scaling.
            if (Field.IsDateOnly) return TimeSpan.FromDays(1);
            return Field.ViewMode switch
            {
                GanttViewMode.Week => TimeSpan.FromHours(1),
                GanttViewMode.Month or GanttViewMode.CustomRange => TimeSpan.FromDays(1),
                _ => TimeSpan.FromHours(1),
            };
        }

        /// <summary>数値をSVG属性用の文字列 (小数点以下2桁まで) にフォーマットします。</summary>
        private string F(double v) => v.ToString("0.##", CultureInfo.InvariantCulture);

        /// <summary>バーに表示するタスク名を、バーの幅に収まるよう末尾を「...」で省略して返します。</summary>
        /// <remarks>概算で1文字=7pxとして判定します。十分な幅がない場合は空文字を返します。</remarks>
        private static string TruncateText(string text, double width)
        {
            // Assumes about 7 px per character and keeps one character of margin. An 80 px bar
            // allows 10 characters, so a 15-character name becomes its first 9 characters plus
            // "...". A 30 px bar allows 3: names of up to 3 characters appear, longer ones show
            // nothing. Bars under 14 px show no text.
            var maxChars = (int)(width / 7) - 1;
            if (maxChars <= 0) return "";
            if (text.Length <= maxChars) return text;
            return maxChars > 3 ? text.Substring(0, maxChars - 1) + "..." : "";
        }

        /// <summary>数値をCSSのピクセル文字列 (小数点以下1桁まで、px付き) にフォーマットします。</summary>
        private string Px(double v) => v.ToString("0.#", CultureInfo.InvariantCulture) + "px";

        /// <summary>
        /// Gathers everything a render needs: the column dates, header height, column width, body
        /// and total heights, timeline width and the time per column.
        /// </summary>
        private LayoutParams CalcLayout()
        {
            var dates = GetDates();
            var headerHeight = GetHeaderHeight();
            // In fit mode with a measured width, the container is split evenly among the columns:
            // 700 px over 16 columns gives 43.75 px each. Otherwise the mode's default width is
            // used.
            var colWidth = IsFitToWidth && _containerWidth > 0 && dates.Count > 0
                ? (double)_containerWidth / dates.Count : GetDefaultColumnWidth();
            // The body is one row tall even with no items, so the chart keeps a visible empty row.
            var bodyHeight = Math.Max(Field.Items.Count * RowHeight, RowHeight);
            var totalHeight = headerHeight + bodyHeight;
            // The time unit is the distance between the first two columns, that is the step
            // GenerateDateList chose; with fewer than two columns the mode's default applies.
            var timeUnit = dates.Count >= 2 ? dates[1] - dates[0] : GetDefaultTimeUnit();
            // In fit mode the timeline is exactly the container width. Otherwise it is columns
            // times width, for example 31 × 32 = 992 px.
            var totalWidth = IsFitToWidth && _containerWidth > 0 ? _containerWidth : dates.Count * colWidth;

            return new LayoutParams(dates, headerHeight, colWidth, RowHeight, bodyHeight, totalHeight, totalWidth, timeUnit);
        }

        #endregion
    }
}
