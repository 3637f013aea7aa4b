/*
 * Reads and prunes payment-reminder records through Dapper, using the connection and unit of work
 * held by BaseRepository<ReguaCobranca>. Every statement comes from ReguaCobrancaQueries and runs
 * in the unit of work's current transaction. Day counts, ids, status and send-type values are
 * always bound as named parameters.
 */
using RaldeVik.Database.Repository;
using BrasaLia.Domain.Entities;
using BrasaLia.Domain.Interfaces.Database;
using BrasaLia.Domain.Interfaces.Database.Repository;
using BrasaLia.Domain.Queries.Result.ReguaCobranca;
using BrasaLia.Domain.Queries.SQL.ReguaCobranca;
using Dapper;
using System.Collections.Generic;
using System.Data.Common;

namespace BrasaLia.Database.Repository
{
    public class ReguaCobrancaRepository : BaseRepository<ReguaCobranca>, IReguaCobrancaRepository
    {
        public ReguaCobrancaRepository(DbConnection connection, IUnitOfWorkFirebird uow) : base(connection, uow)
        {

        }

        public IEnumerable<int> RetornaTitulosPendentesAcompanhamento(int dias, string tipoDeEnvio)
        {
            // Only the ids come back. Dias and TipoDeEnvio are bound as parameters, and an empty
            // sequence is returned when no row matches.
            return _connection.Query<int>(sql: ReguaCobrancaQueries.DuplicatasPendentesAcompanhamento(),
                param: new { Dias = dias, TipoDeEnvio = tipoDeEnvio },
                transaction: _uow.CurrentTransaction());
        }

        public IEnumerable<RegistrosPendenteEnvioEmailQueryResult> RetornaRegistrosPendentesEnvioDeAviso(string tipoDeEnvio, string status)
        {
            return _connection.Query<RegistrosPendenteEnvioEmailQueryResult>(sql: ReguaCobrancaQueries.RetornaRegistrosPendentesEnvioDeAviso(),
                param: new { TipoDeEnvio = tipoDeEnvio, Status = status },
                transaction: _uow.CurrentTransaction());
        }

        public ReguaCobranca GetPorId(int id)
        {
            // Returns null when no record has this id.
            return _connection.QueryFirstOrDefault<ReguaCobranca>(sql: ReguaCobrancaQueries.GetPorId(),
                param: new { Id = id }, 
                transaction: _uow.CurrentTransaction()); 
        }

        public IEnumerable<ReguaCobranca> RetornaRegistrosPagos(string status)
        {
            // Returns every matching record; Dapper buffers all rows in memory before returning.
            return _connection.Query<ReguaCobranca>(sql: ReguaCobrancaQueries.RetornaRegistrosPagos(),
                param: new { Status = status }, 
                transaction: _uow.CurrentTransaction());
        }

        public void RemovendoRegistrosAntigos(string status)
        {
            // Runs as a non-query. The affected-row count that Execute returns is discarded, so
            // callers cannot tell whether anything was removed.
            _connection.Execute(sql: ReguaCobrancaQueries.RemovendoRegistrosAntigos(),
                param: new { Status = status },
                transaction: _uow.CurrentTransaction());
        }
    }
}
