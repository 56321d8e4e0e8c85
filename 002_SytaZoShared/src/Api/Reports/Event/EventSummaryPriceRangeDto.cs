/*
 * Immutable per-price-range counts for event reports; Max and SpotsLeft may be null.
 */
namespace SytaZo.Shared.Api.Reports.Event
{
    public record EventSummaryPriceRangeDto(int PriceRangeId, int? Max, int? SpotsLeft, int Count, int ConfirmedCount, int NonConfirmedCount);
}
