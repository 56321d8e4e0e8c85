/*
 * Works out whether the current visitor holds a public token and, if so, builds a TokenUser from
 * the claims in the "token/public" cookie. It first asks UserService for a logged-in user, then
 * checks the two token cookies, and only then reads the JWT. Each early exit returns a failed
 * Result with a status code, and on success the built user is also kept in a field.
 */
using Bonigi.Common;
using Microsoft.AspNetCore.Components;
using SytaZo.Shared.Api;
using SytaZo.Shared.Api.Logs;
using SytaZo.Shared.Services.UserSv;
using SytaZo.Shared.Services.WebApi;
using SytaZo.Shared.Services.WebApi.Security;
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Threading.Tasks;

namespace SytaZo.Shared.Services;

public class PublicUserService
{
    private readonly ICookieService _cookieService;
    private readonly WebApiService _webApiService;    
    private readonly UserService _userService;
    private readonly NavigationManager _navigationManager;

    /// <summary>
    /// Holds the public user built by the last successful GetPublicUserAsync call and stays
    /// unchanged when the call fails.
    /// </summary>
    private TokenUser? _publicUser;

    public PublicUserService(
        ICookieService cookieService,
        WebApiService webApiService,
        NavigationManager navigationManager,
        UserService userService)
    {
        _cookieService = cookieService;
        _webApiService = webApiService;
        _navigationManager = navigationManager;
        _userService = userService;
    }

    public async Task<Result<TokenUser>> GetPublicUserAsync()
    {
        var user = await _userService.GetMeAsync();
        // A logged-in user takes precedence, so the call answers Conflict instead of building a
        // public user.
        if (user != null)
        {
            return new Result<TokenUser>(false, null,"Not logged in as public user", HttpStatusCode.Conflict);
        }        

        var tokenPublicJson = await _cookieService.GetCookieAsync("token/public", string.Empty);
        var tokenLoggedInJson = await _cookieService.GetCookieAsync("token", string.Empty);

        // Success needs a non-empty "token/public" cookie and an empty "token" cookie; if either
        // condition fails, the call answers NotFound.
        if (tokenPublicJson == string.Empty || tokenLoggedInJson != string.Empty)
        {
            return new Result<TokenUser>(false, null,"Not logged in as public user", HttpStatusCode.NotFound);
        }
        
        var tokenCookie = JsonSerializer.Deserialize<TokenCookie>(tokenPublicJson, JsonSerializerHelper.DefaultSerializerOptions);
        var tokenHandler = new JwtSecurityTokenHandler();
        // ReadJwtToken decodes the token string so that its claims can be read below.
        var jwt = tokenHandler.ReadJwtToken(tokenCookie!.TheToken);
        
        // First throws if a claim is missing, and int.Parse throws if UserId is not an integer;
        // neither exception is caught in this method.
        var userId= int.Parse(jwt.Claims.First(c => c.Type == "UserId").Value);
        var Level = jwt.Claims.First(c => c.Type == "Level").Value;
        var accessLevel = jwt.Claims.First(c => c.Type == "AccessLevel").Value;

        // The user gets no roles, the name "PUBLIC", the parsed user id and the access level
        // claim; the remaining arguments are fixed values.
        _publicUser = new TokenUser(Array.Empty<string>(), 0,"PUBLIC", 0, true, userId,accessLevel);                
        return new Result<TokenUser>(true, _publicUser, string.Empty);
    }
}
