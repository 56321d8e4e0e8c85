/*
 * Immutable group record with identifiers, type, visibility flags, name and path variants, and
 * optional form links.
 */
using System;
using System.Collections.Generic;
using SytaZo.Shared.Api.General;

namespace SytaZo.Shared.Api.Group;

/// <summary>
/// ContactId and FormLinks are the only nullable members; every other value is required
/// positionally.
/// </summary>
public record GroupDto(int Id, int? ContactId, Guid Guid, int TypeId, bool IsCause, bool IsHidden,
    string TypeIdentifier, string Name, string UrlifiedName, string Path, string RootPath,
    string UrlifiedPath, string PermaLink, string TranslatedTerms, IList<Link>? FormLinks);
