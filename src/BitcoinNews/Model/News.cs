/*
 * A stored article: when it came out, an optional price change, and its analysis.
 */
namespace BitcoinNews.Model;

public class News
{
    public int Id { get; set; }
    public DateTime PublishedAt { get; set; }
    public decimal? PriceChangePercent { get; set; }
    public SentimentAnalysis SentimentAnalysis { get; set; }
}
