/*
 * Immutable inventory record: an id plus a read-only list of entries.
 */
namespace SytaZo.Shared.Api.GiftCard;

public record GoInventory(
    string Id,
    IReadOnlyList<GoInventoryEntry> InventoryEntries
);
