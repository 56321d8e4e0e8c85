/*
 * Carries a partial update for one activity: ActivityId picks the activity, and each other
 * property is nullable and passes its own name to Patchable's AddDirtyProperty whenever it is set.
 * A property never assigned and one assigned null both read back as null, so only the names passed
 * to AddDirtyProperty tell the two apart. ActivityId makes no such call and is set once, through
 * the constructor or an initializer.
 */
using System.Diagnostics.CodeAnalysis;

namespace SytaZo.Shared.Api.Activity;

public class ActivityPatch : Patchable
{
    /// <summary>
    /// Required, so an object initializer must supply it unless the constructor below is used; it
    /// is the key, not a patched field, and setting it never calls AddDirtyProperty.
    /// </summary>
    public required int ActivityId { get; set; }

    /// <summary>
    /// Backing fields start null and are written only through their property setters, so every
    /// change goes past AddDirtyProperty.
    /// </summary>
    private int? _parentActivityId;
    public int? ParentActivityId
    {
        get => _parentActivityId;
        set
        {
            _parentActivityId = value;
            // Called after the store and with no comparison against the old value, so assigning
            // the same value, or null, still passes the name on.
            AddDirtyProperty(nameof(ParentActivityId));
        }
    }

    private int? _typeId;
    public int? TypeId
    {
        get => _typeId;
        set
        {
            _typeId = value;
            AddDirtyProperty(nameof(TypeId));
        }
    }

    private int? _groupId;
    public int? GroupId
    {
        get => _groupId;
        set
        {
            _groupId = value;
            AddDirtyProperty(nameof(GroupId));
        }
    }

    private int? _addressId;
    public int? AddressId
    {
        get => _addressId;
        set
        {
            _addressId = value;
            AddDirtyProperty(nameof(AddressId));
        }
    }

    private int? _maxParticipants;
    public int? MaxParticipants
    {
        get => _maxParticipants;
        set
        {
            _maxParticipants = value;
            AddDirtyProperty(nameof(MaxParticipants));
        }
    }

    private bool? _allowStandby;
    public bool? AllowStandby
    {
        get => _allowStandby;
        set
        {
            _allowStandby = value;
            AddDirtyProperty(nameof(AllowStandby));
        }
    }

    private bool? _isActive;
    public bool? IsActive
    {
        get => _isActive;
        set
        {
            _isActive = value;
            AddDirtyProperty(nameof(IsActive));
        }
    }

    private string? _name;
    public string? Name
    {
        get => _name;
        set
        {
            _name = value;
            AddDirtyProperty(nameof(Name));
        }
    }

    private string? _translatedDescription;
    public string? TranslatedDescription
    {
        get => _translatedDescription;
        set
        {
            _translatedDescription = value;
            AddDirtyProperty(nameof(TranslatedDescription));
        }
    }

    /// <summary>
    /// Dates are stored as given; nothing here orders StartDate before EndDate or keeps the
    /// registration or public window inside them.
    /// </summary>
    private DateTime? _startDate;
    public DateTime? StartDate
    {
        get => _startDate;
        set
        {
            _startDate = value;
            AddDirtyProperty(nameof(StartDate));
        }
    }

    private DateTime? _endDate;
    public DateTime? EndDate
    {
        get => _endDate;
        set
        {
            _endDate = value;
            AddDirtyProperty(nameof(EndDate));
        }
    }

    private DateTime? _registrationStart;
    public DateTime? RegistrationStart
    {
        get => _registrationStart;
        set
        {
            _registrationStart = value;
            AddDirtyProperty(nameof(RegistrationStart));
        }
    }

    private DateTime? _registrationEnd;
    public DateTime? RegistrationEnd
    {
        get => _registrationEnd;
        set
        {
            _registrationEnd = value;
            AddDirtyProperty(nameof(RegistrationEnd));
        }
    }

    private DateTime? _lastPayDate;
    public DateTime? LastPayDate
    {
        get => _lastPayDate;
        set
        {
            _lastPayDate = value;
            AddDirtyProperty(nameof(LastPayDate));
        }
    }

    private DateTime? _publicFrom;
    public DateTime? PublicFrom
    {
        get => _publicFrom;
        set
        {
            _publicFrom = value;
            AddDirtyProperty(nameof(PublicFrom));
        }
    }

    private DateTime? _publicTo;
    public DateTime? PublicTo
    {
        get => _publicTo;
        set
        {
            _publicTo = value;
            AddDirtyProperty(nameof(PublicTo));
        }
    }

    /// <summary>
    /// SetsRequiredMembers lets new ActivityPatch(42) compile without an initializer for
    /// ActivityId; the assignment calls no AddDirtyProperty.
    /// </summary>
    [SetsRequiredMembers]
    public ActivityPatch(int activityId)
    {
        ActivityId = activityId;
    }
}
