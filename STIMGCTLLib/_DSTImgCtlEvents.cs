namespace STIMGCTLLib {
    using System;
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// Sink interface of the viewer control's events. The connection point of the control is
    /// found by this interface's IID, and every advised sink is called through it.
    /// </summary>
    [Guid("88946472-7651-4B24-A003-009F749B76B2")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _DSTImgCtlEvents {
        [DispId(1)]
        void MarkEnd(int xPos1, int yPos1, int xPos2, int yPos2);
        [DispId(2)]
        void MarkChange(int xPos1, int yPos1, int xPos2, int yPos2);
        [DispId(3)]
        void UpdatePage();
        [DispId(4)]
        void FormFieldClicked();
        [DispId(5)]
        void FormFieldTouched();
    }
    
    public delegate void _DSTImgCtlEvents_MarkEndEventHandler(int xPos1, int yPos1, int xPos2, int yPos2);
    
    public delegate void _DSTImgCtlEvents_MarkChangeEventHandler(int xPos1, int yPos1, int xPos2, int yPos2);
    
    public delegate void _DSTImgCtlEvents_UpdatePageEventHandler();
    
    public delegate void _DSTImgCtlEvents_FormFieldClickedEventHandler();
    
    public delegate void _DSTImgCtlEvents_FormFieldTouchedEventHandler();
    
    /// <summary>
    /// The events of _DSTImgCtlEvents as .NET events. The ComEventInterface attribute names the
    /// provider that an event source creates for it, with itself as the container.
    /// </summary>
    [ComEventInterface(typeof(_DSTImgCtlEvents), typeof(_DSTImgCtlEvents_EventProvider))]
    [ComVisible(false)]
    public interface _DSTImgCtlEvents_Event {
        event _DSTImgCtlEvents_MarkEndEventHandler MarkEnd;
        event _DSTImgCtlEvents_MarkChangeEventHandler MarkChange;
        event _DSTImgCtlEvents_UpdatePageEventHandler UpdatePage;
        event _DSTImgCtlEvents_FormFieldClickedEventHandler FormFieldClicked;
        event _DSTImgCtlEvents_FormFieldTouchedEventHandler FormFieldTouched;
    }
}
