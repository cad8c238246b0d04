/*
 * Starts a local StubServer app with fixed client credentials and gives tests in the "stub"
 * collection its address and a matching connection string. xUnit starts it once before those tests
 * and disposes it after them.
 */
using CmsStub;
using Microsoft.AspNetCore.Builder;

namespace Dalnonix.Cms.Client.Tests;

/// <summary>
/// Hosts the CMS stand-in on a free loopback port for the tests of a collection.
/// </summary>
public sealed class StubFixture : IAsyncLifetime
{
    public const string ClientId = "test-client";
    public const string ClientSecret = "test-secret";

    /// <summary>
    /// Port 0 lets the OS choose a free port, so read ServiceAddress only after InitializeAsync has
    /// started the app.
    /// </summary>
    private readonly WebApplication _app = StubServer.Create(["--urls", "http://127.0.0.1:0", $"--Stub:ClientId={ClientId}", $"--Stub:ClientSecret={ClientSecret}"]);

    public Uri ServiceAddress => new(_app.Urls.First());

    public string ConnectionString => $"ServiceAddress={ServiceAddress};ClientId={ClientId};ClientSecret={ClientSecret}";

    public Task InitializeAsync() => _app.StartAsync();

    public async Task DisposeAsync() => await _app.DisposeAsync();
}

[CollectionDefinition(Name)]
public sealed class StubCollection : ICollectionFixture<StubFixture>
{
    public const string Name = "stub";
}
