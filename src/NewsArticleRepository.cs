/*
 * Serves NewsArticle rows through the base Repository's _dbSet, treating IsDeleted as a soft
 * delete that every query here filters out. The GetAllAsync and GetByIdAsync overrides apply the
 * same filter, so callers using the base type also never see deleted articles.
 */
using Microsoft.EntityFrameworkCore;
using GalreMex.Data;
using DorveLia_Models.Entities;

namespace GalreMex.Repositories
{
    public class NewsArticleRepository : Repository<NewsArticle>, INewsArticleRepository
    {
        public NewsArticleRepository(ApplicationDbContext context) : base(context)
        {
        }

        public async Task<IEnumerable<NewsArticle>> GetActiveArticlesAsync()
        {
            return await _dbSet
                .Where(a => !a.IsDeleted)
                .OrderByDescending(a => a.CreatedAt)
                .ToListAsync();
        }

        public async Task<IEnumerable<NewsArticle>> GetPublishedArticlesAsync()
        {
            return await _dbSet
                .Where(a => !a.IsDeleted && a.IsPublished)
                .OrderByDescending(a => a.PublishedAt ?? a.CreatedAt)
                .ToListAsync();
        }

        public async Task<NewsArticle?> GetArticleByIdAsync(Guid articleId)
        {
            // Deleted and missing articles both yield null, so callers cannot tell the two apart.
            return await _dbSet
                .Where(a => a.ArticleId == articleId && !a.IsDeleted)
                .FirstOrDefaultAsync();
        }

        public override async Task<IEnumerable<NewsArticle>> GetAllAsync()
        {
            return await _dbSet
                .Where(a => !a.IsDeleted)
                .OrderByDescending(a => a.CreatedAt)
                .ToListAsync();
        }

        public override async Task<NewsArticle?> GetByIdAsync(Guid id)
        {
            return await _dbSet
                .Where(a => a.ArticleId == id && !a.IsDeleted)
                .FirstOrDefaultAsync();
        }
    }
}
