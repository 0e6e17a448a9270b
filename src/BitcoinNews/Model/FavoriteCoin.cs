/*
 * A coin symbol a user marked as favourite, with the time it was added.
 */
namespace BitcoinNews.Model;

public class FavoriteCoin
{
    public int Id { get; set; }
    public int UserId { get; set; }
    public string Symbol { get; set; }
    public DateTime CreatedAt { get; set; }
}
