/*
 * Fetches up to limit coins from the market listing, ten when no limit is given.
 */
using BitcoinNews.Model.ViewModel;

namespace BitcoinNews.Services.Interfaces;

public interface ICoinMarketCapService
{
    Task<List<TrendingCoinViewModel>> GetTrendingCoinsAsync(int limit = 10);
}
