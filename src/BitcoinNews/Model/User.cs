/*
 * An account row that the login action matches by name and password.
 */
namespace BitcoinNews.Model;

public class User
{
    public int Id { get; set; }
    public string Username { get; set; }
    public string Password { get; set; }
}
