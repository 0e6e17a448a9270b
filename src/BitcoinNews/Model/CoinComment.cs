/*
 * A stored comment tied to a user by UserId; the dashboard counts these per user.
 */
namespace BitcoinNews.Model;

public class CoinComment
{
    public int Id { get; set; }
    public int UserId { get; set; }
}
