/*
 * Renders a field's base64 image with labelled markers placed over it and forwards clicks to the
 * field. With no image data it shows a placeholder in design mode and otherwise renders nothing.
 * Double-clicking the image area passes the rounded pointer offset to the field's AddAsync.
 * Clicking a marker passes that marker and a read-only flag to the field. Editability is read from
 * the field's state each time it is needed.
 */
using System;
using System.Threading.Tasks;
using Codeer.LowCode.Blazor.Components;
using Codeer.LowCode.Blazor.Extras.Fields;
using Codeer.LowCode.Blazor.Extras.Properties;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Codeer.LowCode.Blazor.Extras.Components
{
    public class MarkerListFieldComponent : FieldComponentBase<MarkerListField>
    {
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // Without image data only design mode gets output; at runtime the component renders
            // nothing.
            if (string.IsNullOrEmpty(Field.ObjectUrl))
            {
                if (Field.Services.AppInfoService.IsDesignMode)
                {
                    __builder.AddMarkupContent(0, "<div b-canda3cnyo><span b-canda3cnyo>MarkerList</span></div>");
                    return;
                }
            }
            else
            {
                __builder.OpenElement(1, "div");
                __builder.AddAttribute(2, "class", "scroll-host");
                __builder.AddAttribute(3, "b-canda3cnyo");
                __builder.OpenElement(4, "div");
                __builder.AddAttribute(5, "class", "img-overlay");
                __builder.AddAttribute(6, "ondblclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleBackgroundClick));
                // A default cursor signals that double-clicking will not edit when the field is
                // view-only or disabled.
                __builder.AddAttribute(7, "style", IsEditable ? "" : "cursor: default;");
                __builder.AddAttribute(8, "b-canda3cnyo");
                __builder.OpenElement(9, "img");
                // ObjectUrl holds the base64 payload itself, so an extension of "png" yields
                // "data:image/png;base64,…".
                __builder.AddAttribute(10, "src", "data:image/" + Field.ImageExtension + ";base64," + Field.ObjectUrl);
                __builder.AddAttribute(11, "alt", Resources.Base64Image);
                __builder.AddAttribute(12, "class", "base-img");
                __builder.AddAttribute(13, "draggable", "false");
                __builder.AddAttribute(14, "b-canda3cnyo");
                __builder.CloseElement();

                // Each marker becomes an absolutely styled div over the image, in list order.
                foreach(var m in Field.MarkerList)
                {
                    __builder.OpenElement(15, "div");
                    __builder.AddAttribute(16, "class", "marker");
                    __builder.AddAttribute(17, "style", GetMarkerStyle(m));
                    __builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleMarkerClick(m)));
                    // Stopping propagation keeps a click or double-click on a marker from reaching
                    // the overlay's double-click handler and adding a new marker there.
                    __builder.AddEventStopPropagationAttribute(19, "onclick", true);
                    __builder.AddEventStopPropagationAttribute(26, "ondblclick", true);
                    __builder.AddAttribute(20, "b-canda3cnyo");
                    __builder.AddMarkupContent(21, "<div class=\"circle\" b-canda3cnyo></div>\r\n            ");
                    __builder.OpenElement(22, "div");
                    __builder.AddAttribute(23, "class", "label");
                    __builder.AddAttribute(24, "b-canda3cnyo");
                    __builder.AddContent(25, m.Label);
                    __builder.CloseElement();
                    __builder.CloseElement();
                }

                __builder.CloseElement();
                __builder.CloseElement();
            }
        }

        /// <summary>
        /// Editable only when the field is neither view-only nor disabled.
        /// </summary>
        private bool IsEditable => !Field.IsViewOnly && Field.IsEnabled;

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
        }

        /// <summary>
        /// Marker coordinates are pixels from the overlay's corner; X=12, Y=40 gives "left:12px;
        /// top:40px;".
        /// </summary>
        private string GetMarkerStyle(Marker m) => $"left:{m.X}px; top:{m.Y}px;";

        private async Task HandleMarkerClick(Marker m)
        {
            await Field.OnMarkerClickAsync(m, !IsEditable);
        }
        private async Task HandleBackgroundClick(MouseEventArgs e)
        {
            // A read-only field still proceeds when a double-click point handler is configured in
            // the design.
            if(!IsEditable && string.IsNullOrEmpty(Field.Design.OnDoubleClickPoint))
            {
                return;
            }

            // Offsets are rounded to whole pixels to match marker coordinates; Math.Round rounds
            // halves to even, so 10.5 becomes 10.
            int x = (int)Math.Round(e.OffsetX);
            int y = (int)Math.Round(e.OffsetY);

            await Field.AddAsync(x, y);
        }
    }
}
