/*
 * Runs the news queries against the database context. Each query loads the attached sentiment
 * analysis and is turned into a list before returning.
 */
using BitcoinNews.Data.Repository.IRepository;
using BitcoinNews.Model;
using BitcoinNews.Model.Enums;
using Microsoft.EntityFrameworkCore;

namespace BitcoinNews.Data.Repository;

public class NewsRepository : INewsRepository
{
    private readonly ApplicationDbContext _context;

    public NewsRepository(ApplicationDbContext context)
    {
        _context = context;
    }

    // Every read brings the sentiment analysis along, since the advice and correlation jobs read it.
    private IQueryable<News> NewsWithAnalysis => _context.News.Include(n => n.SentimentAnalysis);

    public async Task<IEnumerable<News>> GetLatestNewsAsync(int count) =>
        await NewsWithAnalysis.OrderByDescending(n => n.PublishedAt).Take(count).ToListAsync();

    /// <summary>
    /// Articles without a sentiment analysis never match, whatever sentiment is asked for.
    /// </summary>
    public async Task<IEnumerable<News>> GetNewsBySentimentAsync(SentimentType sentiment) =>
        await NewsWithAnalysis.Where(n => n.SentimentAnalysis.Sentiment == sentiment).ToListAsync();

    /// <summary>
    /// Gives null when no article has that id, as the tests check for id 99.
    /// </summary>
    public async Task<News> GetByIdAsync(int id) =>
        await NewsWithAnalysis.FirstOrDefaultAsync(n => n.Id == id);

    // Both ends of the range are included.
    public async Task<IEnumerable<News>> GetNewsInDateRangeAsync(DateTime from, DateTime to) =>
        await NewsWithAnalysis.Where(n => n.PublishedAt >= from && n.PublishedAt <= to).ToListAsync();
}
