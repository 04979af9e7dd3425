// Stand-in for the InfoPath interop assembly Microsoft.Office.Interop.InfoPath.SemiTrust,
// which no registry serves: only the types and members that InfoMHost uses.
using System;

namespace Microsoft.Office.Interop.InfoPath.SemiTrust
{
    // Marks the form-code class that the host creates; holds the form's namespace declarations.
    [AttributeUsage( AttributeTargets.Class )]
    public class InfoPathNamespaceAttribute : Attribute
    {
        public InfoPathNamespaceAttribute(string namespaces)
        {
        }
    }

    // Marks a form-code method as the handler of an event.
    [AttributeUsage( AttributeTargets.Method )]
    public class InfoPathEventHandlerAttribute : Attribute
    {
        public string MatchPath { get; set; }
        public string EventType { get; set; }
    }

    // The host's data event object.
    public interface DataDOMEvent
    {
    }

    // A node of the host's data DOM.
    public interface IXMLDOMNode
    {
        IXMLDOMNode selectSingleNode(string queryString);
        IXMLDOMNode parentNode { get; }
    }
}
