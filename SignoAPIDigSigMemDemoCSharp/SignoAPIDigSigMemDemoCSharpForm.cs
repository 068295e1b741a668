/*
 * Loads a PDF file into memory, shows it in an ActiveX viewer, and uses two COM objects to work on
 * its digital signature fields: a signature pad for capture and a PDF library for counting,
 * listing, signing and verifying fields. Every library call takes the whole document as the byte
 * array m_PdfFileData. Each signature returns new bytes, which replace that array, reload the
 * viewer and are written back to the opened file. Dragging a rectangle in the viewer starts
 * signing a new field on the current page; the buttons work on fields that already exist. Field
 * details come back as XML whose digsignature elements are read with XmlDocument. The COM objects
 * are created in Form1_Load, so the handlers depend on it having run, and each button first checks
 * that a document is loaded.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.IO;
using System.Xml;
using SIGNCAPLib;
using SIGNPDF3Lib;
using System.Security.Cryptography;

namespace SignoAPIDigSigMemDemoCSharp
{
    /// <summary>
    /// Holds the state that all handlers share: the current document bytes, its file path, the two
    /// COM objects and the last rectangle marked in the viewer.
    /// </summary>
    public class SignoAPIDigSigMemDemoCSharpForm : Form
    {
        /// <summary>
        /// Never assigned in this code, so the null check in Dispose skips it.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Viewer for the loaded bytes; its MarkChange and MarkEnd events report a dragged
        /// rectangle, and UpdatePage fires when the shown page changes.
        /// </summary>
        private AxSTIMGCTLLib.AxSTImgCtl axSTImgCtl1;
        private System.Windows.Forms.Button ButtonLoadPDF;
        private System.Windows.Forms.Button ButtonGetAllDigSigFieldInformations;
        private System.Windows.Forms.Button ButtonSignAllEmptyDigSigFields;
        private System.Windows.Forms.Button ButtonVerifyFilledDigSigFields;
        private System.Windows.Forms.Button ButtonCancel;
        private System.Windows.Forms.Button ButtonCountDigSigFields;
        private System.Windows.Forms.Button ButtonGetandDecodeBioData;

        /// <summary>
        /// Created in Form1_Load. Its PadID, SignData and Image are read after Capture and passed
        /// on to the signing call.
        /// </summary>
        private PadSignotecSignatureDevice m_PadSignotec;
        /// <summary>
        /// Created in Form1_Load together with its license key. Each call receives the full
        /// document as bytes, not a path.
        /// </summary>
        private SignDigSigPDF m_signPdfDigSig;
        /// <summary>
        /// Null until a file is opened, which every button handler checks first. Replaced by the
        /// returned bytes after each signature, so later calls always see earlier signatures.
        /// </summary>
        private byte[] m_PdfFileData;
        /// <summary>
        /// Set to -1 at load, reset to 0 when the page changes, and overwritten with event
        /// coordinates while a rectangle is dragged; CreateNewDigSigFieldAndSign reads it as the
        /// new field's position.
        /// </summary>
        private RECT m_rectSignatureRectangle;

        /// <summary>
        /// With disposing true the designer container is released; the base call disposes the child
        /// controls, the ActiveX viewer included.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Control text and layout come from the form's resources. BeginInit and EndInit bracket
        /// the ActiveX setup, so the stored OcxState is applied once, when EndInit runs. All button
        /// and viewer events are wired here.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SignoAPIDigSigMemDemoCSharpForm));
            this.ButtonCountDigSigFields = new System.Windows.Forms.Button();
            this.axSTImgCtl1 = new AxSTIMGCTLLib.AxSTImgCtl();
            this.ButtonLoadPDF = new System.Windows.Forms.Button();
            this.ButtonGetAllDigSigFieldInformations = new System.Windows.Forms.Button();
            this.ButtonSignAllEmptyDigSigFields = new System.Windows.Forms.Button();
            this.ButtonVerifyFilledDigSigFields = new System.Windows.Forms.Button();
            this.ButtonCancel = new System.Windows.Forms.Button();
            this.ButtonGetandDecodeBioData = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.axSTImgCtl1)).BeginInit();
            this.SuspendLayout();
            // 
            // ButtonCountDigSigFields
            // 
            resources.ApplyResources(this.ButtonCountDigSigFields, "ButtonCountDigSigFields");
            this.ButtonCountDigSigFields.Name = "ButtonCountDigSigFields";
            this.ButtonCountDigSigFields.UseVisualStyleBackColor = false;
            this.ButtonCountDigSigFields.Click += new System.EventHandler(this.ButtonCountDigSigFields_Click);
            // 
            // axSTImgCtl1
            // 
            resources.ApplyResources(this.axSTImgCtl1, "axSTImgCtl1");
            this.axSTImgCtl1.Name = "axSTImgCtl1";
            this.axSTImgCtl1.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("axSTImgCtl1.OcxState")));
            this.axSTImgCtl1.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.axSTImgCtl1_PreviewKeyDown);
            this.axSTImgCtl1.MarkEnd += new AxSTIMGCTLLib._DSTImgCtlEvents_MarkEndEventHandler(this.axSTImgCtl1_MarkEnd);
            this.axSTImgCtl1.MarkChange += new AxSTIMGCTLLib._DSTImgCtlEvents_MarkChangeEventHandler(this.axSTImgCtl1_MarkChange);
            this.axSTImgCtl1.UpdatePage += new AxSTIMGCTLLib._DSTImgCtlEvents_UpdatePageEventHandler(this.axSTImgCtl1_UpdatePage);
            // 
            // ButtonLoadPDF
            // 
            resources.ApplyResources(this.ButtonLoadPDF, "ButtonLoadPDF");
            this.ButtonLoadPDF.Name = "ButtonLoadPDF";
            this.ButtonLoadPDF.UseVisualStyleBackColor = true;
            this.ButtonLoadPDF.Click += new System.EventHandler(this.ButtonLoadPDF_Click);
            // 
            // ButtonGetAllDigSigFieldInformations
            // 
            resources.ApplyResources(this.ButtonGetAllDigSigFieldInformations, "ButtonGetAllDigSigFieldInformations");
            this.ButtonGetAllDigSigFieldInformations.Name = "ButtonGetAllDigSigFieldInformations";
            this.ButtonGetAllDigSigFieldInformations.UseVisualStyleBackColor = true;
            this.ButtonGetAllDigSigFieldInformations.Click += new System.EventHandler(this.ButtonGetAllDigSigFieldInformations_Click);
            // 
            // ButtonSignAllEmptyDigSigFields
            // 
            resources.ApplyResources(this.ButtonSignAllEmptyDigSigFields, "ButtonSignAllEmptyDigSigFields");
            this.ButtonSignAllEmptyDigSigFields.Name = "ButtonSignAllEmptyDigSigFields";
            this.ButtonSignAllEmptyDigSigFields.UseVisualStyleBackColor = true;
            this.ButtonSignAllEmptyDigSigFields.Click += new System.EventHandler(this.ButtonSignAllEmptyDigSigFields_Click);
            // 
            // ButtonVerifyFilledDigSigFields
            // 
            resources.ApplyResources(this.ButtonVerifyFilledDigSigFields, "ButtonVerifyFilledDigSigFields");
            this.ButtonVerifyFilledDigSigFields.Name = "ButtonVerifyFilledDigSigFields";
            this.ButtonVerifyFilledDigSigFields.UseVisualStyleBackColor = true;
            this.ButtonVerifyFilledDigSigFields.Click += new System.EventHandler(this.ButtonVerifyFilledDigSigFields_Click);
            // 
            // ButtonCancel
            // 
            resources.ApplyResources(this.ButtonCancel, "ButtonCancel");
            this.ButtonCancel.Name = "ButtonCancel";
            this.ButtonCancel.UseVisualStyleBackColor = true;
            this.ButtonCancel.Click += new System.EventHandler(this.ButtonCancel_Click);
            // 
            // ButtonGetandDecodeBioData
            // 
            resources.ApplyResources(this.ButtonGetandDecodeBioData, "ButtonGetandDecodeBioData");
            this.ButtonGetandDecodeBioData.Name = "ButtonGetandDecodeBioData";
            this.ButtonGetandDecodeBioData.UseVisualStyleBackColor = true;
            this.ButtonGetandDecodeBioData.Click += new System.EventHandler(this.ButtonGetandDecodeBioData_Click);
            // 
            // SignoAPIDigSigMemDemoCSharpForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.ButtonGetandDecodeBioData);
            this.Controls.Add(this.ButtonCancel);
            this.Controls.Add(this.axSTImgCtl1);
            this.Controls.Add(this.ButtonVerifyFilledDigSigFields);
            this.Controls.Add(this.ButtonSignAllEmptyDigSigFields);
            this.Controls.Add(this.ButtonGetAllDigSigFieldInformations);
            this.Controls.Add(this.ButtonLoadPDF);
            this.Controls.Add(this.ButtonCountDigSigFields);
            this.Name = "SignoAPIDigSigMemDemoCSharpForm";
            this.Load += new System.EventHandler(this.Form1_Load);
            ((System.ComponentModel.ISupportInitialize)(this.axSTImgCtl1)).EndInit();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Building the controls is all the constructor does; the COM objects are only created
        /// later, in Form1_Load.
        /// </summary>
        public SignoAPIDigSigMemDemoCSharpForm()
		{
			InitializeComponent();
        }

        /// <summary>
        /// Two corners in the viewer's coordinates, copied from the mark events; Right minus Left
        /// and Bottom minus Top serve as the field's width and height.
        /// </summary>
        public struct RECT{
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        };
        /// <summary>
        /// Set only by ButtonLoadPDF_Click. The signing code writes the signed bytes back only when
        /// this is non-empty.
        /// </summary>
        string m_sPdfFileName = string.Empty;


        /// <summary>
        /// Runs once, when the form loads. It resets the shared state, configures the viewer and
        /// creates both COM objects before any button can use them.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            m_PadSignotec = null;
            m_signPdfDigSig = null;

            //Initialize zooming rectangle pointer
            m_rectSignatureRectangle.Left = -1;
            m_rectSignatureRectangle.Right = -1;
            m_rectSignatureRectangle.Top = -1;
            m_rectSignatureRectangle.Bottom = -1;
            
            // A failing COM call shows a message and ends this method, so any object not yet
            // created stays null.
            try{
                //Set the pdf viewer related settings
                axSTImgCtl1.SetRenderInternal((int)pdfviewer.USE_WIN32_API);
                // Form field mode starts switched off; the verify and bio data handlers read this
                // mode and switch it off and on again themselves.
                axSTImgCtl1.EnablePDFFormularMode(0);
                axSTImgCtl1.SetHighlightFields((int)highlight.YES);
                
                if (m_PadSignotec == null)
                {
                    m_PadSignotec = new PadSignotecSignatureDeviceClass();
                }

                if (m_signPdfDigSig == null)
                {
                    m_signPdfDigSig = new SignDigSigPDFClass();
                }

                //Set the LicenseKey
                m_signPdfDigSig.SetLicenseKey("YOUR-LICENSE-KEY");

            }
            catch (COMException comerr)
            {
                MessageBox.Show(this, comerr.Message, "COM-Object error");
            }
            catch (Exception generr)
            {
                MessageBox.Show(this, generr.Message, "Error");
            }
        }

        /// <summary>
        /// Reloads the viewer from memory rather than from disk, so it shows the signed bytes even
        /// before they are saved. Does nothing while no document is loaded.
        /// </summary>
        void LoadPdf(){
            if (m_PdfFileData != null){
                axSTImgCtl1.LoadDocument2(m_PdfFileData);
            }
        }


        /// <summary>
        /// Lets the user pick a file and reads all of it into memory. The bytes and the name are
        /// only stored after the read succeeds, so a failed read leaves the previous document in
        /// place.
        /// </summary>
        private void ButtonLoadPDF_Click(object sender, EventArgs e)
        { 
            OpenFileDialog dlgOpenFile = new OpenFileDialog();
            dlgOpenFile.AddExtension = true;
            dlgOpenFile.DefaultExt = ".pdf";
            dlgOpenFile.InitialDirectory = @"C:\";


            DialogResult dialogResult = dlgOpenFile.ShowDialog(this);
            if (dialogResult == DialogResult.OK){
                try{
                    // The whole file is held in memory, because the library works only on byte
                    // arrays.
                    m_PdfFileData = File.ReadAllBytes(dlgOpenFile.FileName);
                    m_sPdfFileName = dlgOpenFile.FileName;

                    LoadPdf();
                    // Fits the first view to a whole page.
                    axSTImgCtl1.FitTo((int)fittype.PAGE_FIT);
                }
                catch (COMException comerr){
                    MessageBox.Show(this, comerr.Message, "COM-Object error");
                }
                catch (Exception generr){
                    MessageBox.Show(this, generr.Message, "Error");
                }
            }
        }

        /// <summary>
        /// Wired to the Click of ButtonCountDigSigFields in InitializeComponent.
        /// It shows all, signed and empty field counts in separate messages, and stops after the
        /// first message when the document has no field at all.
        /// </summary>
        private void ButtonCountDigSigFields_Click(object sender, EventArgs e)
        {
            // The library calls below need document bytes, so nothing is done without a loaded
            // file.
            if (m_PdfFileData == null)
            {
                MessageBox.Show("There is no PDF file opened");
                return;
            }

            int iRefCountAll    = 0;
            try
            {
                //-1 is for ALL Pages of the PDF Document, 1 - for all Sigs
                m_signPdfDigSig.GetReferenceCountMemory(m_PdfFileData, -1, ref iRefCountAll, 1);
            }
            catch (COMException comerr)
            {
                MessageBox.Show(this, comerr.Message, "COM-Object error");
            }
            catch (Exception generr)
            {
                MessageBox.Show(this, generr.Message, "Error");
            }

            // If the call above threw, iRefCountAll is still 0, so the method ends here after the
            // error message and the warning.
            if (iRefCountAll > 0)
            {
                string sMessageBox = ("Overall DigSig Fields found: " + iRefCountAll);
                MessageBox.Show(sMessageBox);
            }
            else
            {
                MessageBox.Show("No DigSig Fields found in this document",
                  "Contoso SignoAPI CSharp Demo",
                   MessageBoxButtons.OK,
                  MessageBoxIcon.Warning);
                return;
            }


            int iRefCountSigned = -1;
            try
            {
                //-1 is for ALL Pages of the PDF Document, 0 - for signed Sigs
                
                m_signPdfDigSig.GetReferenceCountMemory(m_PdfFileData, -1, ref iRefCountSigned, 0);
           
            }
            catch (COMException comerr){
                MessageBox.Show(this, comerr.Message, "COM-Object error");
            }
            catch (Exception generr){
                MessageBox.Show(this, generr.Message, "Error");
            }

            // A result of 0 signed fields only shows a warning; the method goes on, and the empty
            // count then equals the total.
            if (iRefCountSigned > 0){
                string sMessageBox = ("Signed DigSig Fields found: " + iRefCountSigned);
                MessageBox.Show(sMessageBox);
            }
            else{
                MessageBox.Show("No Signed DigSig Fields found in this document",
                  "Contoso SignoAPI CSharp Demo",
                   MessageBoxButtons.OK,
                  MessageBoxIcon.Warning);
            }

            int iRefCountEmpty = -1;
            // Empty fields are not counted directly but derived: with 5 fields of which 2 are
            // signed, 5 - 2 gives 3 empty fields.
            iRefCountEmpty = iRefCountAll - iRefCountSigned;

            if (iRefCountEmpty > 0){
                string sMessageBox = ("Empty DigSig Fields found: " + iRefCountEmpty);
                MessageBox.Show(sMessageBox);
            }
            else{
                MessageBox.Show("No Empty DigSig Fields found in this document",
                  "Contoso SignoAPI CSharp Demo",
                   MessageBoxButtons.OK,
                  MessageBoxIcon.Warning);
                return;
            }
	    }

        /// <summary>
        /// Counts the signed fields, asks the library to verify the document, then selects each
        /// field from the returned XML in the viewer and shows its result in its own message box.
        /// </summary>
        private void ButtonVerifyFilledDigSigFields_Click(object sender, EventArgs e){
            if (m_PdfFileData == null){
                MessageBox.Show("There is no PDF file opened");
                return;
            }

		    int iRefCount       = -1;
            int iRealCount      = -1;

		    string sInfo        = "";
            bool bSigValid      = false;
            string sFieldStatus = "";
            string sFieldName   = "";
		    int iPage           = -1;

		    int iTop            = 0;
            int iLeft           = 0;
            int iRight          = 0;
            int iBottom         = 0;
            
		    try{
                // The last argument 0 counts signed fields only; with none there is nothing to
                // verify, so the method returns before touching the viewer.
                m_signPdfDigSig.GetReferenceCountMemory(m_PdfFileData, -1, ref iRefCount, 0);

                if (iRefCount <= 0)
                {
                    MessageBox.Show("No (signed) DigSig fields found in this document! Unable to verify!");
                    return;
                }

                //Disable the interface fields to get them (not the fields drawn) to set the selection 
                int iPDFFormMode = axSTImgCtl1.PDFFormularMode;
                // The original mode is kept in iPDFFormMode so it can be switched back on after
                // the loop.
                if (iPDFFormMode == (int)PdfFormularMode.PDFFM_FORMFIELD)
                {
                    axSTImgCtl1.EnablePDFFormularMode(0);
                }

                // sInfo receives the verification result as XML, with one digsignature element per
                // field.
                m_signPdfDigSig.VerifyPdfDocumentMemory(m_PdfFileData, ref sInfo, ref iRealCount);


                XmlDocument doc = new XmlDocument();
                // Without a resolver, LoadXml fetches no external DTDs or entities that the
                // returned XML might reference.
                doc.XmlResolver = null;
                doc.LoadXml(sInfo);
                XmlNode node = doc.DocumentElement;

                // The descendant axis finds digsignature elements at any depth under the root
                // element.
                XmlNodeList SignatureNodeList = node.SelectNodes("descendant::digsignature");

                for (int iCounter = 0; iCounter < SignatureNodeList.Count; iCounter++)
                {

                    // A missing element gives a NullReferenceException and non-numeric text a
                    // FormatException; either ends the loop and is reported by the general
                    // handler.
                    iPage = Convert.ToInt32(SignatureNodeList.Item(iCounter).SelectSingleNode("Page").InnerText);
                    
                    iLeft = Convert.ToInt32(SignatureNodeList.Item(iCounter).SelectSingleNode("Rect/Left").InnerText);
                    iRight = Convert.ToInt32(SignatureNodeList.Item(iCounter).SelectSingleNode("Rect/Right").InnerText);
                    iTop = Convert.ToInt32(SignatureNodeList.Item(iCounter).SelectSingleNode("Rect/Top").InnerText);
                    iBottom = Convert.ToInt32(SignatureNodeList.Item(iCounter).SelectSingleNode("Rect/Bottom").InnerText);

                    sFieldName = SignatureNodeList.Item(iCounter).Attributes.GetNamedItem("Name").Value.ToString();
                    sFieldStatus = SignatureNodeList.Item(iCounter).SelectSingleNode("Status").InnerText;

                    // Only the status texts "0" and "1" count as valid; any other text, such as
                    // "3", which the sign-all handler treats as an unsigned field, is reported as
                    // not valid.
                    if (sFieldStatus == "0" || sFieldStatus == "1")
                    {
                        //Status 0 or 1 -> signature valid
                        bSigValid = true;
                    }
                    else
                    {
                        bSigValid = false;
                    }

                    // Highlights the field's rectangle on its page and scrolls to it, so the
                    // message below refers to a visible field.
                    axSTImgCtl1.SetSelection(iPage, iLeft, iTop, iRight, iBottom, (int)scrollupdown.Yes);

                    //SHOW WHAT WILL BE VERIFYED - THIS MESSAGEBOXES CAN BE REMOVED IF UNNECESSARY

                    string sMessageBox =
                      "DigSig field with name: " + sFieldName
                      + "\nPosition: (Top " + iTop + "; Left "
                      + iLeft + "; Right " + iRight + "; Bottom " + iBottom + ")";

                    if (bSigValid)
                    {
                        sMessageBox += "\nis VALID!";
                    }
                    else
                    {
                        sMessageBox += "\nis NOT VALID!";
                    }
                  
                    // Each box is modal, so the next field is only selected after the user closes
                    // this one.
                    MessageBox.Show(sMessageBox);
                }

                //Clear the selection of the last DigSigField
                axSTImgCtl1.ClearSelection();

                //Enable the interface fields to get them (not the fields drawn) to set the selection 
                if (iPDFFormMode == (int)PdfFormularMode.PDFFM_FORMFIELD)
                {
                    axSTImgCtl1.EnablePDFFormularMode((int)PdfFormularMode.PDFFM_FORMFIELD);
                }

            }
            catch (COMException comerr){
                MessageBox.Show(this, comerr.Message, "COM-Object error");
            }
            catch (Exception generr){
                MessageBox.Show(this, generr.Message, "Error");
            }
        }

        /// <summary>
        /// Called from axSTImgCtl1_MarkEnd with the viewer's current page. It picks a field name
        /// not used yet, captures a signature from the pad sized to the marked rectangle, stamps
        /// the time on the pad image, signs, then reloads the viewer and saves the file.
        /// </summary>
        private void CreateNewDigSigFieldAndSign(int iPage){
            //Set the minimum Signature counter  for the DigSig Field to 1
            int iSigCounter = 1;
            int iRefCount   = -1;

            string sInfo    = "";
            // The first candidate name; the number is raised until no existing field has that
            // name.
            string sFieldName = "sgnsignature_" + iSigCounter;
            string sFieldNameComputed = "";

            //Initialize zooming rectangle pointer
            int iLeft   = -1;
            int iRight  = -1;
            int iTop    = -1;
            int iBottom = -1;
 
            iLeft = m_rectSignatureRectangle.Left;
            iRight = m_rectSignatureRectangle.Right;
            iTop = m_rectSignatureRectangle.Top;
            iBottom = m_rectSignatureRectangle.Bottom;

            //Find free DigSig Field name
            try{
                // The last argument 1 counts every field, signed or empty, because the new name
                // must not match any of them.
                m_signPdfDigSig.GetReferenceCountMemory(m_PdfFileData, -1, ref iRefCount, 1);

                if (iRefCount > 0){

                    // Returns an XML description of the fields; only each digsignature element's
                    // Name attribute is used here.
                    m_signPdfDigSig.GetDSFieldInfoMemory(m_PdfFileData, ref sInfo, 0);

                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.LoadXml(sInfo);
                    XmlNode node = doc.DocumentElement;

                    XmlNodeList SignatureNodeList = node.SelectNodes("descendant::digsignature");



                    bool bOldSigFieldNameExists = true;
                    // Each pass compares the candidate with the names in order and restarts after
                    // a match. With fields sgnsignature_1 and sgnsignature_2: _1 matches, so _2 is
                    // tried; _2 matches at the second element, so _3 is tried; _3 matches nothing,
                    // the flag stays false and sgnsignature_3 is used.
                    while (bOldSigFieldNameExists == true){
                        for (int iCounter = 0; iCounter < SignatureNodeList.Count; iCounter++){
                            //Get the Fieldname of this DigSigField
                            sFieldNameComputed = SignatureNodeList.Item(iCounter).Attributes.GetNamedItem("Name").Value.ToString();
                     
                            
                            if (sFieldNameComputed == sFieldName){
                                //We need an other fieldname here
                                bOldSigFieldNameExists = true;
                                iSigCounter++;
                                sFieldName = "sgnsignature_" + iSigCounter;
                                break;
                            }
                            else{
                                //We found a free fieldname 
                                bOldSigFieldNameExists = false;
                            }
                        }
                    }
                }
                else{
                    // With no fields in the document the first name cannot collide.
                    sFieldName = "sgnsignature_" + iSigCounter;
                }
            
            
                // The pad window title shows the field name being signed.
                m_PadSignotec.SetWindowText(sFieldName);
                m_PadSignotec.SetPadType((short)pad_type.TYPE_SIGTEXT_DETAIL);
                m_PadSignotec.SaveSignatureEx("", (short)pad_type.TYPE_SIGTEXT_DETAIL, 0, 0);
                // Both sizes are the rectangle's extents times 20: Left 100, Right 300, Top 50,
                // Bottom 150 give 4000 by 2000.
                m_PadSignotec.SetImageParameter((short)image_parameter.DPI, (iRight-iLeft)*20, (iBottom-iTop)*20, (short)image_parameter.SIGTEXT, 0u, (int)sigtxt.PAD_ID | (int)sigtxt.PAD_NUMBER_BIOCRYPT_CERT | (int)sigtxt.PAD_ADD_ID);
                
                // PadID, SignData and Image are read after this call, so they all come from this
                // capture.
                m_PadSignotec.Capture();

                String sPadID   = m_PadSignotec.PadID;
                // Besides the signer details, this XML carries the marked rectangle and page,
                // because the field named sFieldName is not yet in the document.
                String sAdd     =
                   "<?xml version=\"1.0\" encoding=\"ISO-8859-1\" ?>\n";
                sAdd += "<SIGNATURE_INFO>\n";
                sAdd += "<Name>" + "Max Mustermann" + "</Name>\n";
                sAdd += "<Reason>" + "Ich habe das Dokument gelesen" + "</Reason>\n";
                sAdd += "<Location>" + "Wien" + "</Location>\n";
                sAdd += "<ContactInfo>" + "Contoso Ltd." + "</ContactInfo>\n";
                sAdd +=  "<TimeStamp><Color>808080</Color> </TimeStamp>\n";
                sAdd += "<CustomText><Text>Max Mustermann</Text></CustomText>\n";
                sAdd += "<Rect>\n";
                sAdd += "<Left>" + iLeft + "</Left>\n";
                sAdd += "<Right>" + iRight + "</Right>\n";
                sAdd += "<Top>" + iTop + "</Top>\n";
                sAdd += "<Bottom>" + iBottom + "</Bottom>\n";
                sAdd += "</Rect>\n";
                sAdd += "<Page>" + iPage + "</Page>\n";
                sAdd += "</SIGNATURE_INFO>";


                //Do not use the demo certificate for productive use!
                String sAppPath     = Application.StartupPath;
                // Both certificate files are read from the application folder on every signing; a
                // missing file throws, is reported below and leaves the document unchanged.
                byte[] Certificate  = File.ReadAllBytes(sAppPath + @"\signotec_CERT.p12");
                String Password     = "Password";

                byte[] BioCertificate = File.ReadAllBytes(sAppPath + @"\signotec_BIO_CERT.p12");
                String BioPassword    = "Password";

                // Held as an object because the signing call takes it by reference and puts the
                // signed document in its place.
                Object pdfInBytes   = m_PdfFileData;
                
                //Get the background bitmap of the signature pad and add a timestamp in red Color text to it
                byte[] padData      = null;
                int iErrorCode      = 0;
                Bitmap pictureSig = null;
                Bitmap picture = null;

                // The pad's image comes as an encoded byte array and is decoded from a memory
                // stream.
                using (MemoryStream ms = new MemoryStream((byte[])m_PadSignotec.Image))
                {
                    pictureSig = (Bitmap)System.Drawing.Image.FromStream(ms);

                    // Graphics.FromImage throws for indexed pixel formats. Copying into a new Bitmap
                    // gives a 32-bit ARGB image that can always be drawn on. The copy is made while
                    // the stream is open, because GDI+ may read pictureSig from it until then.
                    picture = new Bitmap(pictureSig);
                    pictureSig.Dispose();
                }

               // At 72 dpi one point equals one pixel, so the 100-point font below is about 100
               // pixels high however large the pad image is.
               picture.SetResolution(72, 72);
                Graphics graphics = Graphics.FromImage(picture);
                graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
                StringFormat stringFormat = new StringFormat();
                // Far alignment on both axes puts the time text in the bottom-right corner of the
                // image.
                stringFormat.Alignment = StringAlignment.Far;
                stringFormat.LineAlignment = StringAlignment.Far;
                Font font = new Font("Arial", 100);
                SolidBrush brush = new SolidBrush(Color.Red);
                // "F" is the current culture's full date and long time pattern.
                graphics.DrawString(System.DateTime.Now.ToString("F"), font, brush, new RectangleF(0, 0, picture.Width, picture.Height), stringFormat);
                // The GDI+ objects are released at once, since this runs again for every
                // signature.
                font.Dispose();
                brush.Dispose();
                stringFormat.Dispose();
                graphics.Dispose();
               
                using (MemoryStream stream = new MemoryStream())
                {
                    picture.Save(stream, ImageFormat.Png);

                    // Save leaves the position at the end, so the stream is rewound before its
                    // whole content is copied into padData.
                    stream.Position = 0;
                    padData = new byte[stream.Length];
                    stream.Read(padData, 0, (int)stream.Length);
                }
                picture.Dispose();


                //Sign the PDF now!
              
                m_signPdfDigSig.SignPdfDocumentMemory(sPadID, ref pdfInBytes, m_PadSignotec.SignData, sFieldName, Certificate, Password, BioCertificate, BioPassword, sAdd, padData, 0, ref iErrorCode);

                // The signed bytes become the current document, which all later calls and the save
                // below use.
                m_PdfFileData = (byte[])(pdfInBytes);
                LoadPdf();

                //Go to the page where the signature was placed
                axSTImgCtl1.Page = iPage;
                // Shows the page that holds the new signature, fitted to the window.
                axSTImgCtl1.FitTo((int)fittype.PAGE_FIT);

                //Save the changes to the opened file
                if (!string.IsNullOrEmpty(m_sPdfFileName))
                {
                    // Overwrites the opened file with the signed bytes; a document loaded through
                    // the dialog always has a name.
                    File.WriteAllBytes(m_sPdfFileName, m_PdfFileData);
                }

            }
            catch (COMException comerr)
            {
                // Any failure before the signed bytes are stored leaves m_PdfFileData and the file
                // as they were.
                MessageBox.Show(this, comerr.Message, "COM-Object error");
            }
            catch (Exception generr)
            {
                MessageBox.Show(this, generr.Message, "Error");
            }

        }

        /// <summary>
        /// Counts all fields, writes the library's XML field description to DigSigInfo.xml in the
        /// application folder, and shows that file in an XMLViewer dialog.
        /// </summary>
        private void ButtonGetAllDigSigFieldInformations_Click(object sender, EventArgs e)
        {
            
            if (m_PdfFileData == null)
            {
                MessageBox.Show("There is no PDF file opened");
                return;
            }

            int iRefCountAll    = 0;
            
            String sAppPath     = Application.StartupPath;
            String sFilePath    = sAppPath + "\\DigSigInfo.xml";

            try{
                
                m_signPdfDigSig.GetReferenceCountMemory(m_PdfFileData, -1, ref iRefCountAll, 1); //-1 is for ALL Pages of the PDF Document
                
                // Nothing is written or shown for a document without fields.
                if (iRefCountAll <= 0)    {
                    MessageBox.Show("No DigSig fields found in this document!");
                    return;
                }

                String sInfo = "";

                m_signPdfDigSig.GetDSFieldInfoMemory(m_PdfFileData, ref sInfo, 0);

                if (!string.IsNullOrEmpty(sInfo))
                {
                    FileStream SourceStream = null;

                    try
                    {
                        // FileMode.Create truncates an existing DigSigInfo.xml, so the file holds
                        // only this document's data.
                        SourceStream = new FileStream(sFilePath, FileMode.Create, FileAccess.Write, FileShare.Write);
                        // Written as UTF-8 bytes by StrToByteArray, the encoding that an XML file
                        // without a declaration is read in.
                        byte[] TextAsBytes  = StrToByteArray(sInfo);
                        SourceStream.Write(TextAsBytes, 0, TextAsBytes.Length);

                        SourceStream.Close();
                    }
                    catch (FileNotFoundException)
                    {
                        // This exception is thrown when e.g. the sourcefile is not at the specified location
                        Console.WriteLine("Error:The file specified was not found.");
                        // FileNotFoundException and DirectoryNotFoundException derive from
                        // IOException, so they have to come before its catch clause.
                        throw;
                    }
                    catch (DirectoryNotFoundException)
                    {
                        // This exception is thrown when e.g. the sourcefile is not at the specified location
                        Console.WriteLine("Error:The file specified was not found.");
                        throw;
                    }
                    catch (System.IO.IOException)
                    {
                        // Passed on to the handler below, so no viewer opens an old or missing file
                        Console.WriteLine("Unknown Error");
                        throw;
                    }
                    finally
                    {
                        if (SourceStream != null)
                        {
                            // Closing a stream that is already closed has no effect, so this is
                            // harmless after a successful write.
                            SourceStream.Close();
                        }
                    }
                }
                    
                // The viewer reads the file from its path; ShowDialog blocks until it is closed.
                XMLViewer viewer = new XMLViewer(sFilePath);     
                viewer.ShowDialog();
            }
            catch (COMException comerr){
                MessageBox.Show(this, comerr.Message, "COM-Object error");
            }
            catch (Exception generr){
                MessageBox.Show(this, generr.Message, "Error");
            }

        }

        /// <summary>
        /// Signs every empty field found in one field listing, one after another. Each signature is
        /// applied to the bytes returned by the previous one, and the file is saved after each, so
        /// fields signed before a failure stay signed.
        /// </summary>
        private void ButtonSignAllEmptyDigSigFields_Click(object sender, EventArgs e)
        {

            if (m_PdfFileData == null){
                MessageBox.Show("There is no PDF file opened");
                return;
            }

            int iRefCountSigned = 0;        //0 - for signed Sigs
            int iRefCountAll    = 0;        //1 - for all Sigs     
            int iRefCountEmpty  = 0;

            string sInfo        = "";
            string sFieldStatus = "";
            string sFieldName   = "";
            int iPage           = -1;

            int iTop             = 0;
            int iLeft            = 0;
            int iRight           = 0;
            int iBottom          = 0;
	
            try{
                //-1 is for ALL Pages of the PDF Document
                
                m_signPdfDigSig.GetReferenceCountMemory(m_PdfFileData, -1, ref iRefCountSigned, 0);
                m_signPdfDigSig.GetReferenceCountMemory(m_PdfFileData, -1, ref iRefCountAll, 1);
                // For example, 4 fields with 1 signed gives 3 empty ones; 0 means nothing to sign.
                iRefCountEmpty = iRefCountAll - iRefCountSigned;

                if (iRefCountEmpty <= 0){
                    MessageBox.Show("No (empty) DigSig field found in this document");
                    return;
                }

                //Get the DigSigField informations to get all informations to sign all empty DigSigFields 
                m_signPdfDigSig.GetDSFieldInfoMemory(m_PdfFileData, ref sInfo, 0);

                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(sInfo);
                XmlNode node = doc.DocumentElement;

                // The list is read once, before any signing, so its positions and names come from
                // the document as it was before this loop.
                XmlNodeList SignatureNodeList = node.SelectNodes("descendant::digsignature");


                
                // Every field is read, but only those with status "3" are signed; all others are
                // skipped without a message.
                for (int iCounter = 0; iCounter < SignatureNodeList.Count; iCounter++){

                    iPage = Convert.ToInt32(SignatureNodeList.Item(iCounter).SelectSingleNode("Page").InnerText);

                    iLeft = Convert.ToInt32(SignatureNodeList.Item(iCounter).SelectSingleNode("Rect/Left").InnerText);
                    iRight = Convert.ToInt32(SignatureNodeList.Item(iCounter).SelectSingleNode("Rect/Right").InnerText);
                    iTop = Convert.ToInt32(SignatureNodeList.Item(iCounter).SelectSingleNode("Rect/Top").InnerText);
                    iBottom = Convert.ToInt32(SignatureNodeList.Item(iCounter).SelectSingleNode("Rect/Bottom").InnerText);

                    sFieldName = SignatureNodeList.Item(iCounter).Attributes.GetNamedItem("Name").Value.ToString();
                    sFieldStatus = SignatureNodeList.Item(iCounter).SelectSingleNode("Status").InnerText;

                    //Sign only unsigned DigSigFields
                    if (sFieldStatus == "3"){

                        //SHOW WHAT WILL BE SIGNED - This is only for a better user experience and can be removed if necessary!
                        axSTImgCtl1.SetSelection(iPage, iLeft, iTop, iRight, iBottom, (int)scrollupdown.Yes);
                       
                        //Prepare capture an signature at this position

                        m_PadSignotec.SetWindowText(sFieldName);
                        m_PadSignotec.SetPadType((short)pad_type.TYPE_SIGTEXT_DETAIL);
                        m_PadSignotec.SaveSignatureEx("", (short)pad_type.TYPE_SIGTEXT_DETAIL, 0, 0);
                        // Same sizing as for a new field: the field's width and height times 20.
                        m_PadSignotec.SetImageParameter((short)image_parameter.DPI, (iRight-iLeft)*20, (iBottom-iTop)*20, (short)image_parameter.SIGTEXT, 0u, (int)sigtxt.PAD_ID | (int)sigtxt.PAD_NUMBER_BIOCRYPT_CERT | (int)sigtxt.PAD_ADD_ID);
                        m_PadSignotec.Capture();

                        
                        String sPadID       = m_PadSignotec.PadID;
                        // No Rect or Page is added here, because the field named sFieldName already
                        // exists in the document.
                        String sAdd         =
                           "<?xml version=\"1.0\" encoding=\"ISO-8859-1\" ?>\n";
                        sAdd += "<SIGNATURE_INFO>\n";
                        sAdd += "<Name>" + "Max Mustermann" + "</Name>\n";
                        sAdd += "<Reason>" + "Ich habe das Dokument gelesen" + "</Reason>\n";
                        sAdd += "<Location>" + "Wien" + "</Location>\n";
                        sAdd += "<ContactInfo>" + "Contoso Ltd." + "</ContactInfo>\n";
                        sAdd += "<CustomText><Text>Max Mustermann</Text></CustomText>\n";
                        sAdd += "</SIGNATURE_INFO>";


                        //Do not use the demo certificate for productive use!
                        String sAppPath     = Application.StartupPath;
                        byte[] Certificate =  File.ReadAllBytes(sAppPath + @"\signotec_CERT.p12");
                        String Password     = "Password";

                        byte[] BioCertificate = File.ReadAllBytes(sAppPath + @"\signotec_BIO_CERT.p12");
                        String BioPassword    = "Password";

                        // The current bytes, which already hold the signatures made in earlier
                        // passes of this loop.
                        Object pdfInBytes   = m_PdfFileData;

                         //Get the background bitmap of the signature pad and add a timestamp in red Color text to it
                        byte[] padData = null;
                        int iErrorCode = 0;
                        Bitmap pictureSig = null;
                        Bitmap picture = null;

                        using (MemoryStream ms = new MemoryStream((byte[])m_PadSignotec.Image))
                        {
                            pictureSig = (Bitmap)System.Drawing.Image.FromStream(ms);

                            // Copied while the stream is open, as in CreateNewDigSigFieldAndSign.
                            picture = new Bitmap(pictureSig);
                            pictureSig.Dispose();
                        }

                        picture.SetResolution(72, 72);
                        Graphics graphics = Graphics.FromImage(picture);
                        graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
                        StringFormat stringFormat = new StringFormat();
                        stringFormat.Alignment = StringAlignment.Far;
                        stringFormat.LineAlignment = StringAlignment.Far;
                        Font font = new Font("Arial", 100);
                        SolidBrush brush = new SolidBrush(Color.Red);
                        graphics.DrawString(System.DateTime.Now.ToString("F"), font, brush, new RectangleF(0, 0, picture.Width, picture.Height), stringFormat);
                        font.Dispose();
                        brush.Dispose();
                        stringFormat.Dispose();
                        graphics.Dispose();

                        using (MemoryStream stream = new MemoryStream())
                        {
                            picture.Save(stream, ImageFormat.Png);

                            stream.Position = 0;
                            padData = new byte[stream.Length];
                            stream.Read(padData, 0, (int)stream.Length);
                        }
                        picture.Dispose();
                        
                        //Sign the PDF now!
                        m_signPdfDigSig.SignPdfDocumentMemory(sPadID, ref pdfInBytes, m_PadSignotec.SignData, sFieldName, Certificate, Password, BioCertificate, BioPassword, sAdd, padData, 0, ref iErrorCode);
                        
                        // The next pass signs these bytes, so no earlier signature is lost.
                        m_PdfFileData = (byte[])(pdfInBytes);
                        LoadPdf();

                        //Go to the page where the signature was placed
                        axSTImgCtl1.Page = iPage;
                        axSTImgCtl1.FitTo((int)fittype.PAGE_FIT);

                        //Save the changes to the opened file
                        if (!string.IsNullOrEmpty(m_sPdfFileName))
                        {
                            // Saved after each field rather than once at the end.
                            File.WriteAllBytes(m_sPdfFileName, m_PdfFileData);
                        }

                    }
                }
            }
            catch (COMException comerr){
                MessageBox.Show(this, comerr.Message, "COM-Object error");
            }
            catch (Exception generr){
                MessageBox.Show(this, generr.Message, "Error");
            }
	    }

        /// <summary>
        /// Verifies the document and, for each field whose status is valid, asks the library to
        /// decode its biometric data into XML with the bio certificate, writes that XML to
        /// DigSigInfo.xml and shows it. Fields whose status is not valid are skipped.
        /// </summary>
        private void ButtonGetandDecodeBioData_Click(object sender, EventArgs e){
            if (m_PdfFileData == null){
                MessageBox.Show("There is no PDF file opened");
                return;
            }

            int iRefCount           = -1;
            int iRealCount          = -1;

            string sInfo            = "";
            string sBioData         = "";
            bool bSigValid          = false;
            string sFieldStatus     = "";
            string sFieldName       = "";
            object vbyteBioData     = null;
	
            String sAppPath  = Application.StartupPath;
            String sFilePath = sAppPath + "\\DigSigInfo.xml";
            // Password for the bio certificate read below; it is passed to the decoding call for
            // each field.
            String BioDataPassword = "Password";


            int iPage           = -1;

            int iTop            = 0;
            int iLeft           = 0;
            int iRight          = 0;
            int iBottom         = 0;
	
	
	
            try{
                // The certificate is read before anything else, so a missing file ends the method
                // before the viewer mode is changed.
                byte[] BioCertificate = File.ReadAllBytes(sAppPath + @"\signotec_BIO_CERT.p12");

                // The last argument 0 counts signed fields only; without one there is no bio data
                // to decode.
                m_signPdfDigSig.GetReferenceCountMemory(m_PdfFileData, -1, ref iRefCount, 0);

                if (iRefCount <= 0){
                    MessageBox.Show("No (signed) DigSig fields found in this document! Unable to verify!");
                    return;
                }

                //Disable the interface fields to get them (not the fields drawn) to set the selection 
                int iPDFFormMode = axSTImgCtl1.PDFFormularMode;
                // The original mode is restored after the loop, as in the verify handler.
                if (iPDFFormMode == (int)PdfFormularMode.PDFFM_FORMFIELD){
                    axSTImgCtl1.EnablePDFFormularMode(0);
                }

                m_signPdfDigSig.VerifyPdfDocumentMemory(m_PdfFileData, ref sInfo, ref iRealCount);


                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(sInfo);
                XmlNode node = doc.DocumentElement;

                XmlNodeList SignatureNodeList = node.SelectNodes("descendant::digsignature");

                


                for (int iCounter = 0; iCounter < SignatureNodeList.Count; iCounter++) {
                    
                    iPage   = Convert.ToInt32(SignatureNodeList.Item(iCounter).SelectSingleNode("Page").InnerText);
                    
                    iLeft   = Convert.ToInt32(SignatureNodeList.Item(iCounter).SelectSingleNode("Rect/Left").InnerText);
                    iRight  = Convert.ToInt32(SignatureNodeList.Item(iCounter).SelectSingleNode("Rect/Right").InnerText);
                    iTop    = Convert.ToInt32(SignatureNodeList.Item(iCounter).SelectSingleNode("Rect/Top").InnerText);
                    iBottom = Convert.ToInt32(SignatureNodeList.Item(iCounter).SelectSingleNode("Rect/Bottom").InnerText);

                    sFieldName = SignatureNodeList.Item(iCounter).Attributes.GetNamedItem("Name").Value.ToString();
                    sFieldStatus = SignatureNodeList.Item(iCounter).SelectSingleNode("Status").InnerText;

                    if (sFieldStatus == "0" || sFieldStatus == "1") {
                        //Status 0 or 1 -> signature valid
                        bSigValid = true;
                    }
                    else{
                        bSigValid = false;
                    }

                    // Only valid fields, with status "0" or "1", are selected and decoded.
                    if (bSigValid){
       
                        
                        axSTImgCtl1.SetSelection(iPage, iLeft, iTop, iRight, iBottom, (int)scrollupdown.Yes);

                        //Get the signed BioData from one of the verified digsigfields
                        m_signPdfDigSig.GetReferenceMemory(m_PdfFileData, // Memory containing the loaded PDF document
                                                    -1, // Page >> -1 -> all Pages
                                                    sFieldName, // Name of the DigSigField
                                                    BioCertificate, // certificate for the BioData
                                                    BioDataPassword, // Password for the BioData certificate
                                                    ref vbyteBioData,
                                                    ref sBioData,   // BioData of DigSigField
                                                    (int)infotype.INFOTYPE_BIOXML); // Decode BioData to XMLFormat


                        //Create a FileStream object to write the BioData to a file
                        FileStream SourceStream = null;

                        if (!string.IsNullOrEmpty(sBioData))
                        {
                            try
                            {
                                // The same path as the field info export; each decoded field
                                // overwrites the file shown for the one before.
                                SourceStream = new FileStream(sFilePath,
                                                                    FileMode.Create,
                                                                     FileAccess.Write,
                                                                     FileShare.Write);

                                // The StrToByteArray converts the string to Binary Information
                                // We need binary information because we want to write this information 
                                // to the instance of the FileStream object as bytes
                                // Therefore this information must be converted to byte.
                                byte[] TextAsBytes = StrToByteArray(sBioData);

                                // write the binary information to SourceStream
                                SourceStream.Write(TextAsBytes, 0, TextAsBytes.Length);


                                // Close the FileStream object
                                SourceStream.Close();
                            }
                            catch (FileNotFoundException)
                            {
                                // This exception is thrown when e.g. the sourcefile is not 
                                // at the specified location
                                Console.WriteLine("Error:The file specified was not found.");
                                throw;
                            }
                            catch (DirectoryNotFoundException)
                            {
                                // This exception is thrown when e.g. the sourcefile is not 
                                // at the specified location
                                Console.WriteLine("Error:The file specified was not found.");
                                throw;
                            }
                            catch (System.IO.IOException)
                            {
                                // Passed on to the handler below, so no viewer shows another
                                // field's data as this one's
                                Console.WriteLine("Unknown Error");
                                throw;
                            }
                            finally
                            {
                                if (SourceStream != null)
                                {
                                    SourceStream.Close();
                                }
                            }
                        }
                        

                        // One modal viewer per valid field; the next field is handled after it
                        // closes.
                        XMLViewer viewer = new XMLViewer(sFilePath);     
                        viewer.ShowDialog();
                    }

                }

                //Clear the selection of the last DigSigField
                axSTImgCtl1.ClearSelection();

                //Enable the interface fields to get them (not the fields drawn) to set the selection 
                if (iPDFFormMode == (int)PdfFormularMode.PDFFM_FORMFIELD){
                    axSTImgCtl1.EnablePDFFormularMode((int)PdfFormularMode.PDFFM_FORMFIELD);
                }

            }
            catch (COMException comerr){
                MessageBox.Show(this, comerr.Message, "COM-Object error");
            }
            catch (Exception generr)
            {
                MessageBox.Show(this, generr.Message, "Error");
            }


        }

        /// <summary>
        /// Closing the form disposes it and its controls, the viewer included.
        /// </summary>
        private void ButtonCancel_Click(object sender, EventArgs e)
        {
			Close();
        }

        /// <summary>
        /// Fires when the user finishes dragging a rectangle. The final corners are stored and a
        /// new field is signed at once on the page shown; the selection is cleared afterwards.
        /// </summary>
        private void axSTImgCtl1_MarkEnd(object sender, AxSTIMGCTLLib._DSTImgCtlEvents_MarkEndEvent e)
        {
            RECT SignRect = new RECT();

            // The corners are stored as the event gives them, without swapping, so a drag from
            // right to left gives Right smaller than Left.
            SignRect.Bottom = e.yPos2;
            SignRect.Top    = e.yPos1;
            SignRect.Left   = e.xPos1;
            SignRect.Right  = e.xPos2;
          
            m_rectSignatureRectangle = SignRect;

            int iPage = axSTImgCtl1.Page;
            CreateNewDigSigFieldAndSign(iPage);
            axSTImgCtl1.ClearSelection();
        }

        /// <summary>
        /// Fires while a rectangle is dragged and keeps only the latest corners; nothing is signed
        /// until MarkEnd.
        /// </summary>
        private void axSTImgCtl1_MarkChange(object sender, AxSTIMGCTLLib._DSTImgCtlEvents_MarkChangeEvent e)
        {
            RECT SignRect = new RECT();

            SignRect.Bottom = e.yPos2;
            SignRect.Top    = e.yPos1;
            SignRect.Left   = e.xPos1;
            SignRect.Right  = e.xPos2;

            m_rectSignatureRectangle = SignRect;
        }

        /// <summary>
        /// A page change sets all four sides to 0, so a rectangle marked on another page is not
        /// kept.
        /// </summary>
        private void axSTImgCtl1_UpdatePage(object sender, AxSTIMGCTLLib._DSTImgCtlEvents_UpdatePageEvent e)
        {
            m_rectSignatureRectangle.Bottom = 0;
            m_rectSignatureRectangle.Top    = 0;
            m_rectSignatureRectangle.Right  = 0;
            m_rectSignatureRectangle.Left   = 0;
        }

        /// <summary>
        /// Ctrl+Tab moves focus out of the viewer to the load button; plain Tab and the arrow keys
        /// are kept for the viewer itself.
        /// </summary>
        private void axSTImgCtl1_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            if (e.Modifiers == Keys.Control && e.KeyCode == Keys.Tab)
            {
                e.IsInputKey = false;
                // Searches child controls recursively; the load button is added in
                // InitializeComponent, so the array has an element.
                Control[] ctrl = this.Controls.Find("ButtonLoadPDF", true);
                ctrl[0].Select();
                return;
            }
            switch (e.KeyCode)
            {
                case Keys.Tab:
                case Keys.Left:
                case Keys.Up:
                case Keys.Right:
                case Keys.Down:
                    // Marking them as input keys makes the viewer receive these keys instead of
                    // the form using them to move focus.
                    e.IsInputKey = true;
                    break;
            }
        }

        /// <summary>
        /// Encodes as UTF-8, the encoding in which an XML file without a declaration is read. A
        /// null string gives a single zero byte instead of an exception.
        /// </summary>
        public static byte[] StrToByteArray(string str)
        {
            if (str == null)
            {
                System.Text.ASCIIEncoding encodingNull = new System.Text.ASCIIEncoding();
                return encodingNull.GetBytes("\0");
            }


            // GetBytes writes no byte order mark, so the file starts directly with the XML text.
            System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
            return encoding.GetBytes(str);
        }
    }

    
}
