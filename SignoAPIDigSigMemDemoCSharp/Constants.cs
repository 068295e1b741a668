using System;

namespace SignoAPIDigSigMemDemoCSharp
{
    /// <summary>SetRenderInternal: how the viewer renders.</summary>
    public enum pdfviewer
    {
        USE_WIN32_API = 1
    }

    /// <summary>SetHighlightFields: whether form fields are highlighted.</summary>
    public enum highlight
    {
        YES = 1
    }

    /// <summary>FitTo: how the page is fitted into the viewer.</summary>
    public enum fittype
    {
        PAGE_FIT = 0
    }

    /// <summary>PDFFormularMode: the mode in which the viewer shows the form fields.</summary>
    public enum PdfFormularMode
    {
        PDFFM_FORMFIELD = 1
    }

    /// <summary>SetSelection: whether the view scrolls to the selection.</summary>
    public enum scrollupdown
    {
        Yes = 1
    }

    /// <summary>SetPadType and SaveSignatureEx: the pad's type.</summary>
    public enum pad_type
    {
        TYPE_SIGTEXT_DETAIL = 1
    }

    /// <summary>SetImageParameter: the image's resolution in dpi and its text mode.</summary>
    public enum image_parameter
    {
        DPI = 300,
        SIGTEXT = 1
    }

    /// <summary>SetImageParameter: the texts added to the signature image, as flags.</summary>
    public enum sigtxt
    {
        PAD_ID = 1,
        PAD_NUMBER_BIOCRYPT_CERT = 2,
        PAD_ADD_ID = 4
    }

    /// <summary>GetReference: the form of the biometric data returned.</summary>
    public enum infotype
    {
        INFOTYPE_BIOXML = 1
    }
}
