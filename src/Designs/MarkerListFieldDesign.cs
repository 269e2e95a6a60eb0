/*
 * Describes a field that places the records of one module as markers on a picture stored in the
 * design, and ties that description to MarkerListFieldComponent and MarkerListField. Every field
 * and layout name it holds refers to the module in SearchCondition.ModuleName. CheckDesign reports
 * the names that the design data lacks, and ChangeName rewrites them when a field, layout or
 * module is renamed. The picture itself is neither checked nor renamed.
 */
using Codeer.LowCode.Blazor.OperatingModel;
using Codeer.LowCode.Blazor.Repository.Design;
using Codeer.LowCode.Blazor.Repository.Match;
using Codeer.LowCode.Blazor.DesignLogic;
using Codeer.LowCode.Blazor.DesignLogic.Check;
using Codeer.LowCode.Blazor.DesignLogic.Refactor;
using Codeer.LowCode.Blazor.Extras.Fields;
using Codeer.LowCode.Blazor.Extras.Components;

namespace Codeer.LowCode.Blazor.Extras.Designs;

public class MarkerListFieldDesign : FieldDesignBase
{
    /// <summary>The picture as the designer stores it: its base64, empty when none.</summary>
    [Designer(DisplayName = "$Base64Image")]
    public string Base64Image { get; set; } = string.Empty;

    /// <summary>The picture's file extension as the designer stores it, e.g. "png".</summary>
    [Designer]
    public string ImageExtension { get; set; } = string.Empty;

    /// <summary>
    /// Chooses which records become markers; its module is the one that XField, YField, LabelField
    /// and DetailLayoutName are looked up in.
    /// </summary>
    [Designer(Scope = DesignerScope.All, DisplayName = "$SearchCondition")]
    public SearchCondition SearchCondition { get; set; } = new SearchCondition();

    /// <summary>
    /// The marker's pixel position on the picture; candidates come from the SearchCondition module.
    /// </summary>
    [Designer(CandidateType = CandidateType.ModuleNameOfFieldData)]
    [ModuleMember(Member = "SearchCondition.ModuleName")]
    [TargetFieldType(Types = new[] { typeof(NumberFieldDesign) })]
    public string XField { get; set; } = "";

    /// <summary>
    /// The marker's vertical position, taken from a number field of the same module as XField.
    /// </summary>
    [Designer(CandidateType = CandidateType.ModuleNameOfFieldData)]
    [ModuleMember(Member = "SearchCondition.ModuleName")]
    [TargetFieldType(Types = new[] { typeof(NumberFieldDesign) })]
    public string YField { get; set; } = "";

    /// <summary>
    /// Names a text field of the SearchCondition module; only text fields are offered as
    /// candidates.
    /// </summary>
    [Designer(CandidateType = CandidateType.ModuleNameOfFieldData)]
    [ModuleMember(Member = "SearchCondition.ModuleName")]
    [TargetFieldType(Types = new[] { typeof(TextFieldDesign) })]
    public string LabelField { get; set; } = "";

    /// <summary>
    /// The form layout of the SearchCondition module that the detail dialog opens with.
    /// </summary>
    [Designer(CandidateType = CandidateType.FormLayoutNameOfOwnerModule, DisplayName = "$DetailLayoutName")]
    [Layout(ModuleNameMember = "SearchCondition.ModuleName")]
    public string DetailLayoutName { get; set; } = string.Empty;

    /// <summary>
    /// Runs with the double-clicked x and y instead of adding a record, even when the field is not
    /// editable.
    /// </summary>
    [Designer(CandidateType = CandidateType.ScriptMethods)]
    public string OnDoubleClickPoint { get; set; } = string.Empty;

    public MarkerListFieldDesign() : base(typeof(MarkerListFieldDesign).FullName!) { }

    /// <summary>
    /// Names the Blazor component that renders this field, by its full type name.
    /// </summary>
    public override string GetWebComponentTypeFullName()
    {
        return typeof(MarkerListFieldComponent).FullName!;
    }

    public override FieldBase CreateField()
    {
        return new MarkerListField(this);
    }

    /// <summary>
    /// Field and layout names are checked against the module that SearchCondition names, and the
    /// script name against the script methods. SearchCondition checks itself last, and the findings
    /// keep this order.
    /// </summary>
    public override List<DesignCheckInfo> CheckDesign(DesignCheckContext context)
    {
        var result = new List<DesignCheckInfo>();
        context.CheckFieldRelativeFieldExistence(Name, nameof(XField), SearchCondition.ModuleName, XField).AddTo(result);
        context.CheckFieldRelativeFieldExistence(Name, nameof(YField), SearchCondition.ModuleName, YField).AddTo(result);
        context.CheckFieldRelativeFieldExistence(Name, nameof(LabelField), SearchCondition.ModuleName, LabelField).AddTo(result);
        context.CheckFieldRelativeModuleLayoutExistence(Name, nameof(DetailLayoutName), SearchCondition.ModuleName, DetailLayoutName).AddTo(result);
        context.CheckFieldFunctionExistence(Name, nameof(OnDoubleClickPoint), OnDoubleClickPoint).AddTo(result);
        result.AddRange(SearchCondition.CheckDesign(context, Name, nameof(SearchCondition)));
        return result;
    }

    /// <summary>
    /// The base class handles the field's own name first. Each AddField or AddLayout pairs a
    /// current name with a setter, so a rename in the SearchCondition module writes the new name
    /// back here. AddMatchCondition lets the condition follow renames too.
    /// </summary>
    public override RenameResult ChangeName(RenameContext context)
    {
        return context.Builder(base.ChangeName(context))
            .AddField(SearchCondition.ModuleName, XField, value => XField = value)
            .AddField(SearchCondition.ModuleName, YField, value => YField = value)
            .AddField(SearchCondition.ModuleName, LabelField, value => LabelField = value)
            .AddLayout(SearchCondition.ModuleName, ModuleLayoutType.Form, DetailLayoutName, value => DetailLayoutName = value)
            .AddMatchCondition(SearchCondition)
            .Build();
    }
}
