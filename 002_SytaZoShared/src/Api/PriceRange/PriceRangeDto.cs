/*
 * Immutable price-range data with translated texts, an amount, an optional date window and
 * optional caps, plus the related role and group.
 */
using SytaZo.Shared.Api.Group;
using SytaZo.Shared.Api.Role;

namespace SytaZo.Shared.Api.PriceRange
{
    public record PriceRangeDto(int Id, int? GenericFieldId, int? GenericFieldValueId, string TranslatedName, string TranslatedDescription, decimal Amount, DateTime? StartDate, DateTime? EndDate, int? RoleMax, int? PriceRangeMax, 
        int ParticipantCount, string ActivationCode, DateTime CreatedDate, DateTime? UpdateDate, RoleDto Role, GroupDto Group);
}
