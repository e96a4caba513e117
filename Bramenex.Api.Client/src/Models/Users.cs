using System.Text.Json.Serialization;

namespace Bramenex.Api.Client.Models;

/// <summary>
/// The user the API key belongs to. ContactId is the user's own contact record.
/// </summary>
public class UserInfo
{
    public int Id { get; set; }
    public int ContactId { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
}

/// <summary>
/// A provider who can sign a session note.
/// </summary>
public class ProviderInfo
{
    public int ContactId { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }

    [JsonIgnore]
    public string FullName => $"{FirstName} {LastName}".Trim();
}
