/*
 * Serves a user-area dashboard page and a PDF export. Index reads the user id from the session and
 * redirects to login when it is absent. Otherwise it gathers favorite-coin and comment data from
 * the database, favorite symbols from a service and ten trending coins from a market service, and
 * hands them all to the view through ViewBag. DownloadPdf takes a JSON body holding a chart image
 * and a list of comments. It draws them top to bottom with a vertical cursor measured in points,
 * starting a new page when needed, and returns the file or a 400 response.
 */
using BitcoinNews.Data.Repository;
using BitcoinNews.Model;
using BitcoinNews.Model.ViewModel;
using BitcoinNews.Services.Interfaces;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.Rendering;
using System.IO;

using System.Web;


using System.Text;
using PdfSharpCore.Pdf;
using PdfSharpCore.Drawing;

namespace BitcoinNews.Areas.User.Controllers.User
{
    /// <summary>
    /// Actions sit in the User area, so redirects name the area explicitly to resolve inside it.
    /// </summary>
    [Area("User")]
    public class DashboardController : Controller
    {
        private readonly ApplicationDbContext _context;
        private readonly IUserFavoriteService _favoriteService;
        private readonly ICoinMarketCapService _coinMarketCapService;


        public DashboardController(ApplicationDbContext context, IUserFavoriteService favoriteService, ICoinMarketCapService coinMarketCapService)
        {
            _context = context;
            _favoriteService = favoriteService;
            _coinMarketCapService = coinMarketCapService; 
        }


        public async Task<IActionResult> Index()
        {
            var userId = HttpContext.Session.GetInt32("UserId");
            // A missing session id means no logged-in user, and nothing below runs.
            if (userId == null) return RedirectToAction("Login", "User", new { area = "User" });

            var username = HttpContext.Session.GetString("Username") ?? "Kullanıcı";

            var favCount = _context.FavoriteCoins.Count(f => f.UserId == userId);

            // Takes the newest three favorites by CreatedAt, or fewer if the user has fewer.
            var lastFavs = _context.FavoriteCoins
                .Where(f => f.UserId == userId)
                .OrderByDescending(f => f.CreatedAt)
                .Take(3)
                .ToList();

            // Value is safe here because a null id has already returned.
            var favoriteSymbols = _favoriteService.GetFavoriteSymbolsAsync(userId.Value).Result;

            var commentCount = _context.CoinComments.Count(c => c.UserId == userId);

            int watchlistCount = 0;
            int portfolioCount = 0;
            int noteCount = 0;
            int notificationCount = 0;

            // ViewBag is dynamic, so the view reads these keys by name and a renamed key fails
            // only at render time.
            ViewBag.Username = username;
            ViewBag.FavCount = favCount;
            ViewBag.LastFavs = lastFavs;
            ViewBag.FavoriteSymbols = favoriteSymbols;
            ViewBag.CommentCount = commentCount;
            ViewBag.WatchlistCount = watchlistCount;
            ViewBag.PortfolioCount = portfolioCount;
            ViewBag.NoteCount = noteCount;
            ViewBag.NotificationCount = notificationCount;

            List<TrendingCoinViewModel> trendingCoins = await _coinMarketCapService.GetTrendingCoinsAsync(10);
            ViewBag.TrendingCoins = trendingCoins;

            return View();
        }

        /// <summary>
        /// Bound from the JSON request body, and either property may be null or missing.
        /// </summary>
        public class PdfRequestModel
        {
            public string ChartBase64 { get; set; }
            public List<string> Comments { get; set; }
        }

        [HttpPost]
        [Route("/User/Dashboard/DownloadPdf")]
        public IActionResult DownloadPdf([FromBody] PdfRequestModel model)
        {
            // Any exception below, including bad base64 or image data, becomes a 400 response.
            try
            {
                var document = new PdfDocument();
                var page = document.AddPage();
                var gfx = XGraphics.FromPdfPage(page);

                // y is the top of the next line in points from the page's top, and each block adds
                // its own height.
                int y = 30;
                gfx.DrawString("Grafik ve Yorumlar", new XFont("Arial", 18, XFontStyle.Bold), XBrushes.Black,
                    new XRect(0, y, page.Width, 40), XStringFormats.TopCenter);
                y += 40;

                string username = HttpContext.Session.GetString("Username") ?? "Kullanıcı";
                gfx.DrawString($"Kullanıcı: {username}", new XFont("Arial", 12), XBrushes.Black, 40, y);
                // The date column starts at x 300 and shows server local time in the short "g"
                // pattern of the current culture.
                gfx.DrawString($"Tarih: {DateTime.Now:g}", new XFont("Arial", 12), XBrushes.Black, 300, y);
                y += 30;

                if (!string.IsNullOrEmpty(model.ChartBase64))
                {
                    // Keeps the text after the last comma, dropping a data-URL prefix such as
                    // "data:image/png;base64,". A bare base64 string without a comma passes
                    // through whole.
                    var base64 = model.ChartBase64.Split(",").Last();
                    var imageBytes = Convert.FromBase64String(base64);

                    using (var ms = new System.IO.MemoryStream(imageBytes))
                    using (var image = XImage.FromStream(() => ms))
                    {
                        // The image is scaled into a fixed 400 by 150 box, and the 160 advance
                        // leaves a 10-point gap.
                        gfx.DrawImage(image, new XRect(40, y, 400, 150));
                        y += 160;
                    }
                }

                gfx.DrawString("Yorumlar:", new XFont("Arial", 12, XFontStyle.Bold), XBrushes.Black, 40, y);
                y += 20;

                // With no comments, the PDF ends after the "Yorumlar:" heading.
                if (model.Comments != null)
                {
                    foreach (var comment in model.Comments)
                    {
                        // A comment that would pass the page's bottom margin starts a new page.
                        if (y > page.Height.Point - 40)
                        {
                            // The old page's graphics are released before drawing moves to the
                            // fresh page, where y restarts at 40.
                            gfx.Dispose();
                            page = document.AddPage();
                            gfx = XGraphics.FromPdfPage(page);
                            y = 40;
                        }
                        gfx.DrawString($"- {comment}", new XFont("Arial", 11), XBrushes.Black, 50, y);
                        y += 18;
                    }
                }

                using (MemoryStream stream = new MemoryStream())
                {
                    // The false argument leaves the stream open so ToArray can read the bytes
                    // afterward.
                    document.Save(stream, false);
                    return File(stream.ToArray(), "application/pdf", "grafik_ve_yorumlar.pdf");
                }
            }
            catch (Exception ex)
            {
                return BadRequest("PDF oluşturulamadı: " + ex.Message);
            }
        }
    }
}
