/*
 * Registers MVC, an in-memory session, the SQLite database context, and the repository and
 * outside-API services. It then creates the schema if needed and serves controllers only through
 * the area route.
 */
using BitcoinNews.Data.Repository;
using BitcoinNews.Data.Repository.IRepository;
using BitcoinNews.Services;
using Microsoft.EntityFrameworkCore;

var builder = WebApplication.CreateBuilder(args);

builder.Services.AddControllersWithViews();
// Session keeps its data in this cache, which lives in process memory, so sessions end when the
// app restarts.
builder.Services.AddDistributedMemoryCache();
builder.Services.AddSession();
builder.Services.AddDbContext<ApplicationDbContext>(options =>
    options.UseSqlite(builder.Configuration.GetConnectionString("DefaultConnection")));
builder.Services.AddScoped<IUnitOfWork, UnitOfWork>();
builder.Services.AddScoped<IUserFavoriteService, UserFavoriteService>();
builder.Services.AddHttpClient<ICoinMarketCapService, CoinMarketCapService>();
builder.Services.AddHttpClient<IAIService, AIService>();
builder.Services.AddHttpClient<INewsService, NewsService>();

var app = builder.Build();

// The schema is made from the model at start; there are no migrations.
using (var scope = app.Services.CreateScope())
{
    // EnsureCreated leaves an existing database file untouched, so model changes only reach a new
    // file.
    scope.ServiceProvider.GetRequiredService<ApplicationDbContext>().Database.EnsureCreated();
}

app.UseRouting();
// Session must run before the controller endpoints so that actions can read and write
// HttpContext.Session.
app.UseSession();
// The first segment must name an existing area; a path without one matches no route.
app.MapControllerRoute(
    name: "areas",
    pattern: "{area:exists}/{controller=Dashboard}/{action=Index}/{id?}");

app.Run();
