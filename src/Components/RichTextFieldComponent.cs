/*
 * Renders a rich-text field as either a read-only block of sanitized HTML or an editable
 * toolbar-plus-content editor driven by a JavaScript module. In edit mode, the first render
 * imports the module, hands it the editor and toolbar elements plus a .NET reference, and seeds
 * the editor with the sanitized field value. From then on, each toolbar action calls a module
 * function that returns the editor's new HTML, which is written to the field. The JS side can also
 * push edits through OnContentChanged. The shared _isUpdatingFromJs flag keeps those writes from
 * being pushed back into the editor as if they were outside changes.
 */
using Codeer.LowCode.Blazor.Components;
using Codeer.LowCode.Blazor.Extras.Fields;
using Ganss.Xss;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Resx = Codeer.LowCode.Blazor.Extras.Properties.Resources;

namespace Codeer.LowCode.Blazor.Extras.Components
{
    /// <summary>
    /// Renders everything from the Field of type RichTextField and only keeps UI state of its own:
    /// palette and popup visibility, the last chosen colors, and the link URL being typed.
    /// </summary>
    public class RichTextFieldComponent : FieldComponentBase<RichTextField>
    {
        /// <summary>
        /// Captured during render and passed to the JS module. They are valid only after the first
        /// render, which is why all JS setup waits for OnAfterRenderAsync.
        /// </summary>
        private ElementReference _editorElement;
        private ElementReference _toolbarElement;

        /// <summary>
        /// Stays null in view-only mode and until the first interactive render completes. Every
        /// method that calls into JS checks it and returns early when it is null.
        /// </summary>
        private IJSObjectReference? _jsModule;
        /// <summary>
        /// Lets the JS module call OnContentChanged. It is disposed in DisposeAsync so the
        /// component can no longer be reached from script after it is gone.
        /// </summary>
        private DotNetObjectReference<RichTextFieldComponent>? _dotNetRef;
        /// <summary>
        /// Set only while UpdateFieldValueAsync is writing editor HTML into the field.
        /// OnFieldDataChanged checks it so that HTML is not sent straight back to the editor.
        /// </summary>
        private bool _isUpdatingFromJs;

        /// <summary>
        /// The two palette flags are kept mutually exclusive by the toggle methods. Escape on the
        /// toolbar, a swatch choice or the palette's close button clears them.
        /// </summary>
        private bool _showForeColorPalette;
        private bool _showBackColorPalette;
        private bool _showLinkPopup;
        /// <summary>
        /// Pixel offsets returned by the JS module for the link popup. They are written into its
        /// inline style on the next render.
        /// </summary>
        private double _linkPopupTop;
        private double _linkPopupLeft;
        private ElementReference _linkInput;

        /// <summary>
        /// 56 swatches, seven rows of eight. The same static array feeds both the text-color and
        /// the background-color palette.
        /// </summary>
        private static readonly string[] _paletteColors = new[]
        {
            "#000000", "#434343", "#666666", "#999999", "#cccccc", "#efefef", "#f3f3f3", "#ffffff",
            "#ff0000", "#ff9900", "#ffff00", "#00ff00", "#00ffff", "#0000ff", "#9900ff", "#ff00ff",
            "#f4cccc", "#fce5cd", "#fff2cc", "#d9ead3", "#d0e0e3", "#cfe2f3", "#d9d2e9", "#ead1dc",
            "#ea9999", "#f9cb9c", "#ffe599", "#b6d7a8", "#a2c4c9", "#9fc5e8", "#b4a7d6", "#d5a6bd",
            "#e06666", "#f6b26b", "#ffd966", "#93c47d", "#76a5af", "#6fa8dc", "#8e7cc3", "#c27ba0",
            "#cc0000", "#e69138", "#f1c232", "#6aa84f", "#45818e", "#3d85c6", "#674ea7", "#a64d79",
            "#990000", "#b45f06", "#bf9000", "#38761d", "#134f5c", "#0b5394", "#351c75", "#741b47"
        };

        /// <summary>Removes scripts and event handlers from the stored HTML before it is shown.</summary>
        private static readonly HtmlSanitizer _sanitizer = new();

        /// <summary>
        /// Start values for the two color buttons. They are also compared against each swatch to
        /// mark the selected one, so "#000000" (first entry) and "#ffff00" (eleventh entry) start
        /// highlighted.
        /// </summary>
        private string _foreColor = "#000000";
        private string _backColor = "#ffff00";
        /// <summary>
        /// Reset to empty each time the link popup opens. It is updated on every keystroke by the
        /// input's binder.
        /// </summary>
        private string _linkUrl = string.Empty;

        /// <summary>
        /// Sequence numbers are fixed per source position, so inside the swatch loops the same
        /// numbers repeat for every swatch. Changing the element structure means keeping them
        /// unique per position.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // View-only fields get a plain div and return early. OnAfterRenderAsync also skips JS
            // setup in this mode, so _jsModule stays null and none of the editor methods do
            // anything.
            if (Field.IsViewOnly)
            {
                __builder.OpenElement(0, "div");
                __builder.AddAttribute(1, "class", "richtext-view");
                // A null value becomes an empty string, giving an empty div. Target attributes are
                // inserted after sanitizing, so they are not filtered by the sanitizer.
                __builder.AddContent(2, (MarkupString)EnsureLinkTargetBlank(_sanitizer.Sanitize(Field.Value ?? string.Empty)));
                __builder.CloseElement();
                return;
            }

            __builder.OpenElement(3, "div");
            // The disabled class is added when the field is not enabled. The buttons are still
            // rendered, but every handler returns early through IsDisabled.
            __builder.AddAttribute(4, "class", "richtext-editor-wrapper " + (IsDisabled ? "richtext-disabled" : ""));

            __builder.OpenElement(5, "div");
            __builder.AddAttribute(6, "class", "richtext-toolbar");
            // Catches Escape pressed anywhere inside the toolbar, including inside an open
            // palette, and closes both palettes.
            __builder.AddAttribute(7, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnToolbarKeyDown));
            __builder.AddElementReferenceCapture(8, __value => { _toolbarElement = __value; });

            // --- Bold / Italic / Underline / Strikethrough ---
            __builder.OpenElement(9, "div");
            __builder.AddAttribute(10, "class", "richtext-toolbar-group");

            __builder.OpenElement(11, "button");
            __builder.AddAttribute(12, "type", "button");
            __builder.AddAttribute(13, "class", "richtext-toolbar-btn richtext-toolbar-btn-bold");
            __builder.AddAttribute(14, "title", Resx.RichTextBold);
            // Each formatting button passes a command name string to the module's
            // execFormatCommand through ExecCommand. The returned HTML becomes the field value.
            __builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await ExecCommand("bold")));
            __builder.AddMarkupContent(16, "<strong>B</strong>");
            __builder.CloseElement();

            __builder.AddMarkupContent(17, "\n        ");

            __builder.OpenElement(18, "button");
            __builder.AddAttribute(19, "type", "button");
            __builder.AddAttribute(20, "class", "richtext-toolbar-btn richtext-toolbar-btn-italic");
            __builder.AddAttribute(21, "title", Resx.RichTextItalic);
            __builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await ExecCommand("italic")));
            __builder.AddMarkupContent(23, "<em>I</em>");
            __builder.CloseElement();

            __builder.AddMarkupContent(24, "\n        ");

            __builder.OpenElement(25, "button");
            __builder.AddAttribute(26, "type", "button");
            __builder.AddAttribute(27, "class", "richtext-toolbar-btn richtext-toolbar-btn-underline");
            __builder.AddAttribute(28, "title", Resx.RichTextUnderline);
            __builder.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await ExecCommand("underline")));
            __builder.AddMarkupContent(30, "<u>U</u>");
            __builder.CloseElement();

            __builder.AddMarkupContent(31, "\n        ");

            __builder.OpenElement(32, "button");
            __builder.AddAttribute(33, "type", "button");
            __builder.AddAttribute(34, "class", "richtext-toolbar-btn richtext-toolbar-btn-strikethrough");
            __builder.AddAttribute(35, "title", Resx.RichTextStrikethrough);
            __builder.AddAttribute(36, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await ExecCommand("strikeThrough")));
            __builder.AddMarkupContent(37, "<s>S</s>");
            __builder.CloseElement();

            __builder.CloseElement(); // group

            // --- Heading ---
            __builder.AddMarkupContent(38, "\n\n      <div class=\"richtext-toolbar-separator\"></div>\n\n      ");

            __builder.OpenElement(39, "div");
            __builder.AddAttribute(40, "class", "richtext-toolbar-group");

            __builder.OpenElement(41, "select");
            __builder.AddAttribute(42, "class", "richtext-toolbar-select");
            // The select has no bound value. Each change event sends the chosen option straight to
            // OnHeadingChanged, which maps the empty "normal" option to a div block.
            __builder.AddAttribute(43, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnHeadingChanged));
            __builder.AddAttribute(44, "title", Resx.RichTextHeading);

            __builder.OpenElement(45, "option");
            __builder.AddAttribute(46, "value", "");
            __builder.AddContent(47, Resx.RichTextNormal);
            __builder.CloseElement();

            __builder.AddMarkupContent(48, "\n          ");

            __builder.OpenElement(49, "option");
            __builder.AddAttribute(50, "value", "h1");
            __builder.AddContent(51, "H1");
            __builder.CloseElement();

            __builder.AddMarkupContent(52, "\n          ");

            __builder.OpenElement(53, "option");
            __builder.AddAttribute(54, "value", "h2");
            __builder.AddContent(55, "H2");
            __builder.CloseElement();

            __builder.AddMarkupContent(56, "\n          ");

            __builder.OpenElement(57, "option");
            __builder.AddAttribute(58, "value", "h3");
            __builder.AddContent(59, "H3");
            __builder.CloseElement();

            __builder.CloseElement(); // select

            __builder.CloseElement(); // group

            // --- Lists ---
            __builder.AddMarkupContent(60, "\n\n      <div class=\"richtext-toolbar-separator\"></div>\n\n      ");

            __builder.OpenElement(61, "div");
            __builder.AddAttribute(62, "class", "richtext-toolbar-group");

            __builder.OpenElement(63, "button");
            __builder.AddAttribute(64, "type", "button");
            __builder.AddAttribute(65, "class", "richtext-toolbar-btn richtext-toolbar-btn-ul");
            __builder.AddAttribute(66, "title", Resx.RichTextUnorderedList);
            __builder.AddAttribute(67, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await ExecCommand("insertUnorderedList")));
            __builder.AddMarkupContent(68, "<span class=\"richtext-toolbar-icon\">&#8226;</span>");
            __builder.CloseElement();

            __builder.AddMarkupContent(69, "\n        ");

            __builder.OpenElement(70, "button");
            __builder.AddAttribute(71, "type", "button");
            __builder.AddAttribute(72, "class", "richtext-toolbar-btn richtext-toolbar-btn-ol");
            __builder.AddAttribute(73, "title", Resx.RichTextOrderedList);
            __builder.AddAttribute(74, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await ExecCommand("insertOrderedList")));
            __builder.AddMarkupContent(75, "<span class=\"richtext-toolbar-icon\">1.</span>");
            __builder.CloseElement();

            __builder.CloseElement(); // group

            // --- Alignment ---
            __builder.AddMarkupContent(76, "\n\n      <div class=\"richtext-toolbar-separator\"></div>\n\n      ");

            __builder.OpenElement(77, "div");
            __builder.AddAttribute(78, "class", "richtext-toolbar-group");

            __builder.OpenElement(79, "button");
            __builder.AddAttribute(80, "type", "button");
            __builder.AddAttribute(81, "class", "richtext-toolbar-btn richtext-toolbar-btn-align-left");
            __builder.AddAttribute(82, "title", Resx.RichTextAlignLeft);
            __builder.AddAttribute(83, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await ExecCommand("justifyLeft")));
            __builder.AddMarkupContent(84, "<span class=\"richtext-toolbar-icon richtext-align-icon\">&#9776;</span>");
            __builder.CloseElement();

            __builder.AddMarkupContent(85, "\n        ");

            __builder.OpenElement(86, "button");
            __builder.AddAttribute(87, "type", "button");
            __builder.AddAttribute(88, "class", "richtext-toolbar-btn richtext-toolbar-btn-align-center");
            __builder.AddAttribute(89, "title", Resx.RichTextAlignCenter);
            __builder.AddAttribute(90, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await ExecCommand("justifyCenter")));
            __builder.AddMarkupContent(91, "<span class=\"richtext-toolbar-icon richtext-align-icon center\">&#9776;</span>");
            __builder.CloseElement();

            __builder.AddMarkupContent(92, "\n        ");

            __builder.OpenElement(93, "button");
            __builder.AddAttribute(94, "type", "button");
            __builder.AddAttribute(95, "class", "richtext-toolbar-btn richtext-toolbar-btn-align-right");
            __builder.AddAttribute(96, "title", Resx.RichTextAlignRight);
            __builder.AddAttribute(97, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await ExecCommand("justifyRight")));
            __builder.AddMarkupContent(98, "<span class=\"richtext-toolbar-icon richtext-align-icon right\">&#9776;</span>");
            __builder.CloseElement();

            __builder.CloseElement(); // group

            // --- Colors ---
            __builder.AddMarkupContent(99, "\n\n      <div class=\"richtext-toolbar-separator\"></div>\n\n      ");

            __builder.OpenElement(100, "div");
            __builder.AddAttribute(101, "class", "richtext-toolbar-group");

            __builder.OpenElement(102, "div");
            __builder.AddAttribute(103, "class", "richtext-color-wrapper");

            __builder.OpenElement(104, "button");
            __builder.AddAttribute(105, "type", "button");
            __builder.AddAttribute(106, "class", "richtext-toolbar-btn richtext-toolbar-btn-forecolor");
            __builder.AddAttribute(107, "title", Resx.RichTextForeColor);
            // Stopping propagation keeps the click from bubbling past the button, so outer click
            // handlers never see the palette being opened.
            __builder.AddAttribute(108, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleForeColorPalette));
            __builder.AddEventStopPropagationAttribute(109, "onclick", true);
            __builder.OpenElement(110, "span");
            __builder.AddAttribute(111, "class", "richtext-color-icon");
            // The letter's underline shows the current text color, so it changes after a swatch is
            // applied.
            __builder.AddAttribute(112, "style", $"border-bottom: 3px solid {_foreColor};");
            __builder.AddContent(113, "A");
            __builder.CloseElement();
            __builder.CloseElement(); // button

            // The palette exists in the DOM only while its flag is set, so closing it removes the
            // swatches entirely rather than hiding them.
            if (_showForeColorPalette)
            {
                __builder.OpenElement(114, "div");
                __builder.AddAttribute(115, "class", "richtext-color-palette");
                // Clicks inside the palette, including on swatches and the close button, also stop
                // here and do not reach ancestor elements.
                __builder.AddEventStopPropagationAttribute(116, "onclick", true);

                // Palette header with close button
                __builder.OpenElement(117, "div");
                __builder.AddAttribute(118, "class", "richtext-color-palette-header");
                __builder.OpenElement(119, "button");
                __builder.AddAttribute(120, "type", "button");
                __builder.AddAttribute(121, "class", "richtext-color-palette-close");
                // Sets the flag directly. EventCallback re-renders the component afterwards, which
                // removes the palette.
                __builder.AddAttribute(122, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _showForeColorPalette = false));
                __builder.AddContent(123, "\u00D7");
                __builder.CloseElement(); // Close button
                __builder.CloseElement(); // Palette header

                foreach (var color in _paletteColors)
                {
                    // Each swatch's lambda holds its own color. Clicking the "#ff0000" swatch
                    // calls ApplyForeColor("#ff0000").
                    var capturedColor = color;

                    __builder.OpenElement(124, "button");
                    __builder.AddAttribute(125, "type", "button");
                    // Marks the swatch whose value equals the last applied text color. Comparison
                    // is exact string equality against the palette strings.
                    __builder.AddAttribute(126, "class", "richtext-color-swatch " + (capturedColor == _foreColor ? "selected" : ""));
                    __builder.AddAttribute(127, "style", $"background: {capturedColor};");
                    __builder.AddAttribute(128, "title", capturedColor);
                    __builder.AddAttribute(129, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await ApplyForeColor(capturedColor)));
                    __builder.CloseElement();
                }

                __builder.CloseElement(); // div.color-palette
            }

            __builder.CloseElement(); // color-wrapper

            __builder.AddMarkupContent(130, "\n        ");

            // Background color
            __builder.OpenElement(131, "div");
            __builder.AddAttribute(132, "class", "richtext-color-wrapper");

            __builder.OpenElement(133, "button");
            __builder.AddAttribute(134, "type", "button");
            __builder.AddAttribute(135, "class", "richtext-toolbar-btn richtext-toolbar-btn-backcolor");
            __builder.AddAttribute(136, "title", Resx.RichTextBackColor);
            // Mirrors the text-color button, but toggles the background palette and shows the
            // current highlight color as the icon's background.
            __builder.AddAttribute(137, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleBackColorPalette));
            __builder.AddEventStopPropagationAttribute(138, "onclick", true);
            __builder.OpenElement(139, "span");
            __builder.AddAttribute(140, "class", "richtext-color-icon richtext-highlight-icon");
            __builder.AddAttribute(141, "style", $"background: {_backColor};");
            __builder.AddContent(142, "A");
            __builder.CloseElement();
            __builder.CloseElement(); // button

            if (_showBackColorPalette)
            {
                __builder.OpenElement(143, "div");
                __builder.AddAttribute(144, "class", "richtext-color-palette");
                __builder.AddEventStopPropagationAttribute(145, "onclick", true);

                // Palette header with close button
                __builder.OpenElement(146, "div");
                __builder.AddAttribute(147, "class", "richtext-color-palette-header");
                __builder.OpenElement(148, "button");
                __builder.AddAttribute(149, "type", "button");
                __builder.AddAttribute(150, "class", "richtext-color-palette-close");
                __builder.AddAttribute(151, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _showBackColorPalette = false));
                __builder.AddContent(152, "\u00D7");
                __builder.CloseElement(); // Close button
                __builder.CloseElement(); // Palette header

                foreach (var color in _paletteColors)
                {
                    var capturedColor = color;

                    __builder.OpenElement(153, "button");
                    __builder.AddAttribute(154, "type", "button");
                    __builder.AddAttribute(155, "class", "richtext-color-swatch " + (capturedColor == _backColor ? "selected" : ""));
                    __builder.AddAttribute(156, "style", $"background: {capturedColor};");
                    __builder.AddAttribute(157, "title", capturedColor);
                    // Background swatches go through ApplyBackColor, which sends the "hiliteColor"
                    // command instead of "foreColor".
                    __builder.AddAttribute(158, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await ApplyBackColor(capturedColor)));
                    __builder.CloseElement();
                }

                __builder.CloseElement(); // div.color-palette
            }

            __builder.CloseElement(); // color-wrapper

            __builder.CloseElement(); // group

            // --- Link ---
            __builder.AddMarkupContent(159, "\n\n      <div class=\"richtext-toolbar-separator\"></div>\n\n      ");

            __builder.OpenElement(160, "div");
            __builder.AddAttribute(161, "class", "richtext-toolbar-group");

            __builder.OpenElement(162, "button");
            __builder.AddAttribute(163, "type", "button");
            __builder.AddAttribute(164, "class", "richtext-toolbar-btn richtext-toolbar-btn-link");
            __builder.AddAttribute(165, "title", Resx.RichTextLink);
            // Opens the URL popup rather than applying a link directly. The link itself is applied
            // later by ConfirmLink.
            __builder.AddAttribute(166, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await InsertLink()));
            __builder.AddMarkupContent(167, "<svg class=\"richtext-toolbar-svg-icon\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\">" +
                "<path d=\"M10 13a5 5 0 0 0 7.54.54l3-3a5 5 0 0 0-7.07-7.07l-1.72 1.71\"></path>" +
                "<path d=\"M14 11a5 5 0 0 0-7.54-.54l-3 3a5 5 0 0 0 7.07 7.07l1.71-1.71\"></path></svg>");
            __builder.CloseElement();

            __builder.AddMarkupContent(168, "\n        ");

            __builder.OpenElement(169, "button");
            __builder.AddAttribute(170, "type", "button");
            __builder.AddAttribute(171, "class", "richtext-toolbar-btn richtext-toolbar-btn-clear");
            __builder.AddAttribute(172, "title", Resx.RichTextClearFormat);
            // Uses the module's clearAllFormatting instead of a named command, and stores the HTML
            // it returns.
            __builder.AddAttribute(173, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await ClearFormatting()));
            __builder.AddMarkupContent(174, "<span class=\"richtext-toolbar-icon richtext-clear-format-icon\">T<span class=\"richtext-clear-x\">&#215;</span></span>");
            __builder.CloseElement();

            __builder.CloseElement(); // group

            // --- Undo / Redo ---
            __builder.AddMarkupContent(175, "\n\n      <div class=\"richtext-toolbar-separator\"></div>\n\n      ");

            __builder.OpenElement(176, "div");
            __builder.AddAttribute(177, "class", "richtext-toolbar-group");

            __builder.OpenElement(178, "button");
            __builder.AddAttribute(179, "type", "button");
            __builder.AddAttribute(180, "class", "richtext-toolbar-btn richtext-toolbar-btn-undo");
            __builder.AddAttribute(181, "title", Resx.RichTextUndo);
            // Undo and redo go through the same execFormatCommand path as formatting, so the
            // resulting HTML is written back to the field too.
            __builder.AddAttribute(182, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await ExecCommand("undo")));
            __builder.AddMarkupContent(183, "<span class=\"richtext-toolbar-icon\">&#8617;</span>");
            __builder.CloseElement();

            __builder.AddMarkupContent(184, "\n        ");

            __builder.OpenElement(185, "button");
            __builder.AddAttribute(186, "type", "button");
            __builder.AddAttribute(187, "class", "richtext-toolbar-btn richtext-toolbar-btn-redo");
            __builder.AddAttribute(188, "title", Resx.RichTextRedo);
            __builder.AddAttribute(189, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await ExecCommand("redo")));
            __builder.AddMarkupContent(190, "<span class=\"richtext-toolbar-icon\">&#8618;</span>");
            __builder.CloseElement();

            __builder.CloseElement(); // group

            __builder.CloseElement(); // toolbar

            __builder.AddMarkupContent(191, "\n\n    ");

            // --- Editor content ---
            __builder.OpenElement(192, "div");
            __builder.AddAttribute(193, "class", "richtext-content");
            // Editing is switched off in the browser when the field is disabled, in addition to
            // the handlers' own IsDisabled checks.
            __builder.AddAttribute(194, "contenteditable", !IsDisabled);
            __builder.AddAttribute(195, "id", WebElementId);
            __builder.AddElementReferenceCapture(196, __value => { _editorElement = __value; });
            // This div has no children in the render tree, so its contents are left entirely to
            // the JS module's initEditor and setContent calls.
            __builder.CloseElement();

            // --- Link popup (text input for URL) ---
            if (_showLinkPopup)
            {
                __builder.OpenElement(197, "div");
                __builder.AddAttribute(198, "class", "richtext-link-popup");
                __builder.AddAttribute(199, "style", $"top: {_linkPopupTop}px; left: {_linkPopupLeft}px;");
                // Keeps clicks inside the popup from bubbling to the wrapper and other ancestors.
                __builder.AddEventStopPropagationAttribute(200, "onclick", true);

                __builder.OpenElement(201, "input");
                __builder.AddAttribute(202, "type", "text");
                __builder.AddAttribute(203, "class", "richtext-link-input");
                __builder.AddAttribute(204, "placeholder", "URL");
                __builder.AddAttribute(205, "value", _linkUrl);

                __builder.AddAttribute(206, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnLinkKeyDown));
                // Updates _linkUrl on every input event, so pressing Enter in OnLinkKeyDown sees
                // the text typed so far. SetUpdatesAttributeName marks "value" as updated by this
                // event so re-renders do not overwrite the typed text.
                __builder.AddAttribute(207, "oninput", EventCallback.Factory.CreateBinder(this, v => _linkUrl = v, _linkUrl));
                __builder.SetUpdatesAttributeName("value");
                // The reference InsertLink focuses. It only exists after the render that shows the
                // popup.
                __builder.AddElementReferenceCapture(208, __value => { _linkInput = __value; });
                __builder.CloseElement();

                __builder.AddMarkupContent(209, "\n        ");

                __builder.OpenElement(210, "button");
                __builder.AddAttribute(211, "type", "button");
                __builder.AddAttribute(212, "class", "richtext-link-popup-btn richtext-link-popup-ok");
                __builder.AddAttribute(213, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await ConfirmLink()));
                __builder.AddContent(214, "OK");
                __builder.CloseElement();

                __builder.AddMarkupContent(215, "\n        ");

                __builder.OpenElement(216, "button");
                __builder.AddAttribute(217, "type", "button");
                __builder.AddAttribute(218, "class", "richtext-link-popup-btn richtext-link-popup-cancel");
                __builder.AddAttribute(219, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => await CancelLink()));
                __builder.AddContent(220, "\u00D7");
                __builder.CloseElement();

                __builder.CloseElement(); // popup
            }

            __builder.CloseElement(); // wrapper
        }

        /// <summary>
        /// Derived from the field on every read, so a change to Field.IsEnabled takes effect on the
        /// next render and the next handler call.
        /// </summary>
        private bool IsDisabled => !Field.IsEnabled;

        /// <summary>
        /// JS setup runs only on the first render of an editable field, because element references
        /// are not bound before that. View-only fields never load the module.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            await base.OnAfterRenderAsync(firstRender);
            if (firstRender && !Field.IsViewOnly)
            {
                // The module comes from the library's static web assets. The returned reference is
                // kept for every later call and disposed in DisposeAsync.
                _jsModule = await JSRuntime.InvokeAsync<IJSObjectReference>("import", "./_content/Codeer.LowCode.Blazor.Extras/richtext-interop.js");
                _dotNetRef = DotNetObjectReference.Create(this);
                // Gives the module the editor, the toolbar and the .NET reference it uses to
                // report content changes back through OnContentChanged.
                await _jsModule.InvokeVoidAsync("initEditor", _editorElement, _toolbarElement, _dotNetRef);

                // An empty or null value is not sent, so a new field starts with an empty editor.
                // Otherwise the stored HTML is sanitized before the browser receives it.
                if (!string.IsNullOrEmpty(Field.Value))
                {
                    await _jsModule.InvokeVoidAsync("setContent", _editorElement, _sanitizer.Sanitize(Field.Value));
                }

                // Plain assignment, so it replaces any handler already set on the field. It is set
                // only after the initial content has been sent.
                Field.OnDataChangedAsync = OnFieldDataChanged;
            }
        }

        /// <summary>
        /// Pushes values set from outside the editor into it, sanitized, with null treated as
        /// empty. It does nothing while the change came from the editor itself or before the module
        /// is loaded.
        /// </summary>
        private async Task OnFieldDataChanged()
        {
            if (_isUpdatingFromJs || _jsModule == null)
                return;

            await _jsModule.InvokeVoidAsync("setContent", _editorElement, _sanitizer.Sanitize(Field.Value ?? string.Empty));
            // Forces a re-render, since this handler may run outside a Blazor event callback.
            StateHasChanged();
        }

        /// <summary>
        /// Called from the JS module with the editor's current HTML. The HTML is stored as given,
        /// and sanitizing happens only when it is shown or sent back to the editor.
        /// </summary>
        [JSInvokable]
        public Task OnContentChanged(string html)
        {
            return UpdateFieldValueAsync(html);
        }

        /// <summary>
        /// Every path that writes editor HTML into the field goes through here, so the echo guard
        /// in OnFieldDataChanged covers all of them.
        /// </summary>
        private async Task UpdateFieldValueAsync(string html)
        {
            _isUpdatingFromJs = true;
            try
            {
                // If the field raises OnDataChangedAsync during this call, OnFieldDataChanged sees
                // the flag set and skips sending the same HTML back.
                await Field.SetValueAsync(html);
            }
            finally
            {
                // Reset in finally so a failing SetValueAsync does not leave the flag stuck, which
                // would block all later outside updates.
                _isUpdatingFromJs = false;
            }
        }

        /// <summary>
        /// Runs one command in the module against the editor and stores the HTML it returns. Value
        /// is null for plain commands and carries the argument for ones like formatBlock.
        /// </summary>
        private async Task ExecCommand(string command, string? value = null)
        {
            if (_jsModule == null || IsDisabled)
                return;

            var html = await _jsModule.InvokeAsync<string>("execFormatCommand", _editorElement, command, value);
            await UpdateFieldValueAsync(html);
        }

        private Task OnHeadingChanged(ChangeEventArgs e)
        {
            if (IsDisabled)
                return Task.CompletedTask;
            var tag = e.Value?.ToString();
            // Selecting "h2" sends formatBlock with "h2". Selecting the normal option, whose value
            // is empty, sends formatBlock with "div".
            return ExecCommand("formatBlock", string.IsNullOrEmpty(tag) ? "div" : tag);
        }

        private void OnToolbarKeyDown(KeyboardEventArgs e)
        {
            if (e.Key == "Escape")
            {
                _showForeColorPalette = false;
                _showBackColorPalette = false;
            }
        }

        /// <summary>
        /// Opening one palette always closes the other. Clicking the text-color button while its
        /// palette is open closes it, and clicking it again reopens it.
        /// </summary>
        private void ToggleForeColorPalette()
        {
            _showBackColorPalette = false;
            _showForeColorPalette = !_showForeColorPalette;
        }

        private void ToggleBackColorPalette()
        {
            _showForeColorPalette = false;
            _showBackColorPalette = !_showBackColorPalette;
        }

        /// <summary>
        /// Records the color first, so the icon and selected swatch update, and closes the palette.
        /// It then runs the command through the module's restore variant.
        /// </summary>
        private async Task ApplyForeColor(string color)
        {
            _foreColor = color;
            _showForeColorPalette = false;
            await ExecCommandWithRestore("foreColor", color);
        }

        private async Task ApplyBackColor(string color)
        {
            _backColor = color;
            _showBackColorPalette = false;
            await ExecCommandWithRestore("hiliteColor", color);
        }

        /// <summary>
        /// Same guards and field update as ExecCommand, but calls the module's
        /// execFormatCommandWithRestore entry point instead.
        /// </summary>
        private async Task ExecCommandWithRestore(string command, string? value = null)
        {
            if (_jsModule == null || IsDisabled)
                return;

            var html = await _jsModule.InvokeAsync<string>("execFormatCommandWithRestore", _editorElement, command, value);
            await UpdateFieldValueAsync(html);
        }

        private async Task ClearFormatting()
        {
            if (_jsModule == null || IsDisabled)
                return;

            var html = await _jsModule.InvokeAsync<string>("clearAllFormatting", _editorElement);
            await UpdateFieldValueAsync(html);
        }

        /// <summary>
        /// Asks the module where to place the popup, clears any earlier URL, and shows the popup.
        /// It re-renders right away so the input exists before focus is attempted.
        /// </summary>
        private async Task InsertLink()
        {
            if (_jsModule == null || IsDisabled)
                return;

            var pos = await _jsModule.InvokeAsync<LinkPopupPosition>("getLinkPopupPosition", _editorElement);
            _linkPopupTop = pos.Top;
            _linkPopupLeft = pos.Left;
            _linkUrl = string.Empty;
            _showLinkPopup = true;
            StateHasChanged();

            // Defer focus until after render so the element is available.
            await Task.Yield();
            // A focus failure, for example if the input is not rendered yet, is swallowed. The
            // popup stays open without focus.
            try { await _linkInput.FocusAsync(); } catch { }
        }

        /// <summary>
        /// Hides the popup first, so it closes even when nothing is applied.
        /// </summary>
        private async Task ConfirmLink()
        {
            _showLinkPopup = false;
            // Empty or whitespace-only URLs are dropped without a JS call. Other text is sent to
            // applyLink exactly as typed.
            if (_jsModule == null || string.IsNullOrWhiteSpace(_linkUrl))
                return;

            var html = await _jsModule.InvokeAsync<string>("applyLink", _editorElement, _linkUrl);
            await UpdateFieldValueAsync(html);
        }

        /// <summary>
        /// Closes the popup and, if the module is loaded, has it undo whatever highlight it keeps
        /// on the text chosen for linking.
        /// </summary>
        private async Task CancelLink()
        {
            _showLinkPopup = false;

            if (_jsModule != null)
                await _jsModule.InvokeVoidAsync("cancelLinkHighlight", _editorElement);
        }

        /// <summary>
        /// Enter confirms and Escape cancels, each running the same method as its button. Other
        /// keys return a completed task and leave the URL to the oninput binder.
        /// </summary>
        private Task OnLinkKeyDown(KeyboardEventArgs e)
        {
            if (e.Key == "Enter")
                return ConfirmLink();
            if (e.Key == "Escape")
                return CancelLink();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Used only by the view-only render. It makes every anchor without a target open in a new
        /// tab.
        /// </summary>
        private static string EnsureLinkTargetBlank(string html)
        {
            if (string.IsNullOrEmpty(html))
                return html;
            // The lookahead scans to the end of the tag, so anchors that already have a target are
            // left alone. For example, <a href="x"> becomes <a target="_blank" rel="noopener
            // noreferrer"  href="x">, and \b keeps tags such as <abbr> from matching.
            return Regex.Replace(html, @"<a\b(?![^>]*\btarget\s*=)", "<a target=\"_blank\" rel=\"noopener noreferrer\" ");
        }

        /// <summary>
        /// Filled from the object the module's getLinkPopupPosition returns. Both values are used
        /// as pixel offsets in the popup style.
        /// </summary>
        private record LinkPopupPosition(double Top, double Left);

        /// <summary>
        /// Each cleanup step has its own try, so a failed "dispose" call in the module still lets
        /// the module reference be released. The .NET reference and the base class are cleaned up
        /// after both.
        /// </summary>
        public override async ValueTask DisposeAsync()
        {
            if (_jsModule != null)
            {
                try { await _jsModule.InvokeVoidAsync("dispose", _editorElement); } catch { }
                try { await _jsModule.DisposeAsync(); } catch { }
            }
            _dotNetRef?.Dispose();
            await base.DisposeAsync();
        }

        /// <summary>
        /// Supplied by the framework before the first render. The null-forgiving initializer only
        /// satisfies nullable analysis.
        /// </summary>
        [Inject] private IJSRuntime JSRuntime { get; set; } = null!;
    }
}
