// Stand-in for the PDF signing library (SIGNPDF3Lib), a small working replacement on
// iTextSharp.LGPLv2.Core and BouncyCastle: it lists, counts, verifies and signs the signature
// fields of a PDF and stores the pad's biometric data, encrypted for a bio certificate, with each
// signature. No licence key is valid for it, so every document call is refused.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.Linq;
using iTextSharp.text.pdf;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Pkcs;
using X509Certificate = Org.BouncyCastle.X509.X509Certificate;

namespace SIGNPDF3Lib
{
    public interface SignDigSigPDF
    {
        void SetLicenseKey(string strLicenseKey);
        void GetReferenceCount(string strPdfFile, int nPage, ref int nCount, int nFlag);
        void GetReferenceCountMemory(object pdfData, int nPage, ref int nCount, int nFlag);
        void GetDSFieldInfo(string strPdfFile, ref string strXml, int nFlag);
        void GetDSFieldInfoMemory(object pdfData, ref string strXml, int nFlag);
        void VerifyPdfDocument(string strPdfFile, ref string strXml, ref int nCount);
        void VerifyPdfDocumentMemory(object pdfData, ref string strXml, ref int nCount);
        void SignPdfDocument(string strPadId, string strPdfFile, object signData, string strFieldName,
                             string strCertFile, string strCertPassword, string strBioCertFile, string strBioCertPassword,
                             short nFlag, string strSignatureInfo, short nOptions);
        void SignPdfDocumentMemory(string strPadId, ref object pdfData, object signData, string strFieldName,
                                   object certData, string strCertPassword, object bioCertData, string strBioCertPassword,
                                   string strSignatureInfo, object padData, int nOptions, ref int nErrorCode);
        void GetReference(string strPdfFile, int nPage, string strFieldName, string strBioCertFile, string strBioCertPassword,
                          ref object rawData, ref string strText, int nType);
        void GetReferenceMemory(object pdfData, int nPage, string strFieldName, object bioCertData, string strBioCertPassword,
                                ref object rawData, ref string strText, int nType);
    }

    public class SignDigSigPDFClass : SignDigSigPDF
    {
        // Status of a field in the field XML.
        private const int STATUS_VALID = 0;
        private const int STATUS_VALID_EXTENDED = 1;
        private const int STATUS_INVALID = 2;
        private const int STATUS_EMPTY = 3;
        // GetReference's type that decodes the biometric data into XML.
        private const int INFOTYPE_BIOXML = 1;

        private static readonly PdfName BIO_DATA = new PdfName("BioData");
        private static readonly PdfName PAD_ID = new PdfName("PadID");

        private bool m_bLicensed = false;

        /// <summary>No key can be made for this stand-in, so every key is refused.</summary>
        public void SetLicenseKey(string strLicenseKey)
        {
            throw new COMException("The licence key is not valid");
        }

        /// <summary>Puts this object into its licensed state; visible to the tests alone.</summary>
        internal void SetLicensedForTests()
        {
            m_bLicensed = true;
        }

        #region Field information

        public void GetReferenceCount(string strPdfFile, int nPage, ref int nCount, int nFlag)
        {
            GetReferenceCountMemory(ReadFile(strPdfFile), nPage, ref nCount, nFlag);
        }

        /// <summary>Page -1 counts every page; flag 1 counts every signature field, flag 0 the signed ones.</summary>
        public void GetReferenceCountMemory(object pdfData, int nPage, ref int nCount, int nFlag)
        {
            nCount = Run(() => ReadFields(pdfData, nFlag == 0).Count(field => nPage == -1 || field.Page == nPage));
        }

        public void GetDSFieldInfo(string strPdfFile, ref string strXml, int nFlag)
        {
            GetDSFieldInfoMemory(ReadFile(strPdfFile), ref strXml, nFlag);
        }

        public void GetDSFieldInfoMemory(object pdfData, ref string strXml, int nFlag)
        {
            strXml = Run(() => ToXml(ReadFields(pdfData, false)));
        }

        public void VerifyPdfDocument(string strPdfFile, ref string strXml, ref int nCount)
        {
            VerifyPdfDocumentMemory(ReadFile(strPdfFile), ref strXml, ref nCount);
        }

        public void VerifyPdfDocumentMemory(object pdfData, ref string strXml, ref int nCount)
        {
            List<FieldInfo> aFields = Run(() => ReadFields(pdfData, true));
            strXml = ToXml(aFields);
            nCount = aFields.Count;
        }

        private class FieldInfo
        {
            public string Name;
            public int Page;
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
            public int Status;
        }

        /// <summary>The signed fields in the order of their revisions, then, unless signed only, the empty ones.</summary>
        private List<FieldInfo> ReadFields(object pdfData, bool bSignedOnly)
        {
            PdfReader reader = OpenDocument(pdfData);
            AcroFields fields = reader.AcroFields;
            List<FieldInfo> aFields = new List<FieldInfo>();
            foreach (string strName in fields.GetSignatureNames())
            {
                aFields.Add(ReadField(reader, strName, GetStatus(fields, strName)));
            }
            if (!bSignedOnly)
            {
                foreach (string strName in fields.GetBlankSignatureNames())
                {
                    aFields.Add(ReadField(reader, strName, STATUS_EMPTY));
                }
            }
            reader.Close();
            return aFields;
        }

        /// <summary>The field's first widget, in page points from the page's top-left corner.</summary>
        private static FieldInfo ReadField(PdfReader reader, string strName, int nStatus)
        {
            float[] aPosition = reader.AcroFields.GetFieldPositions(strName);
            int nPage = (int)aPosition[0];
            iTextSharp.text.Rectangle box = reader.GetPageSize(nPage);
            FieldInfo field = new FieldInfo();
            field.Name = strName;
            field.Page = nPage;
            field.Left = (int)Math.Round(aPosition[1] - box.Left);
            field.Bottom = (int)Math.Round(box.Top - aPosition[2]);
            field.Right = (int)Math.Round(aPosition[3] - box.Left);
            field.Top = (int)Math.Round(box.Top - aPosition[4]);
            field.Status = nStatus;
            return field;
        }

        private static int GetStatus(AcroFields fields, string strName)
        {
            try
            {
                if (!fields.VerifySignature(strName).Verify())
                {
                    return STATUS_INVALID;
                }
            }
            catch (Exception)
            {
                return STATUS_INVALID;
            }
            return fields.SignatureCoversWholeDocument(strName) ? STATUS_VALID : STATUS_VALID_EXTENDED;
        }

        private static string ToXml(List<FieldInfo> aFields)
        {
            XElement root = new XElement("DIGSIG_INFO",
                aFields.Select(field => new XElement("digsignature",
                    new XAttribute("Name", field.Name),
                    new XElement("Page", field.Page),
                    new XElement("Rect",
                        new XElement("Left", field.Left),
                        new XElement("Top", field.Top),
                        new XElement("Right", field.Right),
                        new XElement("Bottom", field.Bottom)),
                    new XElement("Status", field.Status))));
            return root.ToString();
        }

        #endregion

        #region Signing

        public void SignPdfDocument(string strPadId, string strPdfFile, object signData, string strFieldName,
                                    string strCertFile, string strCertPassword, string strBioCertFile, string strBioCertPassword,
                                    short nFlag, string strSignatureInfo, short nOptions)
        {
            byte[] abSigned = Sign(strPadId, ReadFile(strPdfFile), signData, strFieldName, ReadFile(strCertFile), strCertPassword,
                                   ReadFile(strBioCertFile), strBioCertPassword, strSignatureInfo, null);
            Run(() => { File.WriteAllBytes(strPdfFile, abSigned); return 0; });
        }

        public void SignPdfDocumentMemory(string strPadId, ref object pdfData, object signData, string strFieldName,
                                          object certData, string strCertPassword, object bioCertData, string strBioCertPassword,
                                          string strSignatureInfo, object padData, int nOptions, ref int nErrorCode)
        {
            pdfData = Sign(strPadId, pdfData, signData, strFieldName, certData, strCertPassword, bioCertData, strBioCertPassword,
                           strSignatureInfo, (byte[])padData);
            nErrorCode = 0;
        }

        /// <summary>
        /// Signs the empty field of that name, or a new field at SIGNATURE_INFO's Rect and Page, in
        /// an incremental revision, and returns the signed document.
        /// </summary>
        private byte[] Sign(string strPadId, object pdfData, object signData, string strFieldName,
                            object certData, string strCertPassword, object bioCertData, string strBioCertPassword,
                            string strSignatureInfo, byte[] abImage)
        {
            return Run(() =>
            {
                AsymmetricKeyParameter key;
                X509Certificate[] aChain;
                LoadCertificate(certData, strCertPassword, out key, out aChain);
                AsymmetricKeyParameter bioKey;
                X509Certificate[] aBioChain;
                LoadCertificate(bioCertData, strBioCertPassword, out bioKey, out aBioChain);
                XmlDocument info = new XmlDocument();
                info.XmlResolver = null;
                info.LoadXml(strSignatureInfo);
                XmlElement root = info.DocumentElement;

                CmsEnvelopedDataGenerator generator = new CmsEnvelopedDataGenerator();
                generator.AddKeyTransRecipient(aBioChain[0]);
                byte[] abBioData = generator.Generate(new CmsProcessableByteArray((byte[])signData), CmsEnvelopedGenerator.Aes256Cbc).GetEncoded();

                PdfReader reader = OpenDocument(pdfData);
                using (MemoryStream output = new MemoryStream())
                {
                    PdfStamper stamper = PdfStamper.CreateSignature(reader, output, '\0', null, true);
                    PdfSignatureAppearance appearance = stamper.SignatureAppearance;
                    appearance.SetCrypto(key, aChain, null, PdfSignatureAppearance.WincerSigned);
                    appearance.Reason = GetText(root, "Reason");
                    appearance.Location = GetText(root, "Location");
                    appearance.Contact = GetText(root, "ContactInfo");
                    if (reader.AcroFields.GetBlankSignatureNames().Contains(strFieldName))
                    {
                        appearance.SetVisibleSignature(strFieldName);
                    }
                    else if (reader.AcroFields.GetFieldItem(strFieldName) != null)
                    {
                        throw new COMException("The field " + strFieldName + " is not an empty signature field");
                    }
                    else if (root["Rect"] != null && root["Page"] != null)
                    {
                        int nPage = Int32.Parse(GetText(root, "Page"));
                        if (nPage < 1 || nPage > reader.NumberOfPages)
                        {
                            throw new COMException("The document has no page " + nPage);
                        }
                        iTextSharp.text.Rectangle box = reader.GetPageSize(nPage);
                        int nLeft = Int32.Parse(GetText(root, "Rect/Left"));
                        int nTop = Int32.Parse(GetText(root, "Rect/Top"));
                        int nRight = Int32.Parse(GetText(root, "Rect/Right"));
                        int nBottom = Int32.Parse(GetText(root, "Rect/Bottom"));
                        appearance.SetVisibleSignature(new iTextSharp.text.Rectangle(box.Left + nLeft, box.Top - nBottom, box.Left + nRight, box.Top - nTop), nPage, strFieldName);
                    }
                    else
                    {
                        throw new COMException("The document has no signature field " + strFieldName);
                    }
                    if (abImage != null)
                    {
                        appearance.Image = iTextSharp.text.Image.GetInstance(abImage);
                        appearance.Layer2Text = "";
                    }
                    appearance.SignatureEvent = new SignatureDictionaryEvent(GetText(root, "Name"), strPadId, abBioData);
                    stamper.Close();
                    return output.ToArray();
                }
            });
        }

        /// <summary>Puts the signer's name, the pad and the encrypted biometric data into the signed dictionary.</summary>
        private sealed class SignatureDictionaryEvent : PdfSignatureAppearance.ISignatureEvent
        {
            private readonly string m_strName;
            private readonly string m_strPadId;
            private readonly byte[] m_abBioData;

            public SignatureDictionaryEvent(string strName, string strPadId, byte[] abBioData)
            {
                m_strName = strName;
                m_strPadId = strPadId;
                m_abBioData = abBioData;
            }

            public void GetSignatureDictionary(PdfDictionary sig)
            {
                if (m_strName != null)
                {
                    sig.Put(PdfName.Name, new PdfString(m_strName, PdfObject.TEXT_UNICODE));
                }
                sig.Put(PAD_ID, new PdfString(m_strPadId));
                sig.Put(BIO_DATA, new PdfString(m_abBioData).SetHexWriting(true));
            }
        }

        private static string GetText(XmlElement root, string strPath)
        {
            XmlNode node = root.SelectSingleNode(strPath);
            return node == null ? null : node.InnerText;
        }

        #endregion

        #region Biometric data

        public void GetReference(string strPdfFile, int nPage, string strFieldName, string strBioCertFile, string strBioCertPassword,
                                 ref object rawData, ref string strText, int nType)
        {
            GetReferenceMemory(ReadFile(strPdfFile), nPage, strFieldName, ReadFile(strBioCertFile), strBioCertPassword, ref rawData, ref strText, nType);
        }

        /// <summary>
        /// Decrypts the biometric data stored with the field's signature: rawData gets the pad's
        /// points, and type 1 also lists them as XML in strText.
        /// </summary>
        public void GetReferenceMemory(object pdfData, int nPage, string strFieldName, object bioCertData, string strBioCertPassword,
                                       ref object rawData, ref string strText, int nType)
        {
            byte[] abSignData = Run(() =>
            {
                PdfReader reader = OpenDocument(pdfData);
                AcroFields fields = reader.AcroFields;
                PdfDictionary sig = fields.GetSignatureNames().Contains(strFieldName) ? fields.GetSignatureDictionary(strFieldName) : null;
                if (sig == null || (nPage != -1 && ReadField(reader, strFieldName, 0).Page != nPage))
                {
                    throw new COMException("The document has no signed field " + strFieldName + (nPage == -1 ? "" : " on page " + nPage));
                }
                PdfString bioData = sig.GetAsString(BIO_DATA);
                if (bioData == null)
                {
                    throw new COMException("The signature of " + strFieldName + " holds no biometric data");
                }
                AsymmetricKeyParameter key;
                X509Certificate[] aChain;
                LoadCertificate(bioCertData, strBioCertPassword, out key, out aChain);
                RecipientID recipientId = new RecipientID();
                recipientId.Issuer = aChain[0].IssuerDN;
                recipientId.SerialNumber = aChain[0].SerialNumber;
                RecipientInformation recipient = new CmsEnvelopedData(bioData.GetOriginalBytes()).GetRecipientInfos().GetFirstRecipient(recipientId);
                if (recipient == null)
                {
                    throw new COMException("The biometric data of " + strFieldName + " is not encrypted for this certificate");
                }
                return recipient.GetContent(key);
            });
            rawData = abSignData;
            if (nType == INFOTYPE_BIOXML)
            {
                XElement root = new XElement("BIODATA");
                for (int i = 0; i + 12 <= abSignData.Length; i += 12)
                {
                    root.Add(new XElement("Point",
                        new XAttribute("x", BitConverter.ToInt32(abSignData, i)),
                        new XAttribute("y", BitConverter.ToInt32(abSignData, i + 4)),
                        new XAttribute("time", BitConverter.ToInt32(abSignData, i + 8))));
                }
                strText = root.ToString();
            }
        }

        #endregion

        #region Helpers

        /// <summary>Runs a document call: refused while unlicensed, and every error thrown as a COMException.</summary>
        private T Run<T>(Func<T> call)
        {
            if (!m_bLicensed)
            {
                throw new COMException("No valid licence key is set");
            }
            try
            {
                return call();
            }
            catch (COMException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message, ex);
            }
        }

        private byte[] ReadFile(string strFile)
        {
            return Run(() => File.ReadAllBytes(strFile));
        }

        private static PdfReader OpenDocument(object pdfData)
        {
            try
            {
                return new PdfReader((byte[])pdfData);
            }
            catch (Exception ex)
            {
                throw new COMException("The document can't be read: " + ex.Message, ex);
            }
        }

        private static void LoadCertificate(object certData, string strPassword, out AsymmetricKeyParameter key, out X509Certificate[] aChain)
        {
            Pkcs12Store store = new Pkcs12StoreBuilder().Build();
            try
            {
                store.Load(new MemoryStream((byte[])certData), strPassword.ToCharArray());
            }
            catch (Exception ex)
            {
                throw new COMException("The certificate can't be opened: " + ex.Message, ex);
            }
            string strAlias = store.Aliases.FirstOrDefault(alias => store.IsKeyEntry(alias));
            if (strAlias == null)
            {
                throw new COMException("The certificate holds no private key");
            }
            key = store.GetKey(strAlias).Key;
            aChain = store.GetCertificateChain(strAlias).Select(entry => entry.Certificate).ToArray();
        }

        #endregion
    }
}
