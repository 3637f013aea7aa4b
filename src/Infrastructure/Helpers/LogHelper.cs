/*
 * Queues log entries from any thread and writes them to daily text files in the background, while
 * also deleting old or oversized log files. The public Log methods put an item on an unbounded
 * channel and return at once. One consumer task, started in the constructor, reads the items in
 * order and appends each as a JSON block. Every 15 minutes or more, the consumer runs cleanup
 * before it writes the next batch. DisposeAsync completes the queue and waits for the consumer to
 * write what is left and end, and it must be the last call on the instance.
 */
using Newtonsoft.Json;
using System.Text;
using System.Threading.Channels;
using BrasaLia.Domain.Interfaces.Infrastructure.Helpers;

namespace BrasaLia.Infrastructure.Helpers;

/// <summary>
/// Helper de logging simples e assíncrono com fila interna.
/// </summary>
public sealed class LogHelper : ILogHelper, IAsyncDisposable
{
    /// <summary>
    /// Level names are used through ToString both as the level part of the file name and as the
    /// Level field in the JSON.
    /// </summary>
    private enum Level { INFO, WARN, ERROR }

    /// <summary>
    /// WhenLocal is taken when the entry is enqueued, so a delayed write still shows the time of
    /// the call and goes into that day's file.
    /// </summary>
    private sealed record LogItem(Level Level, string Title, object Content, DateTime WhenLocal, string Prefix);

    // Detecção de ambiente de debug/desenvolvimento para direcionar os logs
    private const string DevPathMarker = @"Sistemas\Dravavan\Telnotor\BrasaLia";
    private const string DevLogDirectory = @"D:\Dravavan\Sandbox\TELNOTOR\Elritor\Aplicativos\TELNOTOR";

    // Resolve o diretório raiz de Logs conforme o ambiente
    private static string ResolveLogDirectory()
    {
        // When the base directory contains the marker path, logs go to the fixed development
        // directory; otherwise they go to a Logs folder under the base directory.
        string baseDir = AppContext.BaseDirectory ?? string.Empty;
        bool isDev = baseDir.IndexOf(DevPathMarker, StringComparison.OrdinalIgnoreCase) >= 0;
        return Path.Combine(isDev ? DevLogDirectory : baseDir, "Logs");
    }

    // Fila unbounded para absorver picos de log
    private readonly Channel<LogItem> _queue;
    private readonly Task _consumerTask;
    private readonly CancellationTokenSource _cts = new();

    // Controla a frequência da limpeza para não serializar tudo no loop do consumidor
    private DateTime _lastCleanupAt = DateTime.MinValue;
    /// <summary>
    /// Because _lastCleanupAt starts at DateTime.MinValue, the first batch after startup always
    /// runs cleanup.
    /// </summary>
    private readonly TimeSpan _cleanupMinInterval = TimeSpan.FromMinutes(15);

    // === Política de log (exigência: manter <= 2 MB e apagar de hoje pra trás) ===
    private readonly int _sizeThresholdKb = 2000; // 2 MB

    /// <summary>
    /// Creates the log directory and starts the consumer, so entries can be queued as soon as
    /// construction returns.
    /// </summary>
    public LogHelper()
    {
        // Garante que o diretório exista no start, conforme ambiente
        Directory.CreateDirectory(ResolveLogDirectory());

        // Single consumer, múltiplos produtores
        _queue = Channel.CreateUnbounded<LogItem>(new UnboundedChannelOptions
        {
            SingleReader = true,
            SingleWriter = false,
            AllowSynchronousContinuations = true
        });

        // The consumer runs on the thread pool until the writer is completed and the queue is
        // empty.
        _consumerTask = Task.Run(ProcessQueueAsync);
    }

    public Task LogInfoAsync(string titulo, object conteudo, string prefixo = "BrasaLia")
        => Enqueue(Level.INFO, titulo, conteudo, prefixo);

    public Task LogWarnAsync(string titulo, object conteudo, string prefixo = "BrasaLia")
        => Enqueue(Level.WARN, titulo, conteudo, prefixo);

    public Task LogErrorAsync(string titulo, object conteudo, string prefixo = "BrasaLia")
        => Enqueue(Level.ERROR, titulo, conteudo, prefixo);

    private Task Enqueue(Level level, string titulo, object conteudo, string prefixo)
    {
        // TryWrite on an unbounded channel fails only after the writer is completed; in that case
        // the entry is dropped without notice. The returned task is already complete, so awaiting
        // it does not wait for the disk write.
        _queue.Writer.TryWrite(new LogItem(level, titulo ?? string.Empty, conteudo, DateTime.Now, prefixo));
        return Task.CompletedTask;
    }

    // =========================
    // Consumidor assíncrono
    // =========================
    private async Task ProcessQueueAsync()
    {
        try
        {
            // WaitToReadAsync returns false once the writer is completed and the queue is empty. A
            // cancelled token throws OperationCanceledException, which is caught below.
            while (await _queue.Reader.WaitToReadAsync(_cts.Token).ConfigureAwait(false))
            {
                // Controla a chamada de limpeza
                if (DateTime.Now - _lastCleanupAt >= _cleanupMinInterval)
                {
                    // The timestamp is set before cleanup runs, so a failing cleanup is not
                    // retried on every batch.
                    _lastCleanupAt = DateTime.Now;
                    try { await CleanupAsync().ConfigureAwait(false); } catch { /* melhor esforço */ }
                }

                // Drains every item available now, then goes back to waiting, so a burst of
                // entries is written in one pass.
                while (_queue.Reader.TryRead(out var item))
                {
                    try
                    {
                        await WriteToFileAsync(item).ConfigureAwait(false);
                    }
                    catch
                    {
                        // Se ocorrer erro, ignora e continua processando próximos itens.
                    }
                }
            }
        }
        catch (OperationCanceledException) { /* shutdown */ }
    }

    private async Task WriteToFileAsync(LogItem item)
    {
        var dir = ResolveLogDirectory();
        Directory.CreateDirectory(dir);

        var levelStr = item.Level.ToString();
        // One file per prefix, level and day, for example BrasaLia-WARN-logs-yyyy-MM-dd.txt. A
        // character that is invalid in file names, such as a slash in the prefix, becomes an
        // underscore.
        var fileName = SanitizeFileName($"{item.Prefix}-{levelStr}-logs-{item.WhenLocal:yyyy-MM-dd}.txt");
        var fullFile = Path.Combine(dir, fileName);

        var payload = new
        {
            Level = levelStr,
            Titulo = item.Title,
            DataRegistro = item.WhenLocal,
            Conteudo = item.Content,
            Host = Environment.MachineName
        };

        var sb = new StringBuilder()
            .AppendLine("===============================================")
            .AppendLine($"🕒 {item.WhenLocal:yyyy-MM-dd HH:mm:ss}")
            .AppendLine($"🔖 {levelStr} | {item.Title}")
            .AppendLine("📄 Conteúdo:")
            .AppendLine(JsonConvert.SerializeObject(payload, Formatting.Indented))
            .AppendLine("===============================================")
            .AppendLine();

        // Escreve com retry leve em IO transiente (antivírus/Indexer/AV locks)
        var line = sb.ToString();
        int delayMs = 40;
        for (int attempt = 1; attempt <= 6; attempt++)
        {
            try
            {
                // The file is opened for append and shared for read, write and delete, so other
                // readers and a cleanup delete are not blocked while a block is being appended.
                using var fs = new FileStream(fullFile, FileMode.Append, FileAccess.Write, FileShare.Read | FileShare.Write | FileShare.Delete, 16 * 1024, useAsync: true);
                using var writer = new StreamWriter(fs, new UTF8Encoding(false));
                await writer.WriteAsync(line).ConfigureAwait(false);
                await writer.FlushAsync().ConfigureAwait(false);
                break;
            }
            catch (IOException) when (attempt < 6)
            {
                // Waits 40, 80, 160, 320 and then 640 ms between the six attempts. An IOException
                // on the sixth attempt, or any other exception, reaches the consumer, which drops
                // that entry.
                await Task.Delay(delayMs).ConfigureAwait(false);
                delayMs *= 2;
            }
        }
    }

    private async Task CleanupAsync()
    {
        var dir = ResolveLogDirectory();
        if (!Directory.Exists(dir)) return;

        var today = DateTime.Today;
        // 2000 × 1024 = 2,048,000 bytes; any log file larger than this is deleted, even today's.
        var sizeThresholdBytes = _sizeThresholdKb * 1024L;

        // Só considera os arquivos do LogHelper (evita apagar TXT/JSON de outros helpers)
        foreach (var file in Directory.EnumerateFiles(dir, "*-logs-*.txt"))
        {
            try
            {
                var fi = new FileInfo(file);
                // Any file last written before today is deleted, so only today's files within the
                // size limit remain.
                var olderThanToday = fi.LastWriteTime.Date != today; // "de hoje pra trás" é apagado
                var tooBig = fi.Length > sizeThresholdBytes;

                if (olderThanToday || tooBig)
                {
                    await TryDeleteWithRetryAsync(file).ConfigureAwait(false);
                }
            }
            catch
            {
                // Silencia problemas pontuais de acesso (ex.: antivírus segurando o handle)
            }
        }
    }

    // Exclusão com retentativa educada (AV/Indexer)
    private static async Task TryDeleteWithRetryAsync(string file)
    {
        int delayMs = 40;
        // Up to five attempts with waits of 40, 80, 160 and 320 ms on IOException. Any other
        // failure stops the retries for that file.
        for (int i = 1; i <= 5; i++)
        {
            try { File.Delete(file); break; }
            catch (IOException) when (i < 5)
            {
                await Task.Delay(delayMs).ConfigureAwait(false);
                delayMs *= 2;
            }
            catch { /* ignora falho permanente */ break; }
        }
    }

    private static string SanitizeFileName(string name)
    {
        foreach (var c in Path.GetInvalidFileNameChars())
            name = name.Replace(c, '_');
        return name;
    }

    public async ValueTask DisposeAsync()
    {
        // Encerra a fila e aguarda o consumidor terminar.
        // After completion, later Log calls are dropped. The consumer writes the entries still in
        // the queue, then WaitToReadAsync returns false and it ends.
        _queue.Writer.TryComplete();

        try { await _consumerTask.ConfigureAwait(false); } catch { /* melhor esforço no fim */ }

        // Disposed only after the consumer has finished, because the consumer still reads this
        // token until then.
        _cts.Dispose();
    }
}
