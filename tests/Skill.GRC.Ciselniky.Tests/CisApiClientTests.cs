/*
 * Each test builds a request, mostly from the models' Example methods, sends it through a
 * CisApiClient aimed at the shared server fixture, and decodes the reply, which is a JSON string
 * holding base64. Decode strips the quotes and undoes the base64. Xml parses the result as XML,
 * and Rows and Structures flatten that XML into short "name version code" or "name version"
 * strings, so each assert compares plain string arrays. xUnit's class fixture starts a single
 * StandInServer for all tests in this class.
 */
using System.IO.Compression;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using Skill.GRC.Ciselniky.Data;
using Skill.GRC.Ciselniky.ServerTest;
using Xunit;

namespace Skill.GRC.Ciselniky.Tests;

/// <summary>
/// Each job of the window, through the CisApiClient method that it calls, against the stand-in server.
/// </summary>
public class CisApiClientTests : IClassFixture<StandInServer>
{
    private readonly CisApiClient _client;

    public CisApiClientTests(StandInServer server)
    {
        // As the window's radio button does after construction.
        _client = new CisApiClient { API_URL = server.Url };
    }

    /// <summary>Decodes a reply as MainWindow.PrintResult does.</summary>
    private static byte[] Decode(byte[] reply) =>
        Convert.FromBase64String(Encoding.UTF8.GetString(reply).Replace("\"", string.Empty));

    /// <summary>
    /// This works only for XML output; a CSV, HTML fragment or zip reply would fail to parse here.
    /// </summary>
    private static XElement Xml(byte[] reply) => XElement.Parse(Encoding.UTF8.GetString(Decode(reply)));

    /// <summary>
    /// Each row is labelled by the nazev and verze attributes of its parent element plus its own
    /// kod. For example, row A of version 1 of anone gives "anone 1 A".
    /// </summary>
    private static string[] Rows(byte[] reply) =>
        Xml(reply).Descendants("radek").Select(r => $"{r.Parent.Attribute("nazev").Value} {r.Parent.Attribute("verze").Value} {r.Attribute("kod").Value}").ToArray();

    /// <summary>
    /// Only the struktura elements directly under the root are read, each as "code-list version".
    /// </summary>
    private static string[] Structures(byte[] reply) =>
        Xml(reply).Elements("struktura").Select(s => $"{s.Attribute("ciselnik").Value} {s.Attribute("verze").Value}").ToArray();

    /// <summary>
    /// Both change tests share this request: code list anone in all its versions, changed on or
    /// after 1 June 2024.
    /// </summary>
    private static SadaZmeny ChangesOfAnoneSince2024June() =>
        new SadaZmeny { DatumZmeny = new DateTime(2024, 6, 1), Ciselniky = [new Ciselnik("anone")] };

    [Fact]
    public async Task Post_data_returns_only_the_rows_valid_in_the_range()
    {
        // The default range covers the last year: row X of version 1, valid until 2019, stays out.
        byte[] reply = await _client.PostDataViceCiselniku(DataCiselniku.Example());

        Assert.Equal(["anone 1 A", "anone 1 N"], Rows(reply));
    }

    [Fact]
    public async Task Get_data_from_the_default_uri_box()
    {
        byte[] reply = await _client.GetByteArrayFromUri("/api/ciselniky/anone?vystupFormat=xml&platnostDatOd=2020-10-10&platnostDatDo=2023-10-10&ciselnikVerze=1&odberatelNazev=Supplier%20s.r.o.&odberatelEmail=info%40supplier.example&odberatelAplikaceNazev=Ciselniky&odberatelAplikaceVerze=1.0.0");

        Assert.Equal(["anone 1 A", "anone 1 N"], Rows(reply));
    }

    [Fact]
    public async Task Compressed_post_yields_a_zip_of_the_output()
    {
        // Switching to csv with compression on makes the decoded reply a zip archive rather than
        // XML, so Xml and Rows can't be used below.
        var request = DataCiselniku.Example();
        request.VystupFormat = VystupFormat.csv;
        request.VystupKomprese = true;

        using var zip = new ZipArchive(new MemoryStream(Decode(await _client.PostDataViceCiselniku(request))));

        var entry = Assert.Single(zip.Entries);
        using var reader = new StreamReader(entry.Open());
        // The header comes first, then one line per row. The empty field after the last ';' is a
        // row with no platnostDo, and lines are split on '\n' alone.
        Assert.Equal(["ciselnik;verze;kod;nazev;platnostOd;platnostDo", "anone;1;A;Ano;2015-01-01;", "anone;1;N;Ne;2015-01-01;"],
            reader.ReadToEnd().Split('\n'));
    }

    [Fact]
    public async Task Post_sada_verze_lists_the_requested_versions()
    {
        Assert.Equal(["anone 1"], Structures(await _client.PostSadaVerze(SadaVerze.Example())));
    }

    [Fact]
    public async Task Post_zmeny_verze_lists_the_versions_changed_since_the_date()
    {
        // Version 2 last changed on 2024-01-01.
        Assert.Equal(["anone 1"], Structures(await _client.PostSadaVerzeZmeny(ChangesOfAnoneSince2024June())));
    }

    [Fact]
    public async Task Post_zmeny_dat_lists_the_rows_changed_since_the_date()
    {
        Assert.Equal(["anone 1 N"], Rows(await _client.PostSadaZmenyDat(ChangesOfAnoneSince2024June())));
    }

    [Fact]
    public async Task Xsd_is_a_schema_of_the_row_naming_its_columns()
    {
        var schemas = new XmlSchemaSet();
        // XmlSchema.Read with a null handler throws on malformed schema text, and Compile throws
        // if the schema is invalid, so reaching the asserts already means the reply is a usable
        // schema.
        schemas.Add(XmlSchema.Read(new MemoryStream(Decode(await _client.XSD(XSD.Example()))), null));
        schemas.Compile();

        var radek = (XmlSchemaElement)schemas.GlobalElements[new XmlQualifiedName("radek")];
        var columns = ((XmlSchemaComplexType)radek.ElementSchemaType).AttributeUses.Names.Cast<XmlQualifiedName>().Select(n => n.Name);
        // The attribute table of the compiled type has no fixed order, so the names are sorted
        // before comparing. "platnostDo" sorts before "platnostOd" because 'D' comes before 'O'.
        Assert.Equal(["kod", "nazev", "platnostDo", "platnostOd"], columns.Order());
    }

    [Fact]
    public async Task Unknown_code_list_throws_with_the_server_text_and_status()
    {
        var request = DataCiselniku.Example();
        // Asking for a code list that does not exist, in version 1, should make the server answer
        // 404.
        request.Ciselniky = [new Ciselnik("chybi", "1")];

        // ThrowsAsync<Exception> passes only when the thrown type is exactly Exception, not a
        // subclass of it.
        var error = await Assert.ThrowsAsync<Exception>(() => _client.PostDataViceCiselniku(request));

        Assert.Contains("chybi", error.Message);
        // The message must carry both the server's reason text and the status with its reason
        // phrase at the end.
        Assert.EndsWith("(404 - Not Found)", error.Message);
    }
}
