using System.Data.Common;

namespace Dalnonix.Cms;

/// <summary>
/// Defines the configuration of a CMS service client.
/// </summary>
public class CmsClientOptions
{
    /// <summary>
    /// The address of the CMS service.
    /// </summary>
    public Uri? ServiceAddress { get; set; }

    /// <summary>
    /// The OAuth client credentials used to authorize requests.
    /// </summary>
    public OauthOptions Oauth { get; set; } = new();

    /// <summary>
    /// Creates options from a connection string such as <c>ServiceAddress=https://host;ClientId=id;ClientSecret=secret</c>.
    /// </summary>
    /// <param name="connectionString">The connection string; keys are case-insensitive.</param>
    /// <exception cref="ArgumentException">The connection string has no valid service address.</exception>
    public static CmsClientOptions ParseConnectionString(string connectionString)
    {
        var builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
        if (!builder.TryGetValue(nameof(ServiceAddress), out var address) || !Uri.TryCreate(address as string, UriKind.Absolute, out var serviceAddress))
        {
            throw new ArgumentException($"The connection string must have an absolute {nameof(ServiceAddress)}.", nameof(connectionString));
        }

        return new CmsClientOptions
        {
            ServiceAddress = serviceAddress,
            Oauth = new OauthOptions
            {
                ClientId = builder.TryGetValue(nameof(OauthOptions.ClientId), out var clientId) ? clientId as string : null,
                ClientSecret = builder.TryGetValue(nameof(OauthOptions.ClientSecret), out var clientSecret) ? clientSecret as string : null,
            }
        };
    }
}

/// <summary>
/// Defines the OAuth client credentials of a CMS service client.
/// </summary>
public class OauthOptions
{
    /// <summary>
    /// The OAuth client id.
    /// </summary>
    public string? ClientId { get; set; }

    /// <summary>
    /// The OAuth client secret.
    /// </summary>
    public string? ClientSecret { get; set; }
}
