using System;

namespace SignoAPIDigSigMemDemoCSharp
{
    /// <summary>
    /// The XML dialog of the file demo, under this program's namespace.
    /// </summary>
    public class XMLViewer : SignoAPIDigSigDemoCSharp.XMLViewer
    {
        public XMLViewer(string strXmlFile) : base(strXmlFile)
        {
        }
    }
}
