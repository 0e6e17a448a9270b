/*
 * One article as read from the outside news API, shaped for display.
 */
namespace BitcoinNews.Model.ViewModel;

public class NewsArticleViewModel
{
    public string Title { get; set; }
    public string Url { get; set; }
    public DateTime PublishedAt { get; set; }
    public string Source { get; set; }
}
