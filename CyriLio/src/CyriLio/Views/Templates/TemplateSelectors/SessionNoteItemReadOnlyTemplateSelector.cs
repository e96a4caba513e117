using System;
using CyriLio.ViewModels.Items.SessionNotes;
using CyriLio.Views.Templates.UserResponse;
using Xamarin.Forms;

namespace CyriLio.Views.Templates.TemplateSelectors;

/// <summary>
/// Picks how a saved session note's answer shows on the appointment summary: the time range
/// through its template (its item is not editable), the notes as their title over their text.
/// Each template is created once and reused.
/// </summary>
public class SessionNoteItemReadOnlyTemplateSelector : DataTemplateSelector
{
    private readonly DataTemplate _appointmentTimeRangeTemplate = new SessionNoteAppointmentTimeRangeTemplate();
    private readonly DataTemplate _notesTemplate = new DataTemplate(CreateNotesView);

    protected override DataTemplate OnSelectTemplate(object item, BindableObject container) => item switch
    {
        SessionNoteAppointmentTimeRangeItemViewModel => _appointmentTimeRangeTemplate,
        SessionNoteNotesItemViewModel => _notesTemplate,
        _ => throw new NotSupportedException($"No read-only view for {item?.GetType().Name ?? "null"}.")
    };

    private static object CreateNotesView()
    {
        var stack = new StackLayout { Spacing = 2, Margin = new Thickness(0, 10, 0, 0) };

        var titleLabel = new Label { FontSize = 14, TextColor = Color.DimGray };
        titleLabel.SetBinding(Label.TextProperty, nameof(SessionNoteNotesItemViewModel.Title));
        stack.Children.Add(titleLabel);

        var notesLabel = new Label { FontSize = 16, TextColor = Color.Black };
        notesLabel.SetBinding(Label.TextProperty, nameof(SessionNoteNotesItemViewModel.Notes));
        stack.Children.Add(notesLabel);

        return stack;
    }
}
