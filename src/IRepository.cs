/*
 * Generic data-access contract extended by most repositories here. It offers Guid-keyed get and
 * delete, predicates given as expression trees so a query provider such as Entity Framework can
 * translate them, add and update returning the entity, a soft delete beside a hard one, and a save
 * call returning an int count.
 */
using System.Linq.Expressions;

namespace GalreMex.Repositories
{
    public interface IRepository<T> where T : class
    {
        Task<T?> GetByIdAsync(Guid id);
        Task<IEnumerable<T>> GetAllAsync();
        Task<IEnumerable<T>> FindAsync(Expression<Func<T, bool>> predicate);
        Task<T?> FirstOrDefaultAsync(Expression<Func<T, bool>> predicate);
        Task<bool> AnyAsync(Expression<Func<T, bool>> predicate);
        Task<T> AddAsync(T entity);
        Task<T> UpdateAsync(T entity);
        Task<bool> DeleteAsync(Guid id);
        Task<bool> SoftDeleteAsync(Guid id);
        Task<int> SaveChangesAsync();
    }
}
