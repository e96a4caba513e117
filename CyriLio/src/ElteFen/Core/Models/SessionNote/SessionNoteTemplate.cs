namespace ElteFen.Core.Models.SessionNote;

/// <summary>A note form the provider fills in for a service code.</summary>
public class SessionNoteTemplate
{
    public string TemplateId { get; set; }

    public string Name { get; set; }

    public string Description { get; set; }
}
