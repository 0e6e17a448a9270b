using BitcoinNews.Model;
using Microsoft.EntityFrameworkCore;

namespace BitcoinNews.Data.Repository;

public class ApplicationDbContext : DbContext
{
    public ApplicationDbContext(DbContextOptions<ApplicationDbContext> options) : base(options)
    {
    }

    public DbSet<User> Users { get; set; }
    public DbSet<FavoriteCoin> FavoriteCoins { get; set; }
    public DbSet<CoinComment> CoinComments { get; set; }
    public DbSet<News> News { get; set; }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // A news item has at most one analysis, which points back to it through NewsId.
        modelBuilder.Entity<News>().HasOne(n => n.SentimentAnalysis).WithOne().HasForeignKey<SentimentAnalysis>(s => s.NewsId);
    }
}
