/*
 * Immutable record of the build's version, version date and host, registered as a singleton. A
 * null version becomes 0.0.0, a blank host falls back to the machine name, and the date is only
 * relabelled as UTC, not shifted.
 */
using System;
using BrasaLia.Domain.Interfaces.Infrastructure;

namespace BrasaLia.Infrastructure
{
    public sealed class RuntimeContext : IRuntimeContext
    {
        public RuntimeContext(string versao, DateTime dataVersaoUtc, string? host = null)
        {
            Versao = versao ?? "0.0.0";
            DataVersao = DateTime.SpecifyKind(dataVersaoUtc, DateTimeKind.Utc);
            Host = string.IsNullOrWhiteSpace(host) ? Environment.MachineName : host;
            Identificador = "BrasaLia";
        }

        public string Host { get; }
        public string Versao { get; }
        public string Identificador { get; }
        public DateTime DataVersao { get; }
    }
}
