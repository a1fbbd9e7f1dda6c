/*
 * Drives a desktop test window that sends requests to the code-list service through one shared
 * CisApiClient and shows the replies. Each POST handler deserializes the JSON typed into a rich
 * text box into a request model, each GET handler sends the path from a text box, and both pass
 * the returned bytes to PrintResult. PrintResult treats the body as a quoted Base64 string. When
 * that decodes to a ZIP archive it offers to save it, and otherwise it binds an XML table to the
 * grid and shows formatted text beside the raw Base64. The source radio buttons rewrite the
 * client's base URL.
 */
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Xml;
using Microsoft.Win32;
using Newtonsoft.Json;
using Skill.GRC.Ciselniky.Data;

namespace Skill.GRC.Ciselniky.ServerTest;

/// <summary>
/// Interaction logic for MainWindow.xaml
/// </summary>
public partial class MainWindow : Window
{
    /// <summary>
    /// Shared by every handler, and rbtnSource_Checked swaps its API_URL, so all requests go to the
    /// source selected at that time.
    /// </summary>
    private CisApiClient _apiClient;

    public MainWindow()
    {
        InitializeComponent();
        _apiClient = new CisApiClient();

        // Fills each request editor with the indented JSON of the model's example, which gives a
        // valid body to edit before posting.
        InitRichTextBox(rtbXSD, XSD.Example());
        InitRichTextBox(rtbSadaVerze, SadaVerze.Example());
        InitRichTextBox(rtbDataCiselniku, DataCiselniku.Example());
        InitRichTextBox(rtbSadaVerzeZmeny, SadaZmeny.Example());
        InitRichTextBox(rtbSadaZmenyDat, SadaZmeny.Example());

        // The GET handlers send these paths unchanged, appended to the client's base URL.
        tbxSadaVerze.Text = "/api/sadaverze/provoz";
        tbxDataCiselniku.Text = "/api/ciselniky/anone?vystupFormat=xml&platnostDatOd=2020-10-10&platnostDatDo=2023-10-10&ciselnikVerze=1&odberatelNazev=Supplier%20s.r.o.&odberatelEmail=info%40supplier.example&odberatelAplikaceNazev=Ciselniky&odberatelAplikaceVerze=1.0.0";
        tbxSadaVerzeZmeny.Text = "/api/sada/zmeny_verze?Sada=provoz&DatumZmeny=2023-10-21";
        tbxSadaZmenyDat.Text = "/api/sada/zmeny_dat?Sada=provoz&DatumZmeny=2023-10-21";
        tbxSource1.Text = "http://codelist-test.example/";
        tbxSource2.Text = "https://localhost/Skill.GRC.Ciselniky.Server/";

        // Runs after the source text boxes are filled, so a Checked handler that reads the
        // neighbouring text box picks up the first URL rather than an empty one.
        rbtnSource1.IsChecked = true;

    }

    private async void btnPostXSD_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            XSD data = JsonConvert.DeserializeObject<XSD>(GetRtbText(rtbXSD));
            byte[] res = await _apiClient.XSD(data);
            // XSD replies are shown only as text and Base64, and no grid table is built for them.
            PrintResult(res, false, false);
        }
        catch (Exception ex)
        {
            // Clears the earlier output so a failure leaves no stale result. Handlers without this
            // call keep the previous result after an error.
            ClearResult();
            MessageBox.Show("Error: " + ex.Message, "API Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    #region SADA ZMĚNY DAT
    private async void btnPostSadaZmenyDat_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            SadaZmeny data = JsonConvert.DeserializeObject<SadaZmeny>(GetRtbText(rtbSadaZmenyDat));
            byte[] res = await _apiClient.PostSadaZmenyDat(data);
            PrintResult(res, false, true);
        }
        catch (Exception ex)
        {
            MessageBox.Show("Error: " + ex.Message, "API Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private async void btnGetSadaZmenyDat_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            string uri = tbxSadaZmenyDat.Text;
            byte[] res = await _apiClient.GetByteArrayFromUri(uri);
            PrintResult(res, false, true);
        }
        catch (Exception ex)
        {
            MessageBox.Show("Error: " + ex.Message, "API Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
    #endregion
    #region SADA VERZE ZMĚNY
    private async void btnPostSadaVerzeZmeny_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            SadaZmeny data = JsonConvert.DeserializeObject<SadaZmeny>(GetRtbText(rtbSadaVerzeZmeny));
            byte[] res = await _apiClient.PostSadaVerzeZmeny(data);
            PrintResult(res, false, true);
        }
        catch (Exception ex)
        {
            MessageBox.Show("Error: " + ex.Message, "API Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private async void btnGetSadaVerzeZmeny_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            string uri = tbxSadaVerzeZmeny.Text;
            byte[] res = await _apiClient.GetByteArrayFromUri(uri);
            PrintResult(res, false, true);
        }
        catch (Exception ex)
        {
            MessageBox.Show("Error: " + ex.Message, "API Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
    #endregion
    #region SADA VERZE
    private async void btnGetSadaVerze_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            string uri = tbxSadaVerze.Text;
            byte[] res = await _apiClient.GetByteArrayFromUri(uri);
            PrintResult(res, false, true);
        }
        catch (Exception ex)
        {
            MessageBox.Show("Error: " + ex.Message, "API Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private async void btnPostSadaVerze_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            SadaVerze data = JsonConvert.DeserializeObject<SadaVerze>(GetRtbText(rtbSadaVerze));
            byte[] res = await _apiClient.PostSadaVerze(data);
            PrintResult(res, false, true);
        }
        catch (Exception ex)
        {
            MessageBox.Show("Error: " + ex.Message, "API Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
    #endregion
    #region DATA CIŠELNÍKU
    private async void btnGetDataCiseniku_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            string uri = tbxDataCiselniku.Text;
            byte[] res = await _apiClient.GetByteArrayFromUri(uri);
            PrintResult(res, false, true);
        }
        catch (Exception ex)
        {
            MessageBox.Show("Error: " + ex.Message, "API Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private async void btnPostDataCiselniku_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            DataCiselniku data = JsonConvert.DeserializeObject<DataCiselniku>(GetRtbText(rtbDataCiselniku));
            byte[] res = await _apiClient.PostDataViceCiselniku(data);
            // CSV output is not XML, so it is neither loaded into the grid nor passed to
            // FormatXml, while any other format gets both.
            bool isCsv = data.VystupFormat == VystupFormat.csv;
            PrintResult(res, isCsv, !isCsv);
        }
        catch (Exception ex)
        {
            ClearResult();
            MessageBox.Show("Error: " + ex.Message, "API Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
    #endregion

    private string GetRtbText(RichTextBox rtb)
    {
        TextRange textRange = new TextRange(rtb.Document.ContentStart, rtb.Document.ContentEnd);
        // Returns all the text of the document, including paragraph line breaks, which the JSON
        // deserializer treats as whitespace.
        return textRange.Text;
    }

    private void PrintResult(byte[] data, bool isCsv = false, bool printTable = true)
    {
        // Clears first, so a ZIP reply or a reply with no matching table leaves no output from the
        // previous request.
        ClearResult();
        var enc = new UTF8Encoding();
        // The body is expected to be a JSON string holding Base64, and removing every double quote
        // turns "abc=" with its quotes into abc= before decoding. A body that is not valid Base64
        // makes FromBase64String throw into the calling handler's catch.
        var result64 = enc.GetString(data).Replace("\"", string.Empty);
        byte[] bytes = Convert.FromBase64String(result64);
        var xmlString = System.Text.Encoding.UTF8.GetString(bytes);

        // Compressed replies are only offered for saving, and nothing is shown in the grid or text
        // panes for them.
        if (IsZipFile(bytes))
        {
            MessageBoxResult saveResult = MessageBox.Show("Proběhla komprese číselníků. Přejete si soubor uložit na disk?", "Uložit", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (saveResult == MessageBoxResult.Yes)
                SaveZipFile(bytes);
        }
        else
        {
            if(printTable)
            {
                DataSet ds = new DataSet();
                var stream = new MemoryStream(bytes);
                // ReadXml infers tables from element names, so a reply that is not well-formed XML
                // throws here, before the text panes are filled.
                ds.ReadXml(stream);

                // Prefers the struktura table over radek, and empties the grid when neither
                // element exists.
                if (ds.Tables.Contains("struktura"))
                {
                    dgvResult.ItemsSource = ds.Tables["struktura"].DefaultView;
                }
                else if (ds.Tables.Contains("radek"))
                {
                    dgvResult.ItemsSource = ds.Tables["radek"].DefaultView;
                }
                else
                {
                    dgvResult.ItemsSource = null;
                }
            }

            // Formatting runs off the UI thread so a large reply does not freeze the window. The
            // text boxes are then updated through the dispatcher because WPF controls may only be
            // touched from the UI thread.
            Task.Run(() =>
            {
                var formattedXml = xmlString;

                // Načítání xml formátu pouze pokud není csv
                if (!isCsv)
                {
                    formattedXml = FormatXml(xmlString); 
                }

                // Předání výsledku do UI vlákna
                Application.Current.Dispatcher.Invoke(() =>
                {
                    SetResult(formattedXml);
                    SetResult64(result64);
                });
            });
        }
    }

    private void SetResult64(string base64)
    {
        tbxBase64.Text = base64;
    }

    private void SetResult(string content)
    {
        rtbxResult.Document.Blocks.Clear();
        rtbxResult.Document.Blocks.Add(new Paragraph(new Run(content)));
    }

    private void ClearResult()
    {
        tbxBase64.Text = string.Empty;
        rtbxResult.Document.Blocks.Clear();
        dgvResult.ItemsSource = null;
    }

    private void InitRichTextBox(RichTextBox rtbx, object model)
    {
        // A new RichTextBox document starts with an empty paragraph, and removing the first block
        // keeps the JSON from following a blank line.
        if (rtbx.Document.Blocks.Count > 0)
        {
            rtbx.Document.Blocks.Remove(rtbx.Document.Blocks.FirstBlock);
        }

        string data = JsonConvert.SerializeObject(model, Newtonsoft.Json.Formatting.Indented);
        rtbx.AppendText(data);
    }

    private bool IsZipFile(byte[] data)
    {
        // Opening the bytes as an archive is the test. Any exception counts as not a ZIP, and an
        // archive with no entries also returns false, so an empty ZIP goes down the XML path.
        try
        {
            using (MemoryStream stream = new MemoryStream(data))
            {
                using (ZipArchive archive = new ZipArchive(stream))
                {
                    return archive.Entries.Count > 0;
                }
            }
        }
        catch
        {
            return false;
        }
    }

    private void SaveZipFile(byte[] zipData)
    {
        // Builds a timestamped default name, e.g. a save at 14:05:09 gives a name ending in
        // _14-05-09.zip.
        string defaultFileName = $"Ciselniky_{DateTime.Now:yyyy-MM-dd_HH-mm-ss}.zip";

        SaveFileDialog saveDialog = new SaveFileDialog
        {
            Filter = "ZIP files (*.zip)|*.zip",
            DefaultExt = "zip",
            FileName = defaultFileName
        };

        // ShowDialog returns a nullable bool, so comparing it with true also skips the write when
        // the dialog is cancelled or closed.
        if (saveDialog.ShowDialog() == true)
        {
            string filePath = saveDialog.FileName;
            File.WriteAllBytes(filePath, zipData);
            Console.WriteLine("File saved: " + filePath);
        }
    }

    private string FormatXml(string xmlString)
    {
        try
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xmlString);

            // StringWriter reports UTF-16 as its Encoding, and this subclass reports UTF-8 instead
            // to the XmlTextWriter that writes into it.
            using (StringWriter sw = new StringWriterWithEncoding(Encoding.UTF8))
            {
                using (XmlTextWriter xtw = new XmlTextWriter(sw))
                {
                    xtw.Formatting = System.Xml.Formatting.Indented;
                    doc.WriteTo(xtw);
                }
                // Read after the XmlTextWriter is disposed, so its buffered output has been
                // flushed into the StringWriter.
                return sw.ToString();
            }
        }
        catch (Exception ex)
        {
            // Returns the error as text rather than throwing, so the result pane shows the message
            // in place of the XML.
            return "Error formatting XML: " + ex.Message;
        }
    }

    /// <summary>
    /// Only changes the Encoding a StringWriter reports, while the text it collects is still held
    /// as a string.
    /// </summary>
    public class StringWriterWithEncoding : StringWriter
    {
        private readonly Encoding encoding;

        public StringWriterWithEncoding(Encoding encoding)
        {
            this.encoding = encoding;
        }

        public override Encoding Encoding
        {
            get { return encoding; }
        }
    }

    /// <summary>
    /// Takes the first TextBox among the radio button's siblings in its StackPanel as the new base
    /// URL. The URL is read only when the button becomes checked, so later edits to that box take
    /// effect only after the button is checked again.
    /// </summary>
    private void rbtnSource_Checked(object sender, RoutedEventArgs e)
    {
        var radioButton = sender as System.Windows.Controls.RadioButton;
        if (radioButton != null)
        {
            
            var parentControl = radioButton.Parent as System.Windows.Controls.StackPanel;
            if (parentControl != null)
            {
                foreach (var child in parentControl.Children)
                {
                    if (child is System.Windows.Controls.TextBox textBox)
                    {
                        _apiClient.API_URL = textBox.Text;
                        break;
                    }
                }
            }
        }
    }
}
