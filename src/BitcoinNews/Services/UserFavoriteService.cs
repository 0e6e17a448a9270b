/*
 * Reads one user's favourite coin symbols straight from the context, with no ordering applied; a
 * user with no favourites gets an empty list.
 */
using BitcoinNews.Data.Repository;
using Microsoft.EntityFrameworkCore;

namespace BitcoinNews.Services;

public class UserFavoriteService : IUserFavoriteService
{
    private readonly ApplicationDbContext _context;

    public UserFavoriteService(ApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<List<string>> GetFavoriteSymbolsAsync(int userId) =>
        await _context.FavoriteCoins.Where(f => f.UserId == userId).Select(f => f.Symbol).ToListAsync();
}
