/*
 * Reads detection data from a remote HTTP API through one HttpClient that sends a Basic
 * Authorization header. Each fetch method returns its payload through an out parameter and a
 * status code as its result. The codes are 0 on success, 410 on a connection or HTTP error, -1 on
 * any other exception, and 400 when the body is blank or deserializes to null. The async HTTP
 * calls run on the thread pool and are waited on synchronously, so callers stay synchronous.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using TELVIRIX.Common;
using TELVIRIX.Data.ApiConnection.Models;
using TELVIRIX.Extensions;
#pragma warning disable S4136
#pragma warning disable CA1065

namespace TELVIRIX.Data.ApiConnection;

internal class GameplayApi
{
    /// <summary>
    /// Computed once per process: the credential pair is converted to ISO-8859-1 bytes, then
    /// Base64, as the Basic scheme expects.
    /// </summary>
    private static readonly string NetworkCredential = Convert.ToBase64String(
        Encoding.GetEncoding("ISO-8859-1").GetBytes("<api-user>:<api-password>"));
    private readonly Uri _baseAddress;

    private readonly JsonSerializerOptions _serializationOptions = new()
    {
        PropertyNameCaseInsensitive = true
    };

    private readonly HttpClient _httpClient = new HttpClient();
    /// <summary>
    /// Per instance, so each new GameplayApi logs its address once.
    /// </summary>
    private bool _apiAddressLogged;

    internal GameplayApi(Uri baseAddress)
    {
        _baseAddress = baseAddress;
        // Request paths below are relative and resolve against this base address.
        _httpClient.BaseAddress = _baseAddress;
        _httpClient.DefaultRequestHeaders.Add("Authorization", "Basic " + NetworkCredential);
        LogApiAddress();
    }

    private void LogApiAddress()
    {
        if (_apiAddressLogged)
            return;
        Logger.Info($"API URL: {_baseAddress}");

        _apiAddressLogged = true;
    }

    internal nint GetMasterJson(out string? masterJson) => GetString(out masterJson, "telvirix/getdetectiongames");

    internal nint GetMasterJsonVersion(out int version)
    {
        // Zeroed first so the caller sees 0 on every failure path.
        version = 0;

        var status = GetData(out VersionResponse? response, "telvirix/getdetectiondataversion");

        // On failure the status from GetData is passed through unchanged and version stays 0.
        if (status.IsError() || response == null)
            return status;

        version = response.Version;
        return status;
    }

    internal nint GetTitleJson(out string? titleJson, int titleId) =>
        GetString(out titleJson, $"TELVIRIX/getdetectiongames/{titleId}");

    private nint GetString(out string? returnedValue, string urlPath)
    {
        returnedValue = null;

        try
        {
            string result = null!;
            // GetAwaiter().GetResult() rethrows the original exception rather than an
            // AggregateException, which lets the typed catch below match HttpRequestException.
            Task.Run(async () => result = await Get(urlPath)).GetAwaiter().GetResult();
            returnedValue = result;
        }
        catch (Exception e) when (e is System.Net.WebException or HttpRequestException)
        {
            Logger.Error("Connection error");
            Logger.Error(e.Message);
            return 410;
        }
        catch (Exception e)
        {
            Logger.Error("Unknown error while getting data");
            Logger.Error(e.Message);
            return -1;
        }

        // A successful call with an empty or whitespace body still counts as a failure, with code
        // 400.
        return string.IsNullOrWhiteSpace(returnedValue) ? 400 : 0;
    }

    private nint GetData<T>(out T? returnedValue, string urlPath)
    {
        returnedValue = default;

        try
        {
            T? result = default;
            // Same blocking pattern as GetString; a JSON parse failure surfaces here and ends in
            // the general catch with -1.
            Task.Run(async () => result = await Get<T>(urlPath)).GetAwaiter().GetResult();
            returnedValue = result;
        }
        catch (Exception e) when (e is WebException or HttpRequestException)
        {
            Logger.Error("Connection error");
            Logger.Error(e.Message);
            return 410;
        }
        catch (Exception e)
        {
            Logger.Error("Unknown error while getting data");
            Logger.Error(e.Message);
            return -1;
        }

        // A body such as the JSON literal null deserializes to null and gives 400.
        return returnedValue == null ? 400 : 0;
    }

    private async Task<T?> Get<T>(string requestUri)
    {
        string response = await Get(requestUri);

        // Case-insensitive matching lets a lowercase "version" field fill VersionResponse.Version.
        return JsonSerializer.Deserialize<T>(response, _serializationOptions);
    }

    private async Task<string> Get(string requestUri)
    {
        var response = await _httpClient.GetAsync(requestUri);

        // A non-success HTTP status throws HttpRequestException, which the callers turn into 410.
        response.EnsureSuccessStatusCode();

        string returnString = await response.Content.ReadAsStringAsync();

        return returnString;
    }
}
