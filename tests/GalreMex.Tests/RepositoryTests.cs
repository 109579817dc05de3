/*
 * Exercises the generic repository operations on news articles: adding, saving, updating and
 * reading them, then soft-deleting and hard-deleting one. It also checks that soft delete is
 * refused for a CfaMaster row. Reads go through repositories built on NewContext() instead of the
 * writing one on Db.
 */
using DorveLia_Models.Entities;
using GalreMex.Repositories;

namespace GalreMex.Tests
{
    public class RepositoryTests : DbTest
    {
        [Fact]
        public async Task Crud_through_a_repository_writes_finds_updates_and_deletes()
        {
            var repository = new NewsArticleRepository(Db);
            var kept = await repository.AddAsync(new NewsArticle { ArticleId = Guid.NewGuid(), CreatedAt = DateTime.UtcNow });
            var hidden = await repository.AddAsync(new NewsArticle { ArticleId = Guid.NewGuid(), CreatedAt = DateTime.UtcNow });
            // Both AddAsync calls stay pending until this single save, which the test expects to
            // report two written rows.
            Assert.Equal(2, await repository.SaveChangesAsync());

            kept.IsPublished = true;
            await repository.UpdateAsync(kept);
            await repository.SaveChangesAsync();
            var read = new NewsArticleRepository(NewContext());
            Assert.True((await read.GetByIdAsync(kept.ArticleId))!.IsPublished);
            Assert.Single(await read.FindAsync(a => a.IsPublished));
            Assert.True(await read.AnyAsync(a => a.ArticleId == hidden.ArticleId));
            Assert.Equal(kept.ArticleId, (await read.FirstOrDefaultAsync(a => a.IsPublished))!.ArticleId);

            // No SaveChangesAsync follows this soft delete or the hard delete below, so the test
            // expects each to persist by itself.
            Assert.True(await repository.SoftDeleteAsync(hidden.ArticleId));
            read = new NewsArticleRepository(NewContext());
            // GetAllAsync is expected to leave out the soft-deleted article, while AnyAsync still
            // finds its row with IsDeleted set.
            Assert.Equal(kept.ArticleId, Assert.Single(await read.GetAllAsync()).ArticleId);
            Assert.True(await read.AnyAsync(a => a.ArticleId == hidden.ArticleId && a.IsDeleted));

            Assert.True(await repository.DeleteAsync(hidden.ArticleId));
            Assert.False(await new NewsArticleRepository(NewContext()).AnyAsync(a => a.ArticleId == hidden.ArticleId));
            // Ids that match no row make both delete methods return false.
            Assert.False(await repository.DeleteAsync(Guid.NewGuid()));
            Assert.False(await repository.SoftDeleteAsync(Guid.NewGuid()));
        }

        [Fact]
        public async Task Soft_delete_of_an_entity_without_IsDeleted_is_refused_and_keeps_the_row()
        {
            var repository = new CfaMasterRepository(Db);
            var agent = await repository.AddAsync(new CfaMaster { CfaMasterId = Guid.NewGuid(), CfaName = "North" });
            await repository.SaveChangesAsync();

            Assert.False(await repository.SoftDeleteAsync(agent.CfaMasterId));
            Assert.NotNull(await new CfaMasterRepository(NewContext()).GetByIdAsync(agent.CfaMasterId));
        }
    }
}
