/*
 * Tests that host the viewer on a shown form, drive it with simulated drags, key presses and Page
 * assignments, and check the events it raises. Each handler appends one text line per event to a
 * shared list, and each test compares the whole list, in order, with its expected lines. The
 * constructor sets the viewer up and loads a generated PDF, and only then attaches the handlers.
 * At converts page points into control pixels for the drags.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using AxSTIMGCTLLib;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The viewer's events, placed on a form as the forms' InitializeComponent places it: they
    /// pass from the viewer's connection point through the STIMGCTLLib provider and its sink helpers.
    /// </summary>
    public class ViewerEventTests : IDisposable
    {
        private readonly Form m_form = new Form();
        private readonly AxSTImgCtl m_viewer = new AxSTImgCtl();
        /// <summary>
        /// Filled in the order the events arrive, so the tests check both the values and the order
        /// of the events.
        /// </summary>
        private readonly List<string> m_events = new List<string>();

        public ViewerEventTests()
        {
            ((ISupportInitialize)m_viewer).BeginInit();
            m_viewer.Location = new Point(0, 0);
            m_viewer.Size = new Size(600, 600);
            m_form.ClientSize = new Size(600, 600);
            m_form.Controls.Add(m_viewer);
            ((ISupportInitialize)m_viewer).EndInit();
            m_form.Show();
            // The handlers are attached after the load, so no event raised during loading ends up
            // in the list.
            m_viewer.LoadDocument(TestPdf.Create(TestPdf.NewFolder()));
            m_viewer.MarkChange += OnMarkChange;
            m_viewer.MarkEnd += OnMarkEnd;
            m_viewer.UpdatePage += OnUpdatePage;
        }

        public void Dispose()
        {
            // The viewer is in the form's Controls, so disposing the form also disposes the
            // viewer.
            m_form.Dispose();
        }

        private void OnMarkChange(object sender, _DSTImgCtlEvents_MarkChangeEvent e)
        {
            m_events.Add("MarkChange " + e.xPos1 + " " + e.yPos1 + " " + e.xPos2 + " " + e.yPos2);
        }

        private void OnMarkEnd(object sender, _DSTImgCtlEvents_MarkEndEvent e)
        {
            m_events.Add("MarkEnd " + e.xPos1 + " " + e.yPos1 + " " + e.xPos2 + " " + e.yPos2);
        }

        private void OnUpdatePage(object sender, _DSTImgCtlEvents_UpdatePageEvent e)
        {
            // The page number comes from the sender's Page property at the moment the event is
            // raised.
            m_events.Add("UpdatePage " + ((AxSTImgCtl)sender).Page);
        }

        /// <summary>The control point of a page point: the A4 page is fitted into 580 pixels and centred.</summary>
        private static Point At(float x, float y)
        {
            // For example, page point (300, 400) gives 95.07 + 300 × 0.6888 ≈ 302 and 10 + 400 ×
            // 0.6888 ≈ 286, so it becomes pixel (302, 286).
            float fScale = 580f / 842f;
            return new Point((int)Math.Round((600 - 595 * fScale) / 2 + x * fScale), (int)Math.Round(10 + y * fScale));
        }

        [Fact]
        public void DragDeliversMarkChangeAndMarkEndWithThePageRectangle()
        {
            FormDriver.Drag(m_viewer, At(300, 400), At(100, 200));
            // The drag runs from (300, 400) to (100, 200), yet each rectangle lists the smaller
            // corner first.
            Assert.Equal(new[] { "MarkChange 200 300 300 400", "MarkChange 100 200 300 400", "MarkEnd 100 200 300 400" }, m_events);
        }

        [Fact]
        public void PageChangeDeliversUpdatePage()
        {
            FormDriver.Raise(m_viewer, "OnKeyDown", new KeyEventArgs(Keys.Right));
            FormDriver.Raise(m_viewer, "OnKeyDown", new KeyEventArgs(Keys.Right));
            m_viewer.Page = 1;
            // Only one event is expected from the two Right presses, and setting Page directly
            // raises one more.
            Assert.Equal(new[] { "UpdatePage 2", "UpdatePage 1" }, m_events);
        }

        [Fact]
        public void RemovedHandlersGetNothingMoreWhileTheOthersStill()
        {
            m_viewer.MarkChange -= OnMarkChange;
            // Since MarkChange is no longer handled, this drag should add only its MarkEnd line.
            FormDriver.Drag(m_viewer, At(100, 200), At(300, 400));
            // Removing the viewer's last handlers doesn't throw, and they get nothing more.
            m_viewer.MarkEnd -= OnMarkEnd;
            m_viewer.UpdatePage -= OnUpdatePage;
            FormDriver.Drag(m_viewer, At(100, 200), At(200, 300));
            m_viewer.Page = 2;
            // The second drag and the page change add nothing, because no handlers remain
            // attached.
            Assert.Equal(new[] { "MarkEnd 100 200 300 400" }, m_events);
        }
    }
}
