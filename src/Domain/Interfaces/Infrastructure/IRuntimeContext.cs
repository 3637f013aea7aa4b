/*
 * Exposes the host, version, identifier and version date of the running program.
 */
namespace BrasaLia.Domain.Interfaces.Infrastructure
{
    public interface IRuntimeContext
    {
        string Host { get; }
        string Versao { get; }
        string Identificador { get; }
        DateTime DataVersao { get; }
    }
}
