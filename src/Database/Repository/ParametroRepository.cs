/*
 * Reads single configuration values for e-mail, payment reminders, stock-by-lot analysis and the
 * 4SalesGalledor and GoFind integrations, and writes back one GoFind date. Each method takes a
 * prebuilt statement from ParametroQueries, runs it through Dapper on the shared connection inside
 * the unit of work's current transaction, and reads only the first row. Yes/no parameters are
 * stored as text and become bool by comparison with "S". Counts, dates and text are returned as
 * read, with Dapper's default value used when no row comes back. No state is kept between calls
 * besides the connection and unit of work given at construction.
 */
using RaldeVik.Database.Repository;
using BrasaLia.Domain.Entities;
using BrasaLia.Domain.Interfaces.Database;
using BrasaLia.Domain.Interfaces.Database.Repository;
using BrasaLia.Domain.Queries.Result.Parametros;
using BrasaLia.Domain.Queries.SQL.Parametro;
using BrasaLia.Domain.Queries.SQL.Vend;
using Dapper;
using System;
using System.Data.Common;

namespace BrasaLia.Database.Repository
{
	public class ParametroRepository : IParametroRepository
	{
        /// <summary>
        /// Neither field is replaced after construction. The transaction is requested from _uow on
        /// every call, so a transaction started after this object was built is still used.
        /// </summary>
        private DbConnection _connection;
        private IUnitOfWorkFirebird _uow;

		public ParametroRepository(DbConnection connection, IUnitOfWorkFirebird uow)
        {
            _connection = connection;
            _uow = uow;
        }

        public ConfiguracoesEmailQueryResult RetornaConfiguracoesEmail()
        {
            // Returns null when the query yields no row, so callers have to handle a missing
            // configuration.
            return _connection.QueryFirstOrDefault<ConfiguracoesEmailQueryResult>(ParametroQueries.ConfiguracoesEmail(), transaction: _uow.CurrentTransaction());
        }
        public string CaminhoPastaBoletos()
        {
            // The folder path comes back exactly as stored, or null if absent; no trimming or path
            // checks are done here.
            return _connection.QueryFirstOrDefault<string>(ParametroQueries.CaminhoPastaBoletos(), transaction: _uow.CurrentTransaction());
        }

        public bool PermiteAnaliseSaldoEstoquexLote()
        {
            string result = _connection.QueryFirstOrDefault<string>(ParametroQueries.PermiteAnaliseSaldoEstoquexLote(), transaction: _uow.CurrentTransaction());
            // This is a case-sensitive, exact match: "S" gives true, while "s", a padded "S ",
            // null or no row all give false. The GoFind flags further down accept either case.
            return result == "S";
        }

        public bool PermiteReguaCobranca()
        {
            string result = _connection.QueryFirstOrDefault<string>(ParametroQueries.PermiteReguaCobranca(), transaction: _uow.CurrentTransaction());
            return result == "S";
        }

        public int DiasParaAvisoReguaCobrancaPreVencimento()
        {
            // With an int target, Dapper returns 0 when no row matches, so a missing setting reads
            // as zero days rather than failing.
            return _connection.QueryFirstOrDefault<int>(ParametroQueries.DiasParaAvisoReguaCobrancaPreVencimento(), transaction: _uow.CurrentTransaction());
        }

        public int DiasParaAvisoReguaCobrancaPosVencimento()
        {
            return _connection.QueryFirstOrDefault<int>(ParametroQueries.DiasParaAvisoReguaCobrancaPosVencimento(), transaction: _uow.CurrentTransaction());
        }

        public bool EnviarAvisoReguaCobrancaNoVencimento()
        {
            string result = _connection.QueryFirstOrDefault<string>(ParametroQueries.EnviarAvisoReguaCobrancaNoVencimento(), transaction: _uow.CurrentTransaction());
            return result == "S";
        }

        public bool PermiteEnviarAvisoReguaCobrancaSemBoletoAnexo()
        {
            string result = _connection.QueryFirstOrDefault<string>(ParametroQueries.PermiteEnviarAvisoReguaCobrancaSemBoletoAnexo(), transaction: _uow.CurrentTransaction());
            return result == "S";
        }

        public bool PermiteIntegracao4SalesGalledor()
        {
            string result = _connection.QueryFirstOrDefault<string>(ParametroQueries.PermiteIntegracao4SalesGalledor(), transaction: _uow.CurrentTransaction());
            return result == "S";
        }

        public string UsuarioIntegracao4SalesGalledor()
        {
            return _connection.QueryFirstOrDefault<string>(ParametroQueries.UsuarioIntegracao4SalesGalledor(), transaction: _uow.CurrentTransaction());
        }

        public string SenhaIntegracao4SalesGalledor()
        {
            return _connection.QueryFirstOrDefault<string>(ParametroQueries.SenhaIntegracao4SalesGalledor(), transaction: _uow.CurrentTransaction());
        }

        public string CaminhoLogIntegracao4SalesGalledor()
        {
            return _connection.QueryFirstOrDefault<string>(ParametroQueries.CaminhoLogIntegracao4SalesGalledor(), transaction: _uow.CurrentTransaction());
        }

        public int NumeroDeDiasParaEnvio4SalesGalledor()
        {
            // This has the same zero default as the reminder day counts when the parameter row is
            // absent.
            return _connection.QueryFirstOrDefault<int>(ParametroQueries.NumeroDeDiasParaEnvio4SalesGalledor(), transaction: _uow.CurrentTransaction());
        }

        public int TipoDeAmbienteIntegracao4SalesGalledor()
        {
            // The environment type is returned as a raw number; what each value means is decided
            // by the caller.
            return _connection.QueryFirstOrDefault<int>(ParametroQueries.TipoDeAmbienteIntegracao4SalesGalledor(), transaction: _uow.CurrentTransaction());
        }

        public string CfopsDevolucaoTerceirosIntegracao4SalesGalledor()
        {
            // Returned as one unparsed string; any splitting into individual codes is left to the
            // caller.
            return _connection.QueryFirstOrDefault<string>(ParametroQueries.CfopsDevolucaoTerceirosIntegracao4SalesGalledor(), transaction: _uow.CurrentTransaction());
        }

        public bool PermiteIntegracaoGoFind()
        {
            var result = _connection.QueryFirstOrDefault<string>(ParametroQueries.PermiteIntegracaoGoFind(), transaction: _uow.CurrentTransaction());
            // Unlike the flags above, this comparison ignores case, so "s" and "S" both give true.
            // Null gives false, since string.Equals accepts null.
            return string.Equals(result, "S", StringComparison.OrdinalIgnoreCase);
        }


        public string APIKeyIntegracaoGoFind()
        {
            return _connection.QueryFirstOrDefault<string>(ParametroQueries.APIKeyIntegracaoGoFind(), transaction: _uow.CurrentTransaction());
        }

        public string CaminhoLogIntegracaoGoFind()
        {
            return _connection.QueryFirstOrDefault<string>(ParametroQueries.CaminhoLogIntegracaoGoFind(), transaction: _uow.CurrentTransaction());
        }

        public DateTime DataUltimoEnvioIntegracaoGoFind()
        {
            // With no row, Dapper returns default(DateTime), that is DateTime.MinValue, and the
            // caller gets that value instead of an exception.
            return _connection.QueryFirstOrDefault<DateTime>(ParametroQueries.DataUltimoEnvioIntegracaoGoFind(), transaction: _uow.CurrentTransaction());
        }

        public void AtualizaDataUltimoEnvioIntegracaoGoFind(string dataUltimoEnvio)
        {
            // The date is bound as a string parameter, so converting it to the column type is left
            // to the provider and the database. Because it runs inside the current transaction,
            // the change is kept only once that transaction commits.
            _connection.Execute(ParametroQueries.AtualizaDataUltimoEnvioIntegracaoGoFind(), new { DataUltimoEnvio = dataUltimoEnvio }, transaction: _uow.CurrentTransaction());
        }

        public string FabricantesParaEnvioIntegracaoGoFind()
        {
            // Returned raw; GoFindRepository.ParseFabricantesTexto splits such a list on commas,
            // semicolons, pipes and spaces.
            return _connection.QueryFirstOrDefault<string>(ParametroQueries.FabricantesParaEnvioIntegracaoGoFind(), transaction: _uow.CurrentTransaction());
        }

        public bool PermiteEnvioValoresReferenteItemNotaFiscalGoFind()
        {
            var result = _connection.QueryFirstOrDefault<string>(ParametroQueries.PermiteEnvioValoresReferenteItemNotaFiscalGoFind(), transaction: _uow.CurrentTransaction());
            return string.Equals(result, "S", StringComparison.OrdinalIgnoreCase);
        }

        public bool PermiteEnvioDeDadosDePessoaFisicaParaEnvioIntegracaoGoFind()
        {
            var result = _connection.QueryFirstOrDefault<string>(ParametroQueries.PermiteEnvioDeDadosDePessoaFisicaParaEnvioIntegracaoGoFind(), transaction: _uow.CurrentTransaction());
            return string.Equals(result, "S", StringComparison.OrdinalIgnoreCase);
        }

        public bool PermiteEnvioIdNFeParaGoFind()
        {
            var result = _connection.QueryFirstOrDefault<string>(ParametroQueries.PermiteEnvioIdNFeParaGoFind(), transaction: _uow.CurrentTransaction());
            return string.Equals(result, "S", StringComparison.OrdinalIgnoreCase);
        }

        public bool PermiteEnvioReposicaoEstoqueGoFind()
        {
            var result = _connection.QueryFirstOrDefault<string>(ParametroQueries.PermiteEnvioReposicaoEstoqueGoFind(), transaction: _uow.CurrentTransaction());
            return string.Equals(result, "S", StringComparison.OrdinalIgnoreCase);
        }
    }
}
