// Stand-in for the host framework: the condition that selects a module's records.
using Codeer.LowCode.Blazor.DesignLogic;
using Codeer.LowCode.Blazor.DesignLogic.Check;

namespace Codeer.LowCode.Blazor.Repository.Match;

public class ModuleMatchCondition
{
    public string ModuleName { get; set; } = string.Empty;
}

/// <summary>Selects every record of ModuleName.</summary>
public class SearchCondition : ModuleMatchCondition
{
    public List<DesignCheckInfo> CheckDesign(DesignCheckContext context, string fieldName, string propertyName)
    {
        var result = new List<DesignCheckInfo>();
        context.CheckModuleExistence(fieldName, $"{propertyName}.{nameof(ModuleName)}", ModuleName).AddTo(result);
        return result;
    }
}
