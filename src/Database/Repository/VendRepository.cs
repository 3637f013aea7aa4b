/*
 * Returns a per-till summary of consumer invoices not yet transmitted, by running one
 * parameterless query from VendQueries on the shared connection within the unit of work's current
 * transaction.
 */
using BrasaLia.Domain.Interfaces.Database;
using BrasaLia.Domain.Interfaces.Database.Repository;
using BrasaLia.Domain.Queries.Result.Vend;
using BrasaLia.Domain.Queries.SQL.Vend;
using Dapper;
using System.Collections.Generic;
using System.Data.Common;

namespace BrasaLia.Database.Repository
{
    public sealed class VendRepository : IVendRepository
    {
        DbConnection _connection;
        IUnitOfWorkFirebird _uow;

        public VendRepository(DbConnection connection, IUnitOfWorkFirebird uow)
        {
            _connection = connection;
            _uow = uow;
        }

        public IEnumerable<NfceNaoTransmitidaResumoPorCaixaQueryResult> ObterResumoNfceNaoTransmitidasPorCaixa()
        {
            // No parameters are bound; an empty sequence comes back when the query finds no rows.
            return _connection.Query<NfceNaoTransmitidaResumoPorCaixaQueryResult>(
                sql: VendQueries.ResumoNfceNaoTransmitidasPorCaixa(),
                transaction: _uow.CurrentTransaction()
            );
        }
    }
}
