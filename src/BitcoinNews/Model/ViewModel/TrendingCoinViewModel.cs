/*
 * One coin from the market listing, with its price, 24-hour change and image link, for the
 * dashboard table.
 */
namespace BitcoinNews.Model.ViewModel;

public class TrendingCoinViewModel
{
    public string Name { get; set; }
    public string Symbol { get; set; }
    public decimal Price { get; set; }
    public decimal PercentChange24h { get; set; }
    public string ImageUrl { get; set; }
}
