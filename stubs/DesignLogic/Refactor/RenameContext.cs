// Stand-in for the host framework: one rename of a module, field or layout, applied by each design
// to the references it registers with the builder.
using Codeer.LowCode.Blazor.Repository.Design;
using Codeer.LowCode.Blazor.Repository.Match;

namespace Codeer.LowCode.Blazor.DesignLogic.Refactor;

public enum RenameTarget
{
    Module,
    Field,
    Layout,
}

/// <summary>For a field or layout, ModuleName is the module that owns it; for a module, it is unused.</summary>
public record RenameContext(RenameTarget Target, string ModuleName, string OldName, string NewName)
{
    public RenameBuilder Builder(RenameResult baseResult) => new(this);
}

public record RenameResult;

public class RenameBuilder
{
    private readonly RenameContext _context;

    public RenameBuilder(RenameContext context) => _context = context;

    public RenameBuilder AddModule(string moduleName, Action<string> setter)
        => Apply(RenameTarget.Module, _context.ModuleName, moduleName, setter);

    public RenameBuilder AddField(string moduleName, string fieldName, Action<string> setter)
        => Apply(RenameTarget.Field, moduleName, fieldName, setter);

    public RenameBuilder AddLayout(string moduleName, ModuleLayoutType layoutType, string layoutName, Action<string> setter)
        => Apply(RenameTarget.Layout, moduleName, layoutName, setter);

    public RenameBuilder AddMatchCondition(ModuleMatchCondition condition)
        => AddModule(condition.ModuleName, value => condition.ModuleName = value);

    public RenameResult Build() => new();

    private RenameBuilder Apply(RenameTarget target, string moduleName, string name, Action<string> setter)
    {
        if (_context.Target == target && _context.ModuleName == moduleName && _context.OldName == name && name != string.Empty)
        {
            setter(_context.NewName);
        }
        return this;
    }
}
