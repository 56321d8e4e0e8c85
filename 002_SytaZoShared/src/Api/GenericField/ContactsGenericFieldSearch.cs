/*
 * Carries optional contact ids, group id and role id as nullable search criteria.
 */
using System.Collections.Generic;

namespace SytaZo.Shared.Api.GenericField
{
    public record ContactsGenericFieldSearch(
        IEnumerable<int>? ContactIds,
        int? GroupId,
         int? Roleid);
}
