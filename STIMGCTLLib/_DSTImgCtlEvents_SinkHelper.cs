/*
 * Implements the viewer's event interface by calling, for each event, the delegate stored in the
 * matching public field and skipping it when that field is null. The object that creates a sink
 * fills these fields and m_dwCookie; the sink never reads m_dwCookie itself.
 */
namespace STIMGCTLLib {
    using System;
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// One advised sink per added handler. Only the delegate of the event it was created for is
    /// set, so every other sink method does nothing.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    internal sealed class _DSTImgCtlEvents_SinkHelper : _DSTImgCtlEvents {
        /// <summary>
        /// Holds the value the connection point returned when this sink was advised, for the code
        /// that later unadvises it.
        /// </summary>
        public int m_dwCookie;
        public _DSTImgCtlEvents_MarkEndEventHandler m_MarkEndDelegate;
        public _DSTImgCtlEvents_MarkChangeEventHandler m_MarkChangeDelegate;
        public _DSTImgCtlEvents_UpdatePageEventHandler m_UpdatePageDelegate;
        public _DSTImgCtlEvents_FormFieldClickedEventHandler m_FormFieldClickedDelegate;
        public _DSTImgCtlEvents_FormFieldTouchedEventHandler m_FormFieldTouchedDelegate;
        
        public void MarkEnd(int xPos1, int yPos1, int xPos2, int yPos2) {
            // A null field is the normal case here, so this check is what lets a sink made for
            // another event take this call and do nothing.
            if (m_MarkEndDelegate != null) {
                m_MarkEndDelegate(xPos1, yPos1, xPos2, yPos2);
            }
        }
        
        public void MarkChange(int xPos1, int yPos1, int xPos2, int yPos2) {
            if (m_MarkChangeDelegate != null) {
                m_MarkChangeDelegate(xPos1, yPos1, xPos2, yPos2);
            }
        }
        
        public void UpdatePage() {
            if (m_UpdatePageDelegate != null) {
                m_UpdatePageDelegate();
            }
        }
        
        public void FormFieldClicked() {
            if (m_FormFieldClickedDelegate != null) {
                m_FormFieldClickedDelegate();
            }
        }
        
        public void FormFieldTouched() {
            if (m_FormFieldTouchedDelegate != null) {
                m_FormFieldTouchedDelegate();
            }
        }
    }
}
