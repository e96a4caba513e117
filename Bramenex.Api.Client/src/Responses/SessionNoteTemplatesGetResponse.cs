using System.Collections.Generic;
using Bramenex.Api.Client.Models;

namespace Bramenex.Api.Client.Responses;

/// <summary>
/// The note templates of one service code and, per template, whether the code requires it.
/// </summary>
public class SessionNoteTemplatesGetResponse
{
    public IEnumerable<NoteTemplate> Templates { get; set; }
    public IEnumerable<ServiceCodeNoteTemplate> ServiceCodeTemplates { get; set; }
}
