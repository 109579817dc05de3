/*
 * Generic repository over one entity set of a shared ApplicationDbContext. Reads query the DbSet
 * directly. AddAsync and UpdateAsync only stage changes in the context's change tracker, so
 * callers must call SaveChangesAsync afterwards. DeleteAsync and SoftDeleteAsync save at once, and
 * that save also writes any other changes pending in the same context.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using GalreMex.Data;

namespace GalreMex.Repositories
{
    /// <summary>
    /// Generic CRUD over one entity set. Add and Update only track; SaveChangesAsync writes them.
    /// </summary>
    public class Repository<T> : IRepository<T> where T : class
    {
        /// <summary>
        /// The context is shared with subclasses, and a save on it writes every tracked change in
        /// it, not only this set's.
        /// </summary>
        protected readonly ApplicationDbContext _context;
        protected readonly DbSet<T> _dbSet;

        public Repository(ApplicationDbContext context)
        {
            _context = context;
            _dbSet = context.Set<T>();
        }

        public virtual async Task<T?> GetByIdAsync(Guid id)
        {
            // FindAsync checks entities the context already tracks before it queries by primary
            // key, so T's key must be a single Guid.
            return await _dbSet.FindAsync(id);
        }

        public virtual async Task<IEnumerable<T>> GetAllAsync()
        {
            // Loads the whole set into memory with no filter or ordering.
            return await _dbSet.ToListAsync();
        }

        public async Task<IEnumerable<T>> FindAsync(Expression<Func<T, bool>> predicate)
        {
            // The predicate is an expression tree that EF translates to SQL, so a predicate EF
            // cannot translate fails when the query runs.
            return await _dbSet.Where(predicate).ToListAsync();
        }

        public async Task<T?> FirstOrDefaultAsync(Expression<Func<T, bool>> predicate)
        {
            return await _dbSet.FirstOrDefaultAsync(predicate);
        }

        public async Task<bool> AnyAsync(Expression<Func<T, bool>> predicate)
        {
            return await _dbSet.AnyAsync(predicate);
        }

        public async Task<T> AddAsync(T entity)
        {
            // Only marks the entity as Added. The same instance is returned so callers can keep
            // using it before they save.
            await _dbSet.AddAsync(entity);
            return entity;
        }

        public Task<T> UpdateAsync(T entity)
        {
            // Update marks the entity as Modified, so the next save writes all of its columns, not
            // only the changed ones.
            _dbSet.Update(entity);
            return Task.FromResult(entity);
        }

        public async Task<bool> DeleteAsync(Guid id)
        {
            var entity = await _dbSet.FindAsync(id);
            // An unknown id returns false and nothing is saved.
            if (entity == null) return false;

            _dbSet.Remove(entity);
            // True when the save affected at least one row.
            return await _context.SaveChangesAsync() > 0;
        }

        /// <summary>
        /// Sets IsDeleted; false for an unknown id or an entity without IsDeleted.
        /// </summary>
        public async Task<bool> SoftDeleteAsync(Guid id)
        {
            var entity = await _dbSet.FindAsync(id);
            if (entity == null) return false;

            var entry = _context.Entry(entity);
            // The property is looked up by name in the EF model, so any entity type that maps
            // IsDeleted can be soft-deleted.
            if (entry.Metadata.FindProperty("IsDeleted") == null) return false;

            // Setting the value through the entry lets the change tracker see it, so the save
            // writes the flag.
            entry.Property("IsDeleted").CurrentValue = true;
            return await _context.SaveChangesAsync() > 0;
        }

        public async Task<int> SaveChangesAsync()
        {
            return await _context.SaveChangesAsync();
        }
    }
}
