/*
 * The labels an article's analysis can carry, and the value the repository filters on.
 */
namespace BitcoinNews.Model.Enums;

public enum SentimentType
{
    Positive,
    Negative,
    Neutral
}
