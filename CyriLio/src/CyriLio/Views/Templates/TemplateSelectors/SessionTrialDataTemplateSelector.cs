/*
 * Chooses a trial card by matching the item's runtime type in a switch. The nine templates are
 * built together with the selector, so every call returns one of the same instances. An item of
 * any other type, or null, stops the list with an exception instead of falling back to a default
 * card.
 */
using System;
using CyriLio.ViewModels.Items.Trials;
using CyriLio.Views.Templates.Trial;
using Xamarin.Forms;

namespace CyriLio.Views.Templates.TemplateSelectors;

/// <summary>
/// Picks the trial card for a trial view model by its type. Each card template is created once
/// and reused for every trial of its kind.
/// </summary>
public class SessionTrialDataTemplateSelector : DataTemplateSelector
{
    /// <summary>
    /// These are built once per selector, not once per item; every card of one kind shares a single
    /// template instance.
    /// </summary>
    private readonly DataTemplate _scoreTemplate = new ScoreTrialTemplate();
    private readonly DataTemplate _rateTemplate = new RateTrialTemplate();
    private readonly DataTemplate _frequencyTemplate = new FrequencyTrialTemplate();
    private readonly DataTemplate _durationTemplate = new DurationTrialTemplate();
    /// <summary>
    /// The rating-scale card is paired with RateScaleTrialViewModel below, not with
    /// RateTrialViewModel.
    /// </summary>
    private readonly DataTemplate _ratingScaleTemplate = new RatingScaleTrialTemplate();
    private readonly DataTemplate _percentCorrectTemplate = new PercentCorrectTrialTemplate();
    private readonly DataTemplate _percentIndependentTemplate = new PercentIndependentTrialTemplate();
    private readonly DataTemplate _timeSamplingTemplate = new TimeSamplingTrialTemplate();
    private readonly DataTemplate _taskAnalysisTemplate = new TaskAnalysisTrialTemplate();

    /// <summary>
    /// Type patterns also match subclasses and are tried top to bottom, so a type derived from an
    /// earlier case gets that card. A null item matches no type pattern and reaches the throwing
    /// arm, whose message then says "null".
    /// </summary>
    protected override DataTemplate OnSelectTemplate(object item, BindableObject container) => item switch
    {
        ScoreTrialViewModel => _scoreTemplate,
        RateTrialViewModel => _rateTemplate,
        FrequencyTrialViewModel => _frequencyTemplate,
        DurationTrialViewModel => _durationTemplate,
        RateScaleTrialViewModel => _ratingScaleTemplate,
        PercentCorrectTrialViewModel => _percentCorrectTemplate,
        PercentIndependentTrialViewModel => _percentIndependentTemplate,
        TimeSamplingTrialViewModel => _timeSamplingTemplate,
        TaskAnalysisTrialViewModel => _taskAnalysisTemplate,
        _ => throw new NotSupportedException($"No trial card for {item?.GetType().Name ?? "null"}.")
    };
}
