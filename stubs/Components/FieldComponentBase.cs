// Stand-in for the host framework: the base of every field component.
using Codeer.LowCode.Blazor.OperatingModel;
using Microsoft.AspNetCore.Components;

namespace Codeer.LowCode.Blazor.Components;

public abstract class FieldComponentBase<T> : ComponentBase, IAsyncDisposable where T : FieldBase
{
    [Parameter] public T Field { get; set; } = null!;

    protected ElementReference Element { get; set; }

    protected string WebElementId { get; } = "field-" + Guid.NewGuid().ToString("N");

    public virtual ValueTask DisposeAsync() => ValueTask.CompletedTask;
}
