// Stand-in for the host framework: checks the names a design refers to against the design data.
// An empty name refers to nothing and is never reported.
using Codeer.LowCode.Blazor.Design.Management;

namespace Codeer.LowCode.Blazor.DesignLogic.Check;

public class DesignCheckContext
{
    private readonly DesignData _designData;

    public DesignCheckContext(DesignData designData) => _designData = designData;

    public DesignCheckInfo? CheckModuleExistence(string fieldName, string propertyName, string moduleName)
        => Check(fieldName, propertyName, moduleName, _designData.Modules.Find(moduleName) != null, "module");

    public DesignCheckInfo? CheckFieldRelativeFieldExistence(string fieldName, string propertyName, string moduleName, string targetFieldName)
        => Check(fieldName, propertyName, targetFieldName,
            _designData.Modules.Find(moduleName)?.Fields.Any(f => f.Name == targetFieldName) == true, $"field of module '{moduleName}'");

    public DesignCheckInfo? CheckFieldRelativeModuleLayoutExistence(string fieldName, string propertyName, string moduleName, string layoutName)
        => Check(fieldName, propertyName, layoutName,
            _designData.Modules.Find(moduleName)?.DetailLayouts.ContainsKey(layoutName) == true, $"layout of module '{moduleName}'");

    public DesignCheckInfo? CheckFieldFunctionExistence(string fieldName, string propertyName, string methodName)
        => Check(fieldName, propertyName, methodName, _designData.ScriptMethods.ContainsKey(methodName), "script method");

    private static DesignCheckInfo? Check(string fieldName, string propertyName, string name, bool exists, string kind)
        => string.IsNullOrEmpty(name) || exists ? null : new DesignCheckInfo(fieldName, propertyName, $"The {kind} '{name}' does not exist.");
}
