/*
 * Starts the real application in memory for tests. Each factory gets its own SQLite file, and the
 * coin listing client gets a fake handler in place of the network. Tests seed rows through the
 * app's own context, and the file is deleted when the factory is disposed.
 */
using BitcoinNews.Data.Repository;
using BitcoinNews.Services;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;

namespace BitcoinNews.Tests;

// The app as Program joins it, on its own temporary SQLite file, with the coin API's answer set by the test.
public class AppFactory : WebApplicationFactory<Program>
{
    private readonly string _database = Path.Combine(Path.GetTempPath(), $"bitcoinnews-{Guid.NewGuid()}.db");

    /// <summary>
    /// The fake handler reads this on every request, so a test may set it after construction; by
    /// default it answers with an error reply.
    /// </summary>
    public string CoinListing { get; set; } = "{\"status\":{\"error_code\":1002,\"error_message\":\"API key missing.\"}}";

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        // With pooling off, the SQLite connection closes fully, so the file can be deleted at the
        // end.
        builder.UseSetting("ConnectionStrings:DefaultConnection", $"Data Source={_database};Pooling=False");
        builder.ConfigureTestServices(services => services
            .AddHttpClient<ICoinMarketCapService, CoinMarketCapService>()
            .ConfigurePrimaryHttpMessageHandler(() => new FakeHandler(_ => CoinListing)));
    }

    /// <summary>
    /// Reading Services starts the host, and its startup creates the schema before any rows are
    /// added; rows of different entity types may be mixed in one call.
    /// </summary>
    public void Seed(params object[] rows)
    {
        using var scope = Services.CreateScope();
        var context = scope.ServiceProvider.GetRequiredService<ApplicationDbContext>();
        context.AddRange(rows);
        context.SaveChanges();
    }

    protected override void Dispose(bool disposing)
    {
        // The host is shut down first so that no connection still holds the file open.
        base.Dispose(disposing);
        File.Delete(_database);
    }
}

// Answers every request with the JSON that respond gives, and keeps the requests it saw.
public class FakeHandler(Func<HttpRequestMessage, string> respond, System.Net.HttpStatusCode status = System.Net.HttpStatusCode.OK) : HttpMessageHandler
{
    public List<HttpRequestMessage> Requests { get; } = new();

    protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        Requests.Add(request);
        // The body is the same text whatever status is chosen, so error replies can carry JSON
        // too.
        return Task.FromResult(new HttpResponseMessage(status) { Content = new StringContent(respond(request)) });
    }
}
