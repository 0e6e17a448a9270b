/*
 * Gives the coin symbols that one user marked as favourite.
 */
namespace BitcoinNews.Services.Interfaces;

public interface IUserFavoriteService
{
    Task<List<string>> GetFavoriteSymbolsAsync(int userId);
}
