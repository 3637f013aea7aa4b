/*
 * Extracts sellers, products, stock, customers, and sales and incoming movements for the 4Sales
 * integration. Each method runs one statement from _4SalesQueries through Dapper on the shared
 * connection inside the unit of work's current transaction. The rows come back already buffered in
 * memory. The two movement methods differ from the rest because their inputs shape the SQL text
 * itself.
 */
using BrasaLia.Domain.Interfaces.Database;
using BrasaLia.Domain.Interfaces.Database.Repository.External;
using BrasaLia.Domain.Queries.Result.External._4Sales;
using BrasaLia.Domain.Queries.SQL.External._4Sales;
using Dapper;
using System.Collections.Generic;
using System.Data.Common;

namespace BrasaLia.Database.Repository.External
{
    internal class _4SalesRepository : I4SalesRepository
    {
        private readonly DbConnection _connection;
		private readonly IUnitOfWorkFirebird _uow;
		public _4SalesRepository(DbConnection connection, IUnitOfWorkFirebird uow)
		{
			_connection = connection;
			_uow = uow;
		}

		public IEnumerable<VendedoresGalledorQueryResult> VendedoresGalledor()
		{
			return _connection.Query<VendedoresGalledorQueryResult>(sql: _4SalesQueries.VendedoresGalledor(),
				transaction: _uow.CurrentTransaction());
		}

		public IEnumerable<ProdutosGalledorQueryResult> ProdutosGalledor()
		{
			return _connection.Query<ProdutosGalledorQueryResult>(sql: _4SalesQueries.ProdutoGalledor(),
				transaction: _uow.CurrentTransaction());
		}

		public IEnumerable<EstoqueGalledorQueryResult> EstoqueGalledor()
		{
			return _connection.Query<EstoqueGalledorQueryResult>(sql: _4SalesQueries.EstoqueGalledor(),
				transaction: _uow.CurrentTransaction());
		}

		public IEnumerable<ClientesGalledorQueryResult> ClientesGalledor()
		{
			return _connection.Query<ClientesGalledorQueryResult>(sql: _4SalesQueries.ClientesGalledor(),
				transaction: _uow.CurrentTransaction());
		}

		public IEnumerable<MovimentoDeVendasQueryResult> MovimentoDeVendasGalledor(int diasParaEnvio)
		{
			// diasParaEnvio is handed to the query builder, not to Dapper's parameter object, so
			// each value produces its own SQL text and nothing is bound at execution.
			return _connection.Query<MovimentoDeVendasQueryResult>(sql: _4SalesQueries.MovimentoDeVendasGalledor(diasParaEnvio),
					transaction: _uow.CurrentTransaction());
		}

		public IEnumerable<MovimentoDeEntradasQueryResult> MovimentoDeEntradasGalledor(int diasParaEnvio, string listaCfopDevolucao)
		{
			// The CFOP list travels the same way, as an argument to the builder, and no splitting
			// or validation is done here.
			return _connection.Query<MovimentoDeEntradasQueryResult>(sql: _4SalesQueries.MovimentoDeEntradasGalledor(diasParaEnvio, listaCfopDevolucao),
				transaction: _uow.CurrentTransaction());
		}
	}


}
