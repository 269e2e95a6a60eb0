/*
 * Registers an Events module with its detail layout and an OnEventsChanged script that only
 * appends "OnEventsChanged()" to the log. It then puts a calendar field bound to that module onto
 * the page. The module and the script are added to the design data before the field names them, so
 * the field's design check finds every name.
 */
using Codeer.LowCode.Blazor.Design.Management;
using Codeer.LowCode.Blazor.Extras.Designs;
using Codeer.LowCode.Blazor.Repository.Design;

namespace Example;

/// <summary>A calendar over an events module.</summary>
public static class CalendarExample
{
    public static void Add(DesignData data, ModuleDesign page, ScriptLog log)
    {
        data.Modules.Add(new ModuleDesign
        {
            Name = "Events",
            Fields =
            {
                new TextFieldDesign { Name = "Title" },
                new DateTimeFieldDesign { Name = "Start" },
                new DateTimeFieldDesign { Name = "End" },
                new BooleanFieldDesign { Name = "AllDay" },
                new TextFieldDesign { Name = "Color" },
            },
            DetailLayouts = { ["EventDetail"] = new DetailLayoutDesign { Layout = new GridLayoutDesign { Fields = { "Title", "Start", "End" } } } },
        });
        // The calendar tests read this log to see whether, and how often, OnDataChanged ran.
        data.ScriptMethods["OnEventsChanged"] = args => log.Add("OnEventsChanged()");
        var calendar = new CalendarFieldDesign
        {
            Name = "Calendar",
            TextField = "Title",
            StartField = "Start",
            EndField = "End",
            AllDayField = "AllDay",
            ColorField = "Color",
            DetailLayoutName = "EventDetail",
            OnDataChanged = "OnEventsChanged",
        };
        // Sets where records are searched; every field and layout name above is looked up in this
        // module.
        calendar.SearchCondition.ModuleName = "Events";
        page.Fields.Add(calendar);
    }
}
