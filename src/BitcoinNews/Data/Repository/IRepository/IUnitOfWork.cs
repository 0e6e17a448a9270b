/*
 * Groups the repositories built on one database context; here only news is exposed.
 */
namespace BitcoinNews.Data.Repository.IRepository;

public interface IUnitOfWork
{
    INewsRepository News { get; }
}
