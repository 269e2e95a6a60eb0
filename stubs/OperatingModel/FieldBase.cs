// Stand-in for the host framework: a field at run time, made by its design's CreateField().
using Codeer.LowCode.Blazor.Repository.Data;
using Codeer.LowCode.Blazor.Repository.Design;
using Codeer.LowCode.Blazor.RequestInterfaces;

namespace Codeer.LowCode.Blazor.OperatingModel;

public abstract class FieldBase
{
    protected FieldBase(FieldDesignBase design) => Design = design;

    public FieldDesignBase Design { get; }

    public Services Services { get; set; } = null!;

    public bool IsEnabled { get; set; } = true;

    public bool IsViewOnly { get; set; }

    public FieldDataBase? Data { get; private set; }

    /// <summary>Set by the host; a field calls it after it changed its own data.</summary>
    public Func<Task>? DataChanged { get; set; }

    /// <summary>Called by the host once the field has its services, before it is shown.</summary>
    public virtual Task InitializeAsync() => Task.CompletedTask;

    /// <summary>The host hands the field its data, at start and whenever it sets it from outside.</summary>
    public virtual Task SetDataAsync(FieldDataBase? data)
    {
        Data = data;
        return Task.CompletedTask;
    }
}

public abstract class FieldBase<TDesign> : FieldBase where TDesign : FieldDesignBase
{
    protected FieldBase(TDesign design) : base(design) { }

    public new TDesign Design => (TDesign)base.Design;
}
