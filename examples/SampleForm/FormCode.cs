// A sample form's code, as a form author writes it, for the example host to load.
using System;
using Microsoft.Office.Interop.InfoPath.SemiTrust;

namespace SampleForm
{
    /// <summary>
    /// Sample form code: the host starts the class marked with InfoPathNamespace through _Startup,
    /// which keeps the document, and stops it through _Shutdown. Each method marked with
    /// InfoPathEventHandler prints its name and the event's text. MatchPath and EventType tie a
    /// handler to a button id or a data path.
    /// </summary>
    [InfoPathNamespace( "xmlns:my=\"http://schemas.microsoft.com/office/infopath/2003/myXSD/2026-01-01\"" )]
    public class FormCode
    {
        private object thisXDocument;

        public void _Startup(object app, object doc)
        {
            thisXDocument = doc;
            Console.WriteLine( "SampleForm: _Startup(" + app.GetType().Name + ", " + doc.GetType().Name + ")" );
        }

        public void _Shutdown()
        {
            Console.WriteLine( "SampleForm: _Shutdown()" );
        }

        [InfoPathEventHandler( EventType = "OnLoad" )]
        public void OnLoad(object e)
        {
            Console.WriteLine( "SampleForm: OnLoad(" + e + ")" );
        }

        [InfoPathEventHandler( MatchPath = "btnSubmit", EventType = "OnClick" )]
        public void btnSubmit_OnClick(object e)
        {
            Console.WriteLine( "SampleForm: btnSubmit_OnClick(" + e + ")" );
        }

        /// <summary>
        /// This handler also answers changes to nodes below group1, with the site set to group1's
        /// node.
        /// </summary>
        [InfoPathEventHandler( MatchPath = "/my:myFields/my:group1", EventType = "OnAfterChange" )]
        public void group1_OnAfterChange(DataDOMEvent e)
        {
            Console.WriteLine( "SampleForm: group1_OnAfterChange(" + e + ")" );
        }
    }
}
