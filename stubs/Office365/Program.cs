// Stand-in for the Microsoft online services that SPBGCS calls, which can't be had here: Azure AD
// sign-in (a plain stand-in: it issues opaque tokens for the apps of its data), and small working
// replacements of the Office 365 Management Activity API and of Microsoft Graph's user list, which
// answer only from the data folder they are given. One HTTPS server on 127.0.0.1:443 answers for all
// their host names (the caller maps them to 127.0.0.1).
//
// Usage: Office365 DATA_FOLDER CERT.pem KEY.pem
// DATA_FOLDER/<tenant>/tenant.json: {"clientId": "...", "clientSecret": "...", "users": [Graph users]}
// DATA_FOLDER/<tenant>/<content type>/<content id>.json: one content blob, a JSON array of audit records.

using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Text.Json.Nodes;

const int PageSize = 2;
string[] managementHosts = { "manage.office.com", "manage-gcc.office.com", "manage.office365.us", "protection.apps.mil" };

string dataFolder = args[0];
X509Certificate2 certificate = X509Certificate2.CreateFromPemFile(args[1], args[2]);
// Kestrel wants a certificate with its key kept in a store-like form.
certificate = X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pkcs12), null);

Dictionary<string, Tenant> tenants = Directory.GetDirectories(dataFolder)
    .Select(folder => Tenant.Load(folder))
    .ToDictionary(tenant => tenant.Id, StringComparer.OrdinalIgnoreCase);
ConcurrentDictionary<string, Grant> grants = new ConcurrentDictionary<string, Grant>();

WebApplicationBuilder builder = WebApplication.CreateBuilder();
builder.Logging.ClearProviders();
builder.WebHost.ConfigureKestrel(kestrel => kestrel.Listen(System.Net.IPAddress.Loopback, 443, listen => listen.UseHttps(certificate)));
WebApplication app = builder.Build();

app.Run(async context =>
{
    HttpRequest request = context.Request;
    string host = request.Host.Host.ToLowerInvariant();
    string[] path = request.Path.Value.Trim('/').Split('/');
    (int status, object body, string nextPage) answer;

    if ((host == "login.windows.net" || host == "login.microsoftonline.com") && request.Method == "GET" && request.Path == "/common/discovery/instance")
    {
        // ADAL's instance discovery: the authority is valid, and its tenant's metadata is here.
        string authorize = request.Query["authorization_endpoint"];
        answer = (200, new { tenant_discovery_endpoint = authorize.Replace("/oauth2/authorize", "/.well-known/openid-configuration") }, null);
    }
    else if ((host == "login.windows.net" || host == "login.microsoftonline.com") && request.Method == "POST" && path.Length >= 3 && path[1] == "oauth2")
    {
        IFormCollection form = await request.ReadFormAsync();
        bool v2 = path.Length == 4 && path[2] == "v2.0" && path[3] == "token";
        // The v2 endpoint (the licence script) names the tenant in the form, ADAL in the path.
        string tenantId = v2 && !string.IsNullOrEmpty(form["tenant"]) ? form["tenant"].ToString() : path[0];
        string audience = v2 ? form["scope"].ToString().Replace("/.default", "") : form["resource"].ToString();
        answer = SignIn(tenantId, form["grant_type"], form["client_id"], form["client_secret"], audience, v2);
    }
    else if (managementHosts.Contains(host) && path.Length >= 5 && path[0] == "api" && path[1] == "v1.0" && path[3] == "activity" && path[4] == "feed")
    {
        answer = Authorize(request, "https://" + host, path[2]) ?? ManagementFeed(request, host, path);
    }
    else if (host == "graph.microsoft.com" && request.Method == "GET" && request.Path == "/v1.0/users")
    {
        answer = Authorize(request, "https://graph.microsoft.com", null) ?? Users(request);
    }
    else
    {
        answer = (404, new { error = new { code = "NotFound", message = "No such resource: " + host + request.Path } }, null);
    }

    context.Response.StatusCode = answer.status;
    if (answer.nextPage != null)
    {
        context.Response.Headers["NextPageUri"] = answer.nextPage;
    }
    await context.Response.WriteAsJsonAsync(answer.body);
});

app.Run();

(int, object, string) SignIn(string tenantId, string grantType, string clientId, string clientSecret, string audience, bool v2)
{
    // The tenant must be named as its data folder is, case aside; Azure AD also finds a tenant by
    // its other identifiers, such as its domain names.
    if (!tenants.TryGetValue(tenantId, out Tenant tenant))
    {
        return (400, new { error = "invalid_request", error_description = "AADSTS90002: Tenant '" + tenantId + "' not found." }, null);
    }
    // Only the client credentials grant with a client secret is served; Azure AD also takes other
    // grant types and certificate assertions in place of a secret.
    if (grantType != "client_credentials")
    {
        return (400, new { error = "unsupported_grant_type", error_description = "AADSTS70003: The app requested an unsupported grant type '" + grantType + "'." }, null);
    }
    if (clientId != tenant.ClientId)
    {
        return (400, new { error = "unauthorized_client", error_description = "AADSTS700016: Application with identifier '" + clientId + "' was not found in the directory '" + tenantId + "'." }, null);
    }
    if (clientSecret != tenant.ClientSecret)
    {
        return (401, new { error = "invalid_client", error_description = "AADSTS7000215: Invalid client secret provided. Ensure the secret being sent in the request is the client secret value, not the client secret ID, for a secret added to app '" + clientId + "'." }, null);
    }
    // The token is random opaque text, unlike Azure AD, whose access tokens are signed JWTs
    // carrying claims.
    string token = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));
    grants[token] = new Grant(tenant, audience.TrimEnd('/'));
    long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    if (v2)
    {
        return (200, new { token_type = "Bearer", expires_in = 3599, ext_expires_in = 3599, access_token = token }, null);
    }
    return (200, new { token_type = "Bearer", expires_in = 3599, ext_expires_in = 3599, expires_on = now + 3599, not_before = now, resource = audience, access_token = token }, null);
}

// A missing, unknown or foreign token is refused, as the services do; null lets the call through.
(int, object, string)? Authorize(HttpRequest request, string audience, string tenantId)
{
    string header = request.Headers.Authorization;
    // No expiry is checked, so a token stays good until the process ends, although the sign-in
    // answer gives it 3599 seconds; Azure AD's tokens lapse.
    if (header == null || !header.StartsWith("Bearer ") || !grants.TryGetValue(header.Substring(7), out Grant grant))
    {
        return (401, new { error = new { code = "InvalidAuthenticationToken", message = "Access token is missing or invalid." } }, null);
    }
    if (!string.Equals(grant.Audience, audience, StringComparison.OrdinalIgnoreCase) || (tenantId != null && !string.Equals(grant.Tenant.Id, tenantId, StringComparison.OrdinalIgnoreCase)))
    {
        return (401, new { error = new { code = "AF10001", message = "The access token is not valid for this resource or tenant." } }, null);
    }
    request.HttpContext.Items["tenant"] = grant.Tenant;
    return null;
}

(int, object, string) ManagementFeed(HttpRequest request, string host, string[] path)
{
    Tenant tenant = (Tenant)request.HttpContext.Items["tenant"];
    string feed = "https://" + host + "/api/v1.0/" + tenant.Id + "/activity/feed/";
    if (path.Length == 7 && path[5] == "subscriptions" && path[6] == "content")
    {
        string contentType = request.Query["contentType"];
        if (!tenant.Blobs.TryGetValue(contentType ?? "", out List<Blob> blobs))
        {
            return (400, new { error = new { code = "AF20022", message = "No subscription found for the specified content type" } }, null);
        }
        int.TryParse(request.Query["nextPage"], out int page);
        // startTime and endTime are not read, so each listing covers every blob of the content
        // type, unlike the Management Activity API, which limits a listing to a time window.
        object[] entries = blobs.Skip(page * PageSize).Take(PageSize).Select(blob => (object)new
        {
            contentType = contentType,
            contentId = blob.Id,
            contentUri = feed + "audit/" + blob.Id,
            contentCreated = blob.Created.ToString("yyyy-MM-ddTHH:mm:ss.fffZ"),
            contentExpiration = blob.Created.AddDays(7).ToString("yyyy-MM-ddTHH:mm:ss.fffZ")
        }).ToArray();
        string next = (page + 1) * PageSize < blobs.Count
            ? feed + "subscriptions/content?contentType=" + Uri.EscapeDataString(contentType) + "&PublisherIdentifier=" + Uri.EscapeDataString(request.Query["PublisherIdentifier"].ToString()) + "&nextPage=" + (page + 1)
            : null;
        return (200, entries, next);
    }
    if (path.Length == 7 && path[5] == "audit")
    {
        Blob blob = tenant.Blobs.Values.SelectMany(list => list).FirstOrDefault(candidate => candidate.Id == path[6]);
        if (blob == null)
        {
            return (404, new { error = new { code = "AF20051", message = "Content requested with the key " + path[6] + " has already expired or does not exist." } }, null);
        }
        return (200, JsonNode.Parse(File.ReadAllText(blob.File)), null);
    }
    // The subscriptions/start, stop and list operations are not served, and every content-type
    // folder counts as a started subscription.
    return (404, new { error = new { code = "AF20000", message = "Unknown operation." } }, null);
}

(int, object, string) Users(HttpRequest request)
{
    Tenant tenant = (Tenant)request.HttpContext.Items["tenant"];
    string[] select = request.Query["$select"].ToString().Split(',', StringSplitOptions.RemoveEmptyEntries);
    JsonArray value = new JsonArray();
    foreach (JsonObject user in tenant.Users)
    {
        JsonObject selected = new JsonObject();
        foreach (KeyValuePair<string, JsonNode> property in user)
        {
            if (select.Length == 0 || select.Contains(property.Key, StringComparer.OrdinalIgnoreCase))
            {
                selected[property.Key] = property.Value?.DeepClone();
            }
        }
        value.Add(selected);
    }
    // All users come in one page with no @odata.nextLink, and query options other than $select are
    // ignored, unlike Graph, which pages the user list.
    return (200, new JsonObject { ["@odata.context"] = "https://graph.microsoft.com/v1.0/$metadata#users", ["value"] = value }, null);
}

record Grant(Tenant Tenant, string Audience);

record Blob(string Id, string File, DateTime Created);

class Tenant
{
    public string Id;
    public string ClientId;
    public string ClientSecret;
    public JsonArray Users;
    public Dictionary<string, List<Blob>> Blobs = new Dictionary<string, List<Blob>>(StringComparer.OrdinalIgnoreCase);

    public static Tenant Load(string folder)
    {
        JsonObject settings = JsonNode.Parse(File.ReadAllText(Path.Combine(folder, "tenant.json"))).AsObject();
        Tenant tenant = new Tenant
        {
            Id = Path.GetFileName(folder),
            ClientId = (string)settings["clientId"],
            ClientSecret = (string)settings["clientSecret"],
            Users = settings["users"]?.AsArray() ?? new JsonArray()
        };
        foreach (string contentFolder in Directory.GetDirectories(folder))
        {
            tenant.Blobs[Path.GetFileName(contentFolder)] = Directory.GetFiles(contentFolder, "*.json").OrderBy(file => file, StringComparer.Ordinal)
                .Select(file => new Blob(Path.GetFileNameWithoutExtension(file), file, File.GetLastWriteTimeUtc(file)))
                .ToList();
        }
        return tenant;
    }
}
