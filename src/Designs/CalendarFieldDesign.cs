/*
 * Defines a calendar field in a low-code designer: its settings name a module to search and which
 * of that module's fields supply each entry's text, start, end, all-day flag and color, plus a
 * form layout, view toggles and a script method. At runtime it creates a CalendarField rendered by
 * CalendarFieldComponent. It supplies no search component or control type names, and CreateData
 * returns null. CheckDesign verifies that the referenced fields, layout and method exist, and
 * ChangeName rewrites these string references when the items they name are renamed.
 */
using Codeer.LowCode.Blazor.OperatingModel;
using Codeer.LowCode.Blazor.Repository.Design;
using Codeer.LowCode.Blazor.Repository.Match;
using Codeer.LowCode.Blazor.Repository.Data;
using Codeer.LowCode.Blazor.Design.Management;
using Codeer.LowCode.Blazor.DesignLogic;
using Codeer.LowCode.Blazor.DesignLogic.Check;
using Codeer.LowCode.Blazor.DesignLogic.Refactor;
using Codeer.LowCode.Blazor.Extras.Fields;
using Codeer.LowCode.Blazor.Extras.Components;

namespace Codeer.LowCode.Blazor.Extras.Designs;

public class CalendarFieldDesign : FieldDesignBase, IDisplayName, ISearchResultsViewFieldDesign
{
    [Designer(DisplayName = "$DisplayName")]
    public string DisplayName { get; set; } = string.Empty;

    /// <summary>
    /// SearchCondition.ModuleName is the module that each field-name and layout property below is
    /// resolved against, through the ModuleMember and Layout attributes. Changing it can leave
    /// those names pointing at nothing until CheckDesign reports them.
    /// </summary>
    [Designer(Scope = DesignerScope.All, DisplayName = "$SearchCondition")]
    public SearchCondition SearchCondition { get; set; } = new SearchCondition();

    /// <summary>
    /// Field references are stored as plain names, and TargetFieldType limits designer candidates
    /// to matching field designs; here only text fields are offered.
    /// </summary>
    [Designer(CandidateType = CandidateType.ModuleNameOfFieldData, DisplayName = "$CalendarFieldTextField")]
    [ModuleMember(Member = "SearchCondition.ModuleName")]
    [TargetFieldType(Types = new[] { typeof(TextFieldDesign) })]
    public string TextField { get; set; } = "";

    /// <summary>
    /// Start and end each accept either a date-time or a date field.
    /// </summary>
    [Designer(CandidateType = CandidateType.ModuleNameOfFieldData, DisplayName = "$CalendarFieldStartField")]
    [ModuleMember(Member = "SearchCondition.ModuleName")]
    [TargetFieldType(Types = new[] { typeof(DateTimeFieldDesign), typeof(DateFieldDesign) })]
    public string StartField { get; set; } = "";

    [Designer(CandidateType = CandidateType.ModuleNameOfFieldData, DisplayName = "$CalendarFieldEndField")]
    [ModuleMember(Member = "SearchCondition.ModuleName")]
    [TargetFieldType(Types = new[] { typeof(DateTimeFieldDesign), typeof(DateFieldDesign) })]
    public string EndField { get; set; } = "";

    [Designer(CandidateType = CandidateType.ModuleNameOfFieldData, DisplayName = "$CalendarFieldAllDayField")]
    [ModuleMember(Member = "SearchCondition.ModuleName")]
    [TargetFieldType(Types = new[] { typeof(BooleanFieldDesign) })]
    public string AllDayField { get; set; } = "";

    [Designer(CandidateType = CandidateType.ModuleNameOfFieldData, DisplayName = "$CalendarFieldColorField")]
    [ModuleMember(Member = "SearchCondition.ModuleName")]
    [TargetFieldType(Types = new[] { typeof(TextFieldDesign) })]
    public string ColorField { get; set; } = "";

    /// <summary>
    /// Candidates are form layouts, and ChangeName registers this name as a Form layout of the
    /// searched module.
    /// </summary>
    [Designer(CandidateType = CandidateType.FormLayoutNameOfOwnerModule, DisplayName = "$DetailLayoutName")]
    [Layout(ModuleNameMember = "SearchCondition.ModuleName")]
    public string DetailLayoutName { get; set; } = string.Empty;

    /// <summary>
    /// The month, week and day view toggles all default to true.
    /// </summary>
    [Designer(DisplayName = "$CalendarFieldEnableMonthView")]
    public bool EnableMonthView { get; set; } = true;

    [Designer(DisplayName = "$CalendarFieldEnableWeekView")]
    public bool EnableWeekView { get; set; } = true;

    [Designer(DisplayName = "$CalendarFieldEnableDayView")]
    public bool EnableDayView { get; set; } = true;

    [Designer(CandidateType = CandidateType.ScriptMethods, DisplayName = "$OnDataChanged")]
    public string OnDataChanged { get; set; } = string.Empty;

    /// <summary>
    /// Passes this type's full name to the base constructor.
    /// </summary>
    public CalendarFieldDesign() : base(typeof(CalendarFieldDesign).FullName!) { }

    public override string GetWebComponentTypeFullName()
    {
        return typeof(CalendarFieldComponent).FullName!;
    }

    /// <summary>
    /// Returns an empty string instead of a search web component type name, as the next method does
    /// for the search control.
    /// </summary>
    public override string GetSearchWebComponentTypeFullName()
    {
        return string.Empty;
    }

    public override string GetSearchControlTypeFullName()
    {
        return string.Empty;
    }

    public override FieldBase CreateField()
    {
        return new CalendarField(this);
    }

    /// <summary>
    /// Returns null, so this field creates no FieldDataBase of its own.
    /// </summary>
    public override FieldDataBase? CreateData()
    {
        return null;
    }

    /// <summary>
    /// Each field and layout reference is checked against SearchCondition.ModuleName, and AddTo
    /// appends any findings to one shared list. The search condition's own findings are appended
    /// last.
    /// </summary>
    public override List<DesignCheckInfo> CheckDesign(DesignCheckContext context)
    {
        var result = new List<DesignCheckInfo>();

        context.CheckFieldRelativeFieldExistence(Name, "TextField", SearchCondition.ModuleName, TextField).AddTo(result);
        context.CheckFieldRelativeFieldExistence(Name, "StartField", SearchCondition.ModuleName, StartField).AddTo(result);
        context.CheckFieldRelativeFieldExistence(Name, "EndField", SearchCondition.ModuleName, EndField).AddTo(result);
        context.CheckFieldRelativeFieldExistence(Name, "AllDayField", SearchCondition.ModuleName, AllDayField).AddTo(result);
        context.CheckFieldRelativeFieldExistence(Name, "ColorField", SearchCondition.ModuleName, ColorField).AddTo(result);
        context.CheckFieldRelativeModuleLayoutExistence(Name, $"{nameof(DetailLayoutName)}", SearchCondition.ModuleName, DetailLayoutName).AddTo(result);
        context.CheckFieldFunctionExistence(Name, $"{nameof(OnDataChanged)}", OnDataChanged).AddTo(result);

        result.AddRange(SearchCondition.CheckDesign(context, Name, $"{nameof(SearchCondition)}"));

        return result;
    }

    /// <summary>
    /// Starts from the base rename result and registers each string reference with a setter lambda,
    /// so the builder can write a new name back into this design. The match condition from
    /// SearchCondition is included as well.
    /// </summary>
    public override RenameResult ChangeName(RenameContext context)
    {
        return context.Builder(base.ChangeName(context))
            .AddField(SearchCondition.ModuleName, TextField, value => TextField = value)
            .AddField(SearchCondition.ModuleName, StartField, value => StartField = value)
            .AddField(SearchCondition.ModuleName, EndField, value => EndField = value)
            .AddField(SearchCondition.ModuleName, AllDayField, value => AllDayField = value)
            .AddField(SearchCondition.ModuleName, ColorField, value => ColorField = value)
            .AddLayout(SearchCondition.ModuleName, ModuleLayoutType.Form, DetailLayoutName, value => DetailLayoutName = value)
            .AddMatchCondition(SearchCondition)
            .Build();
    }
}
