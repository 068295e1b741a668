/*
 * Hands out .NET events backed by one COM connection point found on a container object, so that
 * handlers for the five events reach the COM control's event interface. The connection point is
 * looked up lazily on the first handler added. Each handler added gets its own sink helper,
 * registered with Advise, that carries the handler and the cookie. Removing the last handler, or
 * calling Finalize or Dispose, unadvises and releases the connection point. A later add looks it
 * up again. Every add, remove and teardown runs under a lock on this instance, so all three
 * serialize on the shared fields.
 */
namespace STIMGCTLLib {
    using System;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    using System.Collections;
    
    
    /// <summary>
    ///EventProvider  class for _DSTImgCtlEvents
    ///</summary>
    internal sealed class _DSTImgCtlEvents_EventProvider : _DSTImgCtlEvents_Event, System.IDisposable {
        /// <summary>
        /// Set once by the constructor and never cleared, so Init can look the connection point up
        /// again after a teardown.
        /// </summary>
        private IConnectionPointContainer m_ConnectionPointContainer;
        /// <summary>
        /// Holds one sink helper per registered handler, in the order they were added. It is null
        /// exactly when m_ConnectionPoint is null: before the first add, and after the last remove
        /// or a teardown.
        /// </summary>
        private ArrayList m_aEventSinkHelpers;
        /// <summary>
        /// Shared by all five events; a single connection point serves every helper, whichever
        /// event its handler belongs to.
        /// </summary>
        private IConnectionPoint m_ConnectionPoint;
        /// <summary>
        /// Called from an add block only while m_ConnectionPoint is null. It resets the helper list
        /// along with the connection point, so both fields become non-null together.
        /// </summary>
        private void Init() {
            // The interface ID comes from the GUID attribute of the _DSTImgCtlEvents type, which
            // is the outgoing interface the container is asked for.
            Guid tmpIID = typeof(_DSTImgCtlEvents).GUID;
            m_ConnectionPointContainer.FindConnectionPoint(ref tmpIID, out m_ConnectionPoint);
            m_aEventSinkHelpers = new System.Collections.ArrayList();
        }
        /// <summary>
        /// Each add advises a new helper, even when the same handler is already registered. Adding
        /// one handler twice therefore yields two helpers, two cookies and two calls per event.
        /// </summary>
        public event _DSTImgCtlEvents_MarkEndEventHandler MarkEnd {
            add {
                lock(this) {
                    // Also covers re-adding after the last handler was removed or after Dispose,
                    // since both leave the connection point null.
                    if (m_ConnectionPoint == null) {
                        this.Init();
                    }
                    // The helper has one delegate field per event, and only the field for this
                    // event is set. Because of this, remove blocks can match helpers by event.
                    _DSTImgCtlEvents_SinkHelper tmpSinkHelper = new _DSTImgCtlEvents_SinkHelper();
                    int tmpCookie = 0;
                    // Advise hands the helper to the COM object as a sink and returns the cookie
                    // that Unadvise needs later.
                    m_ConnectionPoint.Advise(tmpSinkHelper, out tmpCookie);
                    tmpSinkHelper.m_dwCookie = tmpCookie;
                    tmpSinkHelper.m_MarkEndDelegate = value;
                    // The helper is listed only after Advise has succeeded, so every listed helper
                    // has a live cookie.
                    m_aEventSinkHelpers.Add(tmpSinkHelper);
                }
            }
            // Unregisters at most one helper per call: the first whose field for this event equals
            // the handler, compared with Delegate.Equals. A handler that was never added, or a
            // list that is already null, leaves everything unchanged.
            remove {
                lock(this) {
                    if (null != m_aEventSinkHelpers) {
                        // cnt is the count before removal, so cnt == 1 below means the list has
                        // just become empty.
                        int cnt = m_aEventSinkHelpers.Count;
                        for (int index = 0; index < cnt; index++) {
                            _DSTImgCtlEvents_SinkHelper tmpSinkHelper = (_DSTImgCtlEvents_SinkHelper)m_aEventSinkHelpers[index];
                            // The null check skips helpers created for the other four events,
                            // whose field for this event is unset.
                            if (tmpSinkHelper.m_MarkEndDelegate != null && tmpSinkHelper.m_MarkEndDelegate.Equals(value)) {
                                m_aEventSinkHelpers.RemoveAt(index);
                                // The helper is taken off the list before Unadvise, using the
                                // cookie stored at add time.
                                m_ConnectionPoint.Unadvise(tmpSinkHelper.m_dwCookie);
                                // Example: with helpers [MarkEnd, UpdatePage], removing UpdatePage
                                // sees cnt 2 and keeps the connection point. Then removing MarkEnd
                                // sees cnt 1, releases it and nulls both fields.
                                if (cnt == 1) {
                                    Marshal.ReleaseComObject(m_ConnectionPoint);
                                    m_ConnectionPoint = null;
                                    m_aEventSinkHelpers = null;
                                }
                                // Stopping here keeps the loop from reading an index past the
                                // shortened list.
                                break;
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Same advise and unadvise pattern as MarkEnd, keyed on the helper's UpdatePage field.
        /// </summary>
        public event _DSTImgCtlEvents_UpdatePageEventHandler UpdatePage {
            add {
                lock(this) {
                    if (m_ConnectionPoint == null) {
                        this.Init();
                    }
                    _DSTImgCtlEvents_SinkHelper tmpSinkHelper = new _DSTImgCtlEvents_SinkHelper();
                    int tmpCookie = 0;
                    m_ConnectionPoint.Advise(tmpSinkHelper, out tmpCookie);
                    tmpSinkHelper.m_dwCookie = tmpCookie;
                    tmpSinkHelper.m_UpdatePageDelegate = value;
                    m_aEventSinkHelpers.Add(tmpSinkHelper);
                }
            }
            remove {
                lock(this) {
                    if (null != m_aEventSinkHelpers) {
                        int cnt = m_aEventSinkHelpers.Count;
                        for (int index = 0; index < cnt; index++) {
                            _DSTImgCtlEvents_SinkHelper tmpSinkHelper = (_DSTImgCtlEvents_SinkHelper)m_aEventSinkHelpers[index];
                            if (tmpSinkHelper.m_UpdatePageDelegate != null && tmpSinkHelper.m_UpdatePageDelegate.Equals(value)) {
                                m_aEventSinkHelpers.RemoveAt(index);
                                m_ConnectionPoint.Unadvise(tmpSinkHelper.m_dwCookie);
                                if (cnt == 1) {
                                    Marshal.ReleaseComObject(m_ConnectionPoint);
                                    m_ConnectionPoint = null;
                                    m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Same pattern as MarkEnd, keyed on the helper's MarkChange field.
        /// </summary>
        public event _DSTImgCtlEvents_MarkChangeEventHandler MarkChange {
            add {
                lock(this) {
                    if (m_ConnectionPoint == null) {
                        this.Init();
                    }
                    _DSTImgCtlEvents_SinkHelper tmpSinkHelper = new _DSTImgCtlEvents_SinkHelper();
                    int tmpCookie = 0;
                    m_ConnectionPoint.Advise(tmpSinkHelper, out tmpCookie);
                    tmpSinkHelper.m_dwCookie = tmpCookie;
                    tmpSinkHelper.m_MarkChangeDelegate = value;
                    m_aEventSinkHelpers.Add(tmpSinkHelper);
                }
            }
            remove {
                lock(this) {
                    if (null != m_aEventSinkHelpers) {
                        int cnt = m_aEventSinkHelpers.Count;
                        for (int index = 0; index < cnt; index++) {
                            _DSTImgCtlEvents_SinkHelper tmpSinkHelper = (_DSTImgCtlEvents_SinkHelper)m_aEventSinkHelpers[index];
                            if (tmpSinkHelper.m_MarkChangeDelegate != null && tmpSinkHelper.m_MarkChangeDelegate.Equals(value)) {
                                m_aEventSinkHelpers.RemoveAt(index);
                                m_ConnectionPoint.Unadvise(tmpSinkHelper.m_dwCookie);
                                if (cnt == 1) {
                                    Marshal.ReleaseComObject(m_ConnectionPoint);
                                    m_ConnectionPoint = null;
                                    m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Same pattern as MarkEnd, keyed on the helper's FormFieldClicked field.
        /// </summary>
        public event _DSTImgCtlEvents_FormFieldClickedEventHandler FormFieldClicked {
            add {
                lock(this) {
                    if (m_ConnectionPoint == null) {
                        this.Init();
                    }
                    _DSTImgCtlEvents_SinkHelper tmpSinkHelper = new _DSTImgCtlEvents_SinkHelper();
                    int tmpCookie = 0;
                    m_ConnectionPoint.Advise(tmpSinkHelper, out tmpCookie);
                    tmpSinkHelper.m_dwCookie = tmpCookie;
                    tmpSinkHelper.m_FormFieldClickedDelegate = value;
                    m_aEventSinkHelpers.Add(tmpSinkHelper);
                }
            }
            remove {
                lock(this) {
                    if (null != m_aEventSinkHelpers) {
                        int cnt = m_aEventSinkHelpers.Count;
                        for (int index = 0; index < cnt; index++) {
                            _DSTImgCtlEvents_SinkHelper tmpSinkHelper = (_DSTImgCtlEvents_SinkHelper)m_aEventSinkHelpers[index];
                            if (tmpSinkHelper.m_FormFieldClickedDelegate != null && tmpSinkHelper.m_FormFieldClickedDelegate.Equals(value)) {
                                m_aEventSinkHelpers.RemoveAt(index);
                                m_ConnectionPoint.Unadvise(tmpSinkHelper.m_dwCookie);
                                if (cnt == 1) {
                                    Marshal.ReleaseComObject(m_ConnectionPoint);
                                    m_ConnectionPoint = null;
                                    m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Same pattern as MarkEnd, keyed on the helper's FormFieldTouched field.
        /// </summary>
        public event _DSTImgCtlEvents_FormFieldTouchedEventHandler FormFieldTouched {
            add {
                lock(this) {
                    if (m_ConnectionPoint == null) {
                        this.Init();
                    }
                    _DSTImgCtlEvents_SinkHelper tmpSinkHelper = new _DSTImgCtlEvents_SinkHelper();
                    int tmpCookie = 0;
                    m_ConnectionPoint.Advise(tmpSinkHelper, out tmpCookie);
                    tmpSinkHelper.m_dwCookie = tmpCookie;
                    tmpSinkHelper.m_FormFieldTouchedDelegate = value;
                    m_aEventSinkHelpers.Add(tmpSinkHelper);
                }
            }
            remove {
                lock(this) {
                    if (null != m_aEventSinkHelpers) {
                        int cnt = m_aEventSinkHelpers.Count;
                        for (int index = 0; index < cnt; index++) {
                            _DSTImgCtlEvents_SinkHelper tmpSinkHelper = (_DSTImgCtlEvents_SinkHelper)m_aEventSinkHelpers[index];
                            if (tmpSinkHelper.m_FormFieldTouchedDelegate != null && tmpSinkHelper.m_FormFieldTouchedDelegate.Equals(value)) {
                                m_aEventSinkHelpers.RemoveAt(index);
                                m_ConnectionPoint.Unadvise(tmpSinkHelper.m_dwCookie);
                                if (cnt == 1) {
                                    Marshal.ReleaseComObject(m_ConnectionPoint);
                                    m_ConnectionPoint = null;
                                    m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// The cast throws if the object does not implement IConnectionPointContainer. No
        /// connection point is requested here; that waits for the first add.
        /// </summary>
        public _DSTImgCtlEvents_EventProvider(object container) {
            m_ConnectionPointContainer = ((IConnectionPointContainer)(container));
        }
        
        /// <summary>
        /// Unadvises every helper still listed and releases the connection point, under the same
        /// lock as the add and remove blocks. Only a COM object is released: the release throws
        /// for a managed connection point under Mono.
        /// </summary>
        public void Finalize() {
            lock(this) {
                // With no connection point there are no helpers either, so a second call, or a
                // call before any add, does nothing.
                if (m_ConnectionPoint != null) {
                    // Helpers are not removed one by one. The whole list is dropped after every
                    // cookie has been unadvised.
                    int cnt = m_aEventSinkHelpers.Count;
                    for (int index = 0; index < cnt; index++) {
                        _DSTImgCtlEvents_SinkHelper tmpSinkHelper = (_DSTImgCtlEvents_SinkHelper)m_aEventSinkHelpers[index];
                        m_ConnectionPoint.Unadvise(tmpSinkHelper.m_dwCookie);
                    }
                    if (Marshal.IsComObject(m_ConnectionPoint)) {
                        Marshal.ReleaseComObject(m_ConnectionPoint);
                    }
                    // Leaves the same state as removing the last handler, so a later add calls
                    // Init again.
                    m_ConnectionPoint = null;
                    m_aEventSinkHelpers = null;
                }
            }
        }
        
        /// <summary>
        /// Runs the same teardown as Finalize, so calling Dispose twice is harmless because the
        /// second call finds the connection point already null.
        /// </summary>
        public void Dispose() {
            this.Finalize();
            System.GC.SuppressFinalize(this);
        }
    }
}
