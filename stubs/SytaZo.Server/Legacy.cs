// Stand-in for the older WebForms application (BriveDor) as far as the client touches it: /default.aspx, /Account/LogOut,
// /Member/Contact/{id} and api/ping. Each page, shown in the client's /nav iframe, writes its path and title into the
// parent's #integration-path and #integration-title and dispatches pagePostingDone on its own document (see Pages/Nav.razor).
using System.Net;

namespace SytaZo.Server;

public static class Legacy
{
    // Nav.razor starts listening once the iframe has loaded, so pagePostingDone is sent a few times after load.
    const string Script = """
        <script>
        (function () {
            function done() {
                if (window.parent !== window) {
                    var path = parent.document.getElementById('integration-path'), title = parent.document.getElementById('integration-title');
                    if (path) path.value = location.href;
                    if (title) title.value = document.title;
                }
                document.dispatchEvent(new Event('pagePostingDone'));
            }
            window.addEventListener('load', function () { [50, 300, 1000, 2500].forEach(function (ms) { setTimeout(done, ms); }); });
            window.addEventListener('beforeunload', function () { document.dispatchEvent(new Event('pagePosting')); });
        })();
        </script>
        """;

    static string E(string? s) => WebUtility.HtmlEncode(s ?? "");

    static IResult Page(string title, string body) => Results.Content(
        $"<!DOCTYPE html><html lang=\"sv\"><head><meta charset=\"utf-8\"><title>{E(title)}</title></head><body style=\"font-family:sans-serif;margin:1rem\">{body}{Script}</body></html>",
        "text/html; charset=utf-8");

    static string List(IEnumerable<string> items) => $"<ul>{string.Concat(items.Select(i => $"<li>{i}</li>"))}</ul>";

    public static void MapLegacy(this WebApplication app)
    {
        app.MapGet("api/ping", () => "pong");

        app.MapGet("default.aspx", (Store s) => Page($"Startsida - {s.D.Client.Name}", $"<h1>{E(s.D.Client.Name)}</h1>" + List([
            "<a href=\"/backend/event\" target=\"_top\">Evenemang</a>",
            "<a href=\"/systems/dns\" target=\"_top\">DNS-status</a>",
            "<a href=\"/Account/LogOut\">Logga ut</a>"])));

        app.MapGet("Account/LogOut", (HttpContext c) =>
        {
            foreach (var name in new[] { "token", "token/refresh" })
                c.Response.Headers.Append("Set-Cookie", $"{name}=; expires=Thu, 01 Jan 1970 00:00:00 GMT; path=/");
            return Page("Utloggad", "<h1>Du är utloggad</h1><p><a href=\"/loginnew\" target=\"_top\">Logga in igen</a></p>"
                + "<script>['token', 'token/refresh'].forEach(function (n) { document.cookie = n + '=; max-age=0; path=/'; });</script>");
        });

        app.MapGet("Member/Contact/{id:int}", (int id, Store s) =>
        {
            if (s.Contact(id) is not ContactRow c) return Results.NotFound();
            var name = string.Join(' ', new[] { c.FirstName, c.MiddleName, c.LastName }.Where(n => n.Length > 0));
            var addresses = c.AddressIds.Select(a => s.D.Addresses.First(x => x.Id == a)).Select(a => E($"{a.Address2}, {a.PostalCode} {a.City}"));
            var roles = s.D.Participants.Where(p => p.ContactId == id).Select(p => s.Role(p.RoleId)!)
                .Select(r => E($"{s.ToDto(s.Group(r.GroupId)!).Path}: {r.Name}"));
            var members = s.D.Members.Where(m => m.ContactId == id).Select(m => E($"{m.MembershipName} ({m.PeriodName}), medlemsnummer {m.Number}"));
            return Page($"Kontakt - {name}", $"<h1>{E(name)}</h1><p>Personnummer: {E(c.IdentityNumber)}</p>"
                + "<h2>E-post</h2>" + List(c.Emails.Select(e => E(e.Address))) + "<h2>Telefon</h2>" + List(c.Phones.Select(p => E(p.Number)))
                + "<h2>Adresser</h2>" + List(addresses) + "<h2>Roller</h2>" + List(roles) + "<h2>Medlemskap</h2>" + List(members)
                + "<p><a href=\"/default.aspx\">Till startsidan</a></p>");
        });
    }
}
