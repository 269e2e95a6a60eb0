// Stand-in for the host framework: the attributes the designer reads off a design's properties.
namespace Codeer.LowCode.Blazor.Repository.Design;

public enum DesignerScope
{
    All,
}

public enum CandidateType
{
    ModuleNameOfFieldData,
    FormLayoutNameOfOwnerModule,
    ScriptMethods,
    Module,
}

[AttributeUsage(AttributeTargets.Property)]
public class DesignerAttribute : Attribute
{
    public string DisplayName { get; set; } = string.Empty;
    public DesignerScope Scope { get; set; }
    public CandidateType CandidateType { get; set; }
}

/// <summary>Names the property that holds the module whose fields are the candidates.</summary>
[AttributeUsage(AttributeTargets.Property)]
public class ModuleMemberAttribute : Attribute
{
    public string Member { get; set; } = string.Empty;
}

[AttributeUsage(AttributeTargets.Property)]
public class TargetFieldTypeAttribute : Attribute
{
    public Type[] Types { get; set; } = [];
}

[AttributeUsage(AttributeTargets.Property)]
public class LayoutAttribute : Attribute
{
    public string ModuleNameMember { get; set; } = string.Empty;
}
