/*
 * Uploads a Base64-encoded file by name and type for an environment number, and writes log entries
 * for an integration.
 */
namespace BrasaLia.Domain.Interfaces.Infrastructure.External
{
    public interface I4Sales
    {
        Task<bool> EnviarArquivoBase64GalledorAsync(string base64String, string nomeArquivo, string tipo, int tipoDeAmbiente);
        Task LogInfoAsync(string titulo, object conteudo, string integracao);
    }
}
