// Does the form viewer's part for InfoMHost: creates MyHost, loads a form's code, fires the events
// read from standard input and unloads. It also supplies what the viewer hands in: its DOM nodes
// (DomNode) and its event objects (HostEvent).
using System;
using System.IO;
using System.Security;
using System.Xml;
using InfoMHost;
using Microsoft.Office.Interop.InfoPath.SemiTrust;

namespace FormHost
{
    // A node of the form's data, as the viewer's DOM hands it in.
    public class DomNode : IXMLDOMNode
    {
        public readonly XmlNode Node;

        public DomNode(XmlNode node)
        {
            Node = node;
        }

        // Resolves the namespace prefixes declared on the form document's root, as the viewer's DOM does.
        public IXMLDOMNode selectSingleNode(string queryString)
        {
            // The document node has no OwnerDocument, so it is used itself; this lets the viewer
            // query from the document as well as from its elements.
            XmlDocument doc = Node as XmlDocument ?? Node.OwnerDocument;
            XmlNamespaceManager nsManager = new XmlNamespaceManager( doc.NameTable );
            // Only prefixed declarations on the root are added. A default namespace has an empty
            // Prefix and is skipped, and declarations on inner elements are never seen.
            foreach ( XmlAttribute attr in doc.DocumentElement.Attributes )
                if ( attr.Prefix == "xmlns" )
                    nsManager.AddNamespace( attr.LocalName, attr.Value );
            XmlNode found = Node.SelectSingleNode( queryString, nsManager );
            // Gives null when nothing matches, so callers must check before unwrapping.
            return found == null ? null : new DomNode( found );
        }

        public IXMLDOMNode parentNode
        {
            // The document's ParentNode is null, so walking up ends at the document with null.
            get { return Node.ParentNode == null ? null : new DomNode( Node.ParentNode ); }
        }
    }

    // The viewer's event object; keeps the site that MyHost gives it.
    public class HostEvent : DataDOMEvent, IDocEventUnk_Managed
    {
        public object Site;
        private string _text;

        public HostEvent(string text)
        {
            _text = text;
        }

        public override string ToString()
        {
            return _text;
        }

        /// <summary>
        /// Only the site is kept; the other setters drop what they are given.
        /// </summary>
        public void SetSiteParam(object vtXmlNode) { Site = vtXmlNode; }
        public void SetSourceParam(object vtXmlNode) { }
        public void SetParentParam(object vtXmlNode) { }
        public void SetOperationParam(string bstrOperation) { }
        public void SetOldValue(string oldValue) { }
        public void SetNewValue(string newValue) { }
        public void InitObject(object pDisp) { }
    }

    // FormHost.exe <form-code.dll> <form.xml>; events on standard input, one a line:
    // "XDocument <eventType>", "Button <eventType> <controlId>", "DataDOM <eventType> <XPath in form.xml>".
    public class Program
    {
        public static void Main(string[] args)
        {
            string dllPath = Path.GetFullPath( args[0] );
            XmlDocument form = new XmlDocument();
            form.Load( args[1] );
            // tempPath ends in a directory separator. Both names are escaped, so a path holding &
            // or < still gives well-formed XML.
            string infoXml = "<info><guid>" + Guid.NewGuid() + "</guid>" +
                             "<tempPath>" + SecurityElement.Escape( Path.GetDirectoryName( dllPath ) + Path.DirectorySeparatorChar ) + "</tempPath>" +
                             "<scripts><item><name>" + SecurityElement.Escape( Path.GetFileName( dllPath ) ) + "</name></item></scripts></info>";

            MyHost host = new MyHost();
            host.LoadTarget( new Program(), form, infoXml );
            object formCode = host.GetExtensionObject();
            Console.WriteLine( "form code: " + ( formCode == null ? "none" : formCode.GetType().FullName ) );

            string line;
            while ( ( line = Console.ReadLine() ) != null )
            {
                // RemoveEmptyEntries keeps repeated spaces from making empty words; lines of fewer
                // than two words are skipped.
                string[] words = line.Split( new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries );
                if ( words.Length < 2 )
                    continue;
                HostEvent evt = new HostEvent( line );
                if ( words[0] == "DataDOM" )
                {
                    // A DataDOM line must carry a third word, an XPath that matches a node in
                    // form.xml.
                    XmlNode node = ( (DomNode)new DomNode( form ).selectSingleNode( words[2] ) ).Node;
                    // The path uses local names without prefixes, so /my:myFields/my:group1 gives
                    // "/myFields/group1". For the document itself the loop never runs and the path
                    // stays "".
                    string matchPath = "";
                    for ( XmlNode n = node; n.NodeType != XmlNodeType.Document; n = n.ParentNode )
                        matchPath = "/" + n.LocalName + matchPath;
                    bool result = host.FireEvent( words[0], words[1], matchPath, evt, new DomNode( node ) );
                    Console.WriteLine( line + ": " + result + ", site: " +
                                       ( evt.Site == null ? "none" : ( (DomNode)evt.Site ).Node.Name ) );
                }
                else
                    Console.WriteLine( line + ": " + host.FireEvent( words[0], words[1], words.Length > 2 ? words[2] : null, evt, null ) );
            }

            // Runs only after standard input ends.
            host.DisposeObject();
        }
    }
}
