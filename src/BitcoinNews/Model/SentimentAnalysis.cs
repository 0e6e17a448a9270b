/*
 * The sentiment result for one article, joined by NewsId, with a label and a numeric score.
 */
using BitcoinNews.Model.Enums;

namespace BitcoinNews.Model;

public class SentimentAnalysis
{
    public int Id { get; set; }
    public int NewsId { get; set; }
    public SentimentType Sentiment { get; set; }
    public decimal Score { get; set; }
}
