/*
 * Serves Bitcoin news: it reads stored articles through the unit of work's News repository, flags
 * articles whose sentiment is strong, computes a Pearson correlation between sentiment scores and
 * price changes over a date range, and fetches external search results mapped into view models.
 * The three repository reads log a failure and rethrow it. The advice check, the correlation and
 * both external fetches log a failure and return false, 0 or an empty list instead. The methods
 * share no state beyond the injected dependencies, so they can be called in any order.
 */
using BitcoinNews.Data.Repository.IRepository;
using BitcoinNews.Model;
using BitcoinNews.Model.Enums;
using BitcoinNews.Model.ViewModel;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace BitcoinNews.Services;

public class NewsService : INewsService
{
    private readonly IUnitOfWork _unitOfWork;
    private readonly ILogger<NewsService> _logger;
    private readonly IConfiguration _config;
    private readonly HttpClient _httpClient;

    public NewsService(IUnitOfWork unitOfWork, ILogger<NewsService> logger, IConfiguration config, HttpClient httpClient)
    {
        _unitOfWork = unitOfWork;
        _logger = logger;
        _config = config;
        _httpClient = httpClient;
    }

    /// <summary>
    /// Passes count, which defaults to 50, straight to the repository; any limit or ordering comes
    /// from there.
    /// </summary>
    public async Task<IEnumerable<News>> GetLatestNewsAsync(int count = 50)
    {
        try
        {
            return await _unitOfWork.News.GetLatestNewsAsync(count);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting latest news");
            throw;
        }
    }

    public async Task<IEnumerable<News>> GetNewsBySentimentAsync(SentimentType sentiment)
    {
        try
        {
            return await _unitOfWork.News.GetNewsBySentimentAsync(sentiment);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting news by sentiment: {Sentiment}", sentiment);
            throw;
        }
    }

    public async Task<News> GetNewsByIdAsync(int id)
    {
        try
        {
            return await _unitOfWork.News.GetByIdAsync(id);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting news by id: {Id}", id);
            throw;
        }
    }

    /// <summary>
    /// True only when the absolute score is above 0.7, so both 0.8 and -0.8 qualify but exactly 0.7
    /// does not; news without an analysis gives false.
    /// </summary>
    public async Task<bool> ShouldSendInvestmentAdviceAsync(News news)
    {
        try
        {
            if (news.SentimentAnalysis == null)
                return false;

            // Define criteria for investment advice (sentiment score above/below thresholds)
            return Math.Abs(news.SentimentAnalysis.Score) > 0.7m;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error checking investment advice for news: {NewsId}", news.Id);
            return false;
        }
    }

    /// <summary>
    /// Returns a value in the usual Pearson range of -1 to 1, and 0 when no article in the range
    /// has both a sentiment and a price change, when either series has no spread, or on error.
    /// </summary>
    public async Task<decimal> CalculateCorrelationAsync(DateTime from, DateTime to)
    {
        try
        {
            var newsList = await _unitOfWork.News
                .GetNewsInDateRangeAsync(from, to);

            var sentiments = newsList
                .Where(n => n.SentimentAnalysis != null && n.PriceChangePercent.HasValue)
                .Select(n => n.SentimentAnalysis.Score)
                .ToList();

            var priceChanges = newsList
                .Where(n => n.SentimentAnalysis != null && n.PriceChangePercent.HasValue)
                .Select(n => n.PriceChangePercent.Value)
                .ToList();

            // Both lists keep only news that have both values, so position i is the same article
            // in each; a range without such news gives 0.
            if (sentiments.Count != priceChanges.Count || sentiments.Count == 0)
                return 0;

            // Calculate Pearson correlation coefficient
            var avgSentiment = sentiments.Average();
            var avgPriceChange = priceChanges.Average();

            decimal numerator = 0;
            decimal denominatorSentiment = 0;
            decimal denominatorPrice = 0;

            // Trace: sentiments [1, -1] and price changes [2, -2] give averages 0 and 0, numerator
            // 1*2 + (-1)(-2) = 4, sums of squares 2 and 8, sqrt(16) = 4, result 1.
            for (int i = 0; i < sentiments.Count; i++)
            {
                var diffSent = sentiments[i] - avgSentiment;
                var diffPrice = priceChanges[i] - avgPriceChange;

                numerator += diffSent * diffPrice;
                denominatorSentiment += diffSent * diffSent;
                denominatorPrice += diffPrice * diffPrice;
            }

            // The product goes through double because Math.Sqrt has no decimal overload. It is 0
            // when every score or every price change is equal, for example with a single article,
            // and that case returns 0 instead of dividing by zero.
            var denominator = (decimal)Math.Sqrt((double)(denominatorSentiment * denominatorPrice));
            return denominator == 0 ? 0 : numerator / denominator;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error calculating correlation between sentiment and price change");
            return 0;
        }
    }

    /// <summary>
    /// Searches English articles for "bitcoin" at the base URL and key read from configuration; a
    /// non-success status gives an empty list.
    /// </summary>
    public async Task<List<NewsArticleViewModel>> GetBitcoinNewsFromGNewsAsync()
    {
        try
        {
            var apiKey = _config["GNews:ApiKey"];
            var baseUrl = _config["GNews:BaseUrl"];
            var url = $"{baseUrl}/search?q=bitcoin&lang=en&token={apiKey}";

            using (var client = new HttpClient())
            {
                var response = await client.GetAsync(url);
                if (!response.IsSuccessStatusCode)
                    return new List<NewsArticleViewModel>();

                var json = await response.Content.ReadAsStringAsync();
                // Deserializing without a type yields a dynamic JSON object, so a missing or
                // misnamed field only fails at run time, inside the try. source?.name leaves
                // Source null when an article has no source.
                dynamic result = JsonConvert.DeserializeObject(json);

                var newsList = new List<NewsArticleViewModel>();
                foreach (var item in result.articles)
                {
                    newsList.Add(new NewsArticleViewModel
                    {
                        Title = item.title,
                        Url = item.url,
                        PublishedAt = item.publishedAt,
                        Source = item.source?.name
                    });
                }

                return newsList;
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error fetching Bitcoin news from GNews API");
            return new List<NewsArticleViewModel>();
        }
    }
    /// <summary>
    /// Same request and mapping as the bitcoin fetch, but the query is the caller's keyword.
    /// </summary>
    public async Task<List<NewsArticleViewModel>> SearchAsync(string keyword)
    {
        try
        {
            // A null, empty or whitespace keyword returns an empty list without any request.
            if (string.IsNullOrWhiteSpace(keyword))
                return new List<NewsArticleViewModel>();

            var apiKey = _config["GNews:ApiKey"];
            var baseUrl = _config["GNews:BaseUrl"];
            // Escaping keeps the keyword a single query value, so "bitcoin etf" is sent as
            // "bitcoin%20etf" and a "&" cannot start a new parameter.
            var url = $"{baseUrl}/search?q={Uri.EscapeDataString(keyword)}&lang=en&token={apiKey}";

            using (var client = new HttpClient())
            {
                var response = await client.GetAsync(url);
                if (!response.IsSuccessStatusCode)
                    return new List<NewsArticleViewModel>();

                var json = await response.Content.ReadAsStringAsync();
                dynamic result = JsonConvert.DeserializeObject(json);

                var newsList = new List<NewsArticleViewModel>();
                foreach (var item in result.articles)
                {
                    newsList.Add(new NewsArticleViewModel
                    {
                        Title = item.title,
                        Url = item.url,
                        PublishedAt = item.publishedAt,
                        Source = item.source?.name
                    });
                }

                return newsList;
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error searching news from GNews API with keyword: {Keyword}", keyword);
            return new List<NewsArticleViewModel>();
        }
    }
}
