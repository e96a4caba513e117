namespace ElteFen.Core.Models;

/// <summary>An appointment (calendar event) whose session notes are filled in.</summary>
public class EventModel
{
    public int Id { get; set; }
}
