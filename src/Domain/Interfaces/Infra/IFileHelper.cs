/*
 * Reads the connection string, checks the configuration file, and prunes files older than 15 days
 * by default.
 */
namespace BrasaLia.Domain.Interfaces.Infra
{
    public interface IFileHelper
    {
        string ConnectionString();
        bool FileExists();
        void LimparArquivosAntigos(string pasta, int diasAntiguidade = 15);
    }
}
