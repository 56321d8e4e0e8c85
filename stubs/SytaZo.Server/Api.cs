// Stand-in for the SytaZo back end's api/v1 (all but security): every route the shared library calls, each answer
// computed from the in-memory store: filters, orderBy flags, paging, counts, summaries, patches and copies.
using System.Security.Cryptography;
using System.Text.Json;
using DnsClient;
using SytaZo.Shared.Api.Activity;
using SytaZo.Shared.Api.Address;
using SytaZo.Shared.Api.ApiKey;
using SytaZo.Shared.Api.BankAccount;
using SytaZo.Shared.Api.Contact;
using SytaZo.Shared.Api.Event;
using SytaZo.Shared.Api.General;
using SytaZo.Shared.Api.GenericField;
using SytaZo.Shared.Api.GiftCard;
using SytaZo.Shared.Api.Logs;
using SytaZo.Shared.Api.Member;
using SytaZo.Shared.Api.Participant;
using SytaZo.Shared.Api.Reports.Event;
using SytaZo.Shared.Api.SettingRow;
using SytaZo.Shared.Api.Setup;
using SytaZo.Shared.Api.ShortUrl;
using SytaZo.Shared.Api.SystemLog;
using SytaZo.Shared.Api.TokenGenerator;
using static SytaZo.Server.Http;

namespace SytaZo.Server;

// A PATCH body as Patchable writes it: the required id in PascalCase and one lower-cased key per property set.
public class Patch
{
    readonly Dictionary<string, JsonElement> _d = new(StringComparer.OrdinalIgnoreCase);
    public Patch(Dictionary<string, JsonElement> body) { foreach (var kv in body) _d[kv.Key] = kv.Value; }
    public bool Has(string k) => _d.ContainsKey(k);
    public int Id(string k) => _d.TryGetValue(k, out var v) && v.ValueKind == JsonValueKind.Number ? v.GetInt32() : 0;
    void On(string k, Action<JsonElement?> set) { if (_d.TryGetValue(k, out var v)) set(v.ValueKind == JsonValueKind.Null ? null : v); }
    public void Str(string k, Action<string?> set) => On(k, v => set(v?.GetString()));
    public void Int(string k, Action<int?> set) => On(k, v => set(v?.GetInt32()));
    public void Bool(string k, Action<bool?> set) => On(k, v => set(v?.GetBoolean()));
    public void Date(string k, Action<DateTime?> set) => On(k, v => set(v?.GetDateTime()));
}

public static class Api
{
    const StringComparison Ic = StringComparison.OrdinalIgnoreCase;

    static IdDto Id(int id, string url) => new(id, new Uri(url, UriKind.Relative));

    static void PatchDated(Patch p, Dated x)
    {
        p.Int("typeid", v => x.TypeId = v ?? x.TypeId); p.Int("groupid", v => x.GroupId = v); p.Int("addressid", v => x.AddressId = v);
        p.Int("maxparticipants", v => x.Max = v); p.Bool("allowstandby", v => x.AllowStandby = v); p.Bool("isactive", v => x.IsActive = v);
        p.Str("name", v => x.Name = v); p.Str("translateddescription", v => x.Description = v);
        p.Date("startdate", v => x.Start = v); p.Date("enddate", v => x.End = v); p.Date("registrationstart", v => x.RegStart = v);
        p.Date("registrationend", v => x.RegEnd = v); p.Date("lastpaydate", v => x.LastPay = v);
        p.Date("publicfrom", v => x.PublicFrom = v); p.Date("publicto", v => x.PublicTo = v);
    }

    static string? DatedError(Dated x) => x.End < x.Start ? "invalidEndDate" : x.PublicTo < x.PublicFrom ? "invalidPublicToDate" : null;

    static string? PermaLinkError(string l) =>
        l.Length < 3 ? "invalidPermaLink-TooSmall"
        : l.Length > 100 ? "invalidPermaLink-TooBig"
        : !l.All(c => c is >= 'a' and <= 'z' or >= '0' and <= '9' or '-') ? "invalidPermaLink-IllegalCharacters"
        : !Uri.IsWellFormedUriString($"https://host.example/event/{l}", UriKind.Absolute) ? "invalidPermaLink-UriValidationFailure" : null;

    static Func<RoleRow, bool> RoleFilter(HttpRequest r, Store s)
    {
        int[]? types = r.Is("roleTypeIds"), roles = r.Is("roleIds");
        var identifiers = r.Ss("roleTypeIdentifiers");
        return x => (types == null || types.Contains(x.TypeId)) && (roles == null || roles.Contains(x.Id))
            && (identifiers == null || identifiers.Contains(s.Type(x.TypeId)!.Identifier, StringComparer.OrdinalIgnoreCase));
    }

    // Counts of an event's participants by role type, role and price range; spots left from the maxima.
    static EventSummaryDto Summary(Store s, EventRow e, Func<RoleRow, bool> keep, int[]? priceIds)
    {
        var roles = s.D.Roles.Where(x => x.GroupId == e.GroupId && keep(x)).ToList();
        var parts = s.D.Participants.Where(p => roles.Any(x => x.Id == p.RoleId) && (priceIds == null || priceIds.Contains(p.PriceRangeId ?? 0))).ToList();
        static (int All, int Confirmed, int Other) Count(IEnumerable<ParticipantRow> ps) =>
            (ps.Count(), ps.Count(p => p.Confirmed == true), ps.Count(p => p.Confirmed != true));
        var types = roles.GroupBy(x => x.TypeId).Select(t =>
        {
            var roleRows = t.Select(role =>
            {
                var rp = parts.Where(p => p.RoleId == role.Id).ToList();
                var prices = s.D.PriceRanges.Where(pr => pr.RoleId == role.Id && (priceIds == null || priceIds.Contains(pr.Id))).Select(pr =>
                {
                    var (n, c, o) = Count(rp.Where(p => p.PriceRangeId == pr.Id));
                    return new EventSummaryPriceRangeDto(pr.Id, pr.Max, pr.Max - n, n, c, o);
                }).ToList();
                var (rn, rc, ro) = Count(rp);
                return new EventSummaryRoleDto(role.Id, role.Max, role.Max - rn, rn, rc, ro, prices);
            }).ToList();
            var (tn, tc, to) = Count(parts.Where(p => t.Any(x => x.Id == p.RoleId)));
            return new EventSummaryRoleTypeDto(t.Key, s.Type(t.Key)!.Identifier, tn, tc, to, roleRows);
        }).ToList();
        var (all, confirmed, other) = Count(parts);
        var taken = parts.Count(p => s.Type(s.Role(p.RoleId)!.TypeId)!.Identifier != "role_event_standby");
        return new EventSummaryDto(e.Id, e.Max, e.Max - taken, all, confirmed, other, types);
    }

    static IResult Participants(HttpRequest r, Store s, int? groupId)
    {
        int? contactId = r.I("contactId"), roleId = r.I("roleId"), roleTypeId = r.I("roleTypeId");
        string? identityNumber = r.S("identityNumber"), first = r.S("firstName"), last = r.S("lastName"), full = r.S("fullName");
        var confirmed = r.NB("isConfirmed");
        return r.Page(s.ParticipantsIn(groupId ?? 0).Select(p => s.ToDto(p)).Where(p => (contactId == null || p.ContactId == contactId)
                && p.IdentityNumber?.Replace("-", "").Has(identityNumber?.Replace("-", "")) == true && p.FirstName.Has(first) && p.LastName.Has(last) && $"{p.FirstName} {p.LastName}".Has(full)
                && (roleId == null || p.RoleId == roleId) && (roleTypeId == null || s.Role(p.RoleId)!.TypeId == roleTypeId)
                && (confirmed == null || (p.IsConfirmed ?? false) == confirmed))
            .Sort(r.B("orderByDescending"), p => p.ContactId, (r.B("orderByIsConfirmed"), p => p.IsConfirmed), (r.B("orderByStatus"), p => p.StatusName),
                (r.B("orderByFirstName"), p => p.FirstName), (r.B("orderByLastName"), p => p.LastName), (r.B("orderByFullName"), p => $"{p.FirstName} {p.LastName}"),
                (r.B("orderByRole"), p => p.RoleName), (r.B("orderByRoleType"), p => p.RoleTypeName), (r.B("orderById"), p => p.ContactId),
                (r.B("orderByIdentityNumber"), p => p.IdentityNumber)));
    }

    static Gobasket Basket(Store s, GiftCardConfig cfg, UserRow u, List<GoDelivery> deliveries, string reference, GoBuyer? buyer, string? currency)
    {
        var total = deliveries.SelectMany(d => d.ProductLines).Sum(l => l.TotalPriceWithDiscountNoTax);
        var now = DateTime.UtcNow; var id = Guid.NewGuid().ToString();
        currency ??= s.D.GiftCardProducts.Where(p => p.ConfigId == cfg.ConfigId).SelectMany(p => p.Product.DeliveryMethods)
            .SelectMany(d => d.Inventory.InventoryEntries).Select(e => e.PriceCurrency).FirstOrDefault() ?? "";
        var basket = new Gobasket(id, 0, total, total, total, deliveries, [], currency,
            buyer ?? new GoBuyer($"{s.D.Client.Id}", "Organization", s.D.Client.Name, null!, u.Email, ""), $"{u.Id}", cfg.SalesChannel, now, now,
            $"GO-{s.Baskets.Count + 1:D6}", "Draft", reference);
        s.Baskets[id] = basket;
        return basket;
    }

    public static void MapApi(this WebApplication app)
    {
        var api = app.MapGroup("api/v1");

        // Groups
        api.MapGet("group", (HttpRequest r, Store s) =>
        {
            string[]? types = r.Ss("types"), exclude = r.Ss("excludeTypes"), guids = r.Ss("guids");
            var ids = r.Is("ids");
            string? child = r.S("mustBeAllowedChildOfType"), name = r.S("name"), path = r.S("path"), module = r.S("hasConnectionToModule"), noModule = r.S("hasNoConnectionToModule");
            return r.Page(s.D.Groups.Where(g => (ids == null || ids.Contains(g.Id)) && (module == null || s.Modules(g).Contains(module, StringComparer.OrdinalIgnoreCase))
                    && (noModule == null || !s.Modules(g).Contains(noModule, StringComparer.OrdinalIgnoreCase))
                    && (child == null || s.Type(g.TypeId)!.Allows.Contains(child, StringComparer.OrdinalIgnoreCase)))
                .Select(g => s.ToDto(g)).Where(g => (types == null || types.Contains(g.TypeIdentifier, StringComparer.OrdinalIgnoreCase))
                    && (exclude == null || !exclude.Contains(g.TypeIdentifier, StringComparer.OrdinalIgnoreCase))
                    && (guids == null || guids.Contains(g.Guid.ToString(), StringComparer.OrdinalIgnoreCase))
                    && g.Name.Has(name) && (path == null || g.Path.StartsWith(path, Ic)))
                .Sort(r.B("orderByDescending"), g => g.Id, (r.B("orderByType"), g => g.TypeIdentifier), (r.B("orderByName"), g => g.Name),
                    (r.B("orderByPath"), g => g.Path), (r.B("orderById"), g => g.Id)));
        });
        api.MapGet("group/{id:int}", (int id, Store s) => s.Group(id) is GroupRow g ? Results.Ok(s.ToDto(g)) : Results.NotFound());
        api.MapPatch("group", (Dictionary<string, JsonElement> body, Store s) =>
        {
            var p = new Patch(body);
            if (s.Group(p.Id("GroupId")) is not GroupRow old) return Results.NotFound();
            var g = Store.Clone(old);
            p.Str("name", v => g.Name = v ?? g.Name); p.Str("translatedpublicname", v => g.PublicName = v);
            p.Str("permalink", v => g.PermaLink = string.IsNullOrEmpty(v) ? null : v); p.Str("translatedterms", v => g.Terms = v);
            p.Int("typeid", v => g.TypeId = v ?? g.TypeId); p.Bool("iscause", v => g.IsCause = v ?? g.IsCause);
            p.Bool("ishidden", v => g.IsHidden = v ?? g.IsHidden); p.Int("objectextensionid", v => g.ObjectExtensionId = v);
            if (p.Has("name") && s.D.Groups.Any(x => x.Id != g.Id && x.ParentId == g.ParentId && x.Name.Equals(g.Name.Trim(), Ic)))
                return Bad("nameNotUniqueAmongSiblings");
            if (p.Has("permalink") && g.PermaLink is string link)
            {
                if (PermaLinkError(link) is string error) return Bad(error);
                if (s.D.Groups.Any(x => x.Id != g.Id && link.Equals(x.PermaLink, Ic))) return Bad("permalinkNotUnique");
            }
            s.D.Groups[s.D.Groups.IndexOf(old)] = g;
            return Results.Ok(Id(g.Id, $"api/v1/group/{g.Id}"));
        });

        // Events
        api.MapGet("event", (HttpRequest r, Store s) =>
        {
            var ids = r.Is("ids"); var name = r.S("groupNameContains");
            return r.Page(s.D.Events.Where(e => (ids == null || ids.Contains(e.Id)) && s.Group(e.GroupId)!.Name.Has(name))
                .Sort(r.B("orderByDescending"), e => e.Id, (r.B("orderByEventName"), e => e.Name), (r.B("orderByGroupName"), e => s.Group(e.GroupId)!.Name),
                    (r.B("orderByPublishFrom"), e => e.PublicFrom), (r.B("orderByPublishedTo"), e => e.PublicTo),
                    (r.B("orderByStartDate"), e => e.Start), (r.B("orderByEndDate"), e => e.End))
                .Select(e => s.ToDto(e)));
        });
        api.MapPatch("event", (Dictionary<string, JsonElement> body, Store s) =>
        {
            var p = new Patch(body);
            if (s.D.Events.FirstOrDefault(e => e.Id == p.Id("EventId")) is not EventRow old) return Results.NotFound();
            var e = Store.Clone(old);
            PatchDated(p, e);
            p.Str("translatedregistrationterms", v => e.Terms = v);
            if (s.Group(e.GroupId) is null) return Bad("invalidGroupId");
            if (DatedError(e) is string error) return Bad(error);
            s.D.Events[s.D.Events.IndexOf(old)] = e;
            return Results.Ok(Id(e.Id, $"api/v1/event?ids={e.Id}"));
        });
        api.MapPost("event/{eventId:int}/participant/claim/search", (int eventId, EventParticipantClaimSearch body, HttpRequest r, Store s) =>
        {
            if (s.D.Events.FirstOrDefault(e => e.Id == eventId) is not EventRow ev) return Results.NotFound();
            return r.Page(s.D.Claims.Where(c => s.Price(c.PriceRangeId)?.GroupId == ev.GroupId && (body.ContactIds == null || body.ContactIds.Contains(c.ContactId)))
                .OrderBy(c => c.Id).Select(c =>
                {
                    var pr = s.Price(c.PriceRangeId)!;
                    var payments = s.D.Payments.Where(p => p.ClaimId == c.Id).OrderBy(p => p.Date).ToList();
                    var paid = payments.Sum(p => p.Amount); var last = payments.LastOrDefault();
                    var confirmed = s.D.Participants.Any(p => p.ContactId == c.ContactId && p.RoleId == pr.RoleId && p.Confirmed == true);
                    return new EventClaimDto(c.Id, c.ContactId, confirmed, paid >= pr.Amount, s.Role(pr.RoleId)!.Name, pr.Id, pr.Amount, paid, pr.Amount - paid,
                        last?.Date, last?.Type, c.Ocr, s.D.BankAccounts.FirstOrDefault(b => b.Id == last?.BankAccountId)?.Number);
                }));
        });
        // A new group under the chosen parent, with the event's roles, price ranges and generic fields; dates moved to the new start.
        api.MapPost("event/copy", (EventCopyBody b, Store s) =>
        {
            var src = s.D.Events.FirstOrDefault(e => e.Id == b.EventId); var parent = s.Group(b.ParentGroupId);
            if (src is null || parent is null) return Results.NotFound();
            var srcGroup = s.Group(src.GroupId)!; var name = (b.Name ?? "").Trim();
            if (!s.Type(parent.TypeId)!.Allows.Contains(s.Type(srcGroup.TypeId)!.Identifier)) return Bad("invalidParentGroup");
            if (name.Length == 0) return Bad("invalidName");
            if (s.D.Groups.Any(g => g.ParentId == parent.Id && g.Name.Equals(name, Ic))) return Bad("nameNotUniqueAmongSiblings");
            var shift = src.Start is DateTime start ? b.StartDate - start : TimeSpan.Zero;
            var now = DateTime.UtcNow;
            var group = Store.Clone(srcGroup);
            group.Id = Store.Next(s.D.Groups, g => g.Id); group.ParentId = parent.Id; group.Name = name; group.PermaLink = null;
            s.D.Groups.Add(group);
            var ev = Store.Clone(src);
            ev.Id = Store.Next(s.D.Events, e => e.Id); ev.GroupId = group.Id; ev.Name = name; ev.IsActive = false;
            ev.Shift(shift); ev.Start = b.StartDate;
            if (s.D.Addresses.FirstOrDefault(a => a.Id == src.AddressId) is AddressRow address)
            {
                var copy = Store.Clone(address); copy.Id = Store.Next(s.D.Addresses, a => a.Id); copy.Created = now; copy.Updated = null;
                s.D.Addresses.Add(copy); ev.AddressId = copy.Id;
            }
            s.D.Events.Add(ev);
            var roleIds = new Dictionary<int, int>(); var fieldIds = new Dictionary<int, int>(); var valueIds = new Dictionary<int, int>();
            foreach (var role in s.D.Roles.Where(x => x.GroupId == srcGroup.Id).ToList())
            {
                var copy = Store.Clone(role); copy.Id = Store.Next(s.D.Roles, x => x.Id); copy.GroupId = group.Id; copy.Created = now;
                s.D.Roles.Add(copy); roleIds[role.Id] = copy.Id;
            }
            foreach (var field in s.D.GenericFields.Where(f => f.GroupIds.Contains(srcGroup.Id)).ToList())
            {
                var copy = Store.Clone(field); copy.Id = Store.Next(s.D.GenericFields, f => f.Id); copy.GroupIds = [group.Id];
                copy.RoleIds = field.RoleIds.Select(id => roleIds.GetValueOrDefault(id, id)).ToArray(); copy.Created = now;
                s.D.GenericFields.Add(copy); fieldIds[field.Id] = copy.Id;
                foreach (var value in s.D.GenericValues.Where(v => v.FieldId == field.Id && v.ContactId == null).ToList())
                {
                    var valueCopy = Store.Clone(value); valueCopy.Id = Store.Next(s.D.GenericValues, v => v.Id); valueCopy.FieldId = copy.Id; valueCopy.Created = now;
                    s.D.GenericValues.Add(valueCopy); valueIds[value.Id] = valueCopy.Id;
                }
            }
            foreach (var price in s.D.PriceRanges.Where(p => p.GroupId == srcGroup.Id).ToList())
            {
                var copy = Store.Clone(price); copy.Id = Store.Next(s.D.PriceRanges, p => p.Id); copy.GroupId = group.Id; copy.RoleId = roleIds[price.RoleId];
                copy.GenericFieldId = price.GenericFieldId is int f ? fieldIds.GetValueOrDefault(f, f) : null;
                copy.GenericFieldValueId = price.GenericFieldValueId is int v ? valueIds.GetValueOrDefault(v, v) : null;
                copy.Start += shift; copy.End += shift; copy.Created = now;
                s.D.PriceRanges.Add(copy);
            }
            return Results.Ok(Id(ev.Id, $"api/v1/event?ids={ev.Id}"));
        });

        // Reports
        api.MapGet("report/event/summary", (HttpRequest r, Store s) =>
        {
            var ids = r.Is("eventIds");
            if (ids is not { Length: > 0 }) return Bad("eventIds is required");
            var keep = RoleFilter(r, s); var priceIds = r.Is("priceRangeIds");
            return Results.Ok(s.D.Events.Where(e => ids.Contains(e.Id)).Select(e => Summary(s, e, keep, priceIds)).ToList());
        });
        api.MapGet("report/event/statistics", (HttpRequest r, Store s) =>
        {
            if (s.D.Events.FirstOrDefault(e => e.Id == r.I("eventId")) is not EventRow e) return Results.NotFound();
            var keep = RoleFilter(r, s);
            var roles = s.D.Roles.Where(x => x.GroupId == e.GroupId && keep(x)).ToList();
            var parts = s.D.Participants.Where(p => roles.Any(x => x.Id == p.RoleId)).ToList();
            List<DateTime> days = parts.Count == 0 ? [] : Enumerable.Range(0, (parts.Max(p => p.Registered.Date) - parts.Min(p => p.Registered.Date)).Days + 1)
                .Select(d => parts.Min(p => p.Registered.Date).AddDays(d)).ToList();
            return Results.Ok(new EventStatisticsDto(e.Id, true, roles.Select(role => new EventDateStatisticDto(role.Id, role.Name,
                days.Select(d => new EventDailyStatisticDto(d, parts.Count(p => p.RoleId == role.Id && p.Registered.Date == d))).ToList())).ToList()));
        });

        // Roles, price ranges, types, setting rows
        api.MapGet("role", (HttpRequest r, Store s) =>
        {
            int[]? ids = r.Is("ids"), typeIds = r.Is("typeIds"), groupIds = r.Is("groupIds");
            string[]? identifiers = r.Ss("identifiers"), typeIdentifiers = r.Ss("typeIdentifiers");
            return r.Page(s.D.Roles.Where(x => (ids == null || ids.Contains(x.Id)) && (typeIds == null || typeIds.Contains(x.TypeId))
                && (groupIds == null || groupIds.Contains(x.GroupId)) && (identifiers == null || identifiers.Contains(x.Identifier, StringComparer.OrdinalIgnoreCase))
                && (typeIdentifiers == null || typeIdentifiers.Contains(s.Type(x.TypeId)!.Identifier, StringComparer.OrdinalIgnoreCase))).Select(x => s.ToDto(x)));
        });
        api.MapGet("pricerange", (HttpRequest r, Store s) =>
        {
            int[]? roleIds = r.Is("roleIds"), groupIds = r.Is("groupIds"), fieldIds = r.Is("genericFieldIds");
            decimal? min = r.M("minAmount"), max = r.M("maxAmount");
            return r.Page(s.D.PriceRanges.Where(p => (roleIds == null || roleIds.Contains(p.RoleId)) && (groupIds == null || groupIds.Contains(p.GroupId))
                && (fieldIds == null || p.GenericFieldId is int f && fieldIds.Contains(f)) && (min == null || p.Amount >= min) && (max == null || p.Amount <= max))
                .Select(p => s.ToDto(p)));
        });
        api.MapGet("type", (HttpRequest r, Store s) =>
        {
            var ids = r.Is("ids"); var identifiers = r.Ss("identifiers"); var typeName = r.S("typeName");
            return r.Page(s.D.Types.Where(t => (ids == null || ids.Contains(t.Id)) && (identifiers == null || identifiers.Contains(t.Identifier, StringComparer.OrdinalIgnoreCase))
                && (typeName == null || t.TypeName.Equals(typeName, Ic))).Select(t => s.ToDto(t)));
        });
        api.MapGet("type/{id:int}", (int id, Store s) => s.Type(id) is TypeRow t ? Results.Ok(s.ToDto(t)) : Results.NotFound());
        static SettingRowDto Setting(SettingValueRow x) => new(x.Id, x.SettingId, x.Identifier, x.Value, x.Created, null, 1);
        api.MapGet("settingrow/{parent}/{row}", (string parent, string row, Store s) =>
            s.SettingValue(parent, row) is SettingValueRow x ? Results.Ok(Setting(x)) : Results.NotFound());
        api.MapGet("settingrow", (HttpRequest r, Store s) =>
        {
            var identifiers = r.Ss("settingIdentifiers");
            return r.Page(s.D.SettingRows.Where(x => identifiers == null
                || identifiers.Contains(s.D.Settings.First(p => p.Id == x.SettingId).Identifier, StringComparer.OrdinalIgnoreCase)).Select(Setting));
        });

        // Activities
        api.MapPost("activity", (ActivityPost b, HttpContext c, Store s) =>
        {
            var type = s.D.Types.FirstOrDefault(t => t.Id == b.Type?.Id || (b.Type?.Id == null && t.Identifier.Equals(b.Type?.Identifier, Ic)));
            var ev = s.D.Events.FirstOrDefault(e => e.Id == b.EventId);
            if (type is null) return Bad("invalidType");
            if (b.EventId != null && ev is null) return Results.NotFound();
            var a = new ActivityRow
            {
                Id = Store.Next(s.D.Activities, x => x.Id), TypeId = type.Id, EventId = b.EventId, GroupId = b.GroupId ?? ev?.GroupId, Name = b.Name,
                Description = b.Description, Start = b.StartDate, End = b.EndDate, PublicFrom = b.PublicFrom, PublicTo = b.PublicTo,
                RegStart = b.RegistrationStart, RegEnd = b.RegistrationEnd, LastPay = b.LastPayDate, Max = b.MaxParticipants, AllowStandby = b.AllowStandby,
                AddressId = b.AddressId, ParentId = b.ParentActivityId, DocumentId = b.DocumentId, IsActive = b.IsActive, AuthorContactId = c.Me().User.ContactId,
            };
            if (DatedError(a) is string error) return Bad(error);
            s.D.Activities.Add(a);
            return Results.Ok(Id(a.Id, $"api/v1/activity/{a.Id}"));
        });
        api.MapPost("activity/search", (ActivitySearchBody b, HttpRequest r, Store s) => r.Page(s.D.Activities
            .Where(a => (b.Ids == null || b.Ids.Contains(a.Id)) && (b.EventId == null || a.EventId == b.EventId) && (b.GroupId == null || a.GroupId == b.GroupId)
                && (b.ContactId == null || s.ParticipantsIn(a.GroupId ?? 0).Any(p => p.ContactId == b.ContactId))
                && (b.IsActive == null || (a.IsActive ?? false) == b.IsActive) && (b.GroupNameContains == null || (s.Group(a.GroupId)?.Name).Has(b.GroupNameContains))
                && (b.FromStartDate == null || a.Start >= b.FromStartDate) && (b.ToEndDate == null || a.End <= b.ToEndDate))
            .Sort(b.OrderByDecending, a => a.Id, (b.OrderByActivityName, a => a.Name), (b.OrderByGroupName, a => s.Group(a.GroupId)?.Name),
                (b.OrderByPublishFrom, a => a.PublicFrom), (b.OrderByPublishTo, a => a.PublicTo), (b.OrderByStartDate, a => a.Start), (b.OrderByEndDate, a => a.End))
            .Select(a => new ActivityDto(a.Id, a.EventId, a.GroupId, a.TypeId, a.AddressId, a.AuthorContactId, a.Name, a.Description, a.Max, a.IsActive,
                a.GroupId is int g ? Store.Guid(1, g) : null, a.Start, a.End, a.RegStart, a.RegEnd, a.LastPay, a.PublicFrom, a.PublicTo))));
        api.MapPatch("activity", (Dictionary<string, JsonElement> body, Store s) =>
        {
            var p = new Patch(body);
            if (s.D.Activities.FirstOrDefault(a => a.Id == p.Id("ActivityId")) is not ActivityRow old) return Results.NotFound();
            var a = Store.Clone(old);
            PatchDated(p, a);
            p.Int("parentactivityid", v => a.ParentId = v);
            if (DatedError(a) is string error) return Bad(error);
            s.D.Activities[s.D.Activities.IndexOf(old)] = a;
            return Results.Ok(Id(a.Id, $"api/v1/activity/{a.Id}"));
        });

        // Addresses
        api.MapGet("address/{id:int}", (int id, Store s) => s.D.Addresses.FirstOrDefault(a => a.Id == id) is AddressRow a ? Results.Ok(s.ToDto(a)) : Results.NotFound());
        api.MapPost("address", (AddressPost b, Store s) =>
        {
            if (s.D.Countries.FirstOrDefault(c => c.Code.Equals(b.CountryCode, Ic)) is not CountryRow country) return Bad("invalidCountryCode");
            var a = new AddressRow
            {
                Id = Store.Next(s.D.Addresses, x => x.Id), CountryId = country.Id, Name = b.Name ?? "", Address1 = b.CoAddress ?? "", Address2 = b.Address2,
                Address3 = b.Address3, PostalCode = b.PostalCode, City = b.City, Description = b.Description, Latitude = b.Latitude, Longitude = b.Longitude,
                Created = DateTime.UtcNow,
            };
            s.D.Addresses.Add(a);
            return Results.Ok(Id(a.Id, $"api/v1/address/{a.Id}"));
        });
        api.MapPut("address", (AddressPut b, Store s) =>
        {
            if (s.D.Addresses.FirstOrDefault(x => x.Id == b.AddressId) is not AddressRow a) return Results.NotFound();
            if (!a.IsUpdateAllowed) return Bad("updateNotAllowed");
            a.Name = b.Name ?? a.Name; a.Address1 = b.CoAddress ?? a.Address1; a.Address2 = b.Address2 ?? a.Address2; a.Address3 = b.Address3 ?? a.Address3;
            a.PostalCode = b.PostalCode ?? a.PostalCode; a.City = b.City ?? a.City; a.Description = b.Description ?? a.Description;
            a.IsUpdateAllowed = b.IsUpdateAllowed ?? a.IsUpdateAllowed; a.Longitude = b.Longitude ?? a.Longitude; a.Latitude = b.Latitude ?? a.Latitude;
            a.Updated = DateTime.UtcNow;
            return Results.Ok(Id(a.Id, $"api/v1/address/{a.Id}"));
        });

        // Contacts, members, participants
        api.MapGet("contact/me", (HttpContext c, Store s) => s.Contact(c.Me().User.ContactId) is ContactRow x ? Results.Ok(s.ToDto(x)) : Results.NotFound());
        api.MapGet("contact/{id:int}", (int id, Store s) => s.Contact(id) is ContactRow x ? Results.Ok(s.ToDto(x)) : Results.NotFound());
        api.MapPost("contact/search", (ContactGetSearchBody b, HttpRequest r, Store s) =>
        {
            static string Digits(string? v) => new((v ?? "").Where(char.IsAsciiDigit).ToArray());
            return r.Page(s.D.Contacts.Where(c => (b.ContactIds == null || b.ContactIds.Contains(c.Id)) && (b.IgnoreContactIds == null || !b.IgnoreContactIds.Contains(c.Id))
                    && (b.GroupId == null || s.ParticipantsIn(b.GroupId.Value).Any(p => p.ContactId == c.Id) || s.D.Members.Any(m => m.GroupId == b.GroupId && m.ContactId == c.Id))
                    && (b.IdentityNumber == null || Digits(c.IdentityNumber).Contains(Digits(b.IdentityNumber)))
                    && string.Join(' ', new[] { c.FirstName, c.MiddleName, c.LastName }.Where(n => n.Length > 0)).Has(b.Name)
                    && c.FirstName.Has(b.FirstName) && c.LastName.Has(b.LastName)
                    && (b.EmailAddress == null || c.Emails.Any(e => e.Address.Has(b.EmailAddress)))
                    && (b.PhoneNumber == null || c.Phones.Any(p => Digits(p.Number).Contains(Digits(b.PhoneNumber))))
                    && (b.IsSmsContactAllowed == null || c.Phones.Any(p => p.Sms) == b.IsSmsContactAllowed)
                    && (b.IsPhoneContactAllowed == null || c.Phones.Any(p => p.Allowed) == b.IsPhoneContactAllowed)
                    && (b.IsEmailContactAllowed == null || c.Emails.Any(e => e.Allowed) == b.IsEmailContactAllowed))
                .Sort(b.OrderByDescending, c => c.Id, (b.OrderByContactId, c => c.Id), (b.OrderByFirstName, c => c.FirstName),
                    (b.OrderByLastName, c => c.LastName), (b.OrderByIdentityNumber, c => c.IdentityNumber))
                .Select(c => s.ToDto(c)));
        });
        api.MapPost("member/search", (MemberSearchPostBody b, HttpRequest r, Store s) => r.Page(s.D.Members
            .Where(m => (b.ContactIds == null || b.ContactIds.Contains(m.ContactId)) && (b.MemberIds == null || b.MemberIds.Contains(m.Id))
                && (b.MemberNumbers == null || b.MemberNumbers.Any(n => $"{n}" == m.Number)) && (b.GroupId == null || m.GroupId == b.GroupId)
                && (b.IncludeActive != true || m.IsActive == true) && (b.IncludePaid != true || m.Paid))
            .OrderBy(m => m.Id).Select(m =>
            {
                var c = s.Contact(m.ContactId)!; TypeRow ct = s.Type(c.TypeId)!, mt = s.Type(m.MemberTypeId)!;
                return new MemberDto(m.ContactId, m.GroupId, s.Group(m.GroupId)!.Name, m.Id, m.Number, c.FirstName, c.LastName,
                    new SlimType(ct.Id, ct.Identifier, ct.Name), new SlimType(mt.Id, mt.Identifier, mt.Name), m.PeriodId, m.PeriodName, m.MembershipId,
                    m.MembershipName, m.Start, m.End, m.Activation, m.Cost, m.IsGrace, m.IsActive, m.IsFamily, m.PrimaryContactId);
            })));
        api.MapGet("participant/event/{eventId:int}", (int eventId, HttpRequest r, Store s) =>
            s.D.Events.FirstOrDefault(e => e.Id == eventId) is EventRow e ? Participants(r, s, e.GroupId) : Results.NotFound());
        api.MapGet("participant/activity/{activityId:int}", (int activityId, HttpRequest r, Store s) =>
            s.D.Activities.FirstOrDefault(a => a.Id == activityId) is ActivityRow a ? Participants(r, s, a.GroupId) : Results.NotFound());
        api.MapGet("participant/logs", (HttpRequest r, Store s) =>
        {
            int? contactId = r.I("contactId"), roleId = r.I("roleId"), groupId = r.I("groupId"), activityId = r.I("activityId");
            return r.Page(s.D.ParticipantLogs.Where(l => (contactId == null || l.ContactId == contactId) && (roleId == null || l.RoleId == roleId)
                    && (groupId == null || l.GroupId == groupId) && (activityId == null || l.ActivityId == activityId)).OrderBy(l => l.TimeStamp)
                .Select(l => new ParticipantLogDto(l.Id, l.TypeId, l.TimeStamp, s.Type(l.TypeId)?.Identifier ?? "", l.Text.Length > 0 ? l.Text : s.Type(l.TypeId)?.Name ?? "", l.IsSetByUser)));
        });
        api.MapPost("participant/logs", (ParticipantLogAddPost b, Store s) =>
        {
            var group = s.D.Groups.FirstOrDefault(g => g.Id == b.Group?.Id || (b.Group?.Id == null && g.Name.Equals(b.Group?.TranslatedName, Ic)));
            var role = s.D.Roles.FirstOrDefault(x => x.GroupId == group?.Id && (x.Id == b.Role?.Id || (b.Role?.Id == null && x.Identifier.Equals(b.Role?.Identifier, Ic))));
            var type = s.D.Types.FirstOrDefault(t => t.Id == b.Type?.Id || (b.Type?.Id == null && t.Identifier.Equals(b.Type?.Identifier, Ic)));
            if (s.Contact(b.ContactId) is null || group is null || role is null || type is null) return Results.NotFound();
            var log = new LogRow
            {
                Id = Store.Next(s.D.ParticipantLogs, l => l.Id), ContactId = b.ContactId, TypeId = type.Id, RoleId = role.Id, GroupId = group.Id,
                ActivityId = b.Activity?.Id, TimeStamp = b.TimeStamp ?? DateTime.UtcNow, IsSetByUser = b.IsSetByUser,
            };
            s.D.ParticipantLogs.Add(log);
            return Results.Ok(new SingleValueBody($"{log.Id}"));
        });

        // Generic fields and collections
        api.MapGet("genericField", (HttpRequest r, Store s) =>
        {
            int? typeId = r.I("typeId"), groupId = r.I("groupId"), roleId = r.I("roleId");
            return r.Page(s.D.GenericFields.Where(f => (typeId == null || f.TypeIds.Contains(typeId.Value)) && (groupId == null || f.GroupIds.Contains(groupId.Value))
                && (roleId == null || f.RoleIds.Contains(roleId.Value))).OrderBy(f => f.Sort).ThenBy(f => f.Id).Select(f => s.ToDto(f)));
        });
        api.MapGet("genericField/contact/{contactId:int}", (int contactId, HttpRequest r, Store s) =>
            r.Page(s.ContactValues([contactId], r.I("groupId"), r.I("roleId")).Select(s.ToContactDto)));
        api.MapPost("genericField/contact/search", (ContactsGenericFieldSearch b, HttpRequest r, Store s) =>
            r.Page(s.ContactValues(b.ContactIds, b.GroupId, b.Roleid).Select(s.ToContactDto)));
        api.MapGet("genericCollection/{id:int}", (int id, Store s) => s.D.GenericCollections.FirstOrDefault(c => c.Id == id) is CollectionRow c
            ? Results.Ok(new GenericCollectionDto(c.Id, c.Identifier, c.Name, c.Description, c.GuiType, c.IsGlobal, c.Created, null,
                s.D.GenericFields.Where(f => f.CollectionId == c.Id).OrderBy(f => f.Sort).Select(f => s.ToDto(f)).ToList()))
            : Results.NotFound());

        // Bank accounts and API keys
        api.MapGet("bankAccount", (HttpRequest r, Store s) =>
        {
            var asked = r.I("groupId") != null || r.S("groupGuid") != null;
            var group = r.I("groupId") is int id ? s.Group(id) : s.D.Groups.FirstOrDefault(g => Store.Guid(1, g.Id).ToString().Equals(r.S("groupGuid"), Ic));
            if (asked && group is null) return Results.NotFound();
            var line = group is null ? null : s.Ancestry(group).Select(g => g.Id).ToList();
            return r.Page(s.D.BankAccounts.Where(b => line == null || line.Contains(b.GroupId))
                .Select(b => new BankAccountDto(b.Id, b.TypeId, b.ControlTypeId, b.Name, b.Number, b.Autogiro, b.Created, null)));
        });
        api.MapPut("apikey", (ApiKeyPut b, HttpContext c, Store s) =>
        {
            var now = DateTime.UtcNow;
            var key = b.Id is int id ? s.D.ApiKeys.FirstOrDefault(k => k.Id == id) : new ApiKeyDto(Store.Next(s.D.ApiKeys, k => k.Id),
                Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(24)), null, null, now, null, null, null, c.Me().User.Id, 0,
                s.D.Types.First(t => t.Identifier == "apikey_user").Id, true, []);
            if (key is null) return Results.NotFound();
            if (b.Id is null) s.D.ApiKeys.Add(key); else key.UpdatedAt = now;
            key.Alias = b.Alias ?? key.Alias; key.Description = b.Description ?? key.Description;
            key.DeactivateAfterInactiveDays = b.DeactivateAfterInactiveDays; key.DeleteIfOwnerGoesByeBye = b.DeactivateIfOwnerDeactivates;
            key.Permissions = key.Permissions.Union(b.PermissionsToAdd ?? []).Except(b.PermissionsToRemove ?? []).ToList();
            return Results.Ok(key);
        });
        api.MapGet("apikey", (HttpRequest r, Store s) =>
            r.Page(s.D.ApiKeys.Where(k => (k.Alias ?? "").StartsWith(r.S("alias") ?? "", Ic)).OrderBy(k => k.Id)));
        api.MapDelete("apikey/{id:int}", (int id, Store s) => s.D.ApiKeys.RemoveAll(k => k.Id == id) > 0 ? Results.Ok() : Results.NotFound());

        // Token generator and short URLs: validate and decode answer from what generate produced.
        api.MapPost("tokengenerator", (GenerateTokenPost b, Store s) => Results.Ok(b.Subjects.Select(x =>
        {
            var pairs = x.TokenPairs ?? new Dictionary<char, int>();
            var error = pairs.Count == 0 ? "tokenPairs is empty" : pairs
                .Where(p => (char.ToUpperInvariant(p.Key) == 'C' && s.Contact(p.Value) is null) || (char.ToUpperInvariant(p.Key) == 'U' && !s.D.Users.Any(u => u.Id == p.Value)))
                .Select(p => $"{p.Key}{p.Value} not found").FirstOrDefault();
            if (error != null) return new TokenizedStringDto(x.Id, "", true, error);
            var value = string.Concat(pairs.OrderBy(p => p.Key).Select(p => $"{p.Key}{p.Value}")) + "-" + Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(6));
            s.GeneratedTokens[value] = x.Id;
            return new TokenizedStringDto(x.Id, value, false, "");
        }).ToList()));
        api.MapPost("tokengenerator/validate", (ValidateTokenPost b, Store s) =>
            Results.Ok(b.Tokens.Select(t => new TokenValidationResult(t, s.GeneratedTokens.ContainsKey(t))).ToList()));
        api.MapPost("shortUrl", (GenerateShortUrlPost b, Store s) => Results.Ok(b.Targets.Select(t =>
        {
            var authority = string.IsNullOrWhiteSpace(t.Authority) ? $"{s.Setting("fundraise_settings", "subdomain")}.{s.D.Client.Domain}" : t.Authority;
            var code = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(4));
            if (string.IsNullOrWhiteSpace(t.Identifier)
                || !Uri.TryCreate($"https://{authority}/{string.Join('/', new[] { t.Identifier }.Concat((t.Parameters ?? []).Select(p => $"{p}")))}", UriKind.Absolute, out var target)
                || !Uri.TryCreate($"https://{authority}/s/{code}", UriKind.Absolute, out var shortUri))
                return new GeneratedShortUrl(t.Id, null!, true, "invalid identifier or authority");
            s.ShortUrls[shortUri.AbsoluteUri] = target;
            return new GeneratedShortUrl(t.Id, shortUri, false, "");
        }).ToList()));
        api.MapGet("shortUrl", (HttpRequest r, Store s) =>
            Uri.TryCreate(r.S("shortUrl"), UriKind.Absolute, out var u) && s.ShortUrls.TryGetValue(u.AbsoluteUri, out var target)
                ? Results.Ok(new GenericSingleResponse<Uri>(target)) : Results.NotFound());

        // DNS check: the records SytaZo needs for the domains asked about, each compared with the zone in data.json.
        api.MapGet("setup", (HttpRequest r, Store s) =>
        {
            string? domain = r.S("domain"), sub = r.S("subdomain"), myPages = r.S("mypagesdomain");
            if (domain is null) return Bad("domain is required");
            var needed = new List<(QueryType Type, string Host, string Value)> { (QueryType.TXT, $"_sytazo.{domain}", $"sytazo-site-verification={s.D.Client.ShortName}") };
            if (sub != null) needed.Add((QueryType.CNAME, $"{sub}.{domain}", "fundraise.brivedor.com"));
            if (myPages != null) needed.Add((QueryType.CNAME, $"{myPages}.{domain}", "mypages.brivedor.com"));
            needed.Add((QueryType.CNAME, $"{s.D.Client.ShortName}.brivedor.com", "app.brivedor.com"));
            static bool Same(string a, string b) => a.TrimEnd('.').Equals(b.TrimEnd('.'), Ic);
            return Results.Ok(needed.Select(n => new DNSRecord(
                s.D.DnsZone.Any(z => Same(z.Type, $"{n.Type}") && Same(z.Host, n.Host) && Same(z.Value, n.Value)) ? DNSStatus.Ok : DNSStatus.Missing,
                n.Type, n.Host, n.Value)).ToList());
        });

        // Gift cards
        api.MapGet("giftcard/products/{id}", (string id, HttpRequest r, Store s) =>
            s.D.GiftCardProducts.FirstOrDefault(p => p.Product.Id == id && p.ConfigId == r.S("configId")) is { } p ? Results.Ok(p.Product) : Results.NotFound());
        api.MapGet("giftcard/products", (HttpRequest r, Store s) => r.Page(s.D.GiftCardProducts.Where(p => r.S("configId") is not string cfg || p.ConfigId == cfg)
            .Select(p => new GoProductSlim(p.Product.Id, p.Product.DeliveryMethods.Select(d => d.DeliveryMethod).ToList(),
                p.Product.RedeemableInCountries, p.Product.Title, p.Product.ShortDescription))));
        api.MapPost("giftcard/baskets", (SingleValueBody b, HttpContext c, Store s) =>
            s.D.GiftCardConfigs.FirstOrDefault(x => x.ConfigId == b.Value) is { } cfg ? Results.Ok(Basket(s, cfg, c.Me().User, [], "", null, null)) : Results.NotFound());
        api.MapPost("giftcard/Baskets/Order/Template", (GiftCardPredifinedOrder b, HttpContext c, Store s) =>
        {
            if (s.D.GiftCardTemplates.FirstOrDefault(x => x.TemplateId == b.TemplateId) is not { } t) return Results.NotFound();
            var cfg = s.D.GiftCardConfigs.First(x => x.ConfigId == t.ConfigId);
            var deliveries = new List<GoDelivery>();
            foreach (var to in b.Receivers ?? [])
            {
                if (t.Products.FirstOrDefault(p => p.ProductReference == to.ProductOrderId || p.ProductId == to.ProductOrderId) is not { } p) return Bad("unknown ProductOrderId");
                decimal v = p.GiftCardValue;
                var line = new GoProductLine(0, new Dictionary<string, string>(), 0, 0, v, 0, 0, v, 1, 0, 0, v, 0, 0, v, v, p.Currency, 1, p.ProductId,
                    p.StockKeepingUnit, $"{deliveries.Count + 1}", "NoTax", 1, p.ProductReference);
                deliveries.Add(new GoDelivery(Guid.NewGuid().ToString(), to.DeliveryDate ?? DateTime.UtcNow, $"{to.DeliveryMethod}", to.Name, null, to.EmailAddress,
                    to.PhoneNumber, "", [line], [], $"{t.Reference}-{to.ContactId}"));
            }
            var basket = Basket(s, cfg, c.Me().User, deliveries, t.Reference, t.Buyer, t.PaymentCurrency);
            return Results.Ok(new GiftCardTemplateOrderResult(t.TemplateId, cfg.ConfigId, basket,
                new GoBasketFinalizeResult("Payment", $"https://pay.gogift.example/{basket.Id}", basket.Id, basket.PublicOrderId)));
        });

        // System log and log
        api.MapPost("systemlog", (SystemLogPostBody b, Store s) =>
        {
            var id = Guid.NewGuid();
            s.SystemLog[id] = b;
            return Results.Ok(id);
        });
        api.MapPatch("log", (LogPost b, Store s) =>
        {
            if (s.Contact(b.ContactId) is null || (b.Groupid is int g && s.Group(g) is null)) return Results.NotFound();
            s.Logs.Add((s.Logs.Count + 1, b));
            return Results.Ok(new SingleValueBody($"{s.Logs.Count}"));
        });
    }
}
