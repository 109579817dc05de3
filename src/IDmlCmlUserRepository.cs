/*
 * Only reads: it lists DmlCmlUser rows for a customer type and city, and lists city names as
 * strings. It does not extend IRepository.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DorveLia_Models.Entities;

namespace GalreMex.Repositories
{
    public interface IDmlCmlUserRepository
    {
        Task<IEnumerable<DmlCmlUser>> GetByCustomerTypeAndCityAsync(string customerType, string city);
        Task<IEnumerable<string>> GetCitiesAsync();
    }
}
