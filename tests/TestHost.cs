using Bunit;
using Bunit.Rendering;
using Codeer.LowCode.Blazor.Components;
using Codeer.LowCode.Blazor.OperatingModel;
using Codeer.LowCode.Blazor.Repository.Data;
using Codeer.LowCode.Blazor.Repository.Design;
using Codeer.LowCode.Blazor.RequestInterfaces;
using Example;
using Microsoft.Extensions.DependencyInjection;

namespace Extras.Tests;

/// <summary>Joins a field of the example's design to its component and the host dialog, as the example page does.</summary>
public class TestHost : BunitContext
{
    public ScriptLog Log { get; } = new();

    public Services HostServices { get; }

    public ModuleData PageRecord { get; }

    public TestHost(bool isDesignMode = false)
    {
        HostServices = new Services(ExampleDesign.Create(Log), isDesignMode);
        PageRecord = HostServices.ModuleDataService.Create(ExampleDesign.PageModule);
        Services.AddSingleton(HostServices);
        JSInterop.Mode = JSRuntimeMode.Loose;
        // Titles and headers are checked in the invariant culture's English names.
        System.Globalization.CultureInfo.CurrentUICulture = System.Globalization.CultureInfo.InvariantCulture;
    }

    /// <summary>The page's field of that type with that name, or the first of that type.</summary>
    public T Design<T>(string? name = null) where T : FieldDesignBase
        => HostServices.AppInfoService.GetDesignData().Modules.Find(ExampleDesign.PageModule)!.Fields.OfType<T>().First(f => name == null || f.Name == name);

    /// <summary>Adds a record to a module, with values by field name.</summary>
    public ModuleData AddRecord(string module, params (string Field, object? Value)[] values)
    {
        var record = HostServices.ModuleDataService.Create(module);
        foreach (var (field, value) in values) record.SetValue(field, value);
        HostServices.ModuleDataService.SubmitAsync(record).Wait();
        return record;
    }

    public List<ModuleData> Records(string module)
        => HostServices.ModuleDataService.SearchAsync(new() { ModuleName = module }).Result;

    /// <summary>Creates the field from its design and renders its component beside the host dialog.</summary>
    public (TField Field, IRenderedComponent<ContainerFragment> Cut) RenderField<TField>(FieldDesignBase design, bool viewOnly = false, bool disabled = false)
        where TField : FieldBase
    {
        var field = (TField)FieldHost.CreateFieldAsync(design, HostServices, PageRecord, viewOnly, disabled).Result;
        var cut = Render(builder =>
        {
            builder.OpenComponent(0, FieldHost.GetComponentType(design));
            builder.AddAttribute(1, "Field", field);
            builder.CloseComponent();
            builder.OpenComponent<DetailDialog>(2);
            builder.CloseComponent();
        });
        return (field, cut);
    }
}

public static class DialogExtensions
{
    /// <summary>Types into the host dialog's inputs by field name, then presses OK or Cancel.</summary>
    public static void AnswerDialog(this IRenderedComponent<ContainerFragment> cut, bool ok, params (string Field, string Value)[] inputs)
    {
        foreach (var (field, value) in inputs) cut.Find($".detail-dialog input[name='{field}']").Change(value);
        cut.Find(ok ? ".detail-dialog-ok" : ".detail-dialog-cancel").Click();
    }
}
