using System.Diagnostics.CodeAnalysis;

namespace SytaZo.Shared.Api.Event;

public class ActivityPatch : Patchable
{
    public required int ActivityId { get; set; }

    private int? _parentActivityId;
    public int? ParentActivityId
    {
        get => _parentActivityId;
        set
        {
            _parentActivityId = value;
            AddDirtyProperty("ParentActivityId");
        }
    }

    private int? _typeId;
    public int? TypeId
    {
        get => _typeId;
        set
        {
            _typeId = value;
            AddDirtyProperty("TypeId");
        }
    }

    private int? _groupId;
    public int? GroupId
    {
        get => _groupId;
        set
        {
            _groupId = value;
            AddDirtyProperty("GroupId");
        }
    }

    private int? _addressId;
    public int? AddressId
    {
        get => _addressId;
        set
        {
            _addressId = value;
            AddDirtyProperty("AddressId");
        }
    }

    private int? _maxParticipants;
    public int? MaxParticipants
    {
        get => _maxParticipants;
        set
        {
            _maxParticipants = value;
            AddDirtyProperty("MaxParticipants");
        }
    }

    private bool? _allowStandby;
    public bool? AllowStandby
    {
        get => _allowStandby;
        set
        {
            _allowStandby = value;
            AddDirtyProperty("AllowStandby");
        }
    }

    private bool? _isActive;
    public bool? IsActive
    {
        get => _isActive;
        set
        {
            _isActive = value;
            AddDirtyProperty("IsActive");
        }
    }

    private string? _name;
    public string? Name
    {
        get => _name;
        set
        {
            _name = value;
            AddDirtyProperty("Name");
        }
    }

    private string? _translatedDescription;
    public string? TranslatedDescription
    {
        get => _translatedDescription;
        set
        {
            _translatedDescription = value;
            AddDirtyProperty("TranslatedDescription");
        }
    }

    private DateTime? _startDate;
    public DateTime? StartDate
    {
        get => _startDate;
        set
        {
            _startDate = value;
            AddDirtyProperty("StartDate");
        }
    }

    private DateTime? _endDate;
    public DateTime? EndDate
    {
        get => _endDate;
        set
        {
            _endDate = value;
            AddDirtyProperty("EndDate");
        }
    }

    private DateTime? _registrationStart;
    public DateTime? RegistrationStart
    {
        get => _registrationStart;
        set
        {
            _registrationStart = value;
            AddDirtyProperty("RegistrationStart");
        }
    }

    private DateTime? _registrationEnd;
    public DateTime? RegistrationEnd
    {
        get => _registrationEnd;
        set
        {
            _registrationEnd = value;
            AddDirtyProperty("RegistrationEnd");
        }
    }

    private DateTime? _lastPayDate;
    public DateTime? LastPayDate
    {
        get => _lastPayDate;
        set
        {
            _lastPayDate = value;
            AddDirtyProperty("LastPayDate");
        }
    }

    private DateTime? _publicFrom;
    public DateTime? PublicFrom
    {
        get => _publicFrom;
        set
        {
            _publicFrom = value;
            AddDirtyProperty("PublicFrom");
        }
    }

    private DateTime? _publicTo;
    public DateTime? PublicTo
    {
        get => _publicTo;
        set
        {
            _publicTo = value;
            AddDirtyProperty("PublicTo");
        }
    }

    [SetsRequiredMembers]
    public ActivityPatch(int activityId)
    {
        ActivityId = activityId;
    }
}
