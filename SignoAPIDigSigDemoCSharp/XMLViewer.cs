/*
 * Loads the XML file given to the constructor and writes it back out with indentation into a
 * string. That string is shown in a docked text box without wrapping, with a Close button beneath
 * it.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace SignoAPIDigSigDemoCSharp
{
    /// <summary>
    /// Dialog that shows the XML of a file, indented and read-only, until it is closed.
    /// </summary>
    public class XMLViewer : Form
    {
        private TextBox m_textBoxXml;
        private Button m_buttonClose;

        public XMLViewer(string strXmlFile)
        {
            XmlDocument xmlDocument = new XmlDocument();
            // With a null resolver, external DTDs and entities are not fetched while loading.
            xmlDocument.XmlResolver = null;
            xmlDocument.Load(strXmlFile);
            StringWriter stringWriter = new StringWriter();
            XmlTextWriter xmlWriter = new XmlTextWriter(stringWriter);
            xmlWriter.Formatting = Formatting.Indented;
            xmlDocument.WriteContentTo(xmlWriter);

            m_textBoxXml = new TextBox();
            m_textBoxXml.Multiline = true;
            m_textBoxXml.ReadOnly = true;
            m_textBoxXml.WordWrap = false;
            m_textBoxXml.ScrollBars = ScrollBars.Both;
            m_textBoxXml.Dock = DockStyle.Fill;
            m_textBoxXml.Text = stringWriter.ToString();

            m_buttonClose = new Button();
            m_buttonClose.Text = "Close";
            m_buttonClose.Dock = DockStyle.Bottom;
            m_buttonClose.DialogResult = DialogResult.OK;

            this.Text = strXmlFile;
            this.ClientSize = new Size(640, 480);
            // The Fill box is added before the bottom-docked button because docking works from the
            // end of the collection, so the button takes its strip first.
            this.Controls.Add(m_textBoxXml);
            this.Controls.Add(m_buttonClose);
            // Enter and Esc both press Close, which ends the dialog with OK.
            this.AcceptButton = m_buttonClose;
            this.CancelButton = m_buttonClose;
        }
    }
}
