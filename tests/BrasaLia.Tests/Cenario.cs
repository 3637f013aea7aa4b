/*
 * One test's world: it writes its own rows (and removes them afterwards), runs the built program
 * as a user types it, and reads what the run left: the exit code and console, the database, the
 * mails in the SMTP server's Maildir and the bodies stored by ExternalApis.
 */
using System.Diagnostics;
using Dapper;
using FirebirdSql.Data.FirebirdClient;
using MimeKit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BrasaLia.Tests;

/// <summary>
/// Codigo is the process exit code, and Saida is standard output followed by standard error.
/// </summary>
public sealed record Resultado(int Codigo, string Saida);

public sealed class Cenario : IDisposable
{
    public const string Cnpj = "12345678000195";
    public const string Caixa = "/var/tmp/brasalia/mail/new";
    public const string Apis = "/var/tmp/brasalia/apis";

    /// <summary>
    /// Undo statements are collected in setup order. Dispose runs them last-first, so a row
    /// inserted later is removed before the rows it was added after.
    /// </summary>
    private readonly List<(string Sql, object? Param)> _limpeza = new();
    /// <summary>
    /// This snapshot of every file already in the mail and API folders, with its write time, is
    /// taken at construction so that Novos can tell new or rewritten files from old ones.
    /// </summary>
    private readonly Dictionary<string, DateTime> _existentes;

    /// <summary>
    /// Each scenario gets a fresh temporary folder, which Dispose deletes recursively. Tests point
    /// folder parameters at it.
    /// </summary>
    public string Pasta { get; } = Directory.CreateTempSubdirectory("brasalia-").FullName;

    public Cenario()
    {
        _existentes = Arquivos().ToDictionary(a => a, File.GetLastWriteTimeUtc);
    }

    public static string ConnectionString => new FbConnectionStringBuilder
    {
        Database = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "CAFISERVER.txt")).Trim(),
        UserID = "SYSDBA",
        Password = "masterkey",
        Charset = "UTF8"
    }.ToString();

    public void Executar(string sql, object? param = null)
    {
        using var conn = new FbConnection(ConnectionString);
        conn.Execute(sql, param);
    }

    public List<T> Consultar<T>(string sql, object? param = null)
    {
        using var conn = new FbConnection(ConnectionString);
        return conn.Query<T>(sql, param).ToList();
    }

    /// <summary>Inserts one row and removes it afterwards by its first column.</summary>
    public void Inserir(string tabela, object linha)
    {
        // Column names follow the anonymous object's property order, and Dapper binds each one to
        // the parameter of the same name. The first property must be the key, because cleanup
        // deletes by it.
        var colunas = linha.GetType().GetProperties().Select(p => p.Name).ToList();
        Executar($"INSERT INTO {tabela} ({string.Join(",", colunas)}) VALUES ({string.Join(",", colunas.Select(c => "@" + c))})", linha);
        var chave = colunas[0];
        var valor = linha.GetType().GetProperty(chave)!.GetValue(linha);
        // For example, a CADPRO row whose first property is PROCOD = 820 queues DELETE FROM CADPRO
        // WHERE PROCOD = @Valor with Valor 820.
        Limpar($"DELETE FROM {tabela} WHERE {chave} = @Valor", new { Valor = valor });
    }

    public void Limpar(string sql, object? param = null) => _limpeza.Add((sql, param));

    public void Parametro(int id, string valor)
    {
        // The immediate delete clears any row left under this id so the insert cannot collide. The
        // previous value is not restored afterwards; cleanup only deletes the inserted row.
        Executar("DELETE FROM PARAMETRO WHERE M6_ID = @id", new { id });
        Inserir("PARAMETRO", new { M6_ID = id, M6_M5_ID = 62, M6_VALOR = valor });
    }

    /// <summary>The company and the SMTP settings that every job reads.</summary>
    public Cenario Empresa()
    {
        // The city row comes first because the company row refers to it through CIDCOD = 1, and
        // reverse cleanup removes the company before the city.
        Inserir("CADCID", new { CIDCOD = 1, CIDNOME = "Sao Paulo", UF = "SP" });
        Inserir("CADEMP", new { EMPCOD = 1, EMPNOME = "Brasa Comercio Ltda", EMPCGC = Cnpj, E4_BI_APELIDO_EMPRESA = "brasa", CIDCOD = 1, EMPFONE = "(11) 3333-4444", NOMEABREVIADO = "Brasa" });
        Parametro(371, "127.0.0.1");
        Parametro(372, "2525");
        Parametro(375, "brasalia@empresa.example");
        Parametro(389, "0");
        return this;
    }

    public static Resultado Programa(params string[] args) => ProgramaEm(AppContext.BaseDirectory, args);

    public static Resultado ProgramaEm(string pasta, params string[] args)
    {
        var info = new ProcessStartInfo("dotnet") { WorkingDirectory = pasta, RedirectStandardOutput = true, RedirectStandardError = true };
        info.ArgumentList.Add(Path.Combine(pasta, "BrasaLia.dll"));
        foreach (var arg in args)
            info.ArgumentList.Add(arg);

        using var processo = Process.Start(info)!;
        // Standard error is drained asynchronously while standard output is read to the end, so
        // neither pipe can fill up and stall the child process.
        var erro = processo.StandardError.ReadToEndAsync();
        var saida = processo.StandardOutput.ReadToEnd();
        // After three minutes the whole process tree is killed, and ExitCode is then read from the
        // killed process.
        if (!processo.WaitForExit(TimeSpan.FromMinutes(3)))
            processo.Kill(true);
        return new Resultado(processo.ExitCode, saida + erro.Result);
    }

    private static IEnumerable<string> Arquivos() =>
        new[] { Caixa, Apis }.Where(Directory.Exists).SelectMany(p => Directory.EnumerateFiles(p, "*", SearchOption.AllDirectories));

    /// <summary>Files written under the Maildir or ExternalApis' folder since this scenario began.</summary>
    public List<string> Novos(string pasta) =>
        Arquivos().Where(a => a.StartsWith(pasta + "/") && (!_existentes.TryGetValue(a, out var antes) || File.GetLastWriteTimeUtc(a) > antes))
            .OrderBy(File.GetLastWriteTimeUtc).ToList();

    /// <summary>
    /// Each new Maildir file is parsed as one message, in the oldest-write-first order that Novos
    /// returns.
    /// </summary>
    public List<MimeMessage> Mensagens() => Novos(Caixa).Select(a => MimeMessage.Load(a)).ToList();

    public void Dispose()
    {
        // Enumerable.Reverse replays the queued statements from last to first without changing the
        // list.
        foreach (var (sql, param) in Enumerable.Reverse(_limpeza))
            Executar(sql, param);
        // The folder is deleted recursively after the database rows, together with anything the
        // run wrote into it.
        Directory.Delete(Pasta, true);
    }
}
