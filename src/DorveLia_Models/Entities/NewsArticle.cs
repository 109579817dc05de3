/*
 * A news article with a publication flag and time, a soft-delete flag and a creation time; [Key]
 * marks ArticleId as the key.
 */
using System.ComponentModel.DataAnnotations;

namespace DorveLia_Models.Entities
{
    public class NewsArticle
    {
        [Key]
        public Guid ArticleId { get; set; }
        public bool IsPublished { get; set; }
        public DateTime? PublishedAt { get; set; }
        public bool IsDeleted { get; set; }
        public DateTime CreatedAt { get; set; }
    }
}
