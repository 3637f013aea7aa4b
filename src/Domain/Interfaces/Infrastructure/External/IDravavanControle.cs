/*
 * Reports a run's execution payload and returns whether it succeeded; the default timeout is 30
 * seconds.
 */
using BrasaLia.Domain.Models.DravavanControle;

namespace BrasaLia.Domain.Interfaces.Infrastructure.External
{
    public interface IDravavanControle
    {
        Task<bool> ReportarExecucaoAsync(DravavanControleReportExecucaoPayload payload, int timeoutSeconds = 30, CancellationToken ct = default);
    }
}
