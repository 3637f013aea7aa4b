/*
 * Generic Dapper data access for one entity type, using the class name as the table name, so T
 * must be named exactly like its table. Every statement runs in the unit of work's current
 * transaction, which starts on first use, so writes stay pending until that unit of work commits.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Reflection;
using BrasaLia.Domain.Helpers;
using BrasaLia.Domain.Interfaces.Database;
using BrasaLia.Domain.Interfaces.Database.Repository;
using Dapper;

namespace RaldeVik.Database.Repository
{
    public class BaseRepository<T> : IBaseRepository<T> where T : class
    {
        protected DbConnection _connection;
        protected IUnitOfWorkFirebird _uow;

        public BaseRepository(DbConnection connection, IUnitOfWorkFirebird uow)
        {
            this._connection = connection;
            this._uow = uow;
        }

        public void Create(T entity)
        {
            // The column list comes from every public property of T, and Dapper binds the entity's
            // properties of the same names as parameters.
            var query = GenerateFieldsEntity.GenerateInsertQuery(typeof(T).Name, GetProperties);
            _connection.Execute(query, entity, _uow.CurrentTransaction());
        }

        public T Get(int id, string campoIdNome)
        {
            // The id is written into the SQL text, and the method returns null when no row
            // matches.
            var query = $"SELECT * FROM {typeof(T).Name} WHERE {campoIdNome} = {id}";
            return _connection.QueryFirstOrDefault<T>(query, null, _uow.CurrentTransaction());
        }

        public void Delete(string campo, int id)
        {
            var query = $"DELETE FROM {typeof(T).Name} WHERE {campo} = @Id";
            var parameters = new { Id = id };
            _connection.Execute(query, parameters, _uow.CurrentTransaction());
        }

        public void Update(T entity, string campoIdNome)
        {
            var query = GenerateFieldsEntity.GenerateUpdateQuery(typeof(T).Name, GetProperties, campoIdNome);
            _connection.Execute(query, entity, _uow.CurrentTransaction());
        }

        public int RetornaUltimoId(string campo)
        {
            // COALESCE makes an empty table return 0 instead of NULL; for example, ids 5 and 12
            // give 12.
            return _connection.QueryFirstOrDefault<int>($"SELECT COALESCE(MAX({campo}),0)  FROM {typeof(T).Name}", null, _uow.CurrentTransaction());
        }

        private IEnumerable<PropertyInfo> GetProperties => typeof(T).GetProperties();
    }
}
