/*
 * Tests the shared extension helpers: converting dates between UTC and the signed-in user's time
 * zone and formatting them, cutting text to a length, and stacking optional sort keys on an
 * IQueryable.
 */
using SytaZo.Shared.Api.User;
using SytaZo.Shared.Extensions;

namespace SytaZo.Tests.Shared;

public class ExtensionTests : ServerContext
{
    [Fact]
    public async Task DateHelpers_FormatAndConvertWithTheUsersTimeZone()
    {
        await SignInAsync();
        var zone = (await Api.GetMe()).Item!.GetTimeZone(out var failed, out _);
        var start = new DateTime(2026, 7, 6, 8, 0, 0, DateTimeKind.Utc);

        // The user's zone is two hours ahead in July, so 08:00 UTC becomes 10:00 local.
        // ToUtcTimezone brings it back to the same UTC value, and a null zone leaves the value
        // unchanged.
        var local = start.ToUserTimezone(zone);

        Assert.False(failed);
        Assert.Equal("2026-07-06, 10:00", local.AsBonigiDateTimeFormat());
        Assert.Equal("2026-07-06", local.AsBonigiDateOnlyFormat());
        Assert.Equal(start, local.ToUtcTimezone(zone));
        Assert.Equal(start, start.ToUserTimezone(null));
    }

    [Fact]
    public void Truncuate_CutsLongTextsAndAddsTwoDots()
    {
        // Keeps the first 15 characters ("Allergier och s") and adds "..", giving 17 characters. A
        // 10-character text is not longer than 15, so it is returned as is.
        Assert.Equal("Allergier och s..", "Allergier och specialkost".Truncuate(15));
        Assert.Equal("Skostorlek", "Skostorlek".Truncuate(15));
    }

    [Fact]
    public void OrderByConditional_OrdersByTheKeysWhoseConditionHolds()
    {
        var rows = new[] { (Name: "Ida", Age: 31), (Name: "Eva", Age: 38), (Name: "Ida", Age: 12) }.AsQueryable();
        var first = true;

        // The expected order is Name ascending, then Age descending. The first call's condition is
        // false, so its Age key has no effect. The second bool picks ascending (true) or
        // descending (false).
        var ordered = rows.OrderByConditional(false, true, ref first, r => r.Age)
            .OrderByConditional(true, true, ref first, r => r.Name)
            .OrderByConditional(true, false, ref first, r => r.Age);

        Assert.Equal([("Eva", 38), ("Ida", 31), ("Ida", 12)], ordered.ToArray());
    }
}
