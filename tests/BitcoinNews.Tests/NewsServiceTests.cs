/*
 * Checks the news service and its repository against a seeded database: the reads, the advice
 * threshold and the correlation. Item builds an unsaved article on a given day of one fixed month,
 * and attaches an analysis only when a score is given. WithNewsService resolves the service in a
 * fresh scope for each call, as a request would.
 */
using BitcoinNews.Data.Repository.IRepository;
using BitcoinNews.Model;
using BitcoinNews.Model.Enums;
using Microsoft.Extensions.DependencyInjection;

namespace BitcoinNews.Tests;

public class NewsServiceTests
{
    private static News Item(int day, decimal? priceChange = null, decimal? score = null, SentimentType sentiment = SentimentType.Neutral) => new()
    {
        PublishedAt = new DateTime(2026, 3, day),
        PriceChangePercent = priceChange,
        SentimentAnalysis = score == null ? null : new SentimentAnalysis { Score = score.Value, Sentiment = sentiment }
    };

    private static async Task<T> WithNewsService<T>(AppFactory factory, Func<INewsService, Task<T>> job)
    {
        using var scope = factory.Services.CreateScope();
        return await job(scope.ServiceProvider.GetRequiredService<INewsService>());
    }

    [Fact]
    public async Task DatabaseReadsGiveNewestFirstFilterBySentimentAndFindById()
    {
        using var factory = new AppFactory();
        // The test relies on ids following insertion order in the new database, so id 2 is the
        // negative day-3 article, and the day-2 article has no analysis.
        factory.Seed(Item(1, score: 0.9m, sentiment: SentimentType.Positive), Item(3, score: -0.5m, sentiment: SentimentType.Negative), Item(2));

        var latest = (await WithNewsService(factory, s => s.GetLatestNewsAsync(2))).ToList();
        // Newest first with a count of 2 gives days 3 and 2 and drops day 1.
        Assert.Equal(new[] { 3, 2 }, latest.Select(n => n.PublishedAt.Day));
        // The analysis comes back loaded with the article, so its score is readable without a
        // second query.
        Assert.Equal(-0.5m, latest[0].SentimentAnalysis.Score);

        var positive = await WithNewsService(factory, s => s.GetNewsBySentimentAsync(SentimentType.Positive));
        Assert.Equal(1, Assert.Single(positive).PublishedAt.Day);

        var byId = await WithNewsService(factory, s => s.GetNewsByIdAsync(2));
        Assert.Equal(SentimentType.Negative, byId.SentimentAnalysis.Sentiment);
        Assert.Null(await WithNewsService(factory, s => s.GetNewsByIdAsync(99)));
    }

    [Fact]
    public async Task InvestmentAdviceNeedsAStrongScoreBeyondTheThreshold()
    {
        using var factory = new AppFactory();
        // Nothing is seeded here; each article is passed straight in. A score of 0.7 falls short,
        // -0.8 passes by its size alone, and an article with no analysis gives false.
        Assert.False(await WithNewsService(factory, s => s.ShouldSendInvestmentAdviceAsync(Item(1, score: 0.7m))));
        Assert.True(await WithNewsService(factory, s => s.ShouldSendInvestmentAdviceAsync(Item(1, score: -0.8m))));
        Assert.False(await WithNewsService(factory, s => s.ShouldSendInvestmentAdviceAsync(Item(1))));
    }

    [Fact]
    public async Task CorrelationOverTheDateRangePairsEachArticlesValuesAndIsZeroOnAConstantSeries()
    {
        using var factory = new AppFactory();
        // Days 1 to 3 lie on a line and both ends are included; day 5 lies outside the range.
        factory.Seed(Item(1, 1m, 0.1m), Item(2, 2m, 0.2m), Item(3, 3m, 0.3m), Item(5, 9m, -0.9m), Item(10, 1m, 0.5m), Item(11, 2m, 0.5m),
            // Days 20 to 22 lie on a line; day 23 has only a sentiment and day 24 only a price change.
            Item(20, 1m, 0.1m), Item(21, 2m, 0.2m), Item(22, 3m, 0.3m), Item(23, score: 0.9m), Item(24, 5m));

        using (var scope = factory.Services.CreateScope())
        {
            var range = await scope.ServiceProvider.GetRequiredService<IUnitOfWork>().News.GetNewsInDateRangeAsync(new DateTime(2026, 3, 1), new DateTime(2026, 3, 3));
            // Sorted here because the range read applies no order of its own.
            Assert.Equal(new[] { 1, 2, 3 }, range.Select(n => n.PublishedAt.Day).Order());
        }
        // Days 1 to 3 pair prices 1, 2 and 3 with scores 0.1, 0.2 and 0.3, which is an exact line,
        // so the correlation is 1; rounding to six places absorbs decimal error.
        Assert.Equal(1m, Math.Round(await WithNewsService(factory, s => s.CalculateCorrelationAsync(new DateTime(2026, 3, 1), new DateTime(2026, 3, 3))), 6));
        // Both scores are 0.5, so the scores have no spread, and the test expects 0 for that case.
        Assert.Equal(0m, await WithNewsService(factory, s => s.CalculateCorrelationAsync(new DateTime(2026, 3, 10), new DateTime(2026, 3, 11))));
        // Days 23 and 24 each lack one of the two values, so only the day 20 to 22 line can count,
        // and it gives 1.
        Assert.Equal(1m, Math.Round(await WithNewsService(factory, s => s.CalculateCorrelationAsync(new DateTime(2026, 3, 20), new DateTime(2026, 3, 24))), 6));
    }
}
