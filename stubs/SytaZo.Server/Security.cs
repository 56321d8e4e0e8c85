// Stand-in for the SytaZo back end's security: the token service (access, refresh and limited JWTs with the claims the
// client reads), the sign-in services it fronts (user name and password against data.json, and a plain BankID stand-in
// whose order completes after a few polls), and the Bearer check in front of api/v1.
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using Microsoft.IdentityModel.Tokens;
using SytaZo.Shared.Api.Security;

namespace SytaZo.Server;

public static class Security
{
    const int PendingPolls = 3;

    static string Sign(Store s, IEnumerable<Claim> claims) =>
        new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(new JwtHeader(s.Credentials), new JwtPayload(claims)));

    static Jwt Issue(Store s, UserRow u, string method)
    {
        var now = DateTime.UtcNow;
        DateTime accessExpires = now.AddMinutes(30), recycleFrom = now.AddMinutes(25), refreshExpires = now.AddHours(12);
        var access = Sign(s, new Claim[]
        {
            new("UserName", u.UserName), new("AuthMethod", method), new("UserId", $"{u.Id}", ClaimValueTypes.Integer),
            new("ContactId", $"{u.ContactId}", ClaimValueTypes.Integer), new("ClientId", $"{s.D.Client.Id}", ClaimValueTypes.Integer),
            new("AdminLevel", $"{u.AdminLevel}", ClaimValueTypes.Integer),
        }.Concat(u.Roles.Select(r => new Claim("role", r))));
        var refresh = Sign(s, [new("RecyclePossibleFrom", $"{recycleFrom.Ticks}", ClaimValueTypes.Integer64),
            new("RecycleExpiresAt", $"{refreshExpires.Ticks}", ClaimValueTypes.Integer64)]);
        s.Access[access] = new(u, method, accessExpires);
        s.Refresh[refresh] = new(u, method, refreshExpires);
        u.LastLogin = now;
        return new(access, refresh, accessExpires, refreshExpires);
    }

    static string Digits(string? s) => new((s ?? "").Where(char.IsAsciiDigit).ToArray());

    /// <summary>
    /// An order without a personal number matches every active, unlocked user whose contact has
    /// one. BankID itself always names the single person who identified.
    /// </summary>
    static List<UserRow> BankIdUsers(Store s, BankIdOrder o) => s.D.Users.Where(u => u.IsActive && !u.IsLocked
        && Digits(s.Contact(u.ContactId)?.IdentityNumber) is { Length: > 0 } id && (o.Ssn is null || id == o.Ssn)).ToList();

    // Bearer check: api/v1 other than ping and the security routes needs an access token this instance issued;
    // _limited/* and settingrow/{parent}/{row} take the limited token as well.
    public static async Task Guard(HttpContext c, Store s, Func<Task> next)
    {
        var path = c.Request.Path;
        var segments = path.Value!.Trim('/').Split('/');
        if (path.StartsWithSegments("/api/v1", StringComparison.OrdinalIgnoreCase)
            && !path.StartsWithSegments("/api/v1/ping", StringComparison.OrdinalIgnoreCase)
            && !path.StartsWithSegments("/api/v1/security", StringComparison.OrdinalIgnoreCase))
        {
            var token = c.Request.Headers.Authorization.ToString() is var h && h.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? h[7..].Trim() : "";
            var takesLimited = path.StartsWithSegments("/api/v1/_limited", StringComparison.OrdinalIgnoreCase)
                || (segments.Length == 5 && segments[2].Equals("settingrow", StringComparison.OrdinalIgnoreCase));
            if (s.Access.TryGetValue(token, out var session) && session.Expires.AddMinutes(5) > DateTime.UtcNow)
                c.Items["session"] = session;
            else if (!(takesLimited && s.Limited.TryGetValue(token, out var expires) && expires > DateTime.UtcNow))
            {
                c.Response.StatusCode = 401;
                return;
            }
        }
        await next();
    }

    public static void MapSecurity(this WebApplication app)
    {
        var api = app.MapGroup("api/v1");
        api.MapGet("ping", () => $"pong {DateTime.UtcNow:O}");
        api.MapGet("user/me", (HttpContext c, Store s) => Results.Ok(s.ToDto(c.Me().User)));

        var sec = api.MapGroup("security");
        sec.MapPost("BasicToken/Login", (Credentials body, Store s) =>
            s.D.Users.FirstOrDefault(u => u.IsActive && !u.IsLocked && u.UserName.Equals(body.UserName, StringComparison.OrdinalIgnoreCase)
                && u.Password == body.Password) is UserRow u ? Results.Ok(Issue(s, u, "BASIC")) : Results.Unauthorized());

        sec.MapPost("Refresh", (RefreshCredentials body, Store s) =>
            s.Refresh.TryGetValue(body.RefreshToken ?? "", out var r) && r.Expires > DateTime.UtcNow
                ? Results.Ok(Issue(s, r.User, r.AuthMethod)) : Results.Unauthorized());

        sec.MapPost("LimitedToken/request", (Store s) =>
        {
            var expires = DateTime.UtcNow.AddMinutes(30);
            var token = Sign(s, []);
            s.Limited[token] = expires;
            return Results.Ok(new Jwt(token, "", expires, expires));
        });

        sec.MapPost("password/resetlink", (ResetPasswordLinkPost body, Store s) =>
            s.D.Users.Any(u => (!string.IsNullOrWhiteSpace(body.UserName) && u.UserName.Equals(body.UserName, StringComparison.OrdinalIgnoreCase))
                || (!string.IsNullOrWhiteSpace(body.EmailAddress) && u.Email.Equals(body.EmailAddress, StringComparison.OrdinalIgnoreCase)))
                ? Results.Ok() : Results.NotFound());

        sec.MapPost("Bankidtoken/NewOrder", (BankIdCredentials body, Store s) =>
        {
            var reference = Guid.NewGuid();
            var ssn = Digits(body.SocialSecurityNumber);
            s.BankIdOrders[reference] = new() { Ssn = ssn.Length > 0 ? ssn : null, QrStartToken = Guid.NewGuid().ToString(), QrSecret = Guid.NewGuid().ToString() };
            return Results.Ok(new BankIdReference(reference, DateTime.UtcNow.AddMinutes(2), Guid.NewGuid().ToString()));
        });

        // The animated QR data as BankID builds it: bankid.{qrStartToken}.{seconds}.{HMAC-SHA256(qrStartSecret, seconds)}
        sec.MapGet("bankidtoken/QrCodes", (Guid reference, int? count, Store s) =>
        {
            if (!s.BankIdOrders.TryGetValue(reference, out var o)) return Results.NotFound();
            using var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(o.QrSecret));
            return Results.Ok(Enumerable.Range(0, count ?? 120).Select(t =>
                $"bankid.{o.QrStartToken}.{t}.{Convert.ToHexStringLower(hmac.ComputeHash(Encoding.UTF8.GetBytes($"{t}")))}").ToList());
        });

        sec.MapGet("bankidtoken/Status", (Guid reference, Store s) =>
        {
            if (!s.BankIdOrders.TryGetValue(reference, out var o)) return Results.NotFound();
            // Unlike BankID, where an order stays pending until the person identifies in the app,
            // an order here completes on its own: with PendingPolls at 3, status polls one to
            // three answer pending and the fourth returns the users.
            if (++o.Polls <= PendingPolls) return Results.Ok();
            return Results.Ok(BankIdUsers(s, o).Select(u =>
            {
                var c = s.Contact(u.ContactId)!;
                return new SlimUser(u.Id, u.ContactId, c.FirstName, c.LastName, s.D.Client.Name);
            }).ToList());
        });

        sec.MapPost("bankidtoken/Login", (BankIdLoginBody body, Store s) =>
        {
            if (!s.BankIdOrders.TryGetValue(body.Reference, out var o) || o.Polls <= PendingPolls) return Results.Unauthorized();
            var user = BankIdUsers(s, o).FirstOrDefault(u => u.Id == body.UserId && (body.ContactId is null || u.ContactId == body.ContactId));
            if (user is null) return Results.Text("Inloggningen med BankID misslyckades", statusCode: StatusCodes.Status401Unauthorized);
            s.BankIdOrders.Remove(body.Reference);
            return Results.Ok(Issue(s, user, "BANKID"));
        });

        api.MapGet("_limited/ActiveFunctions", (HttpRequest r, Store s) =>
            r.Page(s.D.Functions.Where(f => f.IsActive).Select(f => new SytaZo.Shared.Api.Function.FunctionDto(f.Id, f.Name, f.Description, f.Identifier, f.IsActive))));
    }
}
