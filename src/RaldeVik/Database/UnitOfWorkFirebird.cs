/*
 * Holds one Firebird connection and at most one open transaction. The transaction is started
 * lazily, so every caller of CurrentTransaction shares it until Commit or Rollback clears it; the
 * next request then starts a new one.
 */
using System.Data;
using System.Data.Common;
using BrasaLia.Domain.Interfaces.Database;

namespace RaldeVik.Database
{
    public class UnitOfWorkFirebird: IUnitOfWorkFirebird
    {
        DbConnection connection;
        DbTransaction dbTransaction;

        public UnitOfWorkFirebird(DbConnection connection)
        {
            this.connection = connection;
        }

        /// <summary>
        /// Only the transaction is released here; the connection stays with whoever supplied it.
        /// </summary>
        public void Dispose()
        {
            if (dbTransaction != null)
                dbTransaction.DisposeAsync();
        }

        public void BeginTransaction()
        {
            // Opens the connection on demand and reuses an existing transaction, so repeated calls
            // never nest transactions.
            if (connection.State == ConnectionState.Closed)
                connection.Open();
            if (dbTransaction == null)
                dbTransaction = connection.BeginTransaction();
        }

        public void Commit()
        {
            if (dbTransaction != null)
            {
                // Blocks until the asynchronous commit finishes, then disposes and clears the field
                // so that the next CurrentTransaction begins a fresh transaction.
                dbTransaction.CommitAsync().Wait();
                dbTransaction.Dispose();
                dbTransaction = null;
            }
        }

        public void Rollback()
        {
            if (dbTransaction != null)
            {
                dbTransaction.RollbackAsync().Wait();
                dbTransaction.Dispose();
                dbTransaction = null;
            }
        }

        public IDbTransaction CurrentTransaction()
        {
            if (dbTransaction == null)
                BeginTransaction();

            return dbTransaction;
        }
    }
}
