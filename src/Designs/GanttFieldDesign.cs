using Codeer.LowCode.Blazor.OperatingModel;
using Codeer.LowCode.Blazor.Repository.Design;
using Codeer.LowCode.Blazor.Repository.Match;
using Codeer.LowCode.Blazor.DesignLogic;
using Codeer.LowCode.Blazor.DesignLogic.Check;
using Codeer.LowCode.Blazor.DesignLogic.Refactor;
using Codeer.LowCode.Blazor.Extras.Fields;
using Codeer.LowCode.Blazor.Extras.Components;

namespace Codeer.LowCode.Blazor.Extras.Designs;

public class GanttFieldDesign : FieldDesignBase
{
    [Designer(Scope = DesignerScope.All, DisplayName = "$SearchCondition")]
    public SearchCondition SearchCondition { get; set; } = new SearchCondition();

    /// <summary>
    /// The task fields are candidates from the SearchCondition module.
    /// </summary>
    [Designer(CandidateType = CandidateType.ModuleNameOfFieldData, DisplayName = "$GanttFieldTextField")]
    [ModuleMember(Member = "SearchCondition.ModuleName")]
    [TargetFieldType(Types = new[] { typeof(TextFieldDesign) })]
    public string TextField { get; set; } = "";

    /// <summary>
    /// When both the start and the end field are date fields, the chart shows date-only tasks.
    /// </summary>
    [Designer(CandidateType = CandidateType.ModuleNameOfFieldData, DisplayName = "$GanttFieldStartField")]
    [ModuleMember(Member = "SearchCondition.ModuleName")]
    [TargetFieldType(Types = new[] { typeof(DateTimeFieldDesign), typeof(DateFieldDesign) })]
    public string StartField { get; set; } = "";

    [Designer(CandidateType = CandidateType.ModuleNameOfFieldData, DisplayName = "$GanttFieldEndField")]
    [ModuleMember(Member = "SearchCondition.ModuleName")]
    [TargetFieldType(Types = new[] { typeof(DateTimeFieldDesign), typeof(DateFieldDesign) })]
    public string EndField { get; set; } = "";

    /// <summary>
    /// A number from 0 to 100, the percentage of the task that is done.
    /// </summary>
    [Designer(CandidateType = CandidateType.ModuleNameOfFieldData, DisplayName = "$GanttFieldProgressField")]
    [ModuleMember(Member = "SearchCondition.ModuleName")]
    [TargetFieldType(Types = new[] { typeof(NumberFieldDesign) })]
    public string ProgressField { get; set; } = "";

    /// <summary>
    /// The task's id, which the dependency records name as their source and destination.
    /// </summary>
    [Designer(CandidateType = CandidateType.ModuleNameOfFieldData, DisplayName = "$GanttFieldIdField")]
    [ModuleMember(Member = "SearchCondition.ModuleName")]
    [TargetFieldType(Types = new[] { typeof(TextFieldDesign) })]
    public string IdField { get; set; } = "";

    [Designer(CandidateType = CandidateType.FormLayoutNameOfOwnerModule, DisplayName = "$DetailLayoutName")]
    [Layout(ModuleNameMember = "SearchCondition.ModuleName")]
    public string DetailLayoutName { get; set; } = string.Empty;

    /// <summary>
    /// Each record of this module is one dependency, from the task whose id is in the source field
    /// to the task whose id is in the destination field.
    /// </summary>
    [Designer(CandidateType = CandidateType.Module, DisplayName = "$GanttFieldDependenciesModule")]
    public string DependenciesModule { get; set; } = "";

    [Designer(CandidateType = CandidateType.ModuleNameOfFieldData, DisplayName = "$GanttFieldDependencySourceIdField")]
    [ModuleMember(Member = "DependenciesModule")]
    [TargetFieldType(Types = new[] { typeof(TextFieldDesign) })]
    public string DependencySourceIdField { get; set; } = "";

    [Designer(CandidateType = CandidateType.ModuleNameOfFieldData, DisplayName = "$GanttFieldDependencyDestinationIdField")]
    [ModuleMember(Member = "DependenciesModule")]
    [TargetFieldType(Types = new[] { typeof(TextFieldDesign) })]
    public string DependencyDestinationIdField { get; set; } = "";

    /// <summary>
    /// The day, week and month views all start enabled; the field opens in the widest enabled one.
    /// </summary>
    [Designer(DisplayName = "$GanttFieldEnableDayView")]
    public bool EnableDayView { get; set; } = true;

    [Designer(DisplayName = "$GanttFieldEnableWeekView")]
    public bool EnableWeekView { get; set; } = true;

    [Designer(DisplayName = "$GanttFieldEnableMonthView")]
    public bool EnableMonthView { get; set; } = true;

    [Designer(DisplayName = "$GanttFieldFitToWidth")]
    public bool FitToWidth { get; set; }

    [Designer(DisplayName = "$GanttFieldShowDetailHeader")]
    public bool ShowDetailHeader { get; set; } = true;

    /// <summary>
    /// When set, the chart shows CustomRangeStart up to CustomRangeEnd (exclusive) instead of the
    /// day, week and month views, and fits it to the width.
    /// </summary>
    [Designer(DisplayName = "$GanttFieldCustomRange")]
    public bool CustomRange { get; set; }

    [Designer(DisplayName = "$GanttFieldCustomRangeStart")]
    public DateTime CustomRangeStart { get; set; }

    [Designer(DisplayName = "$GanttFieldCustomRangeEnd")]
    public DateTime CustomRangeEnd { get; set; }

    [Designer(DisplayName = "$GanttFieldCustomRangeEditable")]
    public bool CustomRangeEditable { get; set; }

    [Designer(DisplayName = "$GanttFieldShowToolbar")]
    public bool ShowToolbar { get; set; } = true;

    public GanttFieldDesign() : base(typeof(GanttFieldDesign).FullName!) { }

    public override string GetWebComponentTypeFullName()
    {
        return typeof(GanttFieldComponent).FullName!;
    }

    public override FieldBase CreateField()
    {
        return new GanttField(this);
    }

    public override List<DesignCheckInfo> CheckDesign(DesignCheckContext context)
    {
        var result = new List<DesignCheckInfo>();

        context.CheckFieldRelativeFieldExistence(Name, $"{nameof(TextField)}", SearchCondition.ModuleName, TextField).AddTo(result);
        context.CheckFieldRelativeFieldExistence(Name, $"{nameof(StartField)}", SearchCondition.ModuleName, StartField).AddTo(result);
        context.CheckFieldRelativeFieldExistence(Name, $"{nameof(EndField)}", SearchCondition.ModuleName, EndField).AddTo(result);
        context.CheckFieldRelativeFieldExistence(Name, $"{nameof(ProgressField)}", SearchCondition.ModuleName, ProgressField).AddTo(result);
        context.CheckFieldRelativeFieldExistence(Name, $"{nameof(IdField)}", SearchCondition.ModuleName, IdField).AddTo(result);
        context.CheckFieldRelativeModuleLayoutExistence(Name, $"{nameof(DetailLayoutName)}", SearchCondition.ModuleName, DetailLayoutName).AddTo(result);
        context.CheckModuleExistence(Name, $"{nameof(DependenciesModule)}", DependenciesModule).AddTo(result);
        context.CheckFieldRelativeFieldExistence(Name, $"{nameof(DependencySourceIdField)}", DependenciesModule, DependencySourceIdField).AddTo(result);
        context.CheckFieldRelativeFieldExistence(Name, $"{nameof(DependencyDestinationIdField)}", DependenciesModule, DependencyDestinationIdField).AddTo(result);

        result.AddRange(SearchCondition.CheckDesign(context, Name, $"{nameof(SearchCondition)}"));

        return result;
    }

    public override RenameResult ChangeName(RenameContext context)
    {
        // The task fields and the layout belong to SearchCondition.ModuleName, the source and
        // destination fields to DependenciesModule.
        return context.Builder(base.ChangeName(context))
            .AddField(SearchCondition.ModuleName, TextField, value => TextField = value)
            .AddField(SearchCondition.ModuleName, StartField, value => StartField = value)
            .AddField(SearchCondition.ModuleName, EndField, value => EndField = value)
            .AddField(SearchCondition.ModuleName, ProgressField, value => ProgressField = value)
            .AddField(SearchCondition.ModuleName, IdField, value => IdField = value)
            .AddLayout(SearchCondition.ModuleName, ModuleLayoutType.Form, DetailLayoutName, value => DetailLayoutName = value)
            .AddField(DependenciesModule, DependencySourceIdField, value => DependencySourceIdField = value)
            .AddField(DependenciesModule, DependencyDestinationIdField, value => DependencyDestinationIdField = value)
            .AddModule(DependenciesModule, value => DependenciesModule = value)
            .AddMatchCondition(SearchCondition)
            .Build();
    }
}
