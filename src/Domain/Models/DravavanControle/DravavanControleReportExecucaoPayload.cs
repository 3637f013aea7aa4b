/*
 * Carries one command-run report for the monitoring service: company identity, host, version,
 * command, UTC start and end times, status, summary and error details. System.Text.Json writes
 * each property under its JsonPropertyName, so renaming a C# property leaves the wire format
 * unchanged.
 */
using System.Text.Json.Serialization;

namespace BrasaLia.Domain.Models.DravavanControle;

public sealed class DravavanControleReportExecucaoPayload
{
    [JsonPropertyName("cnpj")]
    public string Cnpj { get; set; }

    [JsonPropertyName("razaoSocial")]
    public string? RazaoSocial { get; set; }

    [JsonPropertyName("nomeFantasia")]
    public string? NomeFantasia { get; set; }

    [JsonPropertyName("erpCodigo")]
    public int ErpCodigo { get; set; }

    [JsonPropertyName("host")]
    public string? Host { get; set; }

    /// <summary>
    /// This key alone starts uppercase, and System.Text.Json matches names case-sensitively by
    /// default, so it must stay exactly as written.
    /// </summary>
    [JsonPropertyName("Identificador")]
    public string Identificador { get; set; }

    [JsonPropertyName("versao")]
    public string Versao { get; set; }

    [JsonPropertyName("dataVersao")]
    public DateTime DataVersao { get; set; }

    [JsonPropertyName("comando")]
    public string? Comando { get; set; }

    [JsonPropertyName("iniciadoEmUtc")]
    public DateTime IniciadoEmUtc { get; set; }

    [JsonPropertyName("finalizadoEmUtc")]
    public DateTime FinalizadoEmUtc { get; set; }

    [JsonPropertyName("status")]
    public int Status { get; set; }

    [JsonPropertyName("resumo")]
    public string? Resumo { get; set; }

    [JsonPropertyName("erro")]
    public string? Erro { get; set; }

    [JsonPropertyName("stackTrace")]
    public string? StackTrace { get; set; }
}
