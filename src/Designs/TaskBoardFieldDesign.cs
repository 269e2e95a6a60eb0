/*
 * Describes a task board that shows the records of the SearchCondition module as cards, in one
 * column per status, and links it to TaskBoardFieldComponent and TaskBoardField. StatusField,
 * SortIndexField and DetailLayoutName all name parts of that module. CheckDesign validates them
 * there, and ChangeName updates them when that module, or one of its fields or layouts, is
 * renamed.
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

public class TaskBoardFieldDesign : FieldDesignBase
{
    /// <summary>
    /// Chooses which records appear as cards; changing its module makes every name below refer to
    /// that other module.
    /// </summary>
    [Designer(Scope = DesignerScope.All, DisplayName = "$SearchCondition")]
    public SearchCondition SearchCondition { get; set; } = new SearchCondition();

    [Designer(CandidateType = CandidateType.FormLayoutNameOfOwnerModule, DisplayName = "$DetailLayoutName")]
    [Layout(ModuleNameMember = "SearchCondition.ModuleName")]
    public string DetailLayoutName { get; set; } = string.Empty;

    /// <summary>
    /// One column per status, in this order.
    /// </summary>
    [Designer(DisplayName = "$TaskBoardFieldStatuses")]
    public List<TaskBoardStatus> Statuses { get; set; } = new();

    /// <summary>
    /// The field of the SearchCondition module that holds a record's status value.
    /// </summary>
    [Designer(CandidateType = CandidateType.ModuleNameOfFieldData, DisplayName = "$TaskBoardFieldStatusField")]
    [ModuleMember(Member = "SearchCondition.ModuleName")]
    [TargetFieldType(Types = new[] { typeof(TextFieldDesign) })]
    public string StatusField { get; set; } = "";

    /// <summary>
    /// The field of the SearchCondition module that orders the cards within a column.
    /// </summary>
    [Designer(CandidateType = CandidateType.ModuleNameOfFieldData, DisplayName = "$TaskBoardFieldSortIndexField")]
    [ModuleMember(Member = "SearchCondition.ModuleName")]
    [TargetFieldType(Types = new[] { typeof(NumberFieldDesign) })]
    public string SortIndexField { get; set; } = "";

    public TaskBoardFieldDesign() : base(typeof(TaskBoardFieldDesign).FullName!) { }

    /// <summary>
    /// Names the component that renders the board, by its full type name.
    /// </summary>
    public override string GetWebComponentTypeFullName()
    {
        return typeof(TaskBoardFieldComponent).FullName!;
    }

    public override FieldBase CreateField()
    {
        return new TaskBoardField(this);
    }

    /// <summary>
    /// Findings come in a fixed order: StatusField, SortIndexField, DetailLayoutName, then whatever
    /// SearchCondition reports. The Statuses list is not checked here.
    /// </summary>
    public override List<DesignCheckInfo> CheckDesign(DesignCheckContext context)
    {
        var result = new List<DesignCheckInfo>();

        // The field and layout names are looked up in SearchCondition.ModuleName.
        context.CheckFieldRelativeFieldExistence(Name, $"{nameof(StatusField)}", SearchCondition.ModuleName, StatusField).AddTo(result);
        context.CheckFieldRelativeFieldExistence(Name, $"{nameof(SortIndexField)}", SearchCondition.ModuleName, SortIndexField).AddTo(result);
        context.CheckFieldRelativeModuleLayoutExistence(Name, $"{nameof(DetailLayoutName)}", SearchCondition.ModuleName, DetailLayoutName).AddTo(result);

        // SearchCondition reports its own findings under this field's name and the property name
        // SearchCondition.
        result.AddRange(SearchCondition.CheckDesign(context, Name, $"{nameof(SearchCondition)}"));

        return result;
    }

    /// <summary>
    /// Starts from the base class's rename result, then registers each module-relative name with a
    /// setter so that a matching rename overwrites it. AddMatchCondition makes SearchCondition
    /// follow renames as well.
    /// </summary>
    public override RenameResult ChangeName(RenameContext context)
    {
        return context.Builder(base.ChangeName(context))
            .AddField(SearchCondition.ModuleName, StatusField, value => StatusField = value)
            .AddField(SearchCondition.ModuleName, SortIndexField, value => SortIndexField = value)
            .AddLayout(SearchCondition.ModuleName, ModuleLayoutType.Form, DetailLayoutName, value => DetailLayoutName = value)
            .AddMatchCondition(SearchCondition)
            .Build();
    }
}
