/*
 * Asynchronous logging at info, warning and error level, each tagged with a prefix that defaults
 * to BrasaLia.
 */
namespace BrasaLia.Domain.Interfaces.Infrastructure.Helpers
{
    public interface ILogHelper
    {
        Task LogInfoAsync(string titulo, object conteudo, string prefixo = "BrasaLia");
        Task LogWarnAsync(string titulo, object conteudo, string prefixo = "BrasaLia");
        Task LogErrorAsync(string titulo, object conteudo, string prefixo = "BrasaLia");
    }
}
