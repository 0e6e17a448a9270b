/*
 * Builds its news repository once from the injected context, so both work on the same context
 * instance.
 */
using BitcoinNews.Data.Repository.IRepository;

namespace BitcoinNews.Data.Repository;

public class UnitOfWork : IUnitOfWork
{
    public UnitOfWork(ApplicationDbContext context)
    {
        News = new NewsRepository(context);
    }

    public INewsRepository News { get; }
}
