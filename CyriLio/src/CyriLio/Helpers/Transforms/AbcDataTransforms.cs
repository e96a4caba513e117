/*
 * Builds local ABC records from backend ABC objects, with one field-by-field copy per record type.
 */
using Bramenex.Api.Client.Models.Abc;
using ElteFen.Core.Models.AbcData;

namespace CyriLio.Helpers.Transforms;

/// <summary>
/// Copies the backend's ABC data into the local records.
/// </summary>
public static class AbcDataTransforms
{
    /// <summary>
    /// The backend object carries no session id, so the caller supplies it to tie the template map
    /// to its session.
    /// </summary>
    public static SessionItemAbcTemplateModel SessionItemAbcTemplateTransform(AbcItemTemplate source, int sessionId) =>
        new SessionItemAbcTemplateModel { SessionId = sessionId, ItemId = source.ItemId, TemplateId = source.TemplateId };

    public static AbcTemplateModel AbcTemplateTransform(AbcTemplate source) =>
        new AbcTemplateModel { Id = source.Id, Name = source.Name, Description = source.Description, Function = source.Function };
}
