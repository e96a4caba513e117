namespace ElteFen.Core.Models;

/// <summary>The contact record of the signed-in user.</summary>
public class ContactModel
{
    public int Id { get; set; }
}
