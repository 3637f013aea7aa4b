/*
 * Same transaction contract as the Firebird one, declared separately for SQL Server.
 */
using System.Data;

namespace BrasaLia.Domain.Interfaces.Database
{
    public interface IUnitOfWorkSqlServer
    {
        void BeginTransaction();
        void Commit();
        void Rollback();
        IDbTransaction? CurrentTransaction();
    }
}
