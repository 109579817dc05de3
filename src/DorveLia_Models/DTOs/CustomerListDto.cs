namespace DorveLia_Models.DTOs
{
    public class CustomerListDto
    {
    }
}
