/*
 * Drives the User area over HTTP on a full test host: login, the dashboard built from the session
 * and seeded rows, and the PDF download. Redirects are left unfollowed where a test needs to see
 * the 302 itself. The client's cookies carry the session from one request to the next.
 */
using System.Net;
using System.Text;
using BitcoinNews.Model;
using Microsoft.AspNetCore.Mvc.Testing;

namespace BitcoinNews.Tests;

public class UserAreaTests
{
    private static Task<HttpResponseMessage> LogIn(HttpClient client, string username, string password) =>
        client.PostAsync("/User/User/Login", new FormUrlEncodedContent(new Dictionary<string, string> { ["username"] = username, ["password"] = password }));

    [Fact]
    public async Task DashboardRedirectsToLoginWithoutSessionAndShowsTheUsersDataAfterLogin()
    {
        // The coin listing fake gets two real coins so the dashboard table has rows.
        using var factory = new AppFactory { CoinListing = OutsideApiTests.Listing };
        var client = factory.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });
        var redirect = await client.GetAsync("/User/Dashboard");
        Assert.Equal(HttpStatusCode.Redirect, redirect.StatusCode);
        // Without a session, the dashboard sends the visitor to the login form.
        Assert.Equal("/User/User/Login", redirect.Headers.Location.OriginalString);

        // A new database numbers these users 1 and 2, and the UserId values below rely on that.
        factory.Seed(new Model.User { Username = "ayse", Password = "gizli" }, new Model.User { Username = "mehmet", Password = "x" });
        factory.Seed(
            new FavoriteCoin { UserId = 1, Symbol = "BTC", CreatedAt = new DateTime(2026, 1, 1) },
            new FavoriteCoin { UserId = 1, Symbol = "ETH", CreatedAt = new DateTime(2026, 1, 4) },
            new FavoriteCoin { UserId = 1, Symbol = "SOL", CreatedAt = new DateTime(2026, 1, 3) },
            new FavoriteCoin { UserId = 1, Symbol = "ADA", CreatedAt = new DateTime(2026, 1, 2) },
            new FavoriteCoin { UserId = 2, Symbol = "XRP", CreatedAt = new DateTime(2026, 1, 5) },
            new CoinComment { UserId = 1 }, new CoinComment { UserId = 1 }, new CoinComment { UserId = 2 });
        // A match sets the session and answers with a redirect to the dashboard.
        var login = await LogIn(client, "ayse", "gizli");
        Assert.Equal(HttpStatusCode.Redirect, login.StatusCode);

        // The Location is followed by hand; HtmlDecode undoes Razor's encoding of non-ASCII
        // letters before the text checks run.
        var page = WebUtility.HtmlDecode(await client.GetStringAsync(login.Headers.Location));
        Assert.Contains("Hoş geldin, ayse", page);
        // The counts cover only the logged-in user's rows: four favourites and two comments.
        Assert.Contains("Favori coin sayısı: 4", page);
        Assert.Contains("Yorum sayısı: 2", page);
        Assert.Contains("BTC, ETH, SOL, ADA", page);
        // The list items show ETH, SOL and ADA in that order, following their CreatedAt days of 4,
        // 3 and 2.
        Assert.Matches("<li>ETH .*\\s*<li>SOL .*\\s*<li>ADA ", page);
        Assert.DoesNotContain("XRP", page);
        // This name comes from the fake coin listing, not from the database.
        Assert.Contains("<td>Ethereum</td>", page);
    }

    [Fact]
    public async Task WrongPasswordOrEmptyFieldShowsTheFormWithTheMessage()
    {
        using var factory = new AppFactory();
        factory.Seed(new Model.User { Username = "ayse", Password = "gizli" });
        var client = factory.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });

        // A wrong password and an empty one must both fail in the same way.
        foreach (var (username, password) in new[] { ("ayse", "yanlis"), ("ayse", "") })
        {
            var response = await LogIn(client, username, password);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Contains("Kullanıcı adı veya şifre hatalı.", WebUtility.HtmlDecode(await response.Content.ReadAsStringAsync()));
        }
        // The failed logins set no session, so the dashboard still redirects.
        Assert.Equal(HttpStatusCode.Redirect, (await client.GetAsync("/User/Dashboard")).StatusCode);
    }

    [Fact]
    public async Task DownloadPdfReturnsThePdfAndMalformedBase64Gives400()
    {
        using var factory = new AppFactory();
        var client = factory.CreateClient();
        // A 1x1 PNG, sent as a data URL as a chart library gives it.
        const string png = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGP4z8AAAAMBAQDJ/pLvAAAAAElFTkSuQmCC";
        // Doubled braces produce literal JSON braces; the chart is sent together with one comment.
        HttpContent Body(string chart) => new StringContent($"{{\"chartBase64\":\"{chart}\",\"comments\":[\"Yükseliş\"]}}", Encoding.UTF8, "application/json");

        var response = await client.PostAsync("/User/Dashboard/DownloadPdf", Body("data:image/png;base64," + png));
        Assert.Equal("application/pdf", response.Content.Headers.ContentType.MediaType);
        Assert.StartsWith("%PDF", Encoding.ASCII.GetString(await response.Content.ReadAsByteArrayAsync()));

        var bad = await client.PostAsync("/User/Dashboard/DownloadPdf", Body("data:image/png;base64,@@@"));
        // A base64 text that cannot be decoded gives 400 instead of a PDF.
        Assert.Equal(HttpStatusCode.BadRequest, bad.StatusCode);
    }
}
