/*
 * Adds to the generic repository article lists for active or published articles and a nullable
 * lookup by article id.
 */
using DorveLia_Models.Entities;

namespace GalreMex.Repositories
{
    public interface INewsArticleRepository : IRepository<NewsArticle>
    {
        Task<IEnumerable<NewsArticle>> GetActiveArticlesAsync();
        Task<IEnumerable<NewsArticle>> GetPublishedArticlesAsync();
        Task<NewsArticle?> GetArticleByIdAsync(Guid articleId);
    }
}
