/*
 * Serves the User area's login form. On a posted username and password that exactly match one
 * stored user row, it puts that user's id and name into the session and redirects to the area's
 * dashboard. Otherwise it shows the form again with an error message.
 */
using BitcoinNews.Data.Repository;
using Microsoft.AspNetCore.Mvc;

namespace BitcoinNews.Areas.User.Controllers.User;

[Area("User")]
public class UserController : Controller
{
    private readonly ApplicationDbContext _context;

    public UserController(ApplicationDbContext context)
    {
        _context = context;
    }

    public IActionResult Login()
    {
        return View();
    }

    [HttpPost]
    public IActionResult Login(string username, string password)
    {
        // An empty field never matches, even a row whose column is empty too.
        var user = string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password)
            ? null
            : _context.Users.FirstOrDefault(u => u.Username == username && u.Password == password);
        if (user == null)
        {
            ViewBag.Message = "Kullanıcı adı veya şifre hatalı.";
            // Answers 200 with the form rather than a redirect, and no session key is set.
            return View();
        }

        // DashboardController reads these two keys.
        HttpContext.Session.SetInt32("UserId", user.Id);
        HttpContext.Session.SetString("Username", user.Username);
        return RedirectToAction("Index", "Dashboard", new { area = "User" });
    }
}
