/*
 * Reads stored news articles in four ways: the newest up to a count, by sentiment, by id, or
 * within a date range.
 */
using BitcoinNews.Model;
using BitcoinNews.Model.Enums;

namespace BitcoinNews.Data.Repository.IRepository;

public interface INewsRepository
{
    Task<IEnumerable<News>> GetLatestNewsAsync(int count);
    Task<IEnumerable<News>> GetNewsBySentimentAsync(SentimentType sentiment);
    Task<News> GetByIdAsync(int id);
    Task<IEnumerable<News>> GetNewsInDateRangeAsync(DateTime from, DateTime to);
}
