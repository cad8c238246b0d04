// CmsStub: a small in-memory stand-in for the Dalnonix CMS server (its "preview1" REST API) that ContentClient talks to,
// because the real server cannot be had here. Its sign-in part is a plain stand-in: POST /oauth/token issues a random
// token for the client id and secret in its settings (Stub:ClientId, Stub:ClientSecret), and every /_cms request
// without such a token is answered 401. Everything else does the real work, in memory, on what clients send.
// Start it with: dotnet run --project stubs/CmsStub -- --urls http://127.0.0.1:5080
CmsStub.StubServer.Create(args).Run();
