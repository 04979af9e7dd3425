/*
 * xUnit tests of MyHost that load the sample form or this test assembly's own FailingForm and fire
 * events at them. Each test redirects the console and loads form.xml from the build folder. Load
 * then hands MyHost an info document naming the form-code DLL, and FireData passes each data event
 * a node wrapped in DomNode. The tests check FireEvent's result, the handlers' console output and
 * the site each event receives. A further test runs FormHost.exe in a child process to check when
 * the trace log is written.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Xml;
using FormHost;
using InfoMHost;
using Microsoft.Office.Interop.InfoPath.SemiTrust;
using Xunit;

namespace InfoMHost.Tests
{
    // Form code of the tests' own: its OnLoad handler throws; the handler before it leaves EventType unset.
    [InfoPathNamespace( "xmlns:my=\"urn:tests\"" )]
    public class FailingForm
    {
        private object _document;

        public object Document
        {
            get { return _document; }
        }

        public void _Startup(object app, object doc)
        {
            _document = doc;
        }

        public void _Shutdown()
        {
        }

        [InfoPathEventHandler( MatchPath = "btnFail" )]
        public void btnFail_OnClick(object e)
        {
        }

        [InfoPathEventHandler( EventType = "OnLoad" )]
        public void OnLoad(object e)
        {
            // The message holds markup characters so that the trace-log test can check how they
            // are escaped: "<" and "&" become "&lt;" and "&amp;", while ">" stays as it is.
            throw new InvalidOperationException( "<form & failed>" );
        }
    }

    public class MyHostTests
    {
        /// <summary>
        /// Ends in exactly one separator: "/x/bin/" and "/x/bin" both become "/x/bin/", so
        /// "form.xml" and the tempPath prefix can be appended directly.
        /// </summary>
        static readonly string BinDir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd( Path.DirectorySeparatorChar ) + Path.DirectorySeparatorChar;

        readonly StringWriter _out = new StringWriter();
        readonly XmlDocument _form = new XmlDocument();

        public MyHostTests()
        {
            // The form code reports through Console.WriteLine, so redirecting here lets each test
            // search _out for a handler's line.
            Console.SetOut( _out );
            _form.Load( BinDir + "form.xml" );
        }

        MyHost Load(string dllName)
        {
            MyHost host = new MyHost();
            // Same shape as FormHost's info XML: tempPath is the folder with a trailing separator
            // and the item name is the DLL's file name, so MyHost loads BinDir plus dllName.
            host.LoadTarget( this, _form, "<info><guid>g</guid><tempPath>" + BinDir + "</tempPath><scripts><item><name>" +
                                          dllName + "</name></item></scripts></info>" );
            return host;
        }

        // Fires a data event on the node at xpath, as the viewer does; returns FireEvent's result and the site given.
        bool FireData(MyHost host, string eventType, string xpath, string matchPath, out object site)
        {
            HostEvent evt = new HostEvent( "data" );
            // The "my:" prefix resolves through the namespaces declared on form.xml's root, which
            // DomNode collects.
            IXMLDOMNode node = new DomNode( _form ).selectSingleNode( xpath );
            // matchPath is built from local names without prefixes, e.g.
            // "/myFields/group1/field1", separate from the node itself.
            bool result = host.FireEvent( "DataDOM", eventType, matchPath, evt, node );
            // Site stays null unless MyHost called SetSiteParam; otherwise the DomNode is
            // unwrapped to its XmlNode.
            site = evt.Site == null ? null : ( (DomNode)evt.Site ).Node;
            return result;
        }

        [Fact]
        public void LoadTarget_StartsTheMarkedFormClass()
        {
            Load( "SampleForm.dll" );
            // app is the object passed to LoadTarget (this test) and doc is _form, hence these two
            // type names.
            Assert.Contains( "SampleForm: _Startup(MyHostTests, XmlDocument)", _out.ToString() );
        }

        [Fact]
        public void GetExtensionObject_ReturnsTheStartedFormCode()
        {
            object formCode = Load( "SampleForm.dll" ).GetExtensionObject();
            Assert.Equal( "SampleForm.FormCode", formCode.GetType().FullName );
            // The form code keeps the very XmlDocument that was passed to LoadTarget, not a copy.
            Assert.Same( _form, ReflectionHelper.CallGetField( formCode, "thisXDocument" ) );
        }

        [Fact]
        public void LoadTarget_AssemblyWithoutFormClass_LeavesNoFormCode()
        {
            MyHost host = Load( "InfoMHost.dll" );
            Assert.Null( host.GetExtensionObject() );
            // With no form code, FireEvent returns false, and DisposeObject must still be callable
            // afterwards.
            Assert.False( host.FireEvent( "XDocument", "OnLoad", null, new HostEvent( "e" ), null ) );
            host.DisposeObject();
        }

        [Fact]
        public void FireEvent_XDocument_RunsHandlerWithEvent()
        {
            // HostEvent.ToString returns its text, so the handler prints "load-event".
            Assert.True( Load( "SampleForm.dll" ).FireEvent( "XDocument", "OnLoad", null, new HostEvent( "load-event" ), null ) );
            Assert.Contains( "SampleForm: OnLoad(load-event)", _out.ToString() );
        }

        [Fact]
        public void FireEvent_XDocument_HandlerThrows_IsCaughtAndReturnsTrue()
        {
            // The exception thrown by FailingForm.OnLoad does not reach the caller, and FireEvent
            // still returns true.
            Assert.True( Load( "InfoMHost.Tests.dll" ).FireEvent( "XDocument", "OnLoad", null, new HostEvent( "e" ), null ) );
        }

        [Fact]
        public void FireEvent_Button_RunsHandlerOfItsControl()
        {
            Assert.True( Load( "SampleForm.dll" ).FireEvent( "Button", "OnClick", "btnSubmit", new HostEvent( "click" ), null ) );
            Assert.Contains( "SampleForm: btnSubmit_OnClick(click)", _out.ToString() );
        }

        [Fact]
        public void FireEvent_DataDOM_SiteIsTheHandlersNode()
        {
            MyHost host = Load( "SampleForm.dll" );
            object site;
            // a field's change bubbles up to its group's handler
            Assert.True( FireData( host, "OnAfterChange", "/my:myFields/my:group1/my:field1", "/myFields/group1/field1", out site ) );
            // The site is group1, the node whose path the handler names, not the field that
            // changed.
            Assert.Equal( "my:group1", ( (XmlNode)site ).Name );
            Assert.Contains( "SampleForm: group1_OnAfterChange(data)", _out.ToString() );
            // a change of the whole document: the handler's node is searched below the related node
            Assert.True( FireData( host, "OnAfterChange", "/", "", out site ) );
            Assert.Equal( "my:group1", ( (XmlNode)site ).Name );
        }

        [Fact]
        public void FireEvent_NoMatchingHandler_ReturnsFalseAndRunsNone()
        {
            MyHost host = Load( "SampleForm.dll" );
            object site;
            // Cases in order: no handler for the event type, an unknown control, a known control
            // with the wrong event type, a data event type with no handler, and field2, which lies
            // outside group1.
            Assert.False( host.FireEvent( "XDocument", "OnSwitchView", null, new HostEvent( "e" ), null ) );
            Assert.False( host.FireEvent( "Button", "OnClick", "btnUnknown", new HostEvent( "e" ), null ) );
            Assert.False( host.FireEvent( "Button", "OnAfterChange", "btnSubmit", new HostEvent( "e" ), null ) );
            Assert.False( FireData( host, "OnBeforeChange", "/my:myFields/my:group1/my:field1", "/myFields/group1/field1", out site ) );
            Assert.False( FireData( host, "OnAfterChange", "/my:myFields/my:field2", "/myFields/field2", out site ) );
            // Checks only the last FireData: a failed match never sets the site.
            Assert.Null( site );
            Assert.DoesNotContain( "OnLoad", _out.ToString() );
            // "_On" occurs in the output of btnSubmit_OnClick and group1_OnAfterChange, so neither
            // ran.
            Assert.DoesNotContain( "_On", _out.ToString() );
        }

        [Fact]
        public void DisposeObject_CallsShutdown()
        {
            Load( "SampleForm.dll" ).DisposeObject();
            Assert.Contains( "SampleForm: _Shutdown()", _out.ToString() );
        }

        // Runs the example host in a fresh folder; LogHelper looks for the log file there once per process.
        static string[] RunHostIn(bool withLogFile)
        {
            // A separate process per run gives LogHelper a fresh check, and a new folder keeps one
            // run's log out of the other.
            string dir = Path.Combine( Path.GetTempPath(), Guid.NewGuid().ToString() );
            Directory.CreateDirectory( dir );
            string logPath = Path.Combine( dir, @"C:\infoscope.log" );
            if ( withLogFile )
                File.WriteAllText( logPath, "" );
            // This test assembly is passed as the form code, so FailingForm's throwing OnLoad runs
            // in the host.
            ProcessStartInfo start = new ProcessStartInfo( "mono", "\"" + BinDir + "FormHost.exe\" \"" + BinDir + "InfoMHost.Tests.dll\" \"" + BinDir + "form.xml\"" );
            start.WorkingDirectory = dir;
            start.UseShellExecute = false;
            start.RedirectStandardInput = true;
            start.RedirectStandardOutput = true;
            using ( Process host = Process.Start( start ) )
            {
                host.StandardInput.WriteLine( "XDocument OnLoad" );
                // Closing standard input ends Main's read loop so the host unloads and exits; the
                // output is drained before waiting so the child cannot block on a full pipe.
                host.StandardInput.Close();
                host.StandardOutput.ReadToEnd();
                host.WaitForExit();
            }
            // Without a log file the folder's file list is returned, so an empty array means the
            // run created no file there.
            return File.Exists( logPath ) ? File.ReadAllLines( logPath ) : Directory.GetFiles( dir );
        }

        [Fact]
        public void TraceLog_WrittenOnlyWhenTheLogFileExists()
        {
            string[] lines = RunHostIn( true );
            Assert.Contains( lines, l => l.Contains( "key=\"LoadTarget\" value=\"Entry\"" ) );
            Assert.Contains( lines, l => l.Contains( "key=\"FireEvent\" value=\"Entry: XDocument - OnLoad\"" ) );
            Assert.Contains( lines, l => l.Contains( "&lt;form &amp; failed>" ) );
            Assert.Empty( RunHostIn( false ) );
        }

        [Fact]
        public void ReflectionHelper_CallsAndReadsMembersByName()
        {
            FailingForm formCode = new FailingForm();
            ReflectionHelper.CallFunc( formCode, "_Startup", new object[] { this, _form } );
            Assert.Same( _form, ReflectionHelper.CallGetField( formCode, "_document" ) );
            Assert.Same( _form, ReflectionHelper.CallGetProperty( formCode, "Document" ) );
        }
    }
}
