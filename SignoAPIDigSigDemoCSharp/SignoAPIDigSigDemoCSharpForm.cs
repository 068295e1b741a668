/*
 * A Windows Forms window that shows a chosen PDF in an image-viewer ActiveX control and uses COM
 * objects for a signature pad and for PDF digital-signature fields. It can count fields, list them
 * as XML, verify signed ones, sign empty ones, create and sign a new field from a mouse-drawn
 * mark, and read biometric data from valid signatures. Form1_Load creates the COM objects and sets
 * the license key, and every button handler needs m_strPdfFileName, which only the Load PDF button
 * sets. Each handler re-reads field data from that path as an XML string of digsignature elements
 * with a Name attribute and Page, Rect and Status children. Signing always runs in the same order:
 * SetWindowText with the field name, SetPadType, Capture, then SignPdfDocument with PadID and
 * SignData, then LoadPdf so the viewer reloads the file from disk.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using AxSTIMGCTLLib;
using SIGNCAPLib;
using SIGNPDF3Lib;

namespace SignoAPIDigSigDemoCSharp
{
    public class SignoAPIDigSigDemoCSharpForm : Form
    {
        /// <summary>
        /// Four integer edges of a mark in the viewer. Form1_Load sets all four to -1, UpdatePage
        /// sets them to 0, and MarkChange and MarkEnd copy them from the event coordinates.
        /// </summary>
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        /// <summary>
        /// The pad device COM object, null until Form1_Load creates it. Both signing paths set its
        /// window text and pad type, call Capture, and then read PadID and SignData from it.
        /// </summary>
        PadSignotecSignatureDevice m_PadSignotec;
        /// <summary>
        /// The PDF signature COM object behind every count, info, verify, sign and biometric call.
        /// Each call takes the file path, so nothing about the document is cached between calls.
        /// </summary>
        SignDigSigPDF m_signPdfDigSig;
        SignoUtilities.PadUtilClass m_PadUtil = null;
        /// <summary>
        /// Path of the PDF shown in the viewer. Null or empty means no document, and every button
        /// handler that works on fields checks this first and returns with a message.
        /// </summary>
        string m_strPdfFileName = null;
        /// <summary>
        /// Holds the most recent mark. CreateNewDigSigFieldAndSign copies it into the Rect of the
        /// new signature.
        /// </summary>
        RECT m_rectSignatureRectangle;
        string m_strImageFileName = null;

        private System.ComponentModel.IContainer components = null;
        private AxSTIMGCTLLib.AxSTImgCtl axSTImgCtl1;
        private System.Windows.Forms.Button ButtonLoadPDF;
        private System.Windows.Forms.Button ButtonGetAllDigSigFieldInformations;
        private System.Windows.Forms.Button ButtonSignAllEmptyDigSigFields;
        private System.Windows.Forms.Button ButtonVerifyFilledDigSigFields;
        private System.Windows.Forms.Button ButtonCancel;
        private System.Windows.Forms.Button ButtonCountDigSigFields;
        private System.Windows.Forms.Button ButtonGetandDecodeBioData;

        /// <summary>
        /// Standard designer disposal: the components container is disposed only on an explicit
        /// dispose, then the base Form cleans up its own controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Vom Windows Form Designer generierter Code

        /// <summary>
        /// Builds the buttons and the viewer control, applies sizes and texts from the form's
        /// resources, and wires every Click handler plus the viewer's key, mark and page events.
        /// BeginInit and EndInit bracket the ActiveX setup so its saved OcxState is applied before
        /// the control is used. The form's Load event goes to Form1_Load.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SignoAPIDigSigDemoCSharpForm));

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
            // SignoAPIDigSigDemoCSharpForm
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
            this.Name = "SignoAPIDigSigDemoCSharpForm";
            this.Load += new System.EventHandler(this.Form1_Load);
            ((System.ComponentModel.ISupportInitialize)(this.axSTImgCtl1)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        /// <summary>
        /// Only builds the controls. The COM objects are created later, in Form1_Load.
        /// </summary>
        public SignoAPIDigSigDemoCSharpForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Resets the shared state, configures the viewer, and creates the COM objects. The viewer
        /// starts with form mode off (0), the same value the verify and biometric handlers switch
        /// to before working with fields.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            m_PadSignotec = null;
            m_signPdfDigSig = null;
            m_strPdfFileName = null;
            m_rectSignatureRectangle.Left = -1;
            m_rectSignatureRectangle.Right = -1;
            m_rectSignatureRectangle.Top = -1;
            m_rectSignatureRectangle.Bottom = -1;

            // If any creation throws, the objects after it stay null and only a message box
            // appears. The COMException catch must come before the general Exception catch,
            // because COMException derives from Exception.
            try
            {
                axSTImgCtl1.SetRenderInternal(1);
                axSTImgCtl1.EnablePDFFormularMode(0);
                axSTImgCtl1.SetHighlightFields(1);

                //Pad Obj
                if (m_PadSignotec == null)
                {
                    // m_PadSignotec was set to null just above, so this branch runs on every Load.
                    m_PadSignotec = new PadSignotecSignatureDeviceClass();
                }
                //Sign PDF Object
                if (m_signPdfDigSig == null)
                {
                    // Likewise always taken, since m_signPdfDigSig was nulled at the start of this
                    // method.
                    m_signPdfDigSig = new SignDigSigPDFClass();
                }
                //Pad Utilities
                if (m_PadUtil == null)
                {
                    // m_PadUtil is not reset above, so this guard keeps an existing instance if
                    // Load runs again.
                    m_PadUtil = new SignoUtilities.PadUtilClass();
                }

                //set SignoAPI License Key
                m_signPdfDigSig.SetLicenseKey("YOUR-SIGNOAPI-LICENSE-KEY");

            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                MessageBox.Show(this, ex.Message, "COM-Object error");
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, "Error");
            }
        }

        /// <summary>
        /// Reloads the viewer from m_strPdfFileName. After each signing it is called again so the
        /// viewer shows the file as it is on disk now. With no path it does nothing.
        /// </summary>
        private void LoadPdf()
        {
            if (!String.IsNullOrEmpty(m_strPdfFileName))
            {
                axSTImgCtl1.LoadDocument(m_strPdfFileName);
            }
        }

        /// <summary>
        /// Lets the user pick a file, then stores its path and shows it. Cancelling the dialog
        /// leaves the previous document and path unchanged.
        /// </summary>
        private void ButtonLoadPDF_Click(object sender, EventArgs e)
        {
            OpenFileDialog fileOpenDialog = new OpenFileDialog();
            fileOpenDialog.AddExtension = true;
            fileOpenDialog.DefaultExt = ".pdf";
            fileOpenDialog.InitialDirectory = "C:\\";

            DialogResult res = fileOpenDialog.ShowDialog(this);
            if (DialogResult.OK == res)
            {
                try
                {
                    // The path is stored before loading, so it stays set even if LoadDocument
                    // throws. Later buttons then work on that path.
                    m_strPdfFileName = fileOpenDialog.FileName;
                    LoadPdf();
                    axSTImgCtl1.FitTo(0);
                }
                catch (System.Runtime.InteropServices.COMException ex)
                {
                    MessageBox.Show(this, ex.Message, "COM-Object error");
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, ex.Message, "Error");
                }
            }
        }

        //Count all, signed and empty DigSig fields of the document
        private void ButtonCountDigSigFields_Click(object sender, EventArgs e)
        {
            // Counts fields in three steps: all fields, then signed ones, then the difference.
            // Each result is shown in its own message box.
            if (String.IsNullOrEmpty(m_strPdfFileName))
            {
                MessageBox.Show("There is no PDF file opened");
                return;
            }

            // Starts at 0, so a failed count call shows the error and then falls into the
            // no-fields message and return.
            int nDigSigFieldCount = 0;

            try
            {
                // The last argument selects what is counted. Here it is 1, which the rest of this
                // form uses for every field; 0 is used for signed fields only.
                m_signPdfDigSig.GetReferenceCount(m_strPdfFileName, -1, ref nDigSigFieldCount, 1);
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                MessageBox.Show(this, ex.Message, "COM-Object error");
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, "Error");
            }

            if (nDigSigFieldCount > 0)
            {
                MessageBox.Show("Overall DigSig Fields found: " + nDigSigFieldCount);
            }
            else
            {
                MessageBox.Show("No DigSig Fields found in this document", "Examplesoft SignoAPI CSharp Demo", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            // Starts at -1. If the call below throws, that value stays, and the subtraction
            // further down then reports the total plus one as empty.
            int nDigSigSignedFieldCount = -1;
            try
            {
                m_signPdfDigSig.GetReferenceCount(m_strPdfFileName, -1, ref nDigSigSignedFieldCount, 0);
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                MessageBox.Show(this, ex.Message, "COM-Object error");
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, "Error");
            }
            if (nDigSigSignedFieldCount > 0)
            {
                MessageBox.Show("Signed DigSig Fields found: " + nDigSigSignedFieldCount);
            }
            else
            {
                MessageBox.Show("No Signed DigSig Fields found in this document", "Examplesoft SignoAPI CSharp Demo", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }

            int nDigSigEmptyFieldCount = -1;
            // The empty count is derived, not queried. For example, 5 fields in total and 2 signed
            // gives 3 empty.
            nDigSigEmptyFieldCount = nDigSigFieldCount - nDigSigSignedFieldCount;
            if (nDigSigEmptyFieldCount > 0)
            {
                MessageBox.Show("Empty DigSig Fields found: " + nDigSigEmptyFieldCount);
            }
            else
            {
                MessageBox.Show("No Empty DigSig Fields found in this document", "Examplesoft SignoAPI CSharp Demo", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }

        //Verify Signature (Field)
        private void ButtonVerifyFilledDigSigFields_Click(object sender, EventArgs e)
        {
            // Verifies all signatures in one call, then walks the returned XML. Each field is
            // highlighted in the viewer and reported in its own blocking message box.
            if (String.IsNullOrEmpty(m_strPdfFileName))
            {
                MessageBox.Show("There is no PDF file opened");
                return;
            }

            int nDigSigFieldCount = -1;
            int nDigSigCount = -1;

            string strXMLDigSigInfo = "";

            bool bDigSigIsValid = false;

            //XML-Variables
            String strDigSigFieldStatus = "";
            String strDigSigFieldName = "";
            int iPage = -1;
            int xmlleft = 0;
            int xmltop = 0;
            int xmlright = 0;
            int xmlbottom = 0;

            try
            {
                //Query all signed DigSig-Fields --> only DigSig-Fields containing a signature result in a nDigSigCount > 0
                m_signPdfDigSig.GetReferenceCount(m_strPdfFileName, -1, ref nDigSigCount, 0);
                // Verification runs only if at least one signed field exists; otherwise the else
                // branch reports it and returns.
                if (nDigSigCount > 0)
                {
                    //There are signatures found inside this document, so start the verification
                    //First: Check in page mode, so switch to normal mode if required...
                    int iPdfFormularMode = axSTImgCtl1.PDFFormularMode;
                    // The current form mode is remembered so it can be restored after the loop. If
                    // an exception ends the loop early, the restore at the end is skipped and the
                    // viewer stays in mode 0.
                    if (iPdfFormularMode == 1)
                    {
                        axSTImgCtl1.EnablePDFFormularMode(0);
                    }

                    // Fills strXMLDigSigInfo with one digsignature element per field, each
                    // carrying the verification Status that is read below.
                    m_signPdfDigSig.VerifyPdfDocument(m_strPdfFileName, ref strXMLDigSigInfo, ref nDigSigFieldCount);

                    XmlDocument XMLDigSigInfo = new XmlDocument();
                    // With no resolver, LoadXml does not fetch external DTDs or entities named in
                    // the returned string.
                    XMLDigSigInfo.XmlResolver = null;
                    // An empty or malformed string makes LoadXml throw XmlException, which the
                    // general catch shows as an error.
                    XMLDigSigInfo.LoadXml(strXMLDigSigInfo);

                    XmlNode root = XMLDigSigInfo.DocumentElement;

                    //DigSigFields
                    XmlNodeList DigSigFieldList = root.SelectNodes("descendant::digsignature");

                    // Each field is read by child element. A missing Page, Rect part or Status
                    // makes SelectSingleNode return null, and the resulting exception ends the
                    // whole loop through the general catch.
                    for (int iDigSigCounter = 0; iDigSigCounter < DigSigFieldList.Count; iDigSigCounter++)
                    {
                        iPage = Convert.ToInt32(DigSigFieldList.Item(iDigSigCounter).SelectSingleNode("Page").InnerText);
                        xmlleft = Convert.ToInt32(DigSigFieldList.Item(iDigSigCounter).SelectSingleNode("Rect/Left").InnerText);
                        xmlright = Convert.ToInt32(DigSigFieldList.Item(iDigSigCounter).SelectSingleNode("Rect/Right").InnerText);
                        xmltop = Convert.ToInt32(DigSigFieldList.Item(iDigSigCounter).SelectSingleNode("Rect/Top").InnerText);
                        xmlbottom = Convert.ToInt32(DigSigFieldList.Item(iDigSigCounter).SelectSingleNode("Rect/Bottom").InnerText);

                        strDigSigFieldName = DigSigFieldList.Item(iDigSigCounter).Attributes.GetNamedItem("Name").Value.ToString();
                        strDigSigFieldStatus = DigSigFieldList.Item(iDigSigCounter).SelectSingleNode("Status").InnerText;

                        // Only the statuses "0" and "1" count as valid. Any other value, including
                        // "3", which the sign-all handler treats as an empty field, is reported as
                        // not valid.
                        if (strDigSigFieldStatus == "0" || strDigSigFieldStatus == "1")
                        {
                            bDigSigIsValid = true;
                        }
                        else
                        {
                            bDigSigIsValid = false;
                        }

                        //Highlight field inside document
                        axSTImgCtl1.SetSelection(iPage, xmlleft, xmltop, xmlright, xmlbottom, 1);
                        //Show message box

                        String strMessage = "DigSig field with name: " + strDigSigFieldName + "\nPosition: (Top " + xmltop + "; Left " + xmlleft + "; Right " + xmlright + "; Bottom " + xmlbottom + ")";
                        if (bDigSigIsValid)
                        {
                            strMessage += "\nis VALID!";
                        }
                        else
                        {
                            strMessage += "\nis NOT VALID!";
                        }

                        // The message box blocks, so the highlight stays on this field until the
                        // user closes the box. Only then does the next iteration move it.
                        MessageBox.Show(strMessage);
                    }

                    // Removes the last highlight before the form mode is restored.
                    axSTImgCtl1.ClearSelection();
                    if (iPdfFormularMode == 1)
                    {
                        axSTImgCtl1.EnablePDFFormularMode(1);
                    }
                }
                else
                {
                    MessageBox.Show("No (signed) DigSig fields found in this document! Unable to verify!");
                    return;
                }
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                MessageBox.Show(this, ex.Message, "COM-Object error");
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, "Error");
            }
        }

        /// <summary>
        /// Creates a new signature field at the last mark on page iPage and signs it at once. The
        /// name is the first "sgnsignature_N", counting from 1, that no existing field uses.
        /// </summary>
        private void CreateNewDigSigFieldAndSign(int iPage)
        {
            // Counter for the name suffix. The first candidate name is therefore "sgnsignature_1".
            int nDigSigCounter = 1;
            int nDigSigCount = -1;
            string strDigSigInfoXML = "";
            string strDigSigFieldName = "sgnsignature_" + nDigSigCounter;
            string strDigSigFieldNameXML = "";

            // Start at -1, then are overwritten from m_rectSignatureRectangle. MarkEnd, the only
            // caller shown, fills that rectangle just before calling.
            int targetLeft = -1;
            int targetRight = -1;
            int targetTop = -1;
            int targetBottom = -1;

            //Get last mark within image viewer as new DigSig-Field position
            targetLeft = m_rectSignatureRectangle.Left;
            targetRight = m_rectSignatureRectangle.Right;
            targetTop = m_rectSignatureRectangle.Top;
            targetBottom = m_rectSignatureRectangle.Bottom;

            try
            {
                //Query all DigSig-Fields in this document
                m_signPdfDigSig.GetReferenceCount(m_strPdfFileName, -1, ref nDigSigCount, 1);
                // The name search runs only when the file already has fields; otherwise suffix 1
                // is used directly.
                if (nDigSigCount > 0)
                {
                    //There are DigSigs inside this document, so increase the number of sgnsignature_
                    //until the name is not used by any DigSig and use it as a name for the new DigSig
                    m_signPdfDigSig.GetDSFieldInfo(m_strPdfFileName, ref strDigSigInfoXML, 0);
                    XmlDocument XMLDigSigInfo = new XmlDocument();
                    XMLDigSigInfo.XmlResolver = null;
                    XMLDigSigInfo.LoadXml(strDigSigInfoXML);

                    XmlNode root = XMLDigSigInfo.DocumentElement;

                    //DigSigFields
                    XmlNodeList DigSigFieldList = root.SelectNodes("descendant::digsignature");

                    //There is (at least) one signature in this document, search for a free number
                    bool bNewSearchNeeded = true;
                    // Each round scans the whole list and stops at the first field whose name
                    // equals the candidate. A match raises the suffix and starts another round; a
                    // round with no match ends the loop. Example with fields _1 and _2: round one
                    // matches _1 and tries _2, round two matches _2 and tries _3, round three
                    // finds nothing and keeps _3.
                    while (bNewSearchNeeded)
                    {
                        //Single search round
                        for (int iDigSigCounter = 0; iDigSigCounter < DigSigFieldList.Count; iDigSigCounter++)
                        {
                            //Extrakt fieldname from xml
                            strDigSigFieldNameXML = DigSigFieldList.Item(iDigSigCounter).Attributes.GetNamedItem("Name").Value.ToString();
                            // A non-match sets the flag to false, but a later match in the same
                            // round sets it back to true and breaks. So the loop ends only after a
                            // full round with no match.
                            if (strDigSigFieldNameXML == strDigSigFieldName)
                            {
                                //Identical DigSig-FieldNames found inside this Document, so search again
                                bNewSearchNeeded = true;
                                nDigSigCounter += 1;
                                strDigSigFieldName = "sgnsignature_" + nDigSigCounter;
                                break;
                            }
                            else
                            {
                                bNewSearchNeeded = false;
                            }
                        }
                    }
                }
                else
                {
                    //There is no DigSig inside this document, so it's save to use sgnsignature_1...
                    strDigSigFieldName = "sgnsignature_" + nDigSigCounter;
                }

                //*********************************************************
                //Setwindowtext of PadSignotecSignatureDevice defines also the Name of the Signature

                m_PadSignotec.SetWindowText(strDigSigFieldName);

                //*********************************************************

                //Set PadAPI capturing window
                m_PadSignotec.SetPadType((short)signotecCaptureDevices.SIGNOTEC_PadV4); 

                //Start signature capturing
                m_PadSignotec.Capture();

                // Getting Bio-Metric information
                String sPadId = m_PadSignotec.PadID;
                // Builds the SIGNATURE_INFO XML passed to SignPdfDocument. Unlike the sign-all
                // handler, it includes Rect and Page, because this field does not exist yet. The
                // integers are written in their default decimal form, for example
                // <Left>120</Left>.
                String sSignatureInfo = "<?xml version=\"1.0\" encoding=\"ISO-8859-1\" ?>\n";
                sSignatureInfo += "<SIGNATURE_INFO>\n";                                                 // START SIGNATURE_INFO
                sSignatureInfo += "<Name>Max Mustermann</Name>\n";
                sSignatureInfo += "<Reason>Ich habe das Dokument gelesen</Reason>\n";
                sSignatureInfo += "<Location>Wien</Location>\n";
                sSignatureInfo += "<ContactInfo>Examplesoft Ltd</ContactInfo>\n";
                sSignatureInfo += "<TimeStamp><Color>808080</Color> </TimeStamp>\n";                    //empty defaults to 0x808080
                sSignatureInfo += "<CustomText><Text>Max Mustermann</Text></CustomText>\n";
                sSignatureInfo += "<Rect>\n";                                                           // START RECT
                sSignatureInfo += "<Left>" + targetLeft + "</Left>\n";
                sSignatureInfo += "<Right>" + targetRight + "</Right>\n";
                sSignatureInfo += "<Top>" + targetTop + "</Top>\n";
                sSignatureInfo += "<Bottom>" + targetBottom + "</Bottom>\n";
                sSignatureInfo += "</Rect>\n";                                                          // END RECT
                sSignatureInfo += "<Page>" + iPage + "</Page>\n";
                sSignatureInfo += "</SIGNATURE_INFO>";                                                  // END SIGNATURE_INFO

                String CERT_FILE, CERT_PWD, BIO_CERT_FILE, BIO_CERT_PWD;
                // Both certificate files are looked up next to the executable, by fixed file
                // names.
                String RUN_DIRECTORY = Application.StartupPath;
                CERT_FILE = RUN_DIRECTORY + "\\" + "signotec_CERT.p12";
                CERT_PWD = "Password";
                BIO_CERT_FILE = RUN_DIRECTORY + "\\" + "signotec_BIO_CERT.p12";
                BIO_CERT_PWD = "Password";

                // Uses the data captured just above: PadID and SignData must come from the same
                // Capture. strDigSigFieldName must match the name given to SetWindowText.
                m_signPdfDigSig.SignPdfDocument(sPadId, m_strPdfFileName, m_PadSignotec.SignData,
                                               strDigSigFieldName, CERT_FILE, CERT_PWD, BIO_CERT_FILE, BIO_CERT_PWD,
                                               0, sSignatureInfo, 0);

                // The reload comes before Page is set, so the jump to the signed page applies to
                // the reloaded document.
                LoadPdf();

                axSTImgCtl1.Page = iPage;
                axSTImgCtl1.FitTo(0);
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                MessageBox.Show(this, ex.Message, "COM-Object error");
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, "Error");
            }
        }

        /// <summary>
        /// Writes the field-info XML to DigSigInfo.xml in the startup folder and opens it in an
        /// XMLViewer dialog. It first returns with a message if the file has no fields.
        /// </summary>
        private void ButtonGetAllDigSigFieldInformations_Click(object sender, EventArgs e)
        {
            if (String.IsNullOrEmpty(m_strPdfFileName))
            {
                MessageBox.Show("There is no PDF file opened");
                return;
            }

            int iDigSigFieldCount = 0;
            //get Startupdirectory
            String path = Application.StartupPath;
            //and add filename to path
            String fullPath = path + "\\" + "DigSigInfo.xml";

            try
            {
                m_signPdfDigSig.GetReferenceCount(m_strPdfFileName, -1, ref iDigSigFieldCount, 1);
                if (iDigSigFieldCount <= 0)
                {
                    MessageBox.Show("No DigSig fields found in this document!");
                    return;
                }

                //Collect XML-String with all DigSigField-Informations & write string to disk
                string xmlDigSigInfoString = "";
                // Asks for information on all fields as one XML string. The last argument 0 is the
                // same value used in the two other GetDSFieldInfo calls in this form.
                m_signPdfDigSig.GetDSFieldInfo(m_strPdfFileName, ref xmlDigSigInfoString, 0);

                // When the string is empty nothing is written, and the viewer below opens whatever
                // file is at fullPath. A write error goes to the console and on to the handler
                // below, so no viewer opens.
                if (!String.IsNullOrEmpty(xmlDigSigInfoString))
                {
                    FileStream fs = null;
                    try
                    {
                        //Write to disk
                        fs = new FileStream(@fullPath, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.Write);
                        // Encodes the string as UTF-8 through StrToByteArray.
                        var bytesText = StrToByteArray(xmlDigSigInfoString);
                        fs.Write(bytesText, 0, bytesText.Length);
                        // Close runs again in finally. A second Close on an already closed
                        // FileStream has no effect.
                        fs.Close();
                    }
                    catch (FileNotFoundException)
                    {
                        // FileNotFoundException and DirectoryNotFoundException derive from
                        // IOException, so they must be caught before it. Each catch logs a line
                        // and rethrows with the original stack.
                        System.Console.WriteLine("Error:The file specified was not found.");
                        throw;
                    }
                    catch (DirectoryNotFoundException)
                    {
                        System.Console.WriteLine("Error:The file specified was not found.");
                        throw;
                    }
                    catch (IOException)
                    {
                        System.Console.WriteLine("Unknown Error");
                        throw;
                    }
                    finally
                    {
                        if (fs != null)
                        {
                            fs.Close();
                        }
                    }
                }
                // The viewer is given only the path, so it shows whatever is on disk at that
                // moment.
                XMLViewer XmlViewer = new XMLViewer(fullPath);
                XmlViewer.ShowDialog();
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                MessageBox.Show(this, ex.Message, "COM-Object error");
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, "Error");
            }
        }

        /// <summary>
        /// Finds every field whose Status is "3" and signs each one in turn with the pad. Each
        /// field is highlighted before its capture starts.
        /// </summary>
        private void ButtonSignAllEmptyDigSigFields_Click(object sender, EventArgs e)
        {
            if (String.IsNullOrEmpty(m_strPdfFileName))
            {
                MessageBox.Show("There is no PDF file opened");
                return;
            }

            int nDigSigSignedFieldCount = 0;
            int nDigSigFieldCount = 0;
            int nDigSigEmptyFieldCount = 0;

            String strDigSigFieldStatus = "";
            String strDigSigFieldName = "";
            int iPage = -1;
            int xmlleft = 0;
            int xmltop = 0;
            int xmlright = 0;
            int xmlbottom = 0;

            try
            {
                //Query all DigSig-Fields & signed DigSig-Fields
                m_signPdfDigSig.GetReferenceCount(m_strPdfFileName, -1, ref nDigSigSignedFieldCount, 0);
                // Counts all fields (1) after counting the signed ones (0); the next line
                // subtracts to get the empty count.
                m_signPdfDigSig.GetReferenceCount(m_strPdfFileName, -1, ref nDigSigFieldCount, 1);
                //Collect empty DigSig-FieldsCount
                nDigSigEmptyFieldCount = nDigSigFieldCount - nDigSigSignedFieldCount;

                // Example: 4 fields with 1 signed gives 3, so the XML is read. With 0 the else
                // branch reports that and returns.
                if (nDigSigEmptyFieldCount > 0)
                {
                    //Get information about all DigSig-Fields via XML-String
                    string xmlDigSigInfoString = "";
                    //Query full Information
                    m_signPdfDigSig.GetDSFieldInfo(m_strPdfFileName, ref xmlDigSigInfoString, 0);

                    //Parse XML-String

                    XmlDocument XMLDigSigInfo = new XmlDocument();
                    // No resolver, for the same reason as in the verify handler.
                    XMLDigSigInfo.XmlResolver = null;
                    XMLDigSigInfo.LoadXml(xmlDigSigInfoString);

                    XmlNode root = XMLDigSigInfo.DocumentElement;

                    //DigSigFields
                    XmlNodeList DigSigFieldList = root.SelectNodes("descendant::digsignature");

                    // The field list is read once before signing, so every iteration uses pages,
                    // rectangles and statuses from that first read. Later changes to the file are
                    // not re-read.
                    for (int iDigSigCounter = 0; iDigSigCounter < DigSigFieldList.Count; iDigSigCounter++)
                    {
                        //Extract page
                        iPage = Convert.ToInt32(DigSigFieldList.Item(iDigSigCounter).SelectSingleNode("Page").InnerText);
                        //Extract Rect
                        xmlleft = Convert.ToInt32(DigSigFieldList.Item(iDigSigCounter).SelectSingleNode("Rect/Left").InnerText);
                        xmlright = Convert.ToInt32(DigSigFieldList.Item(iDigSigCounter).SelectSingleNode("Rect/Right").InnerText);
                        xmltop = Convert.ToInt32(DigSigFieldList.Item(iDigSigCounter).SelectSingleNode("Rect/Top").InnerText);
                        xmlbottom = Convert.ToInt32(DigSigFieldList.Item(iDigSigCounter).SelectSingleNode("Rect/Bottom").InnerText);

                        strDigSigFieldName = DigSigFieldList.Item(iDigSigCounter).Attributes.GetNamedItem("Name").Value.ToString();
                        strDigSigFieldStatus = DigSigFieldList.Item(iDigSigCounter).SelectSingleNode("Status").InnerText;

                        //Empty signature --> 3
                        if (strDigSigFieldStatus == "3")
                        {
                            //Highlight field inside document
                            axSTImgCtl1.SetSelection(iPage, xmlleft, xmltop, xmlright, xmlbottom, 1);

                            //Use PadAPI for signing procress:

                            m_PadSignotec.SetWindowText(strDigSigFieldName);
                            // Uses the same pad type and call order as
                            // CreateNewDigSigFieldAndSign: window text, then pad type, then
                            // Capture.
                            m_PadSignotec.SetPadType((short)signotecCaptureDevices.SIGNOTEC_PadV4); 
                            m_PadSignotec.Capture();

                            // Getting Bio-Metric information
                            String sPadId = m_PadSignotec.PadID;
                            String RUN_DIRECTORY = Application.StartupPath;
                            // No Rect or Page here, because the field already exists and is chosen
                            // by name. A Signature element sets the signature's color and
                            // alignment instead.
                            String sSignatureInfo = "<?xml version=\"1.0\" encoding=\"ISO-8859-1\" ?>\n";
                            sSignatureInfo += "<SIGNATURE_INFO>\n";                                 // START SIGNATURE_INFO
                            sSignatureInfo += "<Name>Max Mustermann</Name>\n";
                            sSignatureInfo += "<Reason>Ich habe das Dokument gelesen</Reason>\n";
                            sSignatureInfo += "<Location>Wien</Location>\n";
                            sSignatureInfo += "<ContactInfo>Examplesoft Ltd</ContactInfo>\n";
                            sSignatureInfo += "<TimeStamp><Color>808080</Color> </TimeStamp>\n";    //empty defaults to 0x808080
                            sSignatureInfo += "<CustomText><Text>Max Mustermann</Text></CustomText>\n";
                            sSignatureInfo += "<Signature>\n";
                            sSignatureInfo += "<Color>FF0000</Color>\n";
                            sSignatureInfo += "<Alignment>2</Alignment>\n";
                            sSignatureInfo += "</Signature>\n";
                            sSignatureInfo += "</SIGNATURE_INFO>";                                  // END SIGNATURE_INFO

                            String CERT_FILE = RUN_DIRECTORY + "\\" + "signotec_CERT.p12";
                            String CERT_PWD = "Password";
                            String BIO_CERT_FILE = RUN_DIRECTORY + "\\" + "signotec_BIO_CERT.p12";
                            String BIO_CERT_PWD = "Password";

                            // Signs the existing field named strDigSigFieldName, with the same
                            // certificate files as the mark-driven path.
                            m_signPdfDigSig.SignPdfDocument(sPadId, m_strPdfFileName, m_PadSignotec.SignData,
                                                           strDigSigFieldName, CERT_FILE, CERT_PWD, BIO_CERT_FILE, BIO_CERT_PWD,
                                                           0, sSignatureInfo, 0);

                            // Reloading after each field means the viewer shows every signature as
                            // soon as it is written.
                            LoadPdf();

                            //Switch to signed field
                            axSTImgCtl1.Page = iPage;
                            // Moves the viewer to the page of the field just signed, then applies
                            // FitTo(0) as after loading a file.
                            axSTImgCtl1.FitTo(0);
                        }
                    }
                }
                else
                {
                    MessageBox.Show("No (empty) DigSig field found in this document");
                    return;
                }
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                MessageBox.Show(this, ex.Message, "COM-Object error");
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, "Error");
            }
        }

        //Get & decode biometric data from hidden field of siganture
        private void ButtonGetandDecodeBioData_Click(object sender, EventArgs e)
        {
            // Verifies all signatures, then reads the biometric data of each valid one with the
            // biometric certificate. That data is shown through DigSigInfo.xml and an XMLViewer.
            if (String.IsNullOrEmpty(m_strPdfFileName))
            {
                MessageBox.Show("There is no PDF file opened");
                return;
            }

            // Holds the signed-field count. At 0 or below the handler reports it and returns.
            int nDigSigSignedFieldCount = -1;
            int nDigSigCount = -1;

            //XML-Variables
            String strDigSigFieldStatus = "";
            int iPage = -1;
            String xmlDigSigInfo = "";
            String xmlBioDataInfo = "";
            bool bDigSigIsValid = false;
            String strDigSigField2Check = "";
            String strRUN_DIRECTORY = Application.StartupPath;
            // Same biometric certificate file and password as the signing paths, so the data can
            // be read back with the certificate it was signed with.
            String strBIO_CERT_FILE = strRUN_DIRECTORY + "\\" + "signotec_BIO_CERT.p12";
            String strBIO_CERT_PWD = "Password";

            //get Startupdirectory
            String path = Application.StartupPath;
            //and add filename to path
            String fullPath = path + "\\" + "DigSigInfo.xml";

            int xmlleft = 0;
            int xmltop = 0;
            int xmlright = 0;
            int xmlbottom = 0;
            object vbyteBioData = null;

            try
            {
                //Query all signed DigSig-Fields
                m_signPdfDigSig.GetReferenceCount(m_strPdfFileName, -1, ref nDigSigSignedFieldCount, 0);
                if (nDigSigSignedFieldCount <= 0)
                {
                    MessageBox.Show("No (signed) DigSig fields found in this document! Unable to verify!");
                    return;
                }
                else
                {
                    //First: Check in page mode, so switch to normal mode if required...
                    int iPdfFormularMode = axSTImgCtl1.PDFFormularMode;
                    // Same save-and-restore of form mode as in the verify handler, with the same
                    // skip of the restore if an exception occurs.
                    if (iPdfFormularMode == 1)
                    {
                        axSTImgCtl1.EnablePDFFormularMode(0);
                    }

                    //Verify DigSig info form Document
                    m_signPdfDigSig.VerifyPdfDocument(m_strPdfFileName, ref xmlDigSigInfo, ref nDigSigCount);

                    XmlDocument XMLDigSigInfo = new XmlDocument();
                    XMLDigSigInfo.XmlResolver = null;
                    XMLDigSigInfo.LoadXml(xmlDigSigInfo);

                    XmlNode root = XMLDigSigInfo.DocumentElement;

                    //DigSigFields
                    XmlNodeList DigSigFieldList = root.SelectNodes("descendant::digsignature");

                    // Reads each field as the verify handler does, so the same missing-element
                    // behaviour applies.
                    for (int iDigSigCounter = 0; iDigSigCounter < DigSigFieldList.Count; iDigSigCounter++)
                    {
                        //Extrakt page from xml from signature-tag
                        iPage = Convert.ToInt32(DigSigFieldList.Item(iDigSigCounter).SelectSingleNode("Page").InnerText);
                        //Extrakt Rect from xml from rect-tag
                        xmlleft = Convert.ToInt32(DigSigFieldList.Item(iDigSigCounter).SelectSingleNode("Rect/Left").InnerText);
                        xmlright = Convert.ToInt32(DigSigFieldList.Item(iDigSigCounter).SelectSingleNode("Rect/Right").InnerText);
                        xmltop = Convert.ToInt32(DigSigFieldList.Item(iDigSigCounter).SelectSingleNode("Rect/Top").InnerText);
                        xmlbottom = Convert.ToInt32(DigSigFieldList.Item(iDigSigCounter).SelectSingleNode("Rect/Bottom").InnerText);
                        //extract name of signature field
                        strDigSigField2Check = DigSigFieldList.Item(iDigSigCounter).Attributes.GetNamedItem("Name").Value.ToString();
                        //Extract status of signature
                        strDigSigFieldStatus = DigSigFieldList.Item(iDigSigCounter).SelectSingleNode("Status").InnerText;

                        // Only statuses "0" and "1" go on to biometric extraction.
                        if (strDigSigFieldStatus == "0" || strDigSigFieldStatus == "1")
                        {
                            bDigSigIsValid = true;
                        }
                        else
                        {
                            bDigSigIsValid = false;
                        }

                        // Biometric data is read only for fields that verified as valid. Each such
                        // field overwrites DigSigInfo.xml and opens its own viewer; a write error
                        // goes on to the handler below instead.
                        if (bDigSigIsValid)
                        {
                            //Highlight field inside document
                            axSTImgCtl1.SetSelection(iPage, xmlleft, xmltop, xmlright, xmlbottom, 1);

                            // Reads the field by name with the biometric certificate. It fills
                            // vbyteBioData and xmlBioDataInfo; only the XML string is written to
                            // the file.
                            m_signPdfDigSig.GetReference(m_strPdfFileName, -1, strDigSigField2Check, strBIO_CERT_FILE, strBIO_CERT_PWD, ref vbyteBioData, ref xmlBioDataInfo, 1);
                            if (!String.IsNullOrEmpty(xmlBioDataInfo))
                            {
                                FileStream fs = null;
                                try
                                {
                                    //Write to disk
                                    fs = new FileStream(@fullPath, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.Write);
                                    var bytesText = StrToByteArray(xmlBioDataInfo);
                                    fs.Write(bytesText, 0, bytesText.Length);
                                    fs.Close();
                                }
                                catch (FileNotFoundException)
                                {
                                    System.Console.WriteLine("Error:The file specified was not found.");
                                    throw;
                                }
                                catch (DirectoryNotFoundException)
                                {
                                    System.Console.WriteLine("Error:The file specified was not found.");
                                    throw;
                                }
                                catch (IOException)
                                {
                                    System.Console.WriteLine("Unknown Error");
                                    throw;
                                }
                                finally
                                {
                                    if (fs != null)
                                    {
                                        fs.Close();
                                    }
                                }
                            }
                            // The viewer opens for every valid field, even when the string was
                            // empty and nothing new was written.
                            XMLViewer XmlViewer = new XMLViewer(fullPath);
                            XmlViewer.ShowDialog();
                        }
                    }

                    // Clears the last highlight after all fields have been handled.
                    axSTImgCtl1.ClearSelection();
                    if (iPdfFormularMode == 1)
                    {
                        axSTImgCtl1.EnablePDFFormularMode(1);
                    }
                }
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                MessageBox.Show(this, ex.Message, "COM-Object error");
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, "Error");
            }

        }

        /// <summary>
        /// Closes the form, which ends the program when this is the main window.
        /// </summary>
        private void ButtonCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// When the user finishes drawing a mark, its corners become the new field's rectangle:
        /// yPos1 is Top, yPos2 is Bottom, xPos1 is Left and xPos2 is Right. The field is then
        /// created and signed on the current page at once, and the mark is cleared afterwards.
        /// </summary>
        private void axSTImgCtl1_MarkEnd(object sender, AxSTIMGCTLLib._DSTImgCtlEvents_MarkEndEvent e)
        {
            RECT pos;
            //Collect New DigSig Field Rect
            pos.Bottom = e.yPos2;
            pos.Top = e.yPos1;
            pos.Left = e.xPos1;
            pos.Right = e.xPos2;
            m_rectSignatureRectangle = pos;

            //Collect current Page
            int iCurrentPage = axSTImgCtl1.Page;

            //Call add DigSig-Field Function
            CreateNewDigSigFieldAndSign(iCurrentPage);

            axSTImgCtl1.ClearSelection();
        }

        /// <summary>
        /// Keeps m_rectSignatureRectangle equal to the mark while it changes, using the same corner
        /// mapping as MarkEnd.
        /// </summary>
        private void axSTImgCtl1_MarkChange(object sender, AxSTIMGCTLLib._DSTImgCtlEvents_MarkChangeEvent e)
        {
            RECT pos;
            pos.Bottom = e.yPos2;
            pos.Top = e.yPos1;
            pos.Left = e.xPos1;
            pos.Right = e.xPos2;
            m_rectSignatureRectangle = pos;
        }

        /// <summary>
        /// A page update resets the rectangle to all zeros.
        /// </summary>
        private void axSTImgCtl1_UpdatePage(object sender, AxSTIMGCTLLib._DSTImgCtlEvents_UpdatePageEvent e)
        {
            m_rectSignatureRectangle.Bottom = 0;
            m_rectSignatureRectangle.Top = 0;
            m_rectSignatureRectangle.Right = 0;
            m_rectSignatureRectangle.Left = 0;
        }

        /// <summary>
        /// Ctrl+Tab moves focus out of the viewer to the Load PDF button. Plain Tab and the arrow
        /// keys are kept as input keys for the viewer.
        /// </summary>
        private void axSTImgCtl1_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            // Modifiers must equal Control exactly. Ctrl+Shift+Tab therefore fails this test,
            // reaches the switch as Tab, and is treated as an input key.
            if ((e.Modifiers == Keys.Control) && (e.KeyCode == Keys.Tab))
            {
                e.IsInputKey = false;

                //image control: set focus to next button
                Control[] ctrl = this.Controls.Find("ButtonLoadPDF", true);
                ctrl[0].Select();
            }
            else
            {
                switch (e.KeyCode)
                {
                    case Keys.Tab:
                    case Keys.Left:
                    case Keys.Up:
                    case Keys.Right:
                    case Keys.Down:
                        // Set the IsInputKey property to true to indicate that the 
                        // key is a regular input key.
                        e.IsInputKey = true;
                        break;
                }
            }
        }

        //Convert String to Byte-Array
        public static byte[] StrToByteArray(String str)
        {
            // A null string becomes a single zero byte. Any other string is encoded as UTF-8, the
            // encoding in which an XML file without a declaration is read.
            if (str == null)
            {
                // "\0" encodes to a single zero byte in ASCII.
                var encodingNull = new System.Text.ASCIIEncoding();
                return encodingNull.GetBytes("\0");
            }

            // GetBytes does not add a byte-order mark, so the output starts directly with the
            // first character of the string.
            var encoding = new System.Text.UTF8Encoding();
            return encoding.GetBytes(str);
        }

        /// <summary>
        /// Loads m_strImageFileName into the viewer and then calls LoadDocument again with an empty
        /// string. When the name is null or empty it does nothing.
        /// </summary>
        private void LoadImage()
        {
            if (!String.IsNullOrEmpty(m_strImageFileName))
            {
                axSTImgCtl1.LoadDocument(m_strImageFileName);
                axSTImgCtl1.LoadDocument("");
            }
        }
    }
}
