/*
 * Tests the three outside-API services against canned replies. The coin and language model clients
 * get a FakeHandler directly, while the news service is resolved from the app and pointed at a
 * local HttpListener. Each test checks both the mapped result and the exact request sent, plus the
 * outcome on an error reply or empty input.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using BitcoinNews.Services;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace BitcoinNews.Tests;

public class OutsideApiTests
{
    /// <summary>
    /// A successful listing with two coins; UserAreaTests reuses it for the dashboard.
    /// </summary>
    public const string Listing = "{\"status\":{\"error_code\":0},\"data\":[" +
        "{\"id\":1,\"name\":\"Bitcoin\",\"symbol\":\"BTC\",\"quote\":{\"USD\":{\"price\":97250.12,\"percent_change_24h\":-1.5}}}," +
        "{\"id\":1027,\"name\":\"Ethereum\",\"symbol\":\"ETH\",\"quote\":{\"USD\":{\"price\":3620.45,\"percent_change_24h\":2.25}}}]}";

    private static IConfiguration Config(params (string Key, string Value)[] settings) =>
        new ConfigurationBuilder().AddInMemoryCollection(settings.ToDictionary(s => s.Key, s => s.Value)).Build();

    [Fact]
    public async Task TrendingCoinsMapTheListingAndAnErrorCodeGivesAnEmptyList()
    {
        var config = Config(("CoinMarketCap:ApiKey", "key"), ("CoinMarketCap:BaseUrl", "http://coins.test/v1/"));
        var handler = new FakeHandler(_ => Listing);

        // The fake sends both coins even though the limit is 1, yet only one comes back.
        var coin = Assert.Single(await new CoinMarketCapService(new HttpClient(handler), config).GetTrendingCoinsAsync(1));
        Assert.Equal(("Bitcoin", "BTC", 97250.12m, -1.5m), (coin.Name, coin.Symbol, coin.Price, coin.PercentChange24h));
        // The image link is built from the coin's id, which is 1 for the first entry.
        Assert.EndsWith("/64x64/1.png", coin.ImageUrl);
        // The configured base URL ends in a slash, and the listing path and query are appended
        // after it.
        Assert.Equal("http://coins.test/v1/cryptocurrency/listings/latest?limit=1&convert=USD", handler.Requests[0].RequestUri.ToString());
        Assert.Equal("key", handler.Requests[0].Headers.GetValues("X-CMC_PRO_API_KEY").Single());

        var refused = new FakeHandler(_ => "{\"status\":{\"error_code\":1002,\"error_message\":\"API key missing.\"}}", HttpStatusCode.Unauthorized);
        // An unauthorized reply that carries an error code gives an empty list, not an exception;
        // the default limit is used here.
        Assert.Empty(await new CoinMarketCapService(new HttpClient(refused), config).GetTrendingCoinsAsync());
    }

    [Fact]
    public async Task AIServiceSendsModelKeyAndQuestionAndReturnsTheFirstChoice()
    {
        var config = Config(("OpenRouter:ApiKey", "secret"), ("OpenRouter:Model", "test/model"), ("OpenRouter:Endpoint", "http://ai.test/chat"));
        // The reply holds two choices, so the check proves that the first one is taken.
        var handler = new FakeHandler(_ => "{\"choices\":[{\"message\":{\"content\":\"Yükseliş bekleniyor\"}},{\"message\":{\"content\":\"ikinci\"}}]}");
        var service = new AIService(config, new HttpClient(handler));

        Assert.Equal("Yükseliş bekleniyor", await service.AskQuestionAsync("BTC yükselir mi?"));
        var request = handler.Requests.Single();
        Assert.Equal("http://ai.test/chat", request.RequestUri.ToString());
        Assert.Equal("Bearer secret", request.Headers.Authorization.ToString());
        // The body must be exactly this JSON: the model name and one user message holding the
        // question.
        Assert.Equal("{\"model\":\"test/model\",\"messages\":[{\"role\":\"user\",\"content\":\"BTC yükselir mi?\"}]}", await request.Content.ReadAsStringAsync());

        Assert.Equal("⚠️ Haber başlığı bulunamadı.", await service.AnalyzeNewsAsync(new List<string>()));
        // Still one request, because an empty title list is answered locally without calling the
        // model.
        Assert.Single(handler.Requests);

        var failing = new AIService(config, new HttpClient(new FakeHandler(_ => "{\"error\":\"limit\"}", HttpStatusCode.TooManyRequests)));
        // A non-success status becomes an error text naming the status, not an exception.
        Assert.StartsWith("❌ API Hatası: TooManyRequests", await failing.AnalyzeNewsAsync(new List<string> { "Bitcoin rekor kırdı" }));
    }

    [Fact]
    public async Task GNewsArticlesAreMappedAndABlankKeywordSendsNothing()
    {
        // Binding to port 0 lets the system pick a free port, which is then released and reused
        // for the HttpListener.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        using var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        var queries = new List<string>();
        // Answers every request with one article and records its path and query, so the test can
        // check what was sent.
        _ = Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                var context = await listener.GetContextAsync();
                queries.Add(context.Request.Url.PathAndQuery);
                var body = Encoding.UTF8.GetBytes("{\"articles\":[{\"title\":\"Bitcoin rekor kırdı\",\"url\":\"http://news.test/1\",\"publishedAt\":\"2026-12-14T09:30:00Z\",\"source\":{\"name\":\"Haber\"}}]}");
                await context.Response.OutputStream.WriteAsync(body);
                context.Response.Close();
            }
        });

        using var factory = new AppFactory();
        // Points the news service at the listener; this base URL has no trailing slash, yet the
        // requests still land on /api/search.
        using var app = factory.WithWebHostBuilder(b => b.UseSetting("GNews:BaseUrl", $"http://127.0.0.1:{port}/api").UseSetting("GNews:ApiKey", "key"));
        using var scope = app.Services.CreateScope();
        var service = scope.ServiceProvider.GetRequiredService<INewsService>();

        var article = Assert.Single(await service.GetBitcoinNewsFromGNewsAsync());
        Assert.Equal(("Bitcoin rekor kırdı", "http://news.test/1", "Haber"), (article.Title, article.Url, article.Source));
        // Compared in UTC so that the machine's time zone cannot change the outcome.
        Assert.Equal(new DateTime(2026, 12, 14, 9, 30, 0), article.PublishedAt.ToUniversalTime());
        Assert.Single(await service.SearchAsync("ETF & fon"));
        // A blank keyword gives an empty list without sending anything, so only two queries are
        // recorded.
        Assert.Empty(await service.SearchAsync(" "));
        // The fixed bitcoin query comes first, then the user keyword, with its spaces and
        // ampersand escaped.
        Assert.Equal(new[] { "/api/search?q=bitcoin&lang=en&token=key", "/api/search?q=ETF%20%26%20fon&lang=en&token=key" }, queries);
    }
}
