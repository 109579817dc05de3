/*
 * Seeds rows for each lookup repository and checks their filters and sort orders, including that
 * deleted rows stay hidden.
 */
using DorveLia_Models.Entities;
using GalreMex.Repositories;

namespace GalreMex.Tests
{
    /// <summary>
    /// The read-only lookups: TM stock, CFA agents, DML/CML users and news.
    /// </summary>
    public class LookupRepositoryTests : DbTest
    {
        /// <summary>
        /// Each stock row has quantity one. The deleted flag marks a batch that lookups must skip.
        /// </summary>
        private static TmInventory Stock(string tm, string product, string batch, bool deleted = false) =>
            new() { TmInventoryId = Guid.NewGuid(), TmCode = tm, ProductCode = product, BatchNo = batch, Qty = 1, IsDeleted = deleted };

        [Fact]
        public async Task Tm_stock_is_found_by_code_product_and_batch_without_deleted_batches()
        {
            Db.TmInventories.AddRange(Stock("TM1", "P2", "B1"), Stock("TM1", "P1", "B2"), Stock("TM1", "P1", "B1"),
                Stock("TM1", "P1", "B0", deleted: true), Stock("TM2", "P1", "B1"));
            await Db.SaveChangesAsync();
            var stock = new TmInventoryRepository(Db);

            // TM1's three live batches come sorted by product code, then batch. The deleted B0
            // batch and TM2's row are left out.
            Assert.Equal(new[] { "P1B1", "P1B2", "P2B1" }, (await stock.GetInventoryByTmCodeAsync("TM1")).Select(i => i.ProductCode + i.BatchNo));
            // Narrowing to product P1 leaves its live batches sorted by batch number.
            Assert.Equal(new[] { "B1", "B2" }, (await stock.GetInventoryByTmCodeAndProductCodeAsync("TM1", "P1")).Select(i => i.BatchNo));
            Assert.Equal("TM2", (await stock.GetInventoryByBatchAsync("TM2", "P1", "B1"))!.TmCode);
            // A deleted batch is not returned even by exact code, product and batch.
            Assert.Null(await stock.GetInventoryByBatchAsync("TM1", "P1", "B0"));
            // TM2 holds no P2 stock, so the combination finds nothing.
            Assert.Null(await stock.GetInventoryByBatchAsync("TM2", "P2", "B1"));
        }

        [Fact]
        public async Task Cfa_agents_come_sorted_by_name()
        {
            Db.CfaMasters.AddRange(new[] { "Pune", "Agra", "Mumbai" }.Select(n => new CfaMaster { CfaMasterId = Guid.NewGuid(), CfaName = n }));
            await Db.SaveChangesAsync();

            // Inserted unsorted, and expected back in ascending name order.
            Assert.Equal(new[] { "Agra", "Mumbai", "Pune" }, (await new CfaMasterRepository(Db).GetAllCfaMastersAsync()).Select(c => c.CfaName));
        }

        [Fact]
        public async Task Dml_cml_users_match_type_without_case_and_city_by_prefix()
        {
            Db.DmlCmlUsers.AddRange(
                new DmlCmlUser { DmlCmlUserId = Guid.NewGuid(), CustomerType = "DML", City = "San Diego" },
                new DmlCmlUser { DmlCmlUserId = Guid.NewGuid(), CustomerType = "dml", City = "santa fe" },
                new DmlCmlUser { DmlCmlUserId = Guid.NewGuid(), CustomerType = "CML", City = " SANTA FE" },
                new DmlCmlUser { DmlCmlUserId = Guid.NewGuid(), CustomerType = "DML", City = "Pune" },
                new DmlCmlUser { DmlCmlUserId = Guid.NewGuid(), CustomerType = "DML", City = "  " });
            await Db.SaveChangesAsync();
            var repository = new DmlCmlUserRepository(Db);

            // The type matches regardless of case, and the city prefix "SAN" matches both
            // spellings regardless of case. The test sorts the cities itself, so the result order
            // is not checked.
            Assert.Equal(new[] { "San Diego", "santa fe" }, (await repository.GetByCustomerTypeAndCityAsync("dml", "SAN")).Select(u => u.City).OrderBy(c => c));
            // Only the CML row matches the type and the leading-space prefix.
            Assert.Single(await repository.GetByCustomerTypeAndCityAsync("Cml", " santa"));
            // The city list is expected to be distinct and sorted, with the blank city dropped.
            // The two spellings of one city are expected as a single "Santa Fe".
            Assert.Equal(new[] { "Pune", "San Diego", "Santa Fe" }, await repository.GetCitiesAsync());
        }

        [Fact]
        public async Task News_hides_deleted_articles_and_orders_published_by_publish_date()
        {
            var now = DateTime.UtcNow;
            var old = new NewsArticle { ArticleId = Guid.NewGuid(), IsPublished = true, PublishedAt = now.AddDays(-3), CreatedAt = now };
            var unstamped = new NewsArticle { ArticleId = Guid.NewGuid(), IsPublished = true, CreatedAt = now.AddDays(-2) };
            var recent = new NewsArticle { ArticleId = Guid.NewGuid(), IsPublished = true, PublishedAt = now.AddDays(-1), CreatedAt = now.AddDays(-9) };
            var draft = new NewsArticle { ArticleId = Guid.NewGuid(), CreatedAt = now.AddDays(-4) };
            var deleted = new NewsArticle { ArticleId = Guid.NewGuid(), IsPublished = true, IsDeleted = true, CreatedAt = now };
            Db.NewsArticles.AddRange(old, unstamped, recent, draft, deleted);
            await Db.SaveChangesAsync();
            var news = new NewsArticleRepository(Db);

            // Only published, non-deleted articles are listed, newest first. An article without
            // PublishedAt is placed by its CreatedAt, which puts it between the other two.
            Assert.Equal(new[] { recent.ArticleId, unstamped.ArticleId, old.ArticleId }, (await news.GetPublishedArticlesAsync()).Select(a => a.ArticleId));
            // Active articles include the draft and are ordered by CreatedAt, newest first, so the
            // article created nine days ago comes last.
            Assert.Equal(new[] { old.ArticleId, unstamped.ArticleId, draft.ArticleId, recent.ArticleId }, (await news.GetActiveArticlesAsync()).Select(a => a.ArticleId));
            Assert.Equal(draft.ArticleId, (await news.GetArticleByIdAsync(draft.ArticleId))!.ArticleId);
            Assert.Null(await news.GetArticleByIdAsync(deleted.ArticleId));
            // GetByIdAsync is also expected to return null for the deleted article.
            Assert.Null(await news.GetByIdAsync(deleted.ArticleId));
        }
    }
}
