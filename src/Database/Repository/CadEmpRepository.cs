/*
 * Reads single company details with Dapper over an injected connection, running each query inside
 * the unit of work's current transaction. Each method takes the first value its query returns. The
 * text methods substitute a fallback string when no value comes back.
 */
using BrasaLia.Domain.Interfaces.Database;
using System.Data.Common;
using BrasaLia.Domain.Interfaces.Database.Repository;
using BrasaLia.Domain.Queries.SQL.CadEmp;
using Dapper;

namespace BrasaLia.Database.Repository
{
	public class CadEmpRepository : ICadEmpRepository
	{
        private DbConnection _connection;
        private readonly IUnitOfWorkFirebird _uow;

        public CadEmpRepository(DbConnection connection, IUnitOfWorkFirebird uow)
        {
            _connection = connection;
            _uow = uow;
        }

		public string ApelidoEmpresa()
		{
            var result = _connection.QueryFirstOrDefault<string>(CadempQueries.ApelidoEmpresa(), transaction: _uow.CurrentTransaction());

			// Returns a message rather than null, so callers always get text even when no company
			// row exists.
			return result ?? "Não foi possivel identificar o apelido da empresa.";
		}

		public string RazaoSocialEmpresa()
		{
            var result = _connection.QueryFirstOrDefault<string>(CadempQueries.RazaoSocialEmpresa(), transaction: _uow.CurrentTransaction());

            // Uses the same fallback text as ApelidoEmpresa.
            return result ?? "Não foi possivel identificar o apelido da empresa.";
        }

		public string CNPJEmpresa()
		{
            var result = _connection.QueryFirstOrDefault<string>(CadempQueries.CNPJEmpresa(), transaction: _uow.CurrentTransaction());

            return result ?? "Não identificado";
        }

		public int EmpCodEmpresa()
		{
            // With no row, QueryFirstOrDefault<int> yields 0, so 0 means no company code was
            // found.
            return _connection.QueryFirstOrDefault<int>(CadempQueries.EmpCodEmpresa(), transaction: _uow.CurrentTransaction());
        }
	}
}
