// Stand-in for the SytaZo back end's database: the rows of data.json held in memory (one store per server
// instance), the mapping of those rows to the shared library's DTOs, and the query and paging conventions of api/v1.
using System.Globalization;
using System.Security.Cryptography;
using System.Text.Json;
using SytaZo.Shared.Api.Address;
using SytaZo.Shared.Api.ApiKey;
using SytaZo.Shared.Api.Contact;
using SytaZo.Shared.Api.Email;
using SytaZo.Shared.Api.Event;
using SytaZo.Shared.Api.General;
using SytaZo.Shared.Api.GenericField;
using SytaZo.Shared.Api.GiftCard;
using SytaZo.Shared.Api.Group;
using SytaZo.Shared.Api.Pagination;
using SytaZo.Shared.Api.Participant;
using SytaZo.Shared.Api.Phone;
using SytaZo.Shared.Api.PriceRange;
using SytaZo.Shared.Api.Role;
using SytaZo.Shared.Api.Types;
using SytaZo.Shared.Api.User;
using Microsoft.IdentityModel.Tokens;

namespace SytaZo.Server;

public class ClientRow { public int Id; public string Name = "", ShortName = "", Domain = "", Subdomain = ""; }
public class UserRow { public int Id, ContactId, AdminLevel; public string UserName = "", Password = "", Email = "", TimeZoneId = "UTC", CultureCode = "sv-SE"; public string[] Roles = []; public bool IsActive = true, IsLocked; public DateTime Created; public DateTime? LastLogin; }
public class TypeRow { public int Id; public int? ObjectExtensionId, FundraiseValue; public bool IsDefault; public string TypeName = "", Identifier = "", Name = "", Description = "", ChildName = "", ChildDescription = ""; public string[] Allows = []; }
public class GroupRow { public int Id, TypeId; public int? ParentId, ContactId, ObjectExtensionId; public bool IsCause, IsHidden; public string Name = ""; public string? PublicName, PermaLink, Terms; public string[] Modules = []; }
public class Dated { public int Id, TypeId; public int? GroupId, AddressId, Max; public bool? IsActive, AllowStandby; public string? Name, Description; public DateTime? Start, End, RegStart, RegEnd, LastPay, PublicFrom, PublicTo;
    public void Shift(TimeSpan d) { Start += d; End += d; RegStart += d; RegEnd += d; LastPay += d; PublicFrom += d; PublicTo += d; } }
public class EventRow : Dated { public string? Terms; }
public class ActivityRow : Dated { public int? EventId, AuthorContactId, ParentId, DocumentId; }
public class RoleRow { public int Id, GroupId, TypeId; public int? Max; public string Identifier = "", Name = ""; public string? Description; public DateTime Created; }
public class PriceRow { public int Id, GroupId, RoleId; public int? GenericFieldId, GenericFieldValueId, Max; public string Name = "", Description = "", ActivationCode = ""; public decimal Amount; public DateTime? Start, End; public DateTime Created; }
public class AddressRow { public int Id, CountryId = 1; public string Name = "", Address1 = "", Address2 = "", PostalCode = "", City = ""; public string? Address3, Description; public bool IsUpdateAllowed = true; public decimal? Latitude, Longitude; public DateTime Created; public DateTime? Updated; }
public class EmailRow { public string Address = ""; public bool Primary, Allowed = true, Bouncing; }
public class PhoneRow { public string Number = ""; public int TypeId; public bool Primary, Allowed = true, Sms = true; }
public class ContactRow { public int Id, TypeId; public string FirstName = "", MiddleName = "", LastName = "", IdentityNumber = "", Municipality = "", County = ""; public DateTime? BirthDate; public List<EmailRow> Emails = []; public List<PhoneRow> Phones = []; public int[] AddressIds = []; }
public class ParticipantRow { public int ContactId, RoleId; public int? PriceRangeId; public bool? Confirmed; public bool StatusSetByUser; public DateTime Registered; }
public class LogRow { public int Id, ContactId, TypeId; public int? RoleId, GroupId, ActivityId; public DateTime TimeStamp; public string Text = ""; public bool IsSetByUser; }
public class ClaimRow { public int Id, ContactId, PriceRangeId; public string? Ocr; }
public class PaymentRow { public int ClaimId; public int? BankAccountId; public decimal Amount; public DateTime Date; public string Type = ""; }
public class CollectionRow { public int Id; public string Identifier = "", Name = "", Description = "", GuiType = "form"; public bool? IsGlobal; public DateTime Created; }
public class FieldRow { public int Id, CollectionId, TemplateLevel, Sort; public int[] GroupIds = [], RoleIds = [], TypeIds = []; public string Identifier = "", Name = "", Description = "", GuiType = "text", TypeIdentifier = "", DataIdentifier = "string"; public bool IsRequired; public DateTime Created; }
public class ValueRow { public int Id, FieldId; public int? ContactId, Sort; public string? Value; public bool IsDefault; public DateTime Created; }
public class SettingRow { public int Id; public string Identifier = ""; }
public class SettingValueRow { public int Id, SettingId; public string Identifier = "", Value = ""; public DateTime Created; }
public class FunctionRow { public int Id; public string Identifier = "", Name = ""; public string? Description; public bool IsActive; }
public class MemberRow { public int Id, ContactId, GroupId, MemberTypeId, PeriodId, MembershipId; public string Number = "", PeriodName = "", MembershipName = ""; public DateTime? Start, End, Activation; public decimal? Cost; public bool? IsGrace, IsActive, IsFamily; public bool Paid; public int? PrimaryContactId; }
public class BankRow { public int Id, GroupId, TypeId; public int? ControlTypeId; public string Name = "", Number = "", Autogiro = ""; public DateTime Created; }
public class DnsRow { public string Host = "", Type = "", Value = ""; }
public class CountryRow { public int Id; public string Code = ""; }
public class GiftCardProductRow { public string ConfigId = ""; public GoProduct Product = null!; }

public class Data
{
    public ClientRow Client = new();
    public List<UserRow> Users = [];
    public List<TypeRow> Types = [];
    public List<GroupRow> Groups = [];
    public List<EventRow> Events = [];
    public List<ActivityRow> Activities = [];
    public List<RoleRow> Roles = [];
    public List<PriceRow> PriceRanges = [];
    public List<AddressRow> Addresses = [];
    public List<CountryRow> Countries = [];
    public List<ContactRow> Contacts = [];
    public List<ParticipantRow> Participants = [];
    public List<LogRow> ParticipantLogs = [];
    public List<ClaimRow> Claims = [];
    public List<PaymentRow> Payments = [];
    public List<CollectionRow> GenericCollections = [];
    public List<FieldRow> GenericFields = [];
    public List<ValueRow> GenericValues = [];
    public List<SettingRow> Settings = [];
    public List<SettingValueRow> SettingRows = [];
    public List<FunctionRow> Functions = [];
    public List<MemberRow> Members = [];
    public List<BankRow> BankAccounts = [];
    public List<ApiKeyDto> ApiKeys = [];
    public List<GiftCardConfig> GiftCardConfigs = [];
    public List<GiftCardProductRow> GiftCardProducts = [];
    public List<GiftCardOrderTemplate> GiftCardTemplates = [];
    public List<DnsRow> DnsZone = [];
}

public record Session(UserRow User, string AuthMethod, DateTime Expires);
public class BankIdOrder { public string? Ssn; public int Polls; public string QrStartToken = "", QrSecret = ""; }

public class Store
{
    public readonly Data D;
    public readonly SemaphoreSlim Gate = new(1);
    public readonly SigningCredentials Credentials = new(new SymmetricSecurityKey(RandomNumberGenerator.GetBytes(32)), SecurityAlgorithms.HmacSha256);
    public readonly Dictionary<string, Session> Access = [], Refresh = [];
    public readonly Dictionary<string, DateTime> Limited = [];
    public readonly Dictionary<Guid, BankIdOrder> BankIdOrders = [];
    public readonly Dictionary<string, string> GeneratedTokens = [];
    public readonly Dictionary<string, Uri> ShortUrls = [];
    public readonly Dictionary<Guid, object> SystemLog = [];
    public readonly List<(int Id, object Log)> Logs = [];
    public readonly Dictionary<string, Gobasket> Baskets = [];

    static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web) { IncludeFields = true };

    public Store(string path) => D = JsonSerializer.Deserialize<Data>(File.ReadAllText(path), Json)!;

    public static T Clone<T>(T row) => JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(row, Json), Json)!;

    public static int Next<T>(IEnumerable<T> rows, Func<T, int> id) => rows.Select(id).DefaultIfEmpty().Max() + 1;

    public static Guid Guid(int kind, int id) => System.Guid.Parse($"{kind:D8}-0000-4000-8000-{id:D12}");

    public static string Urlify(string s) => string.Join('-', new string(s.ToLowerInvariant()
        .Replace('å', 'a').Replace('ä', 'a').Replace('ö', 'o').Replace('é', 'e')
        .Select(c => char.IsAsciiLetterOrDigit(c) ? c : ' ').ToArray()).Split(' ', StringSplitOptions.RemoveEmptyEntries));

    public TypeRow? Type(int id) => D.Types.FirstOrDefault(t => t.Id == id);
    public GroupRow? Group(int? id) => D.Groups.FirstOrDefault(g => g.Id == id);
    public RoleRow? Role(int? id) => D.Roles.FirstOrDefault(r => r.Id == id);
    public ContactRow? Contact(int? id) => D.Contacts.FirstOrDefault(c => c.Id == id);
    public PriceRow? Price(int? id) => D.PriceRanges.FirstOrDefault(p => p.Id == id);
    public string Setting(string parent, string row) => SettingValue(parent, row)?.Value ?? "";
    public SettingValueRow? SettingValue(string parent, string row) =>
        D.SettingRows.FirstOrDefault(r => r.Identifier.Equals(row, StringComparison.OrdinalIgnoreCase)
            && D.Settings.Any(s => s.Id == r.SettingId && s.Identifier.Equals(parent, StringComparison.OrdinalIgnoreCase)));

    public IEnumerable<GroupRow> Ancestry(GroupRow g)
    {
        for (var x = g; x != null; x = Group(x.ParentId)) yield return x;
    }

    public IEnumerable<string> Modules(GroupRow g) => g.Modules
        .Concat(D.Events.Any(e => e.GroupId == g.Id) ? ["event"] : [])
        .Concat(D.Activities.Any(a => a.GroupId == g.Id) ? ["activity"] : [])
        .Concat(D.Members.Any(m => m.GroupId == g.Id) ? ["member"] : []);

    public IEnumerable<ParticipantRow> ParticipantsIn(int groupId) =>
        D.Participants.Where(p => Role(p.RoleId)?.GroupId == groupId);

    public LogRow? LastLog(int contactId, int roleId) => D.ParticipantLogs
        .Where(l => l.ContactId == contactId && l.RoleId == roleId).MaxBy(l => l.TimeStamp);

    public GroupDto ToDto(GroupRow g)
    {
        var line = Ancestry(g).Reverse().ToList();
        var formLinks = D.Events.Any(e => e.GroupId == g.Id) && !string.IsNullOrEmpty(g.PermaLink)
            ? [new Link("registration", new Uri($"https://{Setting("fundraise_settings", "subdomain")}.{D.Client.Domain}/event/{g.PermaLink}"))]
            : new List<Link>();
        return new(g.Id, g.ContactId, Guid(1, g.Id), g.TypeId, g.IsCause, g.IsHidden, Type(g.TypeId)?.Identifier ?? "", g.Name, Urlify(g.Name),
            "/" + string.Join('/', line.Select(x => x.Name)), "/" + line[0].Name, "/" + string.Join('/', line.Select(x => Urlify(x.Name))),
            g.PermaLink!, g.Terms ?? "", formLinks);
    }

    public EventDto ToDto(EventRow e) => new(e.Id, e.GroupId ?? 0, e.TypeId, e.AddressId, e.Name ?? "", null, null, e.Max, e.IsActive,
        e.GroupId is int g ? Guid(1, g) : null, e.Start, e.End, e.RegStart, e.RegEnd, e.LastPay, e.PublicFrom, e.PublicTo)
    { TranslatedDescription = e.Description, TranslatedRegistrationTerms = e.Terms };

    public RoleDto ToDto(RoleRow r) => new(r.Id, r.TypeId, 1, r.Identifier, r.Created, null, 0, 0) { TranslatedName = r.Name, TranslatedDescription = r.Description };

    public TypeDto ToDto(TypeRow t) => new(t.Id, t.ObjectExtensionId, t.FundraiseValue, t.IsDefault, t.Name, t.Description, t.ChildName, t.ChildDescription, t.TypeName, t.Identifier);

    public PriceRangeDto ToDto(PriceRow p) => new(p.Id, p.GenericFieldId, p.GenericFieldValueId, p.Name, p.Description, p.Amount, p.Start, p.End,
        Role(p.RoleId)?.Max, p.Max, D.Participants.Count(x => x.PriceRangeId == p.Id), p.ActivationCode, p.Created, null, ToDto(Role(p.RoleId)!), ToDto(Group(p.GroupId)!));

    public AddressDto ToDto(AddressRow a) => new(a.Id, a.Name, a.Address1, a.Address2, a.Address3, a.CountryId, a.PostalCode, a.City, a.Description,
        a.IsUpdateAllowed, a.Created, a.Updated, a.Longitude, a.Latitude, 1);

    public ContactDto ToDto(ContactRow c) => new(c.Id, Guid(2, c.Id), c.FirstName, c.MiddleName, c.LastName, c.Municipality, c.IdentityNumber, c.County, c.BirthDate,
        D.Participants.Where(p => p.ContactId == c.Id).Select(p => Role(p.RoleId)!).Select(r =>
            new ContactInGroup2RoleDto(c.Id * 1000 + r.Id, r.Id, r.GroupId, r.Id, c.Id, 1, ToDto(Group(r.GroupId)!), ToDto(r))).ToList(),
        c.AddressIds.Select((id, i) => new Contact2AddressDto(c.Id * 10 + i, id, c.Id, 55, i == 0, true, ToDto(D.Addresses.First(a => a.Id == id)))).ToList(),
        c.Emails.Select((e, i) => new Contact2EmailDto(c.Id * 10 + i, c.Id * 10 + i, c.Id, e.Primary, e.Allowed,
            new EmailDto(c.Id * 10 + i, 1, e.Bouncing, e.Address, new DateTime(2024, 1, 1, 0, 0, 0, DateTimeKind.Utc), null, 1))).ToList(),
        c.Phones.Select((p, i) => new Contact2PhoneDto(c.Id * 10 + i, c.Id * 10 + i, c.Id, p.TypeId, 1, p.Primary, p.Allowed, p.Sms, null,
            new PhoneDto(c.Id * 10 + i, p.Number, new DateTime(2024, 1, 1, 0, 0, 0, DateTimeKind.Utc), null, 1))).ToList());

    public ParticipantDto ToDto(ParticipantRow p)
    {
        var c = Contact(p.ContactId)!; var r = Role(p.RoleId)!; var log = LastLog(p.ContactId, p.RoleId); var logType = log is null ? null : Type(log.TypeId);
        return new(c.Id, r.GroupId, r.Id, p.PriceRangeId, p.Confirmed, p.StatusSetByUser, Guid(2, c.Id), r.Name, Type(r.TypeId)?.Name, c.FirstName, c.MiddleName,
            c.LastName, c.IdentityNumber, log?.TimeStamp, logType?.Identifier, logType?.Name, false, null);
    }

    public GenericFieldDto ToDto(FieldRow f) => new(f.Id, f.CollectionId, f.GroupIds, f.RoleIds, f.TypeIds, f.Identifier, f.Name, f.Description,
        f.IsRequired, f.TemplateLevel, f.GuiType, f.TypeIdentifier, f.DataIdentifier, f.Created, null, f.Sort);

    public GenericFieldValueDto ToDto(ValueRow v)
    {
        var f = D.GenericFields.First(x => x.Id == v.FieldId); var s = v.Value; var inv = CultureInfo.InvariantCulture;
        string? Of(string kind) => f.DataIdentifier == kind ? s : null;
        return new(v.Id, f.Id, Of("string"), Of("money") is string m ? decimal.Parse(m, inv) : null, Of("numeric") is string n ? int.Parse(n, inv) : null,
            Of("precision") is string d ? double.Parse(d, inv) : null, Of("datetime") is string t ? DateTime.Parse(t, inv, DateTimeStyles.RoundtripKind) : null,
            Of("boolean") is string b ? bool.Parse(b) : null, v.Sort, v.Created, null, v.IsDefault, ToDto(f));
    }

    public GenericFieldValue2ContactDto ToContactDto(ValueRow v) =>
        new(v.ContactId ?? 0, v.Id, D.GenericFields.First(f => f.Id == v.FieldId).TypeIds.Select(t => (int?)t).FirstOrDefault(), v.Created, null, ToDto(v));

    // Values of a contact whose field belongs to the group and role asked for (either may be left out).
    public IEnumerable<ValueRow> ContactValues(IEnumerable<int>? contactIds, int? groupId, int? roleId) => D.GenericValues.Where(v =>
        v.ContactId is int c && (contactIds == null || contactIds.Contains(c)) && D.GenericFields.Any(f => f.Id == v.FieldId
            && (groupId == null || f.GroupIds.Contains(groupId.Value)) && (roleId == null || f.RoleIds.Contains(roleId.Value))));

    public User ToDto(UserRow u)
    {
        TimeZoneInfo tz;
        try { tz = TimeZoneInfo.FindSystemTimeZoneById(u.TimeZoneId); } catch (TimeZoneNotFoundException) { tz = TimeZoneInfo.Utc; }
        // A Unix zone's own rules do not come back through FromSerializedString (dotnet/runtime#19794): send its current rule for all years.
        var rule = tz.GetAdjustmentRules().LastOrDefault(r => r.DateEnd == DateTime.MaxValue.Date);
        tz = TimeZoneInfo.CreateCustomTimeZone(tz.Id, tz.BaseUtcOffset, tz.DisplayName, tz.StandardName, tz.DaylightName, rule is null ? [] :
            [TimeZoneInfo.AdjustmentRule.CreateAdjustmentRule(DateTime.MinValue.Date, DateTime.MaxValue.Date, rule.DaylightDelta, rule.DaylightTransitionStart, rule.DaylightTransitionEnd)]);
        return new(u.Id, u.UserName, D.Client.Id, u.Email, u.Created, u.LastLogin, null, 0, u.IsLocked, u.IsActive, Guid(3, u.Id), u.ContactId, u.CultureCode,
            true, u.Created, null, null, D.Client.Domain, D.Client.ShortName, D.Client.Subdomain, u.TimeZoneId, tz.ToSerializedString());
    }
}

public static class Http
{
    public static string? S(this HttpRequest r, string n) => r.Query[n].ToString() is { Length: > 0 } v ? v : null;
    public static int? I(this HttpRequest r, string n) => int.TryParse(r.S(n), out var i) ? i : null;
    public static bool? NB(this HttpRequest r, string n) => bool.TryParse(r.S(n), out var b) ? b : null;
    public static bool B(this HttpRequest r, string n, bool d = false) => r.NB(n) ?? d;
    public static decimal? M(this HttpRequest r, string n) =>
        decimal.TryParse(r.S(n)?.Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out var m) ? m : null;
    public static string[]? Ss(this HttpRequest r, string n) =>
        r.Query.ContainsKey(n) ? r.Query[n].ToString().Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries) : null;
    public static int[]? Is(this HttpRequest r, string n) => r.Ss(n)?.Select(int.Parse).ToArray();

    public static IResult Bad(string code) => Results.Text(code, statusCode: 400);

    public static Session Me(this HttpContext c) => (Session)c.Items["session"]!;

    // Orders by every flag that is set, in the order given; by the fallback key when none is.
    public static IEnumerable<T> Sort<T>(this IEnumerable<T> rows, bool desc, Func<T, object?> fallback, params (bool On, Func<T, object?> Key)[] keys)
    {
        var on = keys.Where(k => k.On).Select(k => k.Key).DefaultIfEmpty(fallback).ToList();
        var o = desc ? rows.OrderByDescending(on[0]) : rows.OrderBy(on[0]);
        foreach (var k in on.Skip(1)) o = desc ? o.ThenByDescending(k) : o.ThenBy(k);
        return o;
    }

    public static bool Has(this string? s, string? part) => part == null || (s ?? "").Contains(part, StringComparison.OrdinalIgnoreCase);

    // One page of the rows as PaginatedResponse; nextPage repeats the request's query with the next page, null on the last page.
    public static IResult Page<T>(this HttpRequest r, IEnumerable<T> rows)
    {
        var all = rows.ToList();
        int page = Math.Max(0, r.I("page") ?? 0), size = Math.Max(0, r.I("pageSize") ?? 100);
        var results = size == 0 ? [] : all.Skip(page * size).Take(size).ToList();
        Uri? next = null;
        if (size > 0 && (page + 1) * size < all.Count)
        {
            var query = (r.QueryString.Value ?? "").TrimStart('?').Split('&')
                .Where(q => q.Length > 0 && !q.StartsWith("page=", StringComparison.OrdinalIgnoreCase)).Append($"page={page + 1}");
            next = new Uri($"{r.Path.Value!.TrimStart('/')}?{string.Join('&', query)}", UriKind.Relative);
        }
        return Results.Ok(new PaginatedResponse<T>(page, size, all.Count, size == 0 ? 0 : (all.Count + size - 1) / size, next!, results));
    }
}
