/*
 * E-mail authentication modes with Portuguese description texts; zero means none is set.
 */
using System.ComponentModel;

namespace BrasaLia.Domain.Enums
{
    public enum AutenticacaoEmailEnum
    {
        [Description("Não possui autenticação")]
        NaoDefinido = 0,

        [Description("Autenticação SSL")]
        SSL = 1,

        [Description("Autenticação TLS")]
        TLS = 2
    }
}
