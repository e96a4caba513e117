namespace ElteFen.Core.Models.SessionNote;

/// <summary>Links a note template to a service code; a null IsRequired counts as not required.</summary>
public class ServiceCodeSessionNoteTemplates
{
    public string TemplateId { get; set; }

    public bool? IsRequired { get; set; }
}
