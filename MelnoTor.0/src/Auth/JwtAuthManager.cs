/*
 * Issues and checks HMAC-SHA256 JWTs whose only claim is a name holding a caller-supplied string.
 * Both directions build their key from the Secretkey app setting, so a token validates only while
 * that setting keeps the value it was signed with.
 */
using System;
using System.Configuration;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;
using Microsoft.IdentityModel.Tokens;

namespace MelnoTor._0.Auth
{
    /// <summary>
    /// HS256 tokens signed with Web.config's Secretkey; the token's name claim holds
    /// "UserName,CompanyIndex,RoleID" as PactRequestTokenController builds it.
    /// </summary>
    public static class JwtAuthManager
    {
        private static SymmetricSecurityKey SigningKey
        {
            // A new key is built on each access from the setting's UTF-8 bytes.
            get { return new SymmetricSecurityKey(Encoding.UTF8.GetBytes(ConfigurationManager.AppSettings["Secretkey"])); }
        }

        public static string GenerateJWTToken(string value, int expireMinutes)
        {
            // expireMinutes is added to the current UTC time; for example 30 gives a token that
            // GetPrincipal refuses exactly 30 minutes after issue, since validation allows no
            // clock skew.
            SecurityTokenDescriptor descriptor = new SecurityTokenDescriptor
            {
                Subject = new ClaimsIdentity(new[] { new Claim(ClaimTypes.Name, value) }),
                Expires = DateTime.UtcNow.AddMinutes(expireMinutes),
                SigningCredentials = new SigningCredentials(SigningKey, SecurityAlgorithms.HmacSha256Signature)
            };
            JwtSecurityTokenHandler handler = new JwtSecurityTokenHandler();
            return handler.WriteToken(handler.CreateToken(descriptor));
        }

        /// <summary>
        /// The token's principal, or null when it is malformed, tampered or expired.
        /// </summary>
        public static ClaimsPrincipal GetPrincipal(string token)
        {
            try
            {
                // Issuer and audience are not checked; only the signature and the lifetime are,
                // and a token without an exp claim is refused.
                TokenValidationParameters parameters = new TokenValidationParameters
                {
                    ValidateIssuer = false,
                    ValidateAudience = false,
                    RequireExpirationTime = true,
                    ClockSkew = TimeSpan.Zero,
                    IssuerSigningKey = SigningKey
                };
                SecurityToken validated;
                // The validated SecurityToken is discarded; only the principal built from its
                // claims is returned.
                return new JwtSecurityTokenHandler().ValidateToken(token, parameters, out validated);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
