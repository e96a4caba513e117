using System.Diagnostics.CodeAnalysis;

namespace Bramenex.Api.Client.Enums;

[SuppressMessage("ReSharper", "InconsistentNaming")]
public enum LookupType
{
    All = 0,
    /// <summary>
    /// Only All has an explicit value, so ContactLabel is 1, Form is 2 and Unknown ends at 42;
    /// inserting or reordering a member shifts every code after it.
    /// </summary>
    ContactLabel,
    Form,
    DiagnosisCodes,
    ServiceCode,
    ServiceLocationId,
    FeeSchedule,
    Insurance,
    InsuranceCompany,
    Attendance,
    Authorization,
    CodeLabel,
    Event,
    City,
    Group,
    BillingLabel,
    TaskLabel,
    PaymentReference,
    Invoice,
    BillingEntry,
    Claim,
    ScheduleEventLabel,
    NoteLabel,
    ClaimLabel,
    MessageLabel,
    BundleLabel,
    Resource,
    TemplateId,
    TemplateGroupId,
    TemplateTypeId,
    AllContacts, 
    Generics,    
    Provider,    
    Client,      
    Employee,
    ResourceLabel,
    ScheduleContact,
    Organization,
    ReconTransaction,
    Task,
    AssetLabel,
    PermissionGroup,
    Unknown,
}
