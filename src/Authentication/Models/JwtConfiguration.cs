/*
 * Holds the JWT settings that the bearer scheme reads: the signing key, audience, issuer and
 * lifetime rules. Data annotations constrain Key to 64–128 characters and require Audience and
 * Issuer, while validity, skew and lifetime checking have defaults.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Text;
using Newtonsoft.Json;
using Aldavo.Labs.AspNetCore.ConfigurationBuilder.Attributes;

namespace Aldavo.Labs.Infrastructure.Web.Authentication.Models;

/// <summary>
/// Bound from the configuration section named Jwt and marked as not optional.
/// </summary>
[FromConfiguration("Jwt", Optional = false)]
public class JwtConfiguration
{
    /// <summary>
    /// Filled on the first SigningKey read and then kept, so a later change to Key is not
    /// reflected. With ASCII encoding, each character gives one byte, so a 64-character key becomes
    /// 64 bytes, and non-ASCII characters are replaced.
    /// </summary>
    private byte[]? _signingKey;

    /// <summary>
    /// Return the SigningKey to be used in the Microsoft.AspNetCore.Authentication.JwtBearer.Jwt
    /// </summary>
    [JsonIgnore]
    public byte[] SigningKey => _signingKey ??= Encoding.ASCII.GetBytes(Key);

    /// <summary>
    /// The Signing Key. In order to protect the key, the length of Key must be between 64 and 128 chars.
    /// </summary>
    [Required]
    [MinLength(64)]
    [MaxLength(128)]
    public string Key { get; set; } = string.Empty;
        
    /// <summary>
    /// The value of the Audience.
    /// </summary>
    [Required]
    public string Audience { get; set; } = string.Empty;

    /// <summary>
    /// The Issuer Name.
    /// </summary>
    [Required]
    public string Issuer { get; set; } = string.Empty;

    /// <summary>
    /// The Token Validity. By Default, it is valid for 15 minutes.
    /// </summary>
    public TimeSpan AccessTokenValidity { get; set; } = TimeSpan.FromMinutes(15);

    /// <summary>
    /// The Clock skew. By Default it is set to 5 Seconds.
    /// </summary>
    public TimeSpan ClockSkew { get; set; } = TimeSpan.FromSeconds(5);

    /// <summary>
    /// Determine whether the Service has to validate the Lifetime of the token. By default is true.
    /// </summary>
    public bool ValidateLifetime { get; set; } = true;
}
