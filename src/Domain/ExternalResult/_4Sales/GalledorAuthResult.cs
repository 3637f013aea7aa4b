/*
 * Holds an authentication response: a token, a token type that defaults to "Bearer", the user's
 * name, e-mail and profile, and an optional expiry. Strings default to empty rather than null.
 */
namespace BrasaLia.Domain.ExternalResult._4Sales
{
    internal class GalledorAuthResult
    {

        public string Token { get; set; } = string.Empty;

        public string TokenType { get; set; } = "Bearer";

        public string NomeUsuario { get; set; } = string.Empty;

        public string Email { get; set; } = string.Empty;

        public string Perfil { get; set; } = string.Empty;

        public DateTime? Expiracao { get; set; }
    }
}
