/*
 * Reads invoices, invoice items and stock replenishment data for the GoFind integration, each
 * filtered by a manufacturer list kept as free text. Every public method first splits that text
 * into a distinct array. It then takes SQL from GoFindQueries, where two of the builders pick a
 * variant from a bool flag. Finally it runs the query through Dapper in the unit of work's current
 * transaction, binding the array as Fabricantes.
 */
using BrasaLia.Domain.Interfaces.Database;
using BrasaLia.Domain.Interfaces.Database.Repository.External;
using BrasaLia.Domain.Queries.Result.External.GoFind;
using BrasaLia.Domain.Queries.SQL.External.GoFind;
using Dapper;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

namespace BrasaLia.Database.Repository.External
{
    public class GoFindRepository : IGoFindRepository
    {
		private readonly DbConnection _connection;
		private readonly IUnitOfWorkFirebird _uow;

		public GoFindRepository(DbConnection connection, IUnitOfWorkFirebird uow)
		{
			_connection = connection;
			_uow = uow;
		}

		public IEnumerable<NotasFiscaisQueryGoFindResult> NotasFiscaisGoFind(DateTime dataInicio, string fabricantes, bool permiteEnvioDeDadosDePessoaFisicaParaEnvioIntegracaoGoFind)
		{
			var arr = ParseFabricantesTexto(fabricantes);
			// The flag only selects which SQL text is built; it is not sent as a parameter.
			var sql = GoFindQueries.MovimentoDeNotasFiscaisParaEnvioGoFind(permiteEnvioDeDadosDePessoaFisicaParaEnvioIntegracaoGoFind);
			return _connection.Query<NotasFiscaisQueryGoFindResult>(
				sql: sql,
				param: new { DataInicio = dataInicio, Fabricantes = arr },
				transaction: _uow.CurrentTransaction());
		}

		public IEnumerable<ProdutosNotaFiscalGoFindQueryResult> ProdutosNotaFiscalGoFind(string numeroNotaFiscal, string fabricantes, bool permiteEnvioValorItemNotaFiscalGoFind)
		{
			var arr = ParseFabricantesTexto(fabricantes);
			var sql = GoFindQueries.ProdutosNotaFiscalParaEnvioGoFind(permiteEnvioValorItemNotaFiscalGoFind);
			return _connection.Query<ProdutosNotaFiscalGoFindQueryResult>(
				sql: sql,
				param: new { NumeroNotaFiscal = numeroNotaFiscal, Fabricantes = arr },
				transaction: _uow.CurrentTransaction());
		}

		public IEnumerable<ReposicaoEstoqueQueryResult> ReposicaoEstoqueGoFind(string fabricantes)
		{
			var arr = ParseFabricantesTexto(fabricantes);
			var sql = GoFindQueries.ReposicaoEstoqueParaEnvioGoFind();
			return _connection.Query<ReposicaoEstoqueQueryResult>(
				sql: sql,
				param: new { Fabricantes = arr },
				transaction: _uow.CurrentTransaction());
		}

		/// <summary>
		/// For example, "A, b;A|C" splits into A, b, A, C, and Distinct leaves A, b, C. Matching is
		/// case-sensitive, so "a" and "A" would both stay. An empty string gives an empty array,
		/// and null throws on Split.
		/// </summary>
		private static string[] ParseFabricantesTexto(string fabricantesRaw)
		{
			return fabricantesRaw
				.Split(new[] { ',', ';', '|', ' ' }, StringSplitOptions.RemoveEmptyEntries)
				.Select(s => s.Trim())
				.Distinct()
				.ToArray();
		}
	}
}
