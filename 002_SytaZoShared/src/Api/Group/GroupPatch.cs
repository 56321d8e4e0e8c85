/*
 * Describes a partial update to one group, identified by GroupId. Each of the eight optional
 * properties wraps a private field, and its setter passes the property name to the inherited
 * AddDirtyProperty before storing the value. Reads just return the field, and properties that were
 * never assigned stay null.
 */
using System.Diagnostics.CodeAnalysis;

namespace SytaZo.Shared.Api.Group;

public class GroupPatch : Patchable
{
    public required int GroupId { get; init; }

    private string? _name;
    private string? _translatedPublicName;
    private string? _permalink;
    private string? _translatedTerms;
    private int? _typeId;
    private bool? _isCause;
    private bool? _isHidden;
    private int? _objectExtensionId;

    /// <summary>
    /// With this constructor, callers must set GroupId in an object initializer, because the
    /// property is required.
    /// </summary>
    public GroupPatch()
    {
    }

    /// <summary>
    /// SetsRequiredMembers tells the compiler that this constructor assigns GroupId, so callers
    /// need no initializer.
    /// </summary>
    [SetsRequiredMembers]
    public GroupPatch(int groupId)
    {
        GroupId = groupId;
    }

    public string? Name
    {
        get => _name;
        set
        {
            // Assigning null still calls AddDirtyProperty, so clearing a value is reported the
            // same way as setting one.
            AddDirtyProperty(nameof(Name));
            _name = value;
        }
    }

    public string? TranslatedPublicName
    {
        get => _translatedPublicName;
        set
        {
            AddDirtyProperty(nameof(TranslatedPublicName));
            _translatedPublicName = value;
        }
    }

    public string? Permalink
    {
        get => _permalink;
        set
        {
            AddDirtyProperty(nameof(Permalink));
            _permalink = value;
        }
    }

    public string? TranslatedTerms
    {
        get => _translatedTerms;
        set
        {
            AddDirtyProperty(nameof(TranslatedTerms));
            _translatedTerms = value;
        }
    }

    public int? TypeId
    {
        get => _typeId;
        set
        {
            AddDirtyProperty(nameof(TypeId));
            _typeId = value;
        }
    }

    public bool? IsCause
    {
        get => _isCause;
        set
        {
            AddDirtyProperty(nameof(IsCause));
            _isCause = value;
        }
    }

    public bool? IsHidden
    {
        get => _isHidden;
        set
        {
            AddDirtyProperty(nameof(IsHidden));
            _isHidden = value;
        }
    }

    public int? ObjectExtensionId
    {
        get => _objectExtensionId;
        set
        {
            AddDirtyProperty(nameof(ObjectExtensionId));
            _objectExtensionId = value;
        }
    }
}
