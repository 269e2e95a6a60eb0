/*
 * Drives the rich text field through bUnit with the field's JavaScript module mocked. It checks
 * both what the component asks the editor script to do and what HTML ends up in the page record's
 * Notes value. Render sets up the module mock before rendering so the initialization call is
 * recorded; tests then add per-call results with Setup and count invocations by function name.
 * View-only shows sanitized static HTML instead of an editor, while disabled keeps the editor
 * markup but blocks every command.
 */
using System.Reflection;
using Bunit;
using Bunit.Rendering;
using Codeer.LowCode.Blazor.Extras.Components;
using Codeer.LowCode.Blazor.Extras.Designs;
using Codeer.LowCode.Blazor.Extras.Fields;
using Microsoft.AspNetCore.Components.Web;
using Xunit;

namespace Extras.Tests;

public class RichTextTests
{
    /// <summary>
    /// The mock only answers calls made through a module imported from this path.
    /// </summary>
    private const string Script = "./_content/Codeer.LowCode.Blazor.Extras/richtext-interop.js";

    private static (RichTextField Field, IRenderedComponent<ContainerFragment> Cut, BunitJSModuleInterop Js) Render(TestHost host, bool viewOnly = false, bool disabled = false)
    {
        // The module mock must exist before RenderField, because the editor is initialized during
        // the first render.
        var js = host.JSInterop.SetupModule(Script);
        var (field, cut) = host.RenderField<RichTextField>(host.Design<RichTextFieldDesign>(), viewOnly, disabled);
        return (field, cut, js);
    }

    /// <summary>The HTML the page's record holds for the example's rich text field.</summary>
    private static string? Stored(TestHost host) => (host.PageRecord.GetValue("Notes") as RichTextFieldData)?.Value;

    private static int Calls(BunitJSModuleInterop js, string name) => js.Invocations[name].Count;

    [Fact]
    public void R1_TypingAndToolbarCommandsSetTheHtmlInTheRecord()
    {
        using var host = new TestHost();
        var (_, cut, js) = Render(host);
        // Only a bold command gets a result, and the returned HTML is what the field stores after
        // the button is pressed.
        js.Setup<string>("execFormatCommand", i => "bold".Equals(i.Arguments[1])).SetResult("<b>typed</b>");
        // The editor is initialized exactly once, on the first render.
        Assert.Equal(1, Calls(js, "initEditor"));

        // OnContentChanged runs on the renderer's dispatcher and writes the given text as the
        // stored value.
        cut.InvokeAsync(() => cut.FindComponent<RichTextFieldComponent>().Instance.OnContentChanged("typed"));
        Assert.Equal("typed", Stored(host));
        // After the toolbar command, the stored value is the HTML that execFormatCommand returned,
        // replacing the typed text.
        cut.Find(".richtext-toolbar-btn-bold").Click();
        Assert.Equal("<b>typed</b>", Stored(host));
    }

    [Fact]
    public void R2_ViewOnlyShowsTheHtmlWithLinksInANewTab_DisabledIsNotEditable()
    {
        using var host = new TestHost();
        var (field, cut, js) = Render(host, viewOnly: true);
        // The value carries an inline handler and a link without a target, so that both rules of
        // the view are tested.
        cut.InvokeAsync(() => field.SetValueAsync("<p onclick=\"f()\">See <a href=\"https://a.example/\">this</a></p>"));
        // The component is rendered again so that a value set outside its event cycle is shown.
        cut.FindComponent<RichTextFieldComponent>().Render();
        Assert.Equal("See this", cut.Find(".richtext-view").TextContent);
        Assert.Equal("_blank", cut.Find(".richtext-view a").GetAttribute("target"));
        // The inline handler is removed from the shown HTML, while the text and the link stay.
        Assert.False(cut.Find(".richtext-view p").HasAttribute("onclick"));
        // View-only shows no editable content area and never initializes the script editor.
        Assert.Empty(cut.FindAll(".richtext-content"));
        Assert.Equal(0, Calls(js, "initEditor"));

        using var disabledHost = new TestHost();
        var (_, disabledCut, _) = Render(disabledHost, disabled: true);
        // Disabled keeps the content area but drops contenteditable.
        Assert.False(disabledCut.Find(".richtext-content").HasAttribute("contenteditable"));
    }

    [Fact]
    public void R3_DataSetFromOutsideIsShownInTheEditor()
    {
        using var host = new TestHost();
        var (field, cut, js) = Render(host);
        cut.InvokeAsync(() => field.SetDataAsync(new RichTextFieldData { Value = "<p onclick=\"f()\">loaded</p>" }));
        // Data set from outside is sanitized the same way before it reaches the editor;
        // setContent's second argument holds the HTML.
        Assert.Equal("<p>loaded</p>", js.Invocations["setContent"].Single().Arguments[1]);
    }

    [Fact]
    public void R4_DesignCreatesTheFieldAndTheDataThatHoldsItsHtmlInTheRecord()
    {
        using var host = new TestHost();
        var (field, _, _) = Render(host);
        // The field's data object is the same instance stored under Notes, so edits through the
        // field show in the record.
        Assert.Same(field.Data, Assert.IsType<RichTextFieldData>(host.PageRecord.GetValue("Notes")));
    }

    [Fact]
    public void LinkWithItsOwnTargetKeepsIt()
    {
        using var host = new TestHost();
        var (field, cut, _) = Render(host, viewOnly: true);
        cut.InvokeAsync(() => field.SetValueAsync("<a target=\"_self\" href=\"u\">x</a>"));
        cut.FindComponent<RichTextFieldComponent>().Render();
        // A link that already has a target is left exactly as written.
        Assert.Equal("<a target=\"_self\" href=\"u\">x</a>", cut.Find(".richtext-view").InnerHtml);
    }

    [Fact]
    public void CommandsAreIgnoredWhenDisabled()
    {
        using var host = new TestHost();
        var (_, cut, js) = Render(host, disabled: true);
        // Every toolbar control is tried: bold, clear, link, the heading select, the colour button
        // and a swatch.
        cut.Find(".richtext-toolbar-btn-bold").Click();
        cut.Find(".richtext-toolbar-btn-clear").Click();
        cut.Find(".richtext-toolbar-btn-link").Click();
        cut.Find(".richtext-toolbar-select").Change("h1");
        cut.Find(".richtext-toolbar-btn-forecolor").Click();
        cut.Find(".richtext-color-swatch").Click();

        // None of the script calls behind those controls is made, no link popup opens and nothing
        // is stored.
        foreach (var name in new[] { "execFormatCommand", "execFormatCommandWithRestore", "clearAllFormatting", "getLinkPopupPosition" })
            Assert.Equal(0, Calls(js, name));
        Assert.Empty(cut.FindAll(".richtext-link-popup"));
        Assert.Null(Stored(host));
    }

    [Theory]
    [InlineData("Enter", "https://a.example/", "applyLink", "<a href=\"https://a.example/\">x</a>")]
    [InlineData("Escape", "https://a.example/", "cancelLinkHighlight", null)]
    [InlineData("Enter", " ", null, null)]
    public async Task LinkPopupKeys_EmptyUrlAppliesNothing(string key, string url, string? call, string? stored)
    {
        using var host = new TestHost();
        var (_, cut, js) = Render(host);
        // The popup's position comes from the script, and 12 and 34 become its top and left in
        // pixels.
        SetupPopupPosition(js, 12, 34);
        js.Setup<string>("applyLink", _ => true).SetResult("<a href=\"https://a.example/\">x</a>");

        // The click is awaited so the asynchronous handler has finished before the popup is read.
        await cut.Find(".richtext-toolbar-btn-link").ClickAsync(new MouseEventArgs()); // through the focus of the input
        Assert.Equal("top: 12px; left: 34px;", cut.Find(".richtext-link-popup").GetAttribute("style"));
        cut.Find(".richtext-link-input").Input(url);
        // Enter with a URL applies the link and stores the returned HTML, Escape cancels the
        // highlight, and Enter with only whitespace makes no call.
        cut.Find(".richtext-link-input").KeyDown(new KeyboardEventArgs { Key = key });

        // Every key case closes the popup.
        Assert.Empty(cut.FindAll(".richtext-link-popup"));
        foreach (var name in new[] { "applyLink", "cancelLinkHighlight" })
            Assert.Equal(name == call ? 1 : 0, Calls(js, name));
        Assert.Equal(stored, Stored(host));
    }

    /// <summary>getLinkPopupPosition answers the component's private position record.</summary>
    private static void SetupPopupPosition(BunitJSModuleInterop js, double top, double left)
    {
        // The nested position type is private, so it is found by name through reflection.
        var type = typeof(RichTextFieldComponent).GetNestedType("LinkPopupPosition", BindingFlags.NonPublic)!;
        // The non-generic Setup overload is picked by its parameter types and then made generic
        // over the private type.
        var setup = typeof(BunitJSInteropSetupExtensions).GetMethod("Setup", [typeof(BunitJSInterop), typeof(string), typeof(InvocationMatcher)])!;
        var handler = setup.MakeGenericMethod(type).Invoke(null, [js, "getLinkPopupPosition", (InvocationMatcher)(_ => true)])!;
        // SetResult is found on the handler's runtime type and given a new position built from top
        // and left, in that order.
        handler.GetType().GetMethod("SetResult")!.Invoke(handler, [Activator.CreateInstance(type, top, left)]);
    }
}
