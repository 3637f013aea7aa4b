/*
 * Reads and issues sequence numbers kept in the CONTROLE table, one row per table name. Both
 * methods open their own Firebird connection from the connection string, so they run outside any
 * unit of work. Each logs its result or failure and rethrows errors. SequenciaControle increments
 * the row inside a short transaction and creates the row with value 1 when the update matches
 * nothing. Get only reads the current value.
 */
using BrasaLia.Domain.Interfaces.Database.Helpers;
using BrasaLia.Domain.Interfaces.Infrastructure.Helpers;
using Dapper;
using FirebirdSql.Data.FirebirdClient;
using System;

namespace BrasaLia.Database.Helpers
{
    public sealed class ControleHelper : IControleHelper
    {
        private readonly string _connectionString;
        private readonly ILogHelper _logHelper;

        public ControleHelper(string connectionString, ILogHelper logHelper)
        {
            _connectionString = connectionString ?? throw new ArgumentNullException(nameof(connectionString));
            _logHelper = logHelper ?? throw new ArgumentNullException(nameof(logHelper));
        }

        public int Get(string tabela)
        {
            // Names are trimmed and upper-cased, so " pedido " and "PEDIDO" reach the same row;
            // null becomes an empty string.
            var t = Normalize(tabela);
            try
            {
                using var conn = new FbConnection(_connectionString);
                conn.Open();
                var val = conn.ExecuteScalar<int?>("SELECT COALESCE(CONVALOR, 1) FROM CONTROLE WHERE CONTABELA = @TABELA",
                    new { TABELA = t });
                // A missing row (null scalar) and a null CONVALOR (turned into 1 by COALESCE) both
                // read as 1.
                var valor = val ?? 1;
                _logHelper.LogInfoAsync("ControleHelper.Get", new { Tabela = t, Valor = valor }, "BrasaLia");
                return valor;
            }
            catch (Exception ex)
            {
                _logHelper.LogErrorAsync("ControleHelper.Get - Falha", new { Tabela = t, Erro = ex.Message }, "BrasaLia");
                throw;
            }
        }

        public int SequenciaControle(string tabela, string campo)
        {
            var t = Normalize(tabela);
            var c = Normalize(campo);
            try
            {
                using var conn = new FbConnection(_connectionString);
                conn.Open();
                using var trans = conn.BeginTransaction();

                // PK é CONTABELA — UPDATE puro, sem condição em campo adicional
                var updatedVal = conn.ExecuteScalar<int?>(
                    @"UPDATE CONTROLE
                        SET CONVALOR = COALESCE(CONVALOR, 0) + 1
                      WHERE CONTABELA = @TABELA
                      RETURNING CONVALOR",
                    new { TABELA = t }, trans);

                // RETURNING gives the new value only when a row matched. CONVALOR 41 becomes 42
                // and 42 is returned, and a null CONVALOR becomes 1. When nothing matches, the
                // result is null and the code falls through to the insert.
                if (updatedVal.HasValue)
                {
                    trans.Commit();
                    _logHelper.LogInfoAsync("ControleHelper.SequenciaControle - UPDATE", new { Tabela = t, Campo = c, Valor = updatedVal.Value }, "BrasaLia");
                    return updatedVal.Value;
                }

                // The first number issued for a new table is 1, and CONMAXVALOR is set to 1 as
                // well.
                var insertVal = conn.ExecuteScalar<int?>(
                    @"INSERT INTO CONTROLE (CONTABELA, CONCAMPO, CONVALOR, CONMAXVALOR)
                      VALUES (@TABELA, @CAMPO, 1, 1)
                      RETURNING CONVALOR",
                    new { TABELA = t, CAMPO = c }, trans);

                trans.Commit();
                var val = insertVal ?? 1;
                _logHelper.LogInfoAsync("ControleHelper.SequenciaControle - INSERT", new { Tabela = t, Campo = c, Valor = val }, "BrasaLia");
                return val;
            }
            catch (Exception ex)
            {
                // Reaching here before Commit means the using-scoped transaction was disposed
                // uncommitted, which rolls it back. The error is logged with table and field, then
                // rethrown unchanged.
                _logHelper.LogErrorAsync("ControleHelper.SequenciaControle - Falha", new { Tabela = t, Campo = c, Erro = ex.Message }, "BrasaLia");
                throw;
            }
        }

        private static string Normalize(string s) => (s ?? string.Empty).Trim().ToUpperInvariant();
    }
}
