/*
 * Writes process and virtual-store log rows tagged with the company name and CNPJ, and removes
 * older ones per CNPJ; the process cleanup also narrows by program and process.
 */
using BrasaLia.Domain.Queries.Result.LojaVirtual;

namespace BrasaLia.Domain.Interfaces.Database.Repository
{
    public interface IBusinessIntelligenceRepository
    {
        void InsereLogProcessos(string empresa, string cnpj, string programa, string status, string processo, string observacao, DateTime data_Hora_Processo);
        void RemoveLogsProcessosAntigos(string cnpj, string programa, string processo);
        void InsereLogLojaVirtual(string empresa, string cnpj, LogLojaVirtualQueryResult logLojaVirtual, DateTime dataHoraProcesso);
        void RemoveLogsLojaVirtualAntigos(string cnpj);
    }
}
