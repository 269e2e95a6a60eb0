// Stand-in for the host framework: one problem that a design check found.
namespace Codeer.LowCode.Blazor.DesignLogic;

public record DesignCheckInfo(string FieldName, string PropertyName, string Message);

public static class DesignCheckInfoExtensions
{
    /// <summary>Adds the problem when there is one.</summary>
    public static void AddTo(this DesignCheckInfo? info, List<DesignCheckInfo> list)
    {
        if (info != null) list.Add(info);
    }
}
