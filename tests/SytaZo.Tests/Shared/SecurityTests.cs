using SytaZo.Shared.Services.UserSv;
using Microsoft.Extensions.DependencyInjection;

namespace SytaZo.Tests.Shared;

public class SecurityTests : ServerContext
{
    [Fact]
    public async Task BasicLogin_WritesTheTokenCookies_AndTheUserIsReadFromTheClaims()
    {
        await SignInAsync();

        Assert.Contains("token", Cookies.Cookies.Keys);
        Assert.Contains("token/refresh", Cookies.Cookies.Keys);
        var user = await Services.GetRequiredService<UserService>().User();
        Assert.Equal("admin", user!.UserName);
        var me = await Api.GetMe();
        Assert.True(me.Success);
        Assert.Equal(user.UserId, me.Item!.UserId);
    }
}
