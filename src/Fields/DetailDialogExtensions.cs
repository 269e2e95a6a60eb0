using Codeer.LowCode.Blazor.OperatingModel;
using Codeer.LowCode.Blazor.Repository.Data;

namespace Codeer.LowCode.Blazor.Extras.Fields;

internal static class DetailDialogExtensions
{
    /// <summary>
    /// Opens the record in the host's detail dialog and submits it when it was accepted and is not
    /// read-only. Returns whether it was submitted.
    /// </summary>
    public static async Task<bool> ShowDetailAndSubmitAsync(this FieldBase field, ModuleData record, string layoutName, bool readOnly)
    {
        if (!await field.Services.UIService.ShowDetailAsync(record, layoutName, readOnly) || readOnly) return false;
        await field.Services.ModuleDataService.SubmitAsync(record);
        return true;
    }
}
