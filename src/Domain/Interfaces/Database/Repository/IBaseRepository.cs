/*
 * Generic CRUD contract in which callers pass the name of the key column along with the id value.
 */
namespace BrasaLia.Domain.Interfaces.Database.Repository
{
    public interface IBaseRepository<T> where T : class
    {
        void Create(T entity);
        T? Get(int id, string campoIdNome);
        void Delete(string campo, int id);
        void Update(T entity, string campoIdNome);
        int RetornaUltimoId(string campo);
    }
}
