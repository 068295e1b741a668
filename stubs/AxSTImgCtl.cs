// Stand-in for the viewer ActiveX control (STIMGCTLLib) and its Windows Forms wrapper
// (AxSTIMGCTLLib). It does not render the document: it shows the current page as a blank page of
// that page's size, with the document's name, the page number and the selection. It is the event
// source of the STIMGCTLLib interop library: its events reach the form through the event provider
// there.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Windows.Forms;
using iTextSharp.text.pdf;
using STIMGCTLLib;

namespace AxSTIMGCTLLib
{
    public delegate void _DSTImgCtlEvents_MarkEndEventHandler(object sender, _DSTImgCtlEvents_MarkEndEvent e);
    public delegate void _DSTImgCtlEvents_MarkChangeEventHandler(object sender, _DSTImgCtlEvents_MarkChangeEvent e);
    public delegate void _DSTImgCtlEvents_UpdatePageEventHandler(object sender, _DSTImgCtlEvents_UpdatePageEvent e);

    public class _DSTImgCtlEvents_MarkEndEvent
    {
        public int xPos1;
        public int yPos1;
        public int xPos2;
        public int yPos2;

        public _DSTImgCtlEvents_MarkEndEvent(int xPos1, int yPos1, int xPos2, int yPos2)
        {
            this.xPos1 = xPos1;
            this.yPos1 = yPos1;
            this.xPos2 = xPos2;
            this.yPos2 = yPos2;
        }
    }

    public class _DSTImgCtlEvents_MarkChangeEvent
    {
        public int xPos1;
        public int yPos1;
        public int xPos2;
        public int yPos2;

        public _DSTImgCtlEvents_MarkChangeEvent(int xPos1, int yPos1, int xPos2, int yPos2)
        {
            this.xPos1 = xPos1;
            this.yPos1 = yPos1;
            this.xPos2 = xPos2;
            this.yPos2 = yPos2;
        }
    }

    public class _DSTImgCtlEvents_UpdatePageEvent
    {
    }

    /// <summary>
    /// The viewer. Its own MarkChange, MarkEnd and UpdatePage events are raised from the handlers
    /// that it adds to the STIMGCTLLib event provider, which reach it through its connection point.
    /// </summary>
    public class AxSTImgCtl : Control, ISupportInitialize, IConnectionPointContainer, IConnectionPoint
    {
        // CONNECT_E_NOCONNECTION
        private const int E_NOCONNECTION = unchecked((int)0x80040200);

        private readonly Dictionary<int, _DSTImgCtlEvents> m_Sinks = new Dictionary<int, _DSTImgCtlEvents>();
        private int m_nLastCookie = 0;
        private readonly _DSTImgCtlEvents_Event m_EventProvider;

        private string m_strDocumentName = null;
        private SizeF[] m_aPageSizes = new SizeF[0];
        private int m_nPage = 0;
        private int m_nPdfFormularMode = 0;
        // Selection in page points, top-left origin; empty when nothing is selected.
        private RectangleF m_rectSelection = RectangleF.Empty;
        private PointF m_ptMarkStart;
        private bool m_bMarking = false;

        public AxSTImgCtl()
        {
            SetStyle(ControlStyles.Selectable | ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint, true);
            BackColor = Color.Gray;
            // The provider is made as the runtime makes it for a COM event source.
            ComEventInterfaceAttribute attr = (ComEventInterfaceAttribute)Attribute.GetCustomAttribute(typeof(_DSTImgCtlEvents_Event), typeof(ComEventInterfaceAttribute));
            m_EventProvider = (_DSTImgCtlEvents_Event)Activator.CreateInstance(attr.EventProvider, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { this }, null);
            // Connected once, as a Forms wrapper connects its event sink when it is created; the
            // form's handlers are added to and removed from this control's own events alone.
            m_EventProvider.MarkEnd += OnProviderMarkEnd;
            m_EventProvider.MarkChange += OnProviderMarkChange;
            m_EventProvider.UpdatePage += OnProviderUpdatePage;
        }

        /// <summary>
        /// The state is only stored here and nothing reads it back. AxHost applies the state it is
        /// given to the ActiveX control's properties when that control is created.
        /// </summary>
        public AxHost.State OcxState { get; set; }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        #region Events

        public event _DSTImgCtlEvents_MarkEndEventHandler MarkEnd;

        public event _DSTImgCtlEvents_MarkChangeEventHandler MarkChange;

        public event _DSTImgCtlEvents_UpdatePageEventHandler UpdatePage;

        private void OnProviderMarkEnd(int xPos1, int yPos1, int xPos2, int yPos2)
        {
            MarkEnd?.Invoke(this, new _DSTImgCtlEvents_MarkEndEvent(xPos1, yPos1, xPos2, yPos2));
        }

        private void OnProviderMarkChange(int xPos1, int yPos1, int xPos2, int yPos2)
        {
            MarkChange?.Invoke(this, new _DSTImgCtlEvents_MarkChangeEvent(xPos1, yPos1, xPos2, yPos2));
        }

        private void OnProviderUpdatePage()
        {
            UpdatePage?.Invoke(this, new _DSTImgCtlEvents_UpdatePageEvent());
        }

        private void FireEvent(Action<_DSTImgCtlEvents> call)
        {
            foreach (_DSTImgCtlEvents sink in new List<_DSTImgCtlEvents>(m_Sinks.Values))
            {
                call(sink);
            }
        }

        #endregion

        #region Connection point

        public void FindConnectionPoint(ref Guid riid, out IConnectionPoint ppCP)
        {
            if (riid != typeof(_DSTImgCtlEvents).GUID)
            {
                throw new COMException("No connection point for this interface", E_NOCONNECTION);
            }
            ppCP = this;
        }

        public void EnumConnectionPoints(out IEnumConnectionPoints ppEnum)
        {
            throw new NotImplementedException();
        }

        public void GetConnectionInterface(out Guid pIID)
        {
            pIID = typeof(_DSTImgCtlEvents).GUID;
        }

        public void GetConnectionPointContainer(out IConnectionPointContainer ppCPC)
        {
            ppCPC = this;
        }

        /// <summary>
        /// A sink that does not implement _DSTImgCtlEvents fails the cast here with an
        /// InvalidCastException. A COM connection point refuses such a sink with
        /// CONNECT_E_CANNOTCONNECT.
        /// </summary>
        public void Advise(object pUnkSink, out int pdwCookie)
        {
            m_nLastCookie++;
            m_Sinks.Add(m_nLastCookie, (_DSTImgCtlEvents)pUnkSink);
            pdwCookie = m_nLastCookie;
        }

        public void Unadvise(int dwCookie)
        {
            if (!m_Sinks.Remove(dwCookie))
            {
                throw new COMException("Unknown cookie", E_NOCONNECTION);
            }
        }

        public void EnumConnections(out IEnumConnections ppEnum)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region Document

        /// <summary>
        /// This method, like every other member of this stub, works as soon as the object is
        /// constructed. A wrapper generated by aximp throws AxHost.InvalidActiveXStateException
        /// from its methods while its ActiveX control is not yet created.
        /// </summary>
        public void LoadDocument(string strFileName)
        {
            if (String.IsNullOrEmpty(strFileName))
            {
                ShowDocument(null, null);
                return;
            }
            using (PdfReader reader = new PdfReader(strFileName))
            {
                ShowDocument(Path.GetFileName(strFileName), reader);
            }
        }

        public void LoadDocument2(object pdfData)
        {
            using (PdfReader reader = new PdfReader((byte[])pdfData))
            {
                ShowDocument("(document in memory)", reader);
            }
        }

        private void ShowDocument(string strName, PdfReader reader)
        {
            m_strDocumentName = strName;
            m_aPageSizes = new SizeF[reader == null ? 0 : reader.NumberOfPages];
            for (int i = 0; i < m_aPageSizes.Length; i++)
            {
                iTextSharp.text.Rectangle box = reader.GetPageSize(i + 1);
                m_aPageSizes[i] = new SizeF(box.Width, box.Height);
            }
            m_rectSelection = RectangleF.Empty;
            m_nPage = 0;
            Page = m_aPageSizes.Length > 0 ? 1 : 0;
            Invalidate();
        }

        /// <summary>
        /// The current page, counted from 1; 0 while no document is loaded. Setting a page outside
        /// the document is ignored; every change raises UpdatePage.
        /// </summary>
        public int Page
        {
            get { return m_nPage; }
            set
            {
                if (value < 1 || value > m_aPageSizes.Length || value == m_nPage)
                {
                    return;
                }
                m_nPage = value;
                Invalidate();
                FireEvent(sink => sink.UpdatePage());
            }
        }

        /// <summary>The page is always shown whole, so every fit type shows it the same way.</summary>
        public void FitTo(int nFitType)
        {
            Invalidate();
        }

        public int PDFFormularMode
        {
            get { return m_nPdfFormularMode; }
        }

        public void EnablePDFFormularMode(int nMode)
        {
            m_nPdfFormularMode = nMode;
        }

        /// <summary>Nothing is rendered, so the render mode has no effect.</summary>
        public void SetRenderInternal(int nRenderMode)
        {
        }

        /// <summary>Form fields are not drawn, so there is nothing to highlight.</summary>
        public void SetHighlightFields(int nHighlight)
        {
        }

        public void SetSelection(int nPage, int nLeft, int nTop, int nRight, int nBottom, int nScroll)
        {
            if (nScroll != 0)
            {
                Page = nPage;
            }
            m_rectSelection = RectangleF.FromLTRB(Math.Min(nLeft, nRight), Math.Min(nTop, nBottom), Math.Max(nLeft, nRight), Math.Max(nTop, nBottom));
            Invalidate();
        }

        public void ClearSelection()
        {
            m_rectSelection = RectangleF.Empty;
            Invalidate();
        }

        #endregion

        #region View

        /// <summary>The page's place in the control and the pixels per point, the page fitted and centred.</summary>
        private RectangleF GetPageArea(out float fScale)
        {
            SizeF sizePage = m_aPageSizes[m_nPage - 1];
            fScale = Math.Min((ClientSize.Width - 20) / sizePage.Width, (ClientSize.Height - 20) / sizePage.Height);
            float fWidth = sizePage.Width * fScale;
            float fHeight = sizePage.Height * fScale;
            return new RectangleF((ClientSize.Width - fWidth) / 2, (ClientSize.Height - fHeight) / 2, fWidth, fHeight);
        }

        private PointF ToPagePoint(Point pt)
        {
            float fScale;
            RectangleF area = GetPageArea(out fScale);
            SizeF sizePage = m_aPageSizes[m_nPage - 1];
            float x = Math.Max(0, Math.Min(sizePage.Width, (pt.X - area.Left) / fScale));
            float y = Math.Max(0, Math.Min(sizePage.Height, (pt.Y - area.Top) / fScale));
            return new PointF(x, y);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (m_nPage == 0)
            {
                return;
            }
            float fScale;
            RectangleF area = GetPageArea(out fScale);
            e.Graphics.FillRectangle(Brushes.White, area);
            e.Graphics.DrawString(m_strDocumentName + "\nPage " + m_nPage + " of " + m_aPageSizes.Length, Font, Brushes.Black, area.Left + 4, area.Top + 4);
            if (!m_rectSelection.IsEmpty)
            {
                e.Graphics.DrawRectangle(Pens.Red, area.Left + m_rectSelection.Left * fScale, area.Top + m_rectSelection.Top * fScale, m_rectSelection.Width * fScale, m_rectSelection.Height * fScale);
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            if (e.Button == MouseButtons.Left && m_nPage > 0)
            {
                m_ptMarkStart = ToPagePoint(e.Location);
                m_bMarking = true;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (m_bMarking)
            {
                Mark(e.Location);
                FireEvent(sink => sink.MarkChange((int)m_rectSelection.Left, (int)m_rectSelection.Top, (int)m_rectSelection.Right, (int)m_rectSelection.Bottom));
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (m_bMarking && e.Button == MouseButtons.Left)
            {
                m_bMarking = false;
                Mark(e.Location);
                FireEvent(sink => sink.MarkEnd((int)m_rectSelection.Left, (int)m_rectSelection.Top, (int)m_rectSelection.Right, (int)m_rectSelection.Bottom));
            }
        }

        private void Mark(Point pt)
        {
            PointF ptEnd = ToPagePoint(pt);
            m_rectSelection = RectangleF.FromLTRB(Math.Min(m_ptMarkStart.X, ptEnd.X), Math.Min(m_ptMarkStart.Y, ptEnd.Y), Math.Max(m_ptMarkStart.X, ptEnd.X), Math.Max(m_ptMarkStart.Y, ptEnd.Y));
            Invalidate();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.KeyCode == Keys.Left || e.KeyCode == Keys.Up)
            {
                Page = m_nPage - 1;
            }
            else if (e.KeyCode == Keys.Right || e.KeyCode == Keys.Down)
            {
                Page = m_nPage + 1;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                ((IDisposable)m_EventProvider).Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion
    }
}
