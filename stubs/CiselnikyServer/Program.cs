// Stand-in for the code-list (číselníky) server, which is no part of this project and can't be had
// here. It serves only the calls that the test client makes and computes every reply from the code
// lists in ciselniky.json: 200 with a JSON string holding the base64 of the payload, or 400 (the request
// lacks what it needs) and 404 (unknown code list, version or set) with a plain-text reason.
using System.Globalization;
using System.IO.Compression;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Newtonsoft.Json;
using Skill.GRC.Ciselniky.Data;

var sady = JsonConvert.DeserializeObject<List<Sada>>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "ciselniky.json")));

var builder = WebApplication.CreateBuilder(args);
// Request bodies are read with Newtonsoft.Json, which reads synchronously.
builder.WebHost.ConfigureKestrel(kestrel => kestrel.AllowSynchronousIO = true);
var app = builder.Build();

// The client joins an address ending in "/" with paths that begin with "/": repeated slashes count as one.
app.Use((context, next) =>
{
    context.Request.Path = new PathString(Regex.Replace(context.Request.Path.Value ?? "", "/{2,}", "/"));
    return next(context);
});
app.UseRouting();

app.MapPost("/api/ciselniky", (HttpRequest request) => Odpoved(() =>
{
    var model = Precti<CiselnikyModel>(request);
    return Data(Vyber(model.CiselnikyList), radek => Platny(radek, model.PlatnostDatOd, model.PlatnostDatDo), model.VystupFormat, model.VystupKomprese == true);
}));
app.MapGet("/api/ciselniky/{nazev}", (string nazev, string vystupFormat, string platnostDatOd, string platnostDatDo, string ciselnikVerze) => Odpoved(() =>
{
    var ciselnik = string.IsNullOrEmpty(ciselnikVerze) ? new Ciselnik(nazev) : new Ciselnik(nazev, ciselnikVerze);
    DateTime? od = Datum(platnostDatOd, "platnostDatOd"), @do = Datum(platnostDatDo, "platnostDatDo");
    return Data(Vyber([ciselnik]), radek => Platny(radek, od, @do), Format(vystupFormat), false);
}));
app.MapGet("/api/sadaverze/{sada}", (string sada) => Odpoved(() => Struktury(VerzeSady(sada))));
app.MapPost("/api/sadaverze", (HttpRequest request) => Odpoved(() => Struktury(Vyber(Precti<SadaVerze>(request).Ciselniky))));
app.MapGet("/api/sada/zmeny_verze", (string sada, string datumZmeny) => Odpoved(() => ZmenyVerze(VerzeSady(sada), PovinneDatum(datumZmeny))));
app.MapPost("/api/sada/zmeny_verze", (HttpRequest request) => Odpoved(() =>
{
    var zmeny = Precti<SadaZmeny>(request);
    return ZmenyVerze(Vyber(zmeny.Ciselniky), zmeny.DatumZmeny);
}));
app.MapGet("/api/sada/zmeny_dat", (string sada, string datumZmeny) => Odpoved(() => ZmenyDat(VerzeSady(sada), PovinneDatum(datumZmeny))));
app.MapPost("/api/sada/zmeny_dat", (HttpRequest request) => Odpoved(() =>
{
    var zmeny = Precti<SadaZmeny>(request);
    return ZmenyDat(Vyber(zmeny.Ciselniky), zmeny.DatumZmeny);
}));
app.MapPost("/api/xsd", (HttpRequest request) => Odpoved(() =>
{
    var xsd = Precti<XSD>(request);
    if (string.IsNullOrEmpty(xsd.CiselnikVerze)) throw new Chyba(400, "Není zadána verze číselníku.");
    var polozka = Vyber([new Ciselnik(xsd.CiselnikNazev, xsd.CiselnikVerze)])[0];
    XNamespace xs = "http://www.w3.org/2001/XMLSchema";
    XElement Sloupec(string nazev, string typ, string pouziti) =>
        new(xs + "attribute", new XAttribute("name", nazev), new XAttribute("type", "xs:" + typ), new XAttribute("use", pouziti));
    return Utf8(new XElement(xs + "schema", new XAttribute(XNamespace.Xmlns + "xs", xs),
        new XElement(xs + "annotation", new XElement(xs + "documentation", $"Číselník {polozka.Ciselnik}, verze {polozka.Verze.Cislo}")),
        new XElement(xs + "element", new XAttribute("name", "radek"), new XElement(xs + "complexType",
            Sloupec("kod", "string", "required"), Sloupec("nazev", "string", "required"),
            Sloupec("platnostOd", "date", "required"), Sloupec("platnostDo", "date", "optional")))));
}));

app.Run();

// The versions of every code list in the set.
List<Polozka> VerzeSady(string nazev)
{
    if (string.IsNullOrEmpty(nazev)) throw new Chyba(400, "Není zadána sada.");
    var sada = sady.FirstOrDefault(s => s.Nazev == nazev) ?? throw new Chyba(404, $"Sada {nazev} neexistuje.");
    return sada.Ciselniky.SelectMany(c => c.Verze.Select(v => new Polozka(c.Nazev, v))).ToList();
}

// The requested code lists, in the versions listed, or in all versions where none are listed.
List<Polozka> Vyber(List<Ciselnik> pozadavek)
{
    if (pozadavek == null || pozadavek.Count == 0) throw new Chyba(400, "Není zadán žádný číselník.");
    var vysledek = new List<Polozka>();
    foreach (var ciselnik in pozadavek)
    {
        if (string.IsNullOrEmpty(ciselnik?.Nazev)) throw new Chyba(400, "Číselník nemá název.");
        var data = sady.SelectMany(s => s.Ciselniky).FirstOrDefault(c => c.Nazev == ciselnik.Nazev)
            ?? throw new Chyba(404, $"Číselník {ciselnik.Nazev} neexistuje.");
        var verze = ciselnik.Verze == null || ciselnik.Verze.Length == 0 ? data.Verze
            : ciselnik.Verze.Select(cislo => data.Verze.FirstOrDefault(v => v.Cislo == cislo)
                ?? throw new Chyba(404, $"Číselník {data.Nazev} nemá verzi {cislo}.")).ToList();
        vysledek.AddRange(verze.Select(v => new Polozka(data.Nazev, v)));
    }
    return vysledek;
}

static bool Platny(Radek radek, DateTime? od, DateTime? @do) =>
    (@do == null || radek.PlatnostOd <= @do) && (od == null || radek.PlatnostDo == null || radek.PlatnostDo >= od);

static byte[] ZmenyVerze(List<Polozka> polozky, DateTime od) => Struktury(polozky.Where(p => p.Verze.DatumZmeny >= od));

static byte[] ZmenyDat(List<Polozka> polozky, DateTime od) => Data(polozky, radek => radek.DatumZmeny >= od, null, false);

static byte[] Struktury(IEnumerable<Polozka> polozky) =>
    Utf8(new XElement("sadaverze", polozky.Select(p => new XElement("struktura",
        new XAttribute("ciselnik", p.Ciselnik), new XAttribute("verze", p.Verze.Cislo), Atribut("platnostOd", p.Verze.PlatnostOd),
        Atribut("platnostDo", p.Verze.PlatnostDo), Atribut("datumZmeny", p.Verze.DatumZmeny)))));

// The rows that pass the filter, as an XML tree (format none or xml), CSV or an HTML table, zipped on request.
static byte[] Data(List<Polozka> polozky, Func<Radek, bool> filtr, VystupFormat? format, bool komprese)
{
    var vyber = polozky.Select(p => (p.Ciselnik, p.Verze.Cislo, Radky: p.Verze.Radky.Where(filtr).ToList())).ToList();
    var tabulka = vyber.SelectMany(v => v.Radky.Select(r => new[] { v.Ciselnik, v.Cislo, r.Kod, r.Nazev, Text(r.PlatnostOd), Text(r.PlatnostDo) }))
        .Prepend(["ciselnik", "verze", "kod", "nazev", "platnostOd", "platnostDo"]);
    var (obsah, pripona) = format switch
    {
        VystupFormat.csv => (Encoding.UTF8.GetBytes(string.Join("\n", tabulka.Select(radek => string.Join(";", radek)))), "csv"),
        VystupFormat.html => (Utf8(new XElement("table", tabulka.Select((radek, i) => new XElement("tr", radek.Select(h => new XElement(i == 0 ? "th" : "td", h)))))), "html"),
        _ => (Utf8(new XElement("ciselniky", vyber.Select(v => new XElement("ciselnik", new XAttribute("nazev", v.Ciselnik), new XAttribute("verze", v.Cislo),
            v.Radky.Select(r => new XElement("radek", new XAttribute("kod", r.Kod), new XAttribute("nazev", r.Nazev),
                Atribut("platnostOd", r.PlatnostOd), Atribut("platnostDo", r.PlatnostDo))))))), "xml"),
    };
    if (!komprese) return obsah;
    using var zip = new MemoryStream();
    using (var archiv = new ZipArchive(zip, ZipArchiveMode.Create))
    using (var soubor = archiv.CreateEntry("ciselniky." + pripona).Open())
        soubor.Write(obsah);
    return zip.ToArray();
}

static T Precti<T>(HttpRequest request) where T : class
{
    using var reader = new StreamReader(request.Body);
    return JsonConvert.DeserializeObject<T>(reader.ReadToEnd()) ?? throw new Chyba(400, "Požadavek je prázdný.");
}

static IResult Odpoved(Func<byte[]> vypocet)
{
    try
    {
        return Results.Text(JsonConvert.SerializeObject(Convert.ToBase64String(vypocet())), "application/json");
    }
    catch (Chyba chyba)
    {
        return Results.Text(chyba.Message, statusCode: chyba.Status);
    }
    catch (JsonException chyba)
    {
        return Results.Text(chyba.Message, statusCode: StatusCodes.Status400BadRequest);
    }
}

static VystupFormat? Format(string text) =>
    string.IsNullOrEmpty(text) ? null
    : Enum.TryParse(text, true, out VystupFormat format) && Enum.IsDefined(format) ? format
    : throw new Chyba(400, $"Neznámý vystupFormat: {text}");

static DateTime? Datum(string text, string nazev) =>
    string.IsNullOrEmpty(text) ? null
    : DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out var datum) ? datum
    : throw new Chyba(400, $"{nazev} není platné datum: {text}");

static DateTime PovinneDatum(string text) => Datum(text, "DatumZmeny") ?? throw new Chyba(400, "Není zadáno DatumZmeny.");

static string Text(DateTime? datum) => datum?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

static XAttribute Atribut(string nazev, DateTime? datum) => datum == null ? null : new XAttribute(nazev, Text(datum));

static byte[] Utf8(XElement xml) => Encoding.UTF8.GetBytes(xml.ToString());

record Sada(string Nazev, List<CiselnikData> Ciselniky);
record CiselnikData(string Nazev, List<VerzeData> Verze);
record VerzeData(string Cislo, DateTime PlatnostOd, DateTime? PlatnostDo, DateTime DatumZmeny, List<Radek> Radky);
record Radek(string Kod, string Nazev, DateTime PlatnostOd, DateTime? PlatnostDo, DateTime DatumZmeny);
record Polozka(string Ciselnik, VerzeData Verze);

class Chyba(int status, string zprava) : Exception(zprava)
{
    public int Status { get; } = status;
}
