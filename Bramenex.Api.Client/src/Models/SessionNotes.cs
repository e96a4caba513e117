using System;
using System.Collections.Generic;
using Bramenex.Api.Client.Enums;

namespace Bramenex.Api.Client.Models;

/// <summary>
/// A session note form that can be filled in for a service (billing) code.
/// </summary>
public class NoteTemplate
{
    public string TemplateId { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
}

/// <summary>
/// Links a note template to a service code. A null IsRequired counts as not required.
/// </summary>
public class ServiceCodeNoteTemplate
{
    public int BillingCodeId { get; set; }
    public string TemplateId { get; set; }
    public bool? IsRequired { get; set; }
}

/// <summary>
/// The filled-in note of one template for one billing segment of an appointment. StartTime and
/// EndTime are the UTC time range the note covers. SavedById and SavedOn are set by the server.
/// </summary>
public class NoteResponse
{
    public int EventId { get; set; }
    public int SegmentId { get; set; }
    public string TemplateId { get; set; }
    public DateTime? StartTime { get; set; }
    public DateTime? EndTime { get; set; }
    public string Notes { get; set; }
    public IEnumerable<NoteSignature> Signatures { get; set; }
    public int? SavedById { get; set; }
    public DateTime? SavedOn { get; set; }
}

/// <summary>
/// A signature on a note: SignerType Client or Provider; ContactId is set for a provider picked
/// from the list. Points are the pad's strokes in order.
/// </summary>
public class NoteSignature
{
    public ContactType SignerType { get; set; }
    public int? ContactId { get; set; }
    public string Name { get; set; }
    public IEnumerable<SignaturePoint> Points { get; set; }
}

public class SignaturePoint
{
    public double X { get; set; }
    public double Y { get; set; }
}
