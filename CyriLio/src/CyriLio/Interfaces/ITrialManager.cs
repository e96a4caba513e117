/*
 * Declares the trial operations of a session item: reading task-analysis tasks and names and
 * prompt choices, restoring and saving the responses held by trial view models, updating and
 * deleting trial timers, and saving an item's summary.
 */
using Bramenex.Api.Client.Enums;
using CyriLio.Models.Trials;
using CyriLio.ViewModels.Items.Trials;

namespace CyriLio.Interfaces;

public interface ITrialManager
{
    Task<IEnumerable<TaskAnalysisTask>> GetTaskAnalysisTrialTasks(int sessionId, int itemId);
    Task<IEnumerable<string>> GetTaskAnalysisTrialNames(int sessionId, int itemId);
    /// <summary>
    /// includeDefaultPrompts is false unless the caller passes it.
    /// </summary>
    Task<IEnumerable<TrialPrompt>> GetTrialPromptChoices(int sessionId, int itemId, bool includeDefaultPrompts = false);
    Task<bool> GetPromptsAsNegative(int sessionId, int itemId);
    Task RestoreTrialResponses(BaseTrialViewModel vm);
    Task RestoreTrialResponses(IEnumerable<BaseTrialViewModel> vms, int sessionId);
    Task SaveTrialResponse(BaseTrialViewModel vm);
    Task UpdateTrialTimer(BaseTimeTrialViewModel vm);
    Task DeleteTrialTimers(int sessionId, int bundleItemId);
    Task SaveSessionSummary(int sessionId, int itemId);
    Task<string> GetTrialDisplayValueAsync(LearnItemType trialType, int sessionId, BundleItemModel bundle);
}
