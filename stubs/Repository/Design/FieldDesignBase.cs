// Stand-in for the host framework: the design of a field, as the designer stores it.
using Codeer.LowCode.Blazor.DesignLogic;
using Codeer.LowCode.Blazor.DesignLogic.Check;
using Codeer.LowCode.Blazor.DesignLogic.Refactor;
using Codeer.LowCode.Blazor.OperatingModel;
using Codeer.LowCode.Blazor.Repository.Data;

namespace Codeer.LowCode.Blazor.Repository.Design;

public abstract class FieldDesignBase
{
    /// <summary>The host finds the design's type again by this name; the stand-in does not need it.</summary>
    protected FieldDesignBase(string typeFullName) { }

    public string Name { get; set; } = string.Empty;

    public virtual string GetWebComponentTypeFullName() => string.Empty;

    public virtual string GetSearchWebComponentTypeFullName() => string.Empty;

    public virtual string GetSearchControlTypeFullName() => string.Empty;

    public virtual FieldBase CreateField() => throw new NotSupportedException(GetType().Name);

    public virtual FieldDataBase? CreateData() => null;

    public virtual List<DesignCheckInfo> CheckDesign(DesignCheckContext context) => new();

    /// <summary>The field's own name is renamed by the host itself, so nothing is left here.</summary>
    public virtual RenameResult ChangeName(RenameContext context) => new();
}

public interface IDisplayName
{
    string DisplayName { get; set; }
}

/// <summary>Marks a field design that can be shown in a search results view.</summary>
public interface ISearchResultsViewFieldDesign
{
}

public class TextFieldDesign : FieldDesignBase
{
    public TextFieldDesign() : base(typeof(TextFieldDesign).FullName!) { }
}

public class NumberFieldDesign : FieldDesignBase
{
    public NumberFieldDesign() : base(typeof(NumberFieldDesign).FullName!) { }
}

public class DateTimeFieldDesign : FieldDesignBase
{
    public DateTimeFieldDesign() : base(typeof(DateTimeFieldDesign).FullName!) { }
}

public class DateFieldDesign : FieldDesignBase
{
    public DateFieldDesign() : base(typeof(DateFieldDesign).FullName!) { }
}

public class BooleanFieldDesign : FieldDesignBase
{
    public BooleanFieldDesign() : base(typeof(BooleanFieldDesign).FullName!) { }
}
