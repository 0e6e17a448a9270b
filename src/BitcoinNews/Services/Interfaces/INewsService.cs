/*
 * News operations for the controllers: reads of stored articles, the investment-advice check, the
 * price and sentiment correlation over a date range, and searches on the outside news API.
 */
using BitcoinNews.Model;
using BitcoinNews.Model.Enums;
using BitcoinNews.Model.ViewModel;

namespace BitcoinNews.Services.Interfaces;

public interface INewsService
{
    Task<IEnumerable<News>> GetLatestNewsAsync(int count = 50);
    Task<IEnumerable<News>> GetNewsBySentimentAsync(SentimentType sentiment);
    Task<News> GetNewsByIdAsync(int id);
    Task<bool> ShouldSendInvestmentAdviceAsync(News news);
    Task<decimal> CalculateCorrelationAsync(DateTime from, DateTime to);
    Task<List<NewsArticleViewModel>> GetBitcoinNewsFromGNewsAsync();
    Task<List<NewsArticleViewModel>> SearchAsync(string keyword);
}
