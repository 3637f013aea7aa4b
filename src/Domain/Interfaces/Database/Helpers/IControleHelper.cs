/*
 * Numbering helper keyed by table, and by table and field, returning integers.
 */
namespace BrasaLia.Domain.Interfaces.Database.Helpers
{
    public interface IControleHelper
    {
        int SequenciaControle(string tabela, string campo);
        int Get(string tabela);
    }
}
