/*
 * Sends JSON-serialized request models and plain GET paths to a code-list HTTP service, and
 * returns each response body as raw bytes. Every call builds its absolute address from the public
 * API_URL field at the moment of the call, so reassigning that field sends later requests
 * elsewhere. Every response goes through Result, which turns a non-success status into an
 * exception.
 */
using Skill.GRC.Ciselniky.Data;
using Newtonsoft.Json;
using System.Net.Http;
using System.Text;

namespace Skill.GRC.Ciselniky.ServerTest;

internal class CisApiClient
{
    /// <summary>
    /// Public and writable, and read on every request rather than only at construction, so a change
    /// applies to the next call.
    /// </summary>
    public string API_URL = "http://codelist-test.example/";

    private readonly HttpClient _httpClient;

    public CisApiClient()
    {
        _httpClient = new HttpClient();
        // BaseAddress is fixed here from the value API_URL has at construction, while the request
        // methods pass API_URL plus a path instead.
        _httpClient.BaseAddress = new Uri(API_URL);
    }

    public async Task<byte[]> GetByteArrayFromUri(string uri)
    {
        // The uri is appended to API_URL unchanged, so it must already carry any encoded query
        // string.
        HttpResponseMessage response = await _httpClient.GetAsync(API_URL + uri);
        
        return await Result(response);
    }

    public async Task<byte[]> PostSadaVerze(SadaVerze data)
    {
        var jsonContent = new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json");

        var response = await _httpClient.PostAsync(API_URL + "/api/sadaverze", jsonContent);

        return await Result(response);
    }

    public async Task<byte[]> PostSadaVerzeZmeny(SadaZmeny data)
    {
        var jsonContent = new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json");

        var response = await _httpClient.PostAsync(API_URL + "api/sada/zmeny_verze", jsonContent);

        return await Result(response);
    }

    public async Task<byte[]> PostSadaZmenyDat(SadaZmeny data)
    {
        var jsonContent = new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json");

        var response = await _httpClient.PostAsync(API_URL + "api/sada/zmeny_dat", jsonContent);

        return await Result(response);
    }

    public async Task<byte[]> PostDataViceCiselniku(DataCiselniku data)
    {
        var jsonContent = new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json");

        var response = await _httpClient.PostAsync(API_URL + "api/ciselniky", jsonContent);
        return await Result(response);
    }

    public async Task<byte[]> XSD(XSD data)
    {
        var jsonContent = new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json");

        var response = await _httpClient.PostAsync(API_URL + "api/xsd", jsonContent);

        return await Result(response);
    }

    /// <summary>
    /// A success status returns the body untouched. A 503 throws with only the status code and
    /// reason and does not read the body. Any other failure reads the body as text and puts it
    /// first, e.g. a 404 with body "missing" yields "missing (404 - Not Found)".
    /// </summary>
    private async Task<byte[]> Result(HttpResponseMessage response)
    {
        if (response.IsSuccessStatusCode)
        {
            return await response.Content.ReadAsByteArrayAsync();
        }

        if(response.StatusCode == System.Net.HttpStatusCode.ServiceUnavailable )
        {
            throw new Exception($"{(int)response.StatusCode} - {response.ReasonPhrase}");
        }

        var content = await response.Content.ReadAsStringAsync();

        throw new Exception($"{content} ({(int)response.StatusCode} - {response.ReasonPhrase})");
    }
}
