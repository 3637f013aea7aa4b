/*
 * Transaction control for Firebird: begin, then commit or roll back; the current transaction may
 * be null.
 */
using System.Data;
namespace BrasaLia.Domain.Interfaces.Database
{
    public interface IUnitOfWorkFirebird
    {
        void BeginTransaction();
        void Commit();
        void Rollback();
        IDbTransaction? CurrentTransaction();
    }
}
