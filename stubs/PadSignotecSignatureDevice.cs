// Stand-in for the signature pad device (SIGNCAPLib). There is no pad here: Capture() opens a
// modal window where the signature is drawn with the mouse. The captured points and a PNG image
// of the strokes are kept as the pad would hand them on.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace SIGNCAPLib
{
    public enum signotecCaptureDevices
    {
        SIGNOTEC_PadV4 = 1
    }

    public interface PadSignotecSignatureDevice
    {
        void SetWindowText(string strText);
        void SetPadType(short nPadType);
        void SaveSignatureEx(string strFileName, short nType, int nWidth, int nHeight);
        void SetImageParameter(short nResolution, int nWidth, int nHeight, short nTextMode, uint nColor, int nTextFlags);
        void Capture();
        string PadID { get; }
        /// <summary>The points of the last capture: x, y and milliseconds since it began, each a little-endian int.</summary>
        object SignData { get; }
        /// <summary>The PNG of the last capture's strokes.</summary>
        object Image { get; }
    }

    public class PadSignotecSignatureDeviceClass : PadSignotecSignatureDevice
    {
        private const string PAD_ID = "MousePad-0001";
        private static readonly Size s_sizeDrawingArea = new Size(500, 200);

        private string m_strWindowText = "";
        private string m_strSaveFileName = "";
        private short m_nResolution = 96;
        private Size m_sizeImage = Size.Empty;
        private byte[] m_abSignData = null;
        private byte[] m_abImage = null;

        public void SetWindowText(string strText)
        {
            m_strWindowText = strText;
        }

        /// <summary>The mouse stands in for every pad type.</summary>
        public void SetPadType(short nPadType)
        {
        }

        /// <summary>An empty file name keeps the image in memory only; else each capture also writes it there.</summary>
        public void SaveSignatureEx(string strFileName, short nType, int nWidth, int nHeight)
        {
            m_strSaveFileName = strFileName;
        }

        public void SetImageParameter(short nResolution, int nWidth, int nHeight, short nTextMode, uint nColor, int nTextFlags)
        {
            m_nResolution = nResolution;
            m_sizeImage = new Size(nWidth, nHeight);
        }

        public string PadID
        {
            get { return PAD_ID; }
        }

        public object SignData
        {
            get { return m_abSignData; }
        }

        public object Image
        {
            get { return m_abImage; }
        }

        public void Capture()
        {
            List<List<int[]>> aStrokes;
            using (CaptureForm form = new CaptureForm(m_strWindowText, s_sizeDrawingArea))
            {
                if (form.ShowDialog() != DialogResult.OK)
                {
                    throw new COMException("The signature capture was cancelled");
                }
                aStrokes = form.Strokes;
            }
            if (aStrokes.Count == 0)
            {
                throw new COMException("No signature was drawn");
            }

            using (MemoryStream ms = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(ms))
            {
                foreach (List<int[]> stroke in aStrokes)
                {
                    foreach (int[] point in stroke)
                    {
                        writer.Write(point[0]);
                        writer.Write(point[1]);
                        writer.Write(point[2]);
                    }
                }
                writer.Flush();
                m_abSignData = ms.ToArray();
            }
            m_abImage = DrawImage(aStrokes);
            if (!String.IsNullOrEmpty(m_strSaveFileName))
            {
                File.WriteAllBytes(m_strSaveFileName, m_abImage);
            }
        }

        private byte[] DrawImage(List<List<int[]>> aStrokes)
        {
            Size size = m_sizeImage.IsEmpty ? s_sizeDrawingArea : m_sizeImage;
            float fScaleX = (float)size.Width / s_sizeDrawingArea.Width;
            float fScaleY = (float)size.Height / s_sizeDrawingArea.Height;
            using (Bitmap bitmap = new Bitmap(size.Width, size.Height))
            using (Graphics graphics = Graphics.FromImage(bitmap))
            using (Pen pen = new Pen(Color.Blue, 2))
            using (MemoryStream ms = new MemoryStream())
            {
                graphics.Clear(Color.White);
                graphics.SmoothingMode = SmoothingMode.AntiAlias;
                graphics.ScaleTransform(fScaleX, fScaleY);
                DrawStrokes(graphics, pen, aStrokes);
                bitmap.SetResolution(m_nResolution, m_nResolution);
                bitmap.Save(ms, ImageFormat.Png);
                return ms.ToArray();
            }
        }

        private static void DrawStrokes(Graphics graphics, Pen pen, List<List<int[]>> aStrokes)
        {
            foreach (List<int[]> stroke in aStrokes)
            {
                for (int i = 1; i < stroke.Count; i++)
                {
                    graphics.DrawLine(pen, stroke[i - 1][0], stroke[i - 1][1], stroke[i][0], stroke[i][1]);
                }
            }
        }

        /// <summary>
        /// The capture window: a white drawing area and OK and Cancel. Each press of the left mouse
        /// button starts a stroke of points (x, y, milliseconds since the window opened).
        /// </summary>
        private sealed class CaptureForm : Form
        {
            public readonly List<List<int[]>> Strokes = new List<List<int[]>>();
            private readonly Stopwatch m_stopwatch = Stopwatch.StartNew();
            private readonly Panel m_panelDrawingArea;
            private List<int[]> m_currentStroke = null;

            public CaptureForm(string strTitle, Size sizeDrawingArea)
            {
                Text = strTitle;
                FormBorderStyle = FormBorderStyle.FixedDialog;
                StartPosition = FormStartPosition.CenterScreen;
                ClientSize = new Size(sizeDrawingArea.Width + 20, sizeDrawingArea.Height + 60);
                m_panelDrawingArea = new Panel();
                m_panelDrawingArea.Name = "DrawingArea";
                m_panelDrawingArea.BackColor = Color.White;
                m_panelDrawingArea.Bounds = new Rectangle(new Point(10, 10), sizeDrawingArea);
                m_panelDrawingArea.MouseDown += DrawingArea_MouseDown;
                m_panelDrawingArea.MouseMove += DrawingArea_MouseMove;
                m_panelDrawingArea.MouseUp += (sender, e) => m_currentStroke = null;
                m_panelDrawingArea.Paint += DrawingArea_Paint;
                Button buttonOK = new Button();
                buttonOK.Text = "OK";
                buttonOK.DialogResult = DialogResult.OK;
                buttonOK.Bounds = new Rectangle(ClientSize.Width - 180, ClientSize.Height - 40, 80, 30);
                Button buttonCancel = new Button();
                buttonCancel.Text = "Cancel";
                buttonCancel.DialogResult = DialogResult.Cancel;
                buttonCancel.Bounds = new Rectangle(ClientSize.Width - 90, ClientSize.Height - 40, 80, 30);
                Controls.Add(m_panelDrawingArea);
                Controls.Add(buttonOK);
                Controls.Add(buttonCancel);
                AcceptButton = buttonOK;
                CancelButton = buttonCancel;
            }

            private void DrawingArea_MouseDown(object sender, MouseEventArgs e)
            {
                if (e.Button == MouseButtons.Left)
                {
                    m_currentStroke = new List<int[]>();
                    Strokes.Add(m_currentStroke);
                    AddPoint(e.Location);
                }
            }

            private void DrawingArea_MouseMove(object sender, MouseEventArgs e)
            {
                if (m_currentStroke != null)
                {
                    AddPoint(e.Location);
                }
            }

            private void AddPoint(Point pt)
            {
                m_currentStroke.Add(new int[] { pt.X, pt.Y, (int)m_stopwatch.ElapsedMilliseconds });
                m_panelDrawingArea.Invalidate();
            }

            private void DrawingArea_Paint(object sender, PaintEventArgs e)
            {
                DrawStrokes(e.Graphics, Pens.Blue, Strokes);
            }
        }
    }
}
