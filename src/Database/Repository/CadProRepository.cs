/*
 * Runs the stock balance by lot report query with Dapper on the injected connection, inside the
 * unit of work's current transaction. It returns the rows mapped to SaldoEstoquexLoteQueryResult.
 */
using BrasaLia.Domain.Interfaces.Database;
using System.Data.Common;
using BrasaLia.Domain.Interfaces.Database.Repository;
using BrasaLia.Domain.Queries.Result.Cadpro;
using BrasaLia.Domain.Queries.SQL.Cadpro;
using Dapper;

namespace BrasaLia.Database.Repository
{
    public class CadProRepository : ICadProRepository
    {
        private DbConnection _connection;
        private readonly IUnitOfWorkFirebird _uow;

        public CadProRepository(DbConnection connection, IUnitOfWorkFirebird uow)
        {
            _connection = connection;
            _uow = uow;
        }

        public IEnumerable<SaldoEstoquexLoteQueryResult> RelatorioSaldoEstoquexLote()
        {
            // Dapper's Query buffers by default, so all rows are read before the method returns.
            return _connection.Query<SaldoEstoquexLoteQueryResult>(CadproQueries.RelatorioSaldoEstoquexLote(), transaction: _uow.CurrentTransaction());
        }
    }
}
