/*
 * Reads CAFISERVER.txt beside the program: its first non-blank line is the Firebird database
 * (host[/port]:path) that the connection string points at. Also deletes files older than a number
 * of days below a folder, logging each file that cannot be deleted.
 */
using BrasaLia.Domain.Interfaces.Infra;
using BrasaLia.Domain.Interfaces.Infrastructure.Helpers;
using FirebirdSql.Data.FirebirdClient;

namespace BrasaLia.Infrastructure.Helpers
{
    public class FileHelper : IFileHelper
    {
        private const string ArquivoServidor = "CAFISERVER.txt";

        private readonly ILogHelper _log;

        public FileHelper(ILogHelper log)
        {
            _log = log;
        }

        private static string CaminhoArquivo => Path.Combine(AppContext.BaseDirectory, ArquivoServidor);

        public bool FileExists()
        {
            return File.Exists(CaminhoArquivo);
        }

        public string ConnectionString()
        {
            var database = File.ReadLines(CaminhoArquivo).First(l => !string.IsNullOrWhiteSpace(l)).Trim();

            return new FbConnectionStringBuilder
            {
                Database = database,
                UserID = "SYSDBA",
                Password = "masterkey",
                Charset = "UTF8"
            }.ToString();
        }

        public void LimparArquivosAntigos(string pasta, int diasAntiguidade = 15)
        {
            if (!Directory.Exists(pasta))
                return;

            var limite = DateTime.Now.AddDays(-diasAntiguidade);

            foreach (var arquivo in Directory.EnumerateFiles(pasta, "*", SearchOption.AllDirectories))
            {
                try
                {
                    if (File.GetLastWriteTime(arquivo) < limite)
                        File.Delete(arquivo);
                }
                catch (Exception ex)
                {
                    _log.LogWarnAsync("Limpeza de arquivos antigos - Falha ao excluir", new { Arquivo = arquivo, Erro = ex.Message });
                }
            }
        }
    }
}
