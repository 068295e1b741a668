/*
 * Runs one set of xUnit checks against two demo forms. Each concrete subclass hands its own form
 * to the shared base, and xUnit builds a new instance for every test. So each test starts with a
 * newly shown form and its own temporary folder, which Dispose removes. Tests license the form's
 * signing object, generate a PDF with named signature fields and open it through the load button.
 * They then click buttons or drag on the viewer, and compare what the driver recorded in Shown, or
 * the fields read back from the file, with the expected text.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The jobs of a demo form, each from its start as Main builds it. Both programs run the same
    /// tests: the file demo on the PDF file, the memory demo on its bytes, written back.
    /// </summary>
    public abstract class DemoFormTests : IDisposable
    {
        /// <summary>
        /// Written as TestPdf.Fields reports a field, "name page left top right bottom", with the
        /// status left off. Create places the first field at PDF y 700 to 760 on a page 842 points
        /// high, so Top is 842 - 760 = 82 and Bottom is 842 - 700 = 142. The second field sits 100
        /// points lower.
        /// </summary>
        private const string FIELD_1 = "sig1 1 50 82 250 142";
        private const string FIELD_2 = "sig2 1 50 182 250 242";

        /// <summary>
        /// Create always writes test.pdf here, so a second Create in the same test overwrites the
        /// first file.
        /// </summary>
        private readonly string m_strFolder = TestPdf.NewFolder();
        private readonly FormDriver m_driver;

        protected DemoFormTests(Form form)
        {
            m_driver = new FormDriver(form);
        }

        /// <summary>
        /// The driver is disposed first, which stops its timer and closes the form, before the
        /// folder and its PDF are deleted recursively.
        /// </summary>
        public void Dispose()
        {
            m_driver.Dispose();
            Directory.Delete(m_strFolder, true);
        }

        /// <summary>
        /// Licensing comes before opening the file. Clearing Shown afterwards drops the start-up
        /// licence refusal and any load messages, so assertions see only what the job under test
        /// shows.
        /// </summary>
        private string OpenLicensed(params string[] astrFields)
        {
            m_driver.License();
            string strFile = TestPdf.Create(m_strFolder, astrFields);
            m_driver.Open(strFile);
            m_driver.Shown.Clear();
            return strFile;
        }

        [Fact]
        public void StartShowsViewerAndSevenButtonsAndTheLicenceRefusal()
        {
            Assert.Equal(7, m_driver.Form.Controls.OfType<Button>().Count());
            Assert.True(m_driver.Viewer.Visible);
            Assert.Equal(new[] { "COM-Object error: The licence key is not valid" }, m_driver.Shown);
        }

        [Fact]
        public void DocumentJobIsRefusedWithoutTheLicence()
        {
            // No License call is made, so the form's signing object stays unlicensed.
            m_driver.Open(TestPdf.Create(m_strFolder, "sig1"));
            m_driver.Click("ButtonCountDigSigFields");
            // Index 1 because Shown[0] still holds the licence refusal shown at start.
            Assert.Equal("COM-Object error: No valid licence key is set", m_driver.Shown[1]);
        }

        [Fact]
        public void LoadPdfShowsItsFirstPage()
        {
            OpenLicensed("sig1");
            Assert.Equal(1, m_driver.Viewer.Page);
            Assert.Empty(m_driver.Shown);
        }

        [Fact]
        public void CountShowsOverallSignedAndEmptyFields()
        {
            OpenLicensed("sig1");
            // Marking a rectangle on page 1 adds a signed field beside the empty sig1, which gives
            // 2 overall, 1 signed and 1 empty. Clearing removes the pad entry the drag produced.
            FormDriver.Drag(m_driver.Viewer, new Point(200, 300), new Point(350, 400));
            m_driver.Shown.Clear();
            m_driver.Click("ButtonCountDigSigFields");
            Assert.Equal(new[] { "Overall DigSig Fields found: 2", "Signed DigSig Fields found: 1", "Empty DigSig Fields found: 1" }, m_driver.Shown);
        }

        [Fact]
        public void FieldInformationIsWrittenAndShown()
        {
            OpenLicensed("sig1", "sig2");
            m_driver.Click("ButtonGetAllDigSigFieldInformations");
            // The form writes the XML to the start folder, which under the test host is the host's
            // folder.
            string strXml = File.ReadAllText(Path.Combine(Application.StartupPath, "DigSigInfo.xml"));
            Assert.Contains("Name=\"sig2\"", strXml);
            Assert.Single(m_driver.Shown);
            Assert.Contains("\n  <digsignature Name=\"sig1\">", m_driver.Shown[0]);
            Assert.Contains("<Status>3</Status>", m_driver.Shown[0]);
        }

        [Fact]
        public void SignAllCapturesAndSignsEachEmptyField()
        {
            string strFile = OpenLicensed("sig1", "sig2");
            m_driver.Click("ButtonSignAllEmptyDigSigFields");
            Assert.Equal(new[] { "pad: sig1", "pad: sig2" }, m_driver.Shown);
            Assert.Equal(new[] { FIELD_1 + " 1", FIELD_2 + " 0" }, TestPdf.Fields(strFile));
        }

        [Fact]
        public void CancelInThePadSignsNothing()
        {
            string strFile = OpenLicensed("sig1");
            byte[] abBefore = File.ReadAllBytes(strFile);
            // Makes the driver press Cancel without drawing. The byte comparison then shows
            // nothing was written to the file.
            m_driver.CancelPad = true;
            m_driver.Click("ButtonSignAllEmptyDigSigFields");
            Assert.Equal(new[] { "pad: sig1", "COM-Object error: The signature capture was cancelled" }, m_driver.Shown);
            Assert.Equal(abBefore, File.ReadAllBytes(strFile));
        }

        [Fact]
        public void VerifyTellsValidFromChangedSignatures()
        {
            string strFile = OpenLicensed("sig1", "sig2");
            m_driver.Click("ButtonSignAllEmptyDigSigFields");
            // The last signed revision alone holds the second reason: changing it breaks sig2 only.
            byte[] abPdf = File.ReadAllBytes(strFile);
            // Code page 28591 maps each byte to one char, so a string index equals a byte index.
            string strPdf = Encoding.GetEncoding(28591).GetString(abPdf);
            int nReason = strPdf.LastIndexOf("gelesen");
            // Changing one byte keeps the length and every offset of the file, so only the signed
            // content of the last revision differs.
            abPdf[nReason] = (byte)'G';
            File.WriteAllBytes(strFile, abPdf);
            // Reopening makes the form read the changed file, and clearing drops the load-time
            // messages.
            m_driver.Open(strFile);
            m_driver.Shown.Clear();
            m_driver.Click("ButtonVerifyFilledDigSigFields");
            Assert.Equal(new[] {
                "DigSig field with name: sig1\nPosition: (Top 82; Left 50; Right 250; Bottom 142)\nis VALID!",
                "DigSig field with name: sig2\nPosition: (Top 182; Left 50; Right 250; Bottom 242)\nis NOT VALID!" }, m_driver.Shown);
        }

        [Fact]
        public void BioDataOfEachValidFieldIsDecodedAndShown()
        {
            OpenLicensed("sig1");
            m_driver.Click("ButtonSignAllEmptyDigSigFields");
            m_driver.Shown.Clear();
            m_driver.Click("ButtonGetandDecodeBioData");
            Assert.Single(m_driver.Shown);
            // These are the drag ends the driver draws in the pad. Times vary, so only the text
            // before them is checked.
            Assert.Contains("<Point x=\"20\" y=\"150\" time=\"", m_driver.Shown[0]);
            Assert.Contains("<Point x=\"300\" y=\"40\" time=\"", m_driver.Shown[0]);
            // The file is compared after its CRLF line ends become "\n", the form the shown text
            // uses.
            Assert.Equal(m_driver.Shown[0], File.ReadAllText(Path.Combine(Application.StartupPath, "DigSigInfo.xml")).Replace("\r\n", "\n"));
        }

        [Fact]
        public void MarkedRectangleIsSignedAsTheFirstFreeField()
        {
            string strFile = OpenLicensed("sgnsignature_1");
            int[] aMark = null;
            // Records the marked rectangle in the viewer's own coordinates, for comparison with
            // the stored field.
            m_driver.Viewer.MarkEnd += (sender, e) => aMark = new[] { e.xPos1, e.yPos1, e.xPos2, e.yPos2 };
            m_driver.Viewer.Page = 2;
            FormDriver.Drag(m_driver.Viewer, new Point(200, 300), new Point(350, 400));
            // The test expects the next free name, because sgnsignature_1 already exists.
            Assert.Equal(new[] { "pad: sgnsignature_2" }, m_driver.Shown);
            Assert.Equal("sgnsignature_2 2 " + String.Join(" ", aMark) + " 0", TestPdf.Fields(strFile)[0]);
        }

        [Fact]
        public void CtrlTabLeavesTheViewerAndArrowKeysStay()
        {
            m_driver.Viewer.Focus();
            PreviewKeyDownEventArgs arrow = new PreviewKeyDownEventArgs(Keys.Right);
            FormDriver.Raise(m_driver.Viewer, "OnPreviewKeyDown", arrow);
            // An arrow key is claimed as input, so it stays with the viewer.
            Assert.True(arrow.IsInputKey);
            // Ctrl+Tab is expected to move focus to the load button.
            FormDriver.Raise(m_driver.Viewer, "OnPreviewKeyDown", new PreviewKeyDownEventArgs(Keys.Control | Keys.Tab));
            Assert.Same(m_driver.Form.Controls.Find("ButtonLoadPDF", false)[0], m_driver.Form.ActiveControl);
        }

        [Fact]
        public void CancelClosesTheWindow()
        {
            m_driver.Click("ButtonCancel");
            Assert.False(m_driver.Form.Visible);
        }

        [Fact]
        public void DocumentButtonsNeedAnOpenedPdf()
        {
            // Licensing first means the refusal each button shows is the missing-PDF message, not
            // the licence one.
            m_driver.License();
            m_driver.Shown.Clear();
            foreach (string strButton in new[] { "ButtonCountDigSigFields", "ButtonGetAllDigSigFieldInformations",
                                                 "ButtonSignAllEmptyDigSigFields", "ButtonVerifyFilledDigSigFields", "ButtonGetandDecodeBioData" })
            {
                m_driver.Click(strButton);
            }
            Assert.Equal(Enumerable.Repeat("There is no PDF file opened", 5), m_driver.Shown);
        }
    }

    public class FileDemoFormTests : DemoFormTests
    {
        public FileDemoFormTests() : base(new SignoAPIDigSigDemoCSharp.SignoAPIDigSigDemoCSharpForm())
        {
        }
    }

    public class MemoryDemoFormTests : DemoFormTests
    {
        public MemoryDemoFormTests() : base(new SignoAPIDigSigMemDemoCSharp.SignoAPIDigSigMemDemoCSharpForm())
        {
        }
    }
}
