/*
 * Empty EF Core context: it takes configured options and declares no entity sets.
 */
using Microsoft.EntityFrameworkCore;

namespace BrasaLia.Database.Context
{
	public class FirebirdContext : DbContext
    {
        public FirebirdContext(DbContextOptions<FirebirdContext> options) : base(options) { }
    }
}
