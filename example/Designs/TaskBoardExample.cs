using Codeer.LowCode.Blazor.Design.Management;
using Codeer.LowCode.Blazor.Repository.Design;

namespace Example;

public static class TaskBoardExample
{
    public static void Add(DesignData data, ModuleDesign page, ScriptLog log)
    {
    }
}
