/*
 * Turns a downloaded session dataset into database models and replaces that session's stored rows
 * with them. MapDataSet builds a model for each item in the dataset's info, data and item details,
 * and collects them in one shared list through AddForReplace. Three download helpers then call the
 * session proxy for video file info, combined graph mappings and ABC templates, and add their
 * results to the same list. Finally, in one database transaction, the old rows for the session and
 * the affected templates are deleted and the collected list is saved. DeletePreviousDataAsync runs
 * the same deletion on its own.
 */
using Bramenex.Api.Client.Enums;
using Bramenex.Api.Client.Models;
using Bramenex.Api.Client.Models.Abc;
using Bramenex.Api.Client.Proxies;
using Bramenex.Api.Client.Responses;
using Bramenex.Api.Client.Responses.Abc;
using ElteFen.Core.Database;
using ElteFen.Core.Interfaces;
using ElteFen.Core.Models;
using ElteFen.Core.Models.AbcData;
using ElteFen.Core.Models.SessionDataSet;
using CyriLio.Helpers.Transforms;

namespace CyriLio.Helpers;

public class SessionDataSetMapper
{
    /// <summary>
    /// Holds every entity to be saved for the current MapDataSet call. AddForReplace and the
    /// download helpers append to it, so it must be created before any of them run. It is only read
    /// when the transaction saves it.
    /// </summary>
    private List<DatabaseEntity> _sessionEntityReplacedItems;

    /// <summary>
    /// Maps the whole dataset, downloads the extra data, then swaps the stored rows in a single
    /// transaction. It returns true when it finishes, and any exception from a proxy call or the
    /// database passes to the caller. Info and Info.Session are read without null checks. Data is
    /// read with ?., so a dataset without Data maps only its Info and ItemDetails parts.
    /// </summary>
    public async Task<bool> MapDataSet(SessionDataset dataSet, int userId, IDatabaseProxy databaseProxy, SessionProxy sessionProxy)
    {
        // Resetting the list here keeps entities from an earlier call on the same instance from
        // being saved again.
        _sessionEntityReplacedItems = new List<DatabaseEntity>();

        // The session id is set first because every model built below copies dataSet.SessionId.
        dataSet.SessionId = dataSet.Info.Session.Id;

        foreach (var item in dataSet.Info.BundleItems ?? Enumerable.Empty<BundleItem>())
        {
            BundleItemModel dbEntry = new BundleItemModel { SessionId = dataSet.SessionId };
            Map(item, dbEntry);
            AddForReplace(dbEntry);
        }

        foreach (var item in dataSet.Info.Hierarchies ?? Enumerable.Empty<SessionHierarchy>())
        {
            SessionHierarchyModel dbEntry = new SessionHierarchyModel { SessionId = dataSet.SessionId };
            Map(item, dbEntry);
            AddForReplace(dbEntry);
        }

        foreach (var item in dataSet.Data?.Criteria ?? Enumerable.Empty<SessionBundleLoadItems_Criterion>())
        {
            SessionBundleLoadItems_CriterionModel dbEntry = new SessionBundleLoadItems_CriterionModel { SessionId = dataSet.SessionId };
            Map(item, dbEntry);
            AddForReplace(dbEntry);

            // Additional entries of a criterion carry no SessionId. They are linked to their
            // criterion only through its DbId, and DeletePreviousData later finds them by that
            // same link.
            foreach (var additionalItem in item.Additional ?? Enumerable.Empty<SessionBundleLoadItems_CriteriaAdditional>())
            {
                SessionBundleLoadItems_CriteriaAdditionalModel additionalDbEntry = new SessionBundleLoadItems_CriteriaAdditionalModel
                {
                    BundleSessionLoadItems_CriterionEntityId = dbEntry.DbId
                };
                Map(additionalItem, additionalDbEntry);
                AddForReplace(additionalDbEntry);
            }
        }

        foreach (var item in dataSet.Data?.Data ?? Enumerable.Empty<SessionBundleLoadItems_Datum>())
        {
            SessionBundleLoadItems_DatumModel dbEntry = new SessionBundleLoadItems_DatumModel { SessionId = dataSet.SessionId };
            Map(item, dbEntry);
            AddForReplace(dbEntry);
        }

        foreach (var item in dataSet.Data?.DataAdditional ?? Enumerable.Empty<SessionBundleLoadItems_DataAdditional>())
        {
            SessionBundleLoadItems_DataAdditionalModel dbEntry = new SessionBundleLoadItems_DataAdditionalModel { SessionId = dataSet.SessionId };
            Map(item, dbEntry);
            AddForReplace(dbEntry);
        }

        foreach (var item in dataSet.Data?.Tasks ?? Enumerable.Empty<SessionBundleLoadItems_Task>())
        {
            SessionBundleLoadItems_TaskModel dbEntry = new SessionBundleLoadItems_TaskModel { SessionId = dataSet.SessionId };
            Map(item, dbEntry);
            AddForReplace(dbEntry);
        }

        // Map must run on the details entry before its child loops, because the comments, graph
        // values and notes copy dbEntry.ItemId from it.
        foreach (var item in dataSet.ItemDetails ?? Enumerable.Empty<SessionBundleLoadItemDetailsGetResponse>())
        {
            SessionBundleLoadItemDetailsGetResponseModel dbEntry = new SessionBundleLoadItemDetailsGetResponseModel { SessionId = dataSet.SessionId };
            Map(item, dbEntry);
            AddForReplace(dbEntry);

            foreach (var commentItem in item.Comments ?? Enumerable.Empty<SessionBundleLoadItemDetails_Comments>())
            {
                SessionBundleLoadItemDetails_CommentsModel commentDbEntry = new SessionBundleLoadItemDetails_CommentsModel
                {
                    ItemId = dbEntry.ItemId,
                    SessionId = dataSet.SessionId,
                };
                Map(commentItem, commentDbEntry);
                AddForReplace(commentDbEntry);
            }

            foreach (var dataItem in item.GraphValues ?? Enumerable.Empty<SessionBundleLoadItemDetails_Data>())
            {
                SessionBundleLoadItemDetails_DataModel dataDbEntry = new SessionBundleLoadItemDetails_DataModel
                {
                    ItemId = dbEntry.ItemId,
                    SessionId = dataSet.SessionId,
                };
                Map(dataItem, dataDbEntry);
                AddForReplace(dataDbEntry);
            }

            foreach (var notesItem in item.Notes ?? Enumerable.Empty<SessionBundleLoadItemDetails_Notes>())
            {
                SessionBundleLoadItemDetails_NotesModel notesDbEntry = new SessionBundleLoadItemDetails_NotesModel
                {
                    ItemId = dbEntry.ItemId,
                    SessionId = dataSet.SessionId,

                };
                Map(notesItem, notesDbEntry);
                AddForReplace(notesDbEntry);
            }
        }

        // All network downloads finish before the transaction starts. If one throws, nothing has
        // been deleted and the stored data stays as it was.
        await DownloadFiles(dataSet, sessionProxy);
        await DownloadDataCombined(dataSet, sessionProxy);
        // The returned ids are the templates this call is about to save. They are deleted first so
        // the fresh copies can be inserted.
        var abcTemplateIds = await DownloadAbcTemplates(dataSet, sessionProxy);

        // Deleting and saving share one transaction, so a failure in either step should leave the
        // earlier rows in place rather than a half-replaced session.
        await databaseProxy.RunInTransactionAsync(() =>
        {
            DeletePreviousData(dataSet.SessionId, userId, databaseProxy);
            // Only templates with ids in the new download are removed. Templates that were not
            // downloaded this time stay in the table.
            databaseProxy.DeleteWhere<AbcTemplateModel>(t => abcTemplateIds.Contains(t.Id));
            databaseProxy.Save(_sessionEntityReplacedItems);
        });

        return true;
    }

    /// <summary>
    /// Null entities are dropped without notice, so a transform that returns null adds no row.
    /// </summary>
    private void AddForReplace(DatabaseEntity item)
    {
        if (item != null)
        {
            _sessionEntityReplacedItems.Add(item);
        }
    }

    /// <summary>
    /// Makes one sequential file-info request per video bundle item and queues a file info model
    /// for each answer that has a Version. A missing response or Version adds nothing for that
    /// item.
    /// </summary>
    private async Task DownloadFiles(SessionDataset dataSet, SessionProxy sessionProxy)
    {
        // Only the two video item types have files to download. Every other bundle item type is
        // skipped.
        var items = (dataSet.Info.BundleItems ?? Enumerable.Empty<BundleItem>()).Where(b => b.Type == LearnItemType.LearningVideo || b.Type == LearnItemType.EvzvBehaviorVideo);
        foreach (var item in items)
        {
            var media = await sessionProxy.GetSessionItemFileAsync(dataSet.SessionId, item.Id);
            if (media?.Version != null)
            {
                var dbEntry = new SessionItemFileInfoModel
                {
                    BundleItemId = item.Id,
                    SessionId = dataSet.SessionId
                };
                Map(media.Version, dbEntry);
                AddForReplace(dbEntry);
            }
        }
    }

    /// <summary>
    /// Requests the combined graph mappings for the GraphCombined bundle items and queues one
    /// mapping row per inner item. Each row is tagged with its combined graph id.
    /// </summary>
    private async Task DownloadDataCombined(SessionDataset dataSet, SessionProxy sessionProxy)
    {
        var combinedGraphBundleItems = (dataSet.Info.BundleItems ?? Enumerable.Empty<BundleItem>()).Where(b => b.Type == LearnItemType.GraphCombined);
        if (combinedGraphBundleItems.Any())
        {
            // The items are sent at most two per request. For example, five combined items lead to
            // three calls carrying 2, 2 and 1 items.
            var combinedGraphBundleItemsChunks = combinedGraphBundleItems.Chunk(2);
            foreach (var combinedGraphBundleItemsChunk in combinedGraphBundleItemsChunks)
            {
                var combinedGraphResponse = await sessionProxy.GetSessionCombinedGraphsAsync(dataSet.SessionId, combinedGraphBundleItemsChunk);
                var graphItems = combinedGraphResponse?.Results;
                foreach (var item in graphItems ?? Enumerable.Empty<SessionDataCombinedDataSet>())
                {
                    foreach (var combinedItem in item.Items)
                    {
                        var dbEntry = new CombinedGraphMappingModel
                        {
                            CombinedGraphId = item.CombinedItemId,
                            SessionId = dataSet.SessionId
                        };
                        Map(combinedItem, dbEntry);
                        AddForReplace(dbEntry);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Requests the ABC data for all behavior bundle items in one call. It queues the per-item
    /// template links and the templates, and returns the ids of the templates it queued.
    /// </summary>
    private async Task<List<int>> DownloadAbcTemplates(SessionDataset dataSet, SessionProxy sessionProxy)
    {
        var abcTemplateIds = new List<int>();
        var abcBundleItems = (dataSet.Info.BundleItems ?? Enumerable.Empty<BundleItem>()).Where(i => i.IsBehavior);
        if (abcBundleItems.Any())
        {
            var itemIds = abcBundleItems.Select(a => a.Id).ToList();
            var abcData = await sessionProxy.GetAbcDataAsync(dataSet.SessionId, itemIds);
            // Only a response with a non-null Result adds anything. Otherwise the returned id list
            // is empty, and no templates are deleted.
            if (abcData.Result != null)
            {
                foreach (var itemTemplate in abcData.ItemTemplates)
                {
                    AddForReplace(AbcDataTransforms.SessionItemAbcTemplateTransform(itemTemplate, dataSet.SessionId));
                }

                foreach (var template in abcData.Templates)
                {
                    // A template that appears more than once is queued only once. For example,
                    // templates with ids 7, 7 and 9 give the list [7, 9] and two queued entities.
                    if (!abcTemplateIds.Contains(template.Id))
                    {
                        abcTemplateIds.Add(template.Id);
                        // Store each template only once due to the Unique constraint in the DB.
                        AddForReplace(AbcDataTransforms.AbcTemplateTransform(template));
                    }
                }
            }
        }
        return abcTemplateIds;
    }

    /// <summary>
    /// Each Map overload copies fields one to one from an API model into its database model. A
    /// field added to a model is only stored if a line is added to the matching overload.
    /// </summary>
    private void Map(BundleItem source, BundleItemModel target)
    {
        target.AllowComments = source.AllowComments;
        target.AuthorId = source.AuthorId;
        target.AuthorName = source.AuthorName;
        target.AutoZeroGraph = source.AutoZeroGraph;
        target.CommentCount = source.CommentCount;
        target.CreationDate = source.CreationDate;
        target.DataCount = source.DataCount;
        target.DeletedBy = source.DeletedBy;
        target.DeletedDate = source.DeletedDate;
        target.Description = source.Description;
        target.GoalId = source.GoalId;
        target.GoalStatus = source.GoalStatus;
        target.HasBeenActive = source.HasBeenActive;
        target.HasGoal = source.HasGoal;
        target.Id = source.Id;
        target.InSession = source.InSession;
        target.IsBehavior = source.IsBehavior;
        target.IsLocked = source.IsLocked;
        target.LastUpdated = source.LastUpdated;
        target.LastUpdatedBy = source.LastUpdatedBy;
        target.MasterId = source.MasterId;
        target.Name = source.Name;
        target.NoteName = source.NoteName;
        target.OriginalId = source.OriginalId;
        target.ParentLevel = source.ParentLevel;
        target.ParentName = source.ParentName;
        target.Permission = source.Permission;
        target.SessionType = source.SessionType;
        target.SortOrder = source.SortOrder;
        target.Status = source.Status;
        target.SyncWithMainTimer = source.SyncWithMainTimer;
        target.Template = source.Template;
        target.TimerMin = source.TimerMin;
        target.TimerSec = source.TimerSec;
        target.Total = source.Total;
        target.Trials = source.Trials;
        target.Type = source.Type;
    }

    private void Map(SessionLoadItemFileResponse_Version source, SessionItemFileInfoModel target)
    {
        target.EncodingFormats = source.EncodingFormats;
        target.Error = source.Error;
        target.FileName = source.FileName;
        // The database field FileType is filled from the source field named Type.
        target.FileType = source.Type;
        target.FileUploaded = source.FileUploaded;
        target.IsBundlesBucket = source.IsBundlesBucket;
        target.LatestTimeViewed = source.LatestTimeViewed;
        target.OrigFileName = source.OrigFileName;
        target.PreventSeek = source.PreventSeek;
        target.ResourceId = source.ResourceId;
        target.UploadedByName = source.UploadedByName;
        target.Url = source.Url;
        target.UrlFormat = source.UrlFormat;
        target.UrlLatestTimeViewed = source.UrlLatestTimeViewed;
    }

    private void Map(CombinedItem source, CombinedGraphMappingModel target)
    {
        target.ItemId = source.ItemId;
        target.Name = source.Name;
    }

    private void Map(SessionHierarchy source, SessionHierarchyModel target)
    {
        target.Ancestor = source.Ancestor;
        target.GoalLevel = source.GoalLevel;
        target.HasGoal = source.HasGoal;
        target.ItemId = source.ItemId;
        target.Name = source.Name;
        target.SortOrder = source.SortOrder;
        target.Type = source.Type;
    }

    private void Map(SessionBundleLoadItems_Datum source, SessionBundleLoadItems_DatumModel target)
    {
        target.AppliableScope = source.AppliableScope;
        target.AutoZeroGraph = source.AutoZeroGraph;
        target.ChainingMethod = source.ChainingMethod;
        target.DataGrouping = source.DataGrouping;
        target.FirstTrial = source.FirstTrial;
        target.GraphColor = source.GraphColor;
        target.GraphMax = source.GraphMax;
        target.GraphMin = source.GraphMin;
        target.GraphPerSession = source.GraphPerSession;
        target.GraphShape = source.GraphShape;
        target.Id = source.Id;
        target.InitialInSession = source.InitialInSession;
        target.ItemId = source.ItemId;
        target.ItemType = source.ItemType;
        target.MinTrials = source.MinTrials;
        target.PromptsMinus = source.PromptsMinus;
        target.SessionType = source.SessionType;
        target.SessionTypeId = source.SessionTypeId;
        target.ShowPhaseLabel = source.ShowPhaseLabel;
        target.SortOrder = source.SortOrder;
        target.TimerMin = source.TimerMin;
        target.TimerSec = source.TimerSec;
        target.Total = source.Total;
        target.Trials = source.Trials;
        target.Type = source.Type;
        target.UntrainedSteps = source.UntrainedSteps;
        target.ValueType = source.ValueType;
        target.YaxisLabel = source.YaxisLabel;
    }

    private void Map(SessionBundleLoadItems_DataAdditional source, SessionBundleLoadItems_DataAdditionalModel target)
    {
        // The Id is read through .Value, unlike the other overloads, which copy Id directly.
        target.Id = source.Id.Value;
        target.ItemId = source.ItemId;
        target.Name = source.Name;
        target.SetId = source.SetId;
    }

    private void Map(SessionBundleLoadItems_Task source, SessionBundleLoadItems_TaskModel target)
    {
        target.Id = source.Id;
        target.ItemId = source.ItemId;
        target.Name = source.Name;
        target.SortOrder = source.SortOrder;
    }

    private void Map(SessionBundleLoadItems_Criterion source, SessionBundleLoadItems_CriterionModel target)
    {
        target.AddPhaseChange = source.AddPhaseChange;
        target.CalcType = source.CalcType;
        target.CompleteGoal = source.CompleteGoal;
        target.Id = source.Id;
        target.IsCurrent = source.IsCurrent;
        target.IsOrdered = source.IsOrdered;
        target.ItemId = source.ItemId;
        target.PhaseChangeLabel = source.PhaseChangeLabel;
        target.ProgressNext = source.ProgressNext;
        target.Sessions = source.Sessions;
        target.SortOrder = source.SortOrder;
        target.Task = source.Task;
        target.TimeFrame = source.TimeFrame;
        target.TimeFrameType = source.TimeFrameType;
        target.Value = source.Value;
        target.ValueType = source.ValueType;
    }

    private void Map(SessionBundleLoadItems_CriteriaAdditional source, SessionBundleLoadItems_CriteriaAdditionalModel target)
    {
        target.AdditionalId = source.AdditionalId;
        target.CriteriaId = source.CriteriaId;
        target.Id = source.Id;
        target.ItemId = source.ItemId;
        target.Name = source.Name;
    }

    private void Map(SessionBundleLoadItemDetailsGetResponse source, SessionBundleLoadItemDetailsGetResponseModel target)
    {
        target.ActionId = source.ActionId;
        target.AllowComments = source.AllowComments;
        target.CommentCount = source.CommentCount;
        target.Description = source.Description;
        target.ItemId = source.ItemId;
        target.LastDraft = source.LastDraft;
        target.LastGraphedBy = source.LastGraphedBy;
        target.LastGraphedData = source.LastGraphedData;
        target.LastGraphedOn = source.LastGraphedOn;
        target.LastPromptsUsed = source.LastPromptsUsed;
        target.Prompts = source.Prompts;
        target.Trials = source.Trials;
        target.MinTrials = source.MinTrials;
    }

    private void Map(SessionBundleLoadItemDetails_Data source, SessionBundleLoadItemDetails_DataModel target)
    {
        target.ActivityId = source.ActivityId;
        // These two dates are the only ones in the mappers passed through ToUtcAsLocal. All other
        // dates are copied as received.
        target.CreationDate = source.CreationDate.ToUtcAsLocal();
        target.DataDate = source.DataDate.ToUtcAsLocal();
        target.Duration = source.Duration;
        target.Id = source.Id;
        target.LabelCurrentPhase = source.LabelCurrentPhase;
        target.Name = source.Name;
        target.TotalCount = source.TotalCount;
        target.Trials = source.Trials;
        target.Type = source.Type;
        target.Value = source.Value;
        target.ValueType = source.ValueType;
    }

    private void Map(SessionBundleLoadItemDetails_Comments source, SessionBundleLoadItemDetails_CommentsModel target)
    {
        target.Comment = source.Comment;
        target.CommentBy = source.CommentBy;
        target.CommentById = source.CommentById;
        target.CommentId = source.CommentId;
        target.CommentOn = source.CommentOn;
        target.ResolvedAt = source.ResolvedAt;
        target.ResolvedBy = source.ResolvedBy;
    }

    private void Map(SessionBundleLoadItemDetails_Notes source, SessionBundleLoadItemDetails_NotesModel target)
    {
        target.Answer = source.Answer;
        target.Description = source.Description;
        target.Name = source.Name;
        target.ParentName = source.ParentName;
        target.Type = source.Type;
    }

    /// <summary>
    /// Deletes all stored rows for one session. Comment and graph value rows are the exception:
    /// they survive if DoNotDelete is set or if they belong to another user. It runs inside the
    /// caller's transaction, so it has to be called from one, as MapDataSet and
    /// DeletePreviousDataAsync do.
    /// </summary>
    private void DeletePreviousData(int sessionId, int userId, IDatabaseProxy databaseProxy)
    {
        databaseProxy.DeleteWhere<BundleItemModel>(s => s.SessionId == sessionId);
        databaseProxy.DeleteWhere<SessionItemFileInfoModel>(s => s.SessionId == sessionId);
        databaseProxy.DeleteWhere<CombinedGraphMappingModel>(s => s.SessionId == sessionId);
        databaseProxy.DeleteWhere<ElteFen.Core.Models.AbcData.SessionItemAbcTemplateModel>(s => s.SessionId == sessionId);
        databaseProxy.DeleteWhere<SessionHierarchyModel>(s => s.SessionId == sessionId);

        // Criteria additional rows have no SessionId, so they are found through the DbIds of this
        // session's criteria. This is why they are deleted before the criteria at the next step;
        // deleting the criteria first would lose that link.
        var sessionBundleLoadItemsCriterion = databaseProxy.Where<SessionBundleLoadItems_CriterionModel>(s => s.SessionId == sessionId);
        if (sessionBundleLoadItemsCriterion.Any())
        {
            var ids = sessionBundleLoadItemsCriterion.Select(c => c.DbId).ToList(); // ToList prevents an Expression parse issue.
            // The ids are deleted in groups of 500. For example, 1,200 criteria give three deletes
            // covering 500, 500 and 200 ids.
            var chunks = ids.Chunk(500);
            foreach (var chunk in chunks)
                databaseProxy.DeleteWhere<SessionBundleLoadItems_CriteriaAdditionalModel>(s => chunk.Contains(s.BundleSessionLoadItems_CriterionEntityId));
        }
        databaseProxy.DeleteWhere<SessionBundleLoadItems_CriterionModel>(s => s.SessionId == sessionId);
        databaseProxy.DeleteWhere<SessionBundleLoadItems_DatumModel>(s => s.SessionId == sessionId);
        databaseProxy.DeleteWhere<SessionBundleLoadItems_DataAdditionalModel>(s => s.SessionId == sessionId);
        databaseProxy.DeleteWhere<SessionBundleLoadItems_TaskModel>(s => s.SessionId == sessionId);

        databaseProxy.DeleteWhere<SessionBundleLoadItemDetailsGetResponseModel>(s => s.SessionId == sessionId);
        // A comment row is removed only if it is not marked DoNotDelete and either has no user or
        // belongs to this user. Rows of other users, and marked rows, are kept.
        databaseProxy.DeleteWhere<SessionBundleLoadItemDetails_CommentsModel>(s => s.SessionId == sessionId && !s.DoNotDelete && (s.UserId == null || s.UserId == userId));
        databaseProxy.DeleteWhere<SessionBundleLoadItemDetails_DataModel>(s => s.SessionId == sessionId && !s.DoNotDelete && (s.UserId == null || s.UserId == userId));
        // Notes, unlike comments and graph values, are deleted for the whole session whatever
        // their user.
        databaseProxy.DeleteWhere<SessionBundleLoadItemDetails_NotesModel>(s => s.SessionId == sessionId);
    }

    /// <summary>
    /// Removes a session's stored data without downloading new data, wrapping the same deletion in
    /// its own transaction.
    /// </summary>
    public async Task DeletePreviousDataAsync(int sessionId, int userId, IDatabaseProxy databaseProxy)
    {
        await databaseProxy.RunInTransactionAsync(() =>
        {
            DeletePreviousData(sessionId, userId, databaseProxy);
        });
    }
}
