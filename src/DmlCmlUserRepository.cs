/*
 * Reads DmlCmlUsers through the injected context without changing them: one query filters by
 * customer type and a city prefix, the other lists distinct city names. Both lowercase text first,
 * so case differences neither miss matches nor split entries.
 */
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GalreMex.Data;
using DorveLia_Models.Entities;

namespace GalreMex.Repositories
{
    public class DmlCmlUserRepository : IDmlCmlUserRepository
    {
        private readonly ApplicationDbContext _context;

        public DmlCmlUserRepository(ApplicationDbContext context)
        {
            _context = context;
        }

        public async Task<IEnumerable<DmlCmlUser>> GetByCustomerTypeAndCityAsync(
            string customerType,
            string city)
        {
            // Convert to lowercase for case-insensitive comparison
            string customerTypeLower = customerType.ToLower();
            // Both arguments must be non-null, because ToLower on null throws before any query
            // runs.
            string cityLower = city.ToLower();

            return await _context.DmlCmlUsers
                .Where(u => u.CustomerType != null &&
                            u.City != null &&
                            (u.CustomerType ?? "").ToLower() == customerTypeLower &&
                            (u.City ?? "").ToLower().StartsWith(cityLower))
                .Distinct()
                .ToListAsync();
        }

        public async Task<IEnumerable<string>> GetCitiesAsync()
        {
            // First fetch distinct cities as lowercase
            var cities = await _context.DmlCmlUsers
                .Where(u => u.City != null && u.City.Trim() != "")
                .Select(u => (u.City ?? "").Trim().ToLower())
                .Distinct()
                .OrderBy(c => c)
                .ToListAsync();

            // Convert to title case in memory
            return cities.Select(c => System.Globalization.CultureInfo.InvariantCulture.TextInfo.ToTitleCase(c)).ToList();
        }
    }
}
