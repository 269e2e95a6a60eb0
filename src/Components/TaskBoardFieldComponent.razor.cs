/*
 * Renders a task board as a row of status columns, each listing the field's items for that status
 * as cards, and turns clicks and HTML drag and drop into calls on the bound TaskBoardField. Each
 * card hosts a ChildModule drawn with a grid detail layout from the module design that
 * OnParametersSetAsync finds through the field's search condition. A drag runs through
 * OnDragStart, then repeated UpdateDragOver calls that record the hovered column, slot and side,
 * then OnDropOnColumn, which turns that record into a target index for Field.MoveTaskAsync. A
 * one-shot flag stops identical dragover events from re-rendering, and a JS module is imported
 * after the first render and disposed with the component.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Codeer.LowCode.Blazor.Components;
using Codeer.LowCode.Blazor.Components.Fields;
using Codeer.LowCode.Blazor.Extras.Fields;
using Codeer.LowCode.Blazor.OperatingModel;
using Codeer.LowCode.Blazor.Repository.Design;
using Codeer.LowCode.Blazor.Repository.Match;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace Codeer.LowCode.Blazor.Extras.Components
{
    public class TaskBoardFieldComponent : FieldComponentBase<TaskBoardField>
    {
        /// <summary>
        /// Attribute name, with no value, put on every element this component renders so that
        /// stylesheets selecting on it apply here.
        /// </summary>
        private const string ScopeAttribute = "b-nohogms8pi";

        [Inject] private IJSRuntime? JSRuntime { get; set; }

        /// <summary>
        /// Set only once the first render's import finishes; DisposeAsync checks it for null
        /// because disposal can come before that.
        /// </summary>
        private IJSObjectReference? _jsModule;

        [Inject] private RequestInterfaces.Services? Services { get; set; }

        /// <summary>
        /// Null until OnParametersSetAsync finds a module by name; while null, cards render only
        /// their drop zones and LayoutDesign yields an empty grid layout.
        /// </summary>
        private ModuleDesign? ModuleDesign { get; set; }

        /// <summary>
        /// Example: DetailLayoutName "Card" missing but a layout stored under the empty name
        /// present gives that empty-name layout. A stored layout that is not a GridLayoutDesign
        /// makes the cast throw.
        /// </summary>
        private GridLayoutDesign LayoutDesign
        {
            get
            {
                if (ModuleDesign == null)
                {
                    return new GridLayoutDesign();
                }
                
                // フィールド設定のレイアウト名を取得
                var layoutName = Field.Design.DetailLayoutName;
                
                if (ModuleDesign.DetailLayouts.TryGetValue(layoutName, out var layout))
                {
                    return (GridLayoutDesign)layout.Layout;
                }
                
                // フォールバック: 名前が空でなく見つからない場合、デフォルト(string.Empty)を試す
                if (!string.IsNullOrEmpty(layoutName) && ModuleDesign.DetailLayouts.TryGetValue(string.Empty, out var defaultLayout))
                {
                    return (GridLayoutDesign)defaultLayout.Layout;
                }
                
                return new GridLayoutDesign();
            }
        }

        private bool _suppressRender;

        /// <summary>
        /// The flag is one-shot: UpdateDragOver sets it when a dragover changes nothing, this check
        /// returns false and clears it, so only the render following that event callback is
        /// skipped.
        /// </summary>
        protected override bool ShouldRender()
        {
            if (_suppressRender)
            {
                _suppressRender = false;
                return false;
            }
            return true;
        }

        // Drag & Drop state
        private TaskBoardItem? _dragItem;
        private string? _dragSourceStatus;
        /// <summary>
        /// Indexes use -1 for none; _dragOverPosition is never reset and keeps its last value
        /// between drags.
        /// </summary>
        private int _dragSourceIndex = -1;
        private string? _dragOverStatus;
        private int _dragOverIndex = -1;
        private DropPosition _dragOverPosition = DropPosition.After;

        private enum DropPosition { Before, After }

        /// <summary>
        /// Sequence numbers are fixed per call site, and those used here, in RenderColumn and in
        /// RenderCard do not overlap, so Blazor's diff can match repeated columns and cards; any
        /// change must keep them unique and stable.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "taskboard-container " + (_dragItem != null ? "is-dragging" : ""));
            builder.AddAttribute(2, ScopeAttribute);
            // Element is set during render, before OnAfterRenderAsync passes it to initTaskBoard.
            builder.AddElementReferenceCapture(3, value => Element = value);
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "taskboard-columns");
            builder.AddAttribute(6, ScopeAttribute);
            foreach (var status in Field.StatusCategories)
            {
                RenderColumn(builder, status);
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        private void RenderColumn(RenderTreeBuilder builder, TaskBoardStatus status)
        {
            var statusValue = status.EffectiveValue;
            var columnItems = Field.GetColumnItems(statusValue);

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "taskboard-column");
            // Preventing default on dragover is what lets the browser accept a drop on the column.
            builder.AddEventPreventDefaultAttribute(9, "ondragover", true);
            // The column-level drop catches drops outside any card or zone. It uses the slot the
            // last dragover recorded in this column, else the top of the column.
            builder.AddAttribute(10, "ondrop", EventCallback.Factory.Create<DragEventArgs>(this, () => OnDropOnColumn(statusValue)));
            builder.AddAttribute(11, ScopeAttribute);

            // Header
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "taskboard-column-header");
            builder.AddAttribute(14, "style", GetHeaderStyle(status));
            builder.AddAttribute(15, ScopeAttribute);
            builder.OpenElement(16, "span");
            builder.AddAttribute(17, "class", "taskboard-column-title");
            builder.AddAttribute(18, ScopeAttribute);
            builder.AddContent(19, status.DisplayText);
            builder.CloseElement();
            if (IsEditable)
            {
                builder.OpenElement(20, "button");
                builder.AddAttribute(21, "type", "button");
                builder.AddAttribute(22, "class", "taskboard-add-btn");
                // visibility:hidden keeps the button's space, so headers line up whether or not a
                // column allows adding.
                builder.AddAttribute(23, "style", status.CanAdd ? "" : "visibility:hidden");
                builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnAddClicked(statusValue)));
                builder.AddAttribute(25, ScopeAttribute);
                builder.AddContent(26, "+");
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(27, "\r\n        ");

            // Body
            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "taskboard-column-body");
            builder.AddAttribute(30, ScopeAttribute);
            for (var index = 0; index < columnItems.Count; index++)
            {
                RenderCard(builder, columnItems[index], statusValue, index);
            }
            // The tail zone exists only while dragging; hovering it records slot Count with
            // Before, so a drop there targets the end. Example: three cards, dragging this
            // column's card 0 there gives 3, then 2 after the same-column adjustment.
            if (_dragItem != null)
            {
                builder.OpenElement(65, "div");
                builder.AddAttribute(66, "class", "taskboard-empty-drop " + (_dragOverStatus == statusValue && _dragOverIndex >= columnItems.Count ? "drag-over" : ""));
                builder.AddAttribute(67, "ondragover", EventCallback.Factory.Create<DragEventArgs>(this, (DragEventArgs e) => UpdateDragOver(statusValue, columnItems.Count, DropPosition.Before)));
                builder.AddEventPreventDefaultAttribute(68, "ondragover", true);
                builder.AddAttribute(69, "ondrop", EventCallback.Factory.Create<DragEventArgs>(this, () => OnDropOnColumn(statusValue)));
                builder.AddEventStopPropagationAttribute(70, "ondrop", true);
                builder.AddAttribute(71, ScopeAttribute);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        private void RenderCard(RenderTreeBuilder builder, TaskBoardItem item, string statusValue, int index)
        {
            builder.OpenElement(31, "div");
            // ReferenceEquals marks only the dragged instance, even if another item compares
            // equal.
            builder.AddAttribute(32, "class", "taskboard-card " + (ReferenceEquals(_dragItem, item) ? "dragging" : ""));
            builder.AddAttribute(33, "style", IsEditable ? "" : "cursor: default;");
            builder.AddAttribute(34, "draggable", IsEditable ? "true" : "false");
            builder.AddAttribute(35, "ondragstart", EventCallback.Factory.Create<DragEventArgs>(this, () => OnDragStart(item, statusValue, index)));
            builder.AddAttribute(36, "ondragend", EventCallback.Factory.Create<DragEventArgs>(this, OnDragEnd));
            // Hovering the card outside its two zones counts as after this card; the zones stop
            // dragover propagation so this handler does not overwrite their choice.
            builder.AddAttribute(37, "ondragover", EventCallback.Factory.Create<DragEventArgs>(this, (DragEventArgs e) => UpdateDragOver(statusValue, index, DropPosition.After)));
            builder.AddEventPreventDefaultAttribute(38, "ondragover", true);
            builder.AddAttribute(39, "ondrop", EventCallback.Factory.Create<DragEventArgs>(this, () => OnDropOnColumn(statusValue)));
            // Stopping drop propagation keeps the column's own handler from running a second time
            // for the same drop.
            builder.AddEventStopPropagationAttribute(40, "ondrop", true);
            builder.AddAttribute(41, "ondblclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnCardDoubleClicked(item)));
            builder.AddAttribute(42, ScopeAttribute);

            // Drop zone above the card
            builder.OpenElement(43, "div");
            builder.AddAttribute(44, "class", "taskboard-card-drop-before");
            builder.AddAttribute(45, "ondragover", EventCallback.Factory.Create<DragEventArgs>(this, () => UpdateDragOver(statusValue, index, DropPosition.Before)));
            builder.AddEventPreventDefaultAttribute(46, "ondragover", true);
            builder.AddEventStopPropagationAttribute(47, "ondragover", true);
            builder.AddAttribute(48, "ondrop", EventCallback.Factory.Create<DragEventArgs>(this, () => OnDropOnColumn(statusValue)));
            // The zones stop drop propagation too, so the card's handler does not also fire.
            builder.AddEventStopPropagationAttribute(49, "ondrop", true);
            builder.AddAttribute(50, ScopeAttribute);
            builder.CloseElement();
            builder.AddMarkupContent(51, "\r\n              ");

            // Drop zone below the card
            builder.OpenElement(52, "div");
            builder.AddAttribute(53, "class", "taskboard-card-drop-after");
            builder.AddAttribute(54, "ondragover", EventCallback.Factory.Create<DragEventArgs>(this, () => UpdateDragOver(statusValue, index, DropPosition.After)));
            builder.AddEventPreventDefaultAttribute(55, "ondragover", true);
            builder.AddEventStopPropagationAttribute(56, "ondragover", true);
            builder.AddAttribute(57, "ondrop", EventCallback.Factory.Create<DragEventArgs>(this, () => OnDropOnColumn(statusValue)));
            builder.AddEventStopPropagationAttribute(58, "ondrop", true);
            builder.AddAttribute(59, ScopeAttribute);
            builder.CloseElement();

            if (ModuleDesign != null)
            {
                builder.OpenComponent<ChildModule>(60);
                builder.AddComponentParameter(61, "Design", LayoutDesign);
                builder.AddComponentParameter(62, "ModuleDesign", ModuleDesign);
                builder.AddComponentParameter(63, "Data", item.Module);
                builder.AddComponentParameter(64, "IsTransparent", true);
                builder.CloseComponent();
            }
            builder.CloseElement();
        }

        protected override async Task OnParametersSetAsync()
        {
            await base.OnParametersSetAsync();
            // The cast throws if the search condition is not a ModuleMatchCondition. An empty
            // module name leaves ModuleDesign unchanged, which is null on the first call.
            var moduleName = ((ModuleMatchCondition)Field.Design.SearchCondition).ModuleName;
            if (!string.IsNullOrEmpty(moduleName))
            {
                ModuleDesign = Services.AppInfoService.GetDesignData().Modules.Find(moduleName);
            }
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            await base.OnAfterRenderAsync(firstRender);
            if (firstRender)
            {
                // Imported once on the first render; later renders reuse it.
                _jsModule = await JSRuntime.InvokeAsync<IJSObjectReference>("import", "./_content/Codeer.LowCode.Blazor.Extras/taskboard-interop.js");
                await _jsModule.InvokeVoidAsync("initTaskBoard", Element);
            }
        }


        public override async ValueTask DisposeAsync()
        {
            if (_jsModule != null)
            {
                try
                {
                    // Any exception from disposing the module is swallowed so base disposal still
                    // runs.
                    await _jsModule.DisposeAsync();
                }
                catch
                {
                    // Ignore exceptions during dispose
                }
            }
            await base.DisposeAsync();
        }

        /// <summary>
        /// Example: BackgroundColor "#eee" and Color "#333" give "background: #eee;
        /// border-bottom-color: #eee; color: #333;", while neither set gives an empty string.
        /// </summary>
        private static string GetHeaderStyle(TaskBoardStatus status)
        {
            var hasColor = !string.IsNullOrEmpty(status.Color);
            var hasBg = !string.IsNullOrEmpty(status.BackgroundColor);
            if (!hasColor && !hasBg)
            {
                return string.Empty;
            }
            var parts = new List<string>();
            if (hasBg)
            {
                parts.Add($"background: {status.BackgroundColor}");
                parts.Add($"border-bottom-color: {status.BackgroundColor}");
            }
            if (hasColor)
            {
                parts.Add($"color: {status.Color}");
            }
            return string.Join("; ", parts) + ";";
        }

        private bool IsDisabled => !Field.IsEnabled;

        private bool IsViewMode => Field.IsViewOnly;

        /// <summary>
        /// Editable means enabled and not view-only; it gates the add button, card dragging, the
        /// add and drag-start handlers, and otherwise double-click opens the editor read-only.
        /// </summary>
        private bool IsEditable => !IsViewMode && !IsDisabled;

        private async Task OnAddClicked(string statusValue)
        {
            if (!IsEditable) return;
            await Field.AddAsync(statusValue);
        }

        private async Task OnCardDoubleClicked(TaskBoardItem item)
        {
            await Field.EditAsync(item.Module, !IsEditable);
        }

        // Drag & Drop handlers

        private void OnDragStart(TaskBoardItem item, string statusValue, int index)
        {
            // Checked here too, although non-editable cards already render draggable=false.
            if (!IsEditable) return;
            _dragItem = item;
            _dragSourceStatus = statusValue;
            _dragSourceIndex = index;
        }

        private void OnDragEnd()
        {
            // Clears the recorded drag when the browser ends it, including a cancelled one, and
            // re-renders to remove the dragging classes and tail zones; after a drop the state is
            // already cleared. _dragSourceIndex is left unchanged.
            _dragItem = null;
            _dragSourceStatus = null;
            _dragOverStatus = null;
            _dragOverIndex = -1;
            StateHasChanged();
        }

        private void UpdateDragOver(string statusValue, int index, DropPosition position)
        {
            // With no drag from this board active, or the same slot as last time, nothing is
            // recorded and the follow-up render is suppressed, so the steady stream of dragover
            // events does not redraw the board. A new slot falls through and the callback's render
            // shows it.
            if (_dragItem == null || (_dragOverStatus == statusValue && _dragOverIndex == index && _dragOverPosition == position))
            {
                _suppressRender = true;
                return;
            }
            _dragOverStatus = statusValue;
            _dragOverIndex = index;
            _dragOverPosition = position;
        }

        private async Task OnDropOnColumn(string statusValue)
        {
            if (_dragItem == null) return;

            var item = _dragItem;
            // A slot recorded in another column is ignored and gives -1.
            var targetIndex = _dragOverStatus == statusValue ? _dragOverIndex : -1;

            // After means the slot below the recorded card.
            if (_dragOverPosition == DropPosition.After)
            {
                targetIndex++;
            }

            // If same column and dragging down, adjust for removal from source list
            if (_dragSourceStatus == statusValue && _dragSourceIndex < targetIndex)
            {
                // Example: cards A, B, C, D; dragging A (0) onto C's lower zone records 2 After,
                // giving 3, then 2 here. Dropping B onto its own lower zone gives 2, then 1, its
                // current slot.
                targetIndex--;
            }

            // A Before drop with no dragover recorded in this column gives -1, so the index is
            // clamped to the top of the column.
            if (targetIndex < 0) targetIndex = 0;

            // Clear drag state before async operation to avoid re-entrancy
            _dragItem = null;
            _dragSourceStatus = null;
            _dragOverStatus = null;
            _dragOverIndex = -1;

            await Field.MoveTaskAsync(item, statusValue, targetIndex);
            // Re-renders so the columns show the items as they are after the move.
            StateHasChanged();
        }
    }
}
