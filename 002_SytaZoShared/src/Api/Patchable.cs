namespace SytaZo.Shared.Api;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

/// <summary>
/// Base for partial-update bodies: setters record names through AddDirtyProperty, and
/// GetDirtyProperties returns those plus every required member.
/// </summary>
public abstract class Patchable
{
    /// <summary>
    /// A list of dirty fields - NOTE: This is by name, and not case-sensivite. If you use this, then it might be good to be aware of duplicate names on the server side.
    ///
    ///
    /// Note: The class <see cref="SytaZo.Shared.Api.Pagination.PaginatedRequest">PaginatedRequest</see> uses this instead of OPTIONAL in C#
    /// </summary>
    private HashSet<string> _dirtyFields { get; set; } = new();
    /// <summary>
    /// Returns a dictionary where the keys are the Dirty Props on the instance
    /// </summary>
    public virtual IDictionary<string,object?> GetDirtyProperties()
    {
        var dirtyProperties = new Dictionary<string, object?>();
            
        var t = GetType();
            
        // Properties declared required carry RequiredMemberAttribute and are always included under
        // their declared casing.
        var requiredMemberProperties = TypeDescriptor.GetProperties(t).Cast<PropertyDescriptor>()
            .Where(p => p.Attributes.Cast<Attribute>().Any(a => a.GetType() ==  typeof(System.Runtime.CompilerServices.RequiredMemberAttribute))).ToList();
        foreach (var prop in requiredMemberProperties)
        {
            var value = prop.GetValue(this); // Use property descriptor for value retrieval
            dirtyProperties[prop.Name] = value; 
        }
            
        
        // Dirty keys come out lowercase, e.g. "parentactivityid", unlike required keys such as
        // "ActivityId".
        foreach (var s in _dirtyFields)
        {
            // Each stored name must match a public instance property of the concrete type,
            // ignoring case.
            var value = t.GetProperty(s, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase).GetValue(this);
            dirtyProperties[s] = value;
        }
        
        return dirtyProperties;
    }

    public void AddDirtyProperty(string name)
    {
        // Lowercasing merges repeated or differently cased marks into one entry.
        _dirtyFields.Add(name.ToLower());
    }

    public bool IsDirty(string name)
    {
        return _dirtyFields.Contains(name.ToLower());
    }
}
