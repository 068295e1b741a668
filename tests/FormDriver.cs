using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using AxSTIMGCTLLib;
using iTextSharp.text;
using iTextSharp.text.pdf;
using SIGNPDF3Lib;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Drives a demo form as a user would: shows it, clicks its buttons and drags on its viewer,
    /// while a timer answers each modal window the form opens and records what it showed.
    /// </summary>
    internal sealed class FormDriver : IDisposable
    {
        private const BindingFlags ANY_INSTANCE = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        public readonly Form Form;
        /// <summary>Each message box as "caption: text" (the text alone without a caption), each XML viewer's text, each pad window's title.</summary>
        public readonly List<string> Shown = new List<string>();
        /// <summary>The file that the file dialog picks.</summary>
        public string FileToOpen;
        /// <summary>Whether the pad window is cancelled instead of signed.</summary>
        public bool CancelPad = false;
        private readonly Timer m_timer = new Timer();
        private readonly HashSet<Form> m_answered = new HashSet<Form>();

        static FormDriver()
        {
            // Under the test host the programs' start folder is the host's, not the build output,
            // so the certificates that they read from there are copied in.
            foreach (string strFile in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.p12"))
            {
                File.Copy(strFile, Path.Combine(Application.StartupPath, Path.GetFileName(strFile)), true);
            }
        }

        public FormDriver(Form form)
        {
            Form = form;
            m_timer.Interval = 20;
            m_timer.Tick += (sender, e) => AnswerModalWindows();
            m_timer.Start();
            form.Show();
            Application.DoEvents();
        }

        public AxSTImgCtl Viewer
        {
            get { return (AxSTImgCtl)Form.Controls.Find("axSTImgCtl1", true)[0]; }
        }

        /// <summary>The test's own licensing call on the form's signing object.</summary>
        public void License()
        {
            ((SignDigSigPDFClass)Form.GetType().GetField("m_signPdfDigSig", ANY_INSTANCE).GetValue(Form)).SetLicensedForTests();
        }

        public void Click(string strButton)
        {
            ((Button)Form.Controls.Find(strButton, true)[0]).PerformClick();
            Application.DoEvents();
        }

        public void Open(string strPdfFile)
        {
            FileToOpen = strPdfFile;
            Click("ButtonLoadPDF");
        }

        /// <summary>Presses the left mouse button at ptFrom, moves to ptTo and releases it there.</summary>
        public static void Drag(Control control, Point ptFrom, Point ptTo)
        {
            Raise(control, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, ptFrom.X, ptFrom.Y, 0));
            Raise(control, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, (ptFrom.X + ptTo.X) / 2, (ptFrom.Y + ptTo.Y) / 2, 0));
            Raise(control, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, ptTo.X, ptTo.Y, 0));
            Raise(control, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, ptTo.X, ptTo.Y, 0));
        }

        /// <summary>Calls one of the control's protected On... methods, as its window would for input.</summary>
        public static void Raise(Control control, string strMethod, EventArgs e)
        {
            typeof(Control).GetMethod(strMethod, ANY_INSTANCE, null, new Type[] { e.GetType() }, null).Invoke(control, new object[] { e });
        }

        private void AnswerModalWindows()
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
            {
                if (form != Form && form.Visible && m_answered.Add(form))
                {
                    Answer(form);
                }
            }
        }

        private void Answer(Form form)
        {
            switch (form.GetType().Name)
            {
                case "MessageBoxForm":
                    string strText = (string)GetField(form, "msgbox_text");
                    Shown.Add(String.IsNullOrEmpty(form.Text) ? strText : form.Text + ": " + strText);
                    form.Close();
                    break;
                case "XMLViewer":
                    Shown.Add(form.Controls.OfType<TextBox>().Single().Text);
                    form.Close();
                    break;
                case "CaptureForm":
                    Shown.Add("pad: " + form.Text);
                    if (!CancelPad)
                    {
                        Control drawingArea = form.Controls.Find("DrawingArea", false)[0];
                        Drag(drawingArea, new Point(20, 150), new Point(300, 40));
                    }
                    form.Controls.OfType<Button>().Single(button => button.Text == (CancelPad ? "Cancel" : "OK")).PerformClick();
                    break;
                case "DialogForm":
                    object dialog = GetField(form, "owner");
                    ((ComboBox)GetField(dialog, "fileNameComboBox")).Text = FileToOpen;
                    ((Button)GetField(dialog, "openSaveButton")).PerformClick();
                    break;
            }
        }

        private static object GetField(object target, string strField)
        {
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(strField, ANY_INSTANCE | BindingFlags.DeclaredOnly);
                if (field != null)
                {
                    return field.GetValue(target);
                }
            }
            throw new MissingFieldException(target.GetType().Name, strField);
        }

        public void Dispose()
        {
            m_timer.Stop();
            m_timer.Dispose();
            if (!Form.IsDisposed)
            {
                Form.Close();
                Form.Dispose();
            }
            Application.DoEvents();
        }
    }

    /// <summary>Test PDFs and a look at their fields through a licensed signing object.</summary>
    internal static class TestPdf
    {
        /// <summary>
        /// A two-page A4 document with an empty signature field per name on page 1, the first at
        /// Left 50, Top 82, Right 250, Bottom 142 and each next one 100 points lower.
        /// </summary>
        public static string Create(string strFolder, params string[] astrFields)
        {
            string strFile = Path.Combine(strFolder, "test.pdf");
            using (FileStream stream = new FileStream(strFile, FileMode.Create))
            {
                Document document = new Document(PageSize.A4);
                PdfWriter writer = PdfWriter.GetInstance(document, stream);
                document.Open();
                document.Add(new Paragraph("Page 1"));
                for (int i = 0; i < astrFields.Length; i++)
                {
                    PdfFormField field = PdfFormField.CreateSignature(writer);
                    field.FieldName = astrFields[i];
                    field.SetWidget(new iTextSharp.text.Rectangle(50, 700 - 100 * i, 250, 760 - 100 * i), PdfAnnotation.HighlightInvert);
                    field.Flags = PdfAnnotation.FLAGS_PRINT;
                    writer.AddAnnotation(field);
                }
                document.NewPage();
                document.Add(new Paragraph("Page 2"));
                document.Close();
            }
            return strFile;
        }

        public static string NewFolder()
        {
            string strFolder = Path.Combine(Path.GetTempPath(), "digsig-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(strFolder);
            return strFolder;
        }

        /// <summary>Each field of the file as "name page left top right bottom status".</summary>
        public static string[] Fields(string strFile)
        {
            SignDigSigPDFClass signPdf = new SignDigSigPDFClass();
            signPdf.SetLicensedForTests();
            string strXml = "";
            signPdf.GetDSFieldInfo(strFile, ref strXml, 0);
            return System.Xml.Linq.XElement.Parse(strXml).Elements("digsignature").Select(field =>
                field.Attribute("Name").Value + " " + field.Element("Page").Value + " " + String.Join(" ", field.Element("Rect").Elements().Select(edge => edge.Value))
                + " " + field.Element("Status").Value).ToArray();
        }
    }
}
