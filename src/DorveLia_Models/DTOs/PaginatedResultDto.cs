namespace DorveLia_Models.DTOs
{
    public class PaginatedResultDto<T>
    {
    }
}
