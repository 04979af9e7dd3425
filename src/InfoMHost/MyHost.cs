/*
 * Exposes a COM-visible host that loads a script assembly described by an XML descriptor and
 * routes host events to its handler methods. LoadTarget must run first: it reads the guid, temp
 * path and script name, finds the class marked with InfoPathNamespaceAttribute, creates it, and
 * calls its _Startup with the application and document. FireEvent then uses ReflectionHelper to
 * find methods whose InfoPathEventHandlerAttribute matches the event and invokes them with the
 * event parameter. DisposeObject calls _Shutdown on the same instance. GetExtensionObject hands
 * the instance back to the caller.
 */
using System;
using System.Runtime.InteropServices;

using System.Reflection;
using System.Windows.Forms;

using System.Collections;

using Microsoft.Office.Interop.InfoPath.SemiTrust;

using System.Security;
using System.Security.Policy;
using System.Security.Permissions;
using System.Xml;

//형식 라이브러리: 메뉴 프로젝트 | 참조 추가... 메뉴를 이용합니다.
//도구 | GUID 만들기를 통해 GUID 를 만들 수 있습니다.

namespace InfoMHost
{
    /// <summary>
    /// AutoDual exposes a dual interface, and the DispId values below give late-bound callers fixed
    /// dispatch ids for the four entry points.
    /// </summary>
    [Guid( "A669FE4C-26AA-42d5-BE0D-6D0779BDF468" )]
    [ClassInterface( ClassInterfaceType.AutoDual )]
    public class MyHost
    {
        private string _domainName;
        private string _asmFileName;
        private string _tmpPath;
        private string _startupClass;
        private object _pDoc;

        /// <summary>
        /// Holds the loaded script instance; it stays null until LoadTarget succeeds, and every
        /// entry point checks it or passes it on.
        /// </summary>
        private object _infoModule = null; // Managed Object 보관
        private ArrayList _arrMethod = new ArrayList();

        public MyHost()
        {
        }

        //InfoPath 솔루션 메서드를 호출할 때 사용됩니다.
        [DispId( 4097 )]
        public bool FireEvent(string evtSource, string evtType, string matchPath, object evtParam, object relatedNode)
        {
            LogHelper.WRITE_RELEASE_ITER_LOG("FireEvent", "Entry: " + evtSource + " - " + evtType);
            if ( _infoModule == null )
                return false;

            // Document-level events are matched on EventType alone, because no match path applies
            // to them.
            if ( evtSource == "XDocument" )
            {
                LogHelper.WRITE_RELEASE_ITER_LOG("FireEvent", evtSource + ": GetMethodByAttr before");
                MethodInfo aMethod = ReflectionHelper.GetMethodByAttr( _infoModule,
                                                                       typeof( InfoPathEventHandlerAttribute ), // custom property를 소유하는 속성 타입
                                                                       "EventType", // custom property name
                                                                       evtType ); // 요청 custom property value
                if ( aMethod == null )
                {
                    LogHelper.WRITE_RELEASE_ITER_LOG("FireEvent", evtSource + ": GetMethodByAttr - notFound");
                    return false;
                }

                LogHelper.WRITE_RELEASE_ITER_LOG("FireEvent", evtSource + ": aMethod.Invoke - Invoke before");
                // A throwing handler is only logged, and the method still returns true because a
                // handler was found.
                try
                {
                    aMethod.Invoke( _infoModule, new object[] { evtParam } );
                }
                catch ( Exception ex )
                {
                    LogHelper.WRITE_RELEASE_ITER_LOG("FireEvent", evtSource + ": Exception occurred: " + ex.ToString());
                }
                LogHelper.WRITE_RELEASE_ITER_LOG("FireEvent", evtSource + ": aMethod.Invoke - Invoke after");
                return true;
            }
            else
            if ( evtSource == "Button" )
            {
                LogHelper.WRITE_RELEASE_ITER_LOG("FireEvent", evtSource + ": GetMethodByAttr before");
                // A button handler must match both MatchPath and EventType, pair by pair in this
                // order, through the array overload of GetMethodByAttr.
                string[] checkNames = new string[] { "MatchPath", "EventType" };
                string[] checkValues = new string[] { matchPath, evtType };
                MethodInfo aMethod = null;
                try
                {
                    aMethod = ReflectionHelper.GetMethodByAttr( _infoModule,
                                                                           typeof( InfoPathEventHandlerAttribute ),
                                                                           checkNames, checkValues );
                }
                catch ( Exception ex )
                {
                    MessageBox.Show(ex.ToString(), "InfoScope");
                }

                if ( aMethod == null )
                {
                    LogHelper.WRITE_RELEASE_ITER_LOG("FireEvent", "aMethod == null");
                    return false;
                }

                LogHelper.WRITE_RELEASE_ITER_LOG("FireEvent", evtSource + ": aMethod.Invoke - Invoke before");
                // Unlike the XDocument branch, this call has no try block, so a handler exception
                // reaches the COM caller.
                aMethod.Invoke( _infoModule, new object[] { evtParam } );
                LogHelper.WRITE_RELEASE_ITER_LOG("FireEvent", evtSource + ": aMethod.Invoke - Invoke after");

                return true;
            }
            else
            if ( evtSource == "DataDOM" )
            {
                // The context carries everything dataDomProcessDelegate needs through
                // EnumMethodsByAttr's single object argument.
                DataDOMParamContext objContext = new DataDOMParamContext();
                objContext.Instance = _infoModule;
                objContext.MemberNames = new string[] { "MatchPath", "EventType" };
                objContext.MemberValues = new string[] { matchPath, evtType };
                objContext.EventParam = evtParam;
                objContext.RelatedNode = relatedNode;
                // The pattern strips prefixes such as "my:", so "/my:root/my:field" becomes
                // "/root/field" before paths are compared.
                objContext.ReplaceNSReg = new System.Text.RegularExpressions.Regex( "([a-z]|[A-Z]|[0-9])*:",
                                                                                        System.Text.RegularExpressions.RegexOptions.Compiled |
                                                                                        System.Text.RegularExpressions.RegexOptions.IgnoreCase );

                try
                {
                    // Enumeration stops at the first handler for which the delegate returns true,
                    // so at most one handler runs per event.
                    if ( ReflectionHelper.EnumMethodsByAttr( _infoModule,
                                                             typeof( InfoPathEventHandlerAttribute ),
                                                             new EnumAttrMethodDelegate( this.dataDomProcessDelegate ),
                                                             objContext ) )
                        return true;
                }
                catch ( Exception ex )
                {
                    MessageBox.Show(ex.ToString(), "InfoScope");
                }

                return false;
            }

            return false;
        }

        /// <summary>
        /// Match evaluator for ReplaceNSReg; returning an empty string removes every matched
        /// prefix.
        /// </summary>
        internal string RegExpReplaceEmpty(System.Text.RegularExpressions.Match aMatch)
        {
            return string.Empty;
        }

        /// <summary>
        /// Callback for EnumMethodsByAttr. For each name/value pair in the context, it scans the
        /// attribute's public properties and stops at the first pair that fails. MatchPath is
        /// compared with GenerateEvent, which can call SetSiteParam on the event before the
        /// following EventType pair is checked. When every pair passes, it invokes the handler with
        /// the event parameter and returns true.
        /// </summary>
        protected bool dataDomProcessDelegate(MethodInfo method, object customAttr, object objContext)
        {
            DataDOMParamContext ctx = (DataDOMParamContext)objContext;
            bool found = false;
            int valueIndex = 0;

            foreach ( string checkName in ctx.MemberNames )
            {
                // MemberValues must be at least as long as MemberNames, since the two arrays are
                // walked in step.
                string checkValue = ctx.MemberValues[valueIndex++];
                found = false;

                PropertyInfo[] propList = customAttr.GetType().GetProperties	// InfoPathEventHandler의 속성을
                                              ( BindingFlags.Instance | BindingFlags.Public ); // 나열
                foreach ( PropertyInfo aProp in propList ) // 각 속성들을
                {
                    object value = aProp.GetValue( customAttr, null );
                    // A property that reads null can never match, so it is skipped.
                    if ( value == null )
                        continue;
                    if ( aProp.Name == "MatchPath" && checkName == "MatchPath" )
                    {
                        string tempValue = value.ToString();
                        string matchPathWithoutNS = ctx.ReplaceNSReg.Replace( tempValue,
                                                    new System.Text.RegularExpressions.MatchEvaluator(
                                                        this.RegExpReplaceEmpty ) );
                        // Leading and trailing slashes are trimmed from both sides, so
                        // "/root/field/" and "root/field" compare equal.
                        matchPathWithoutNS = matchPathWithoutNS.Trim( new char[] { '/' } );
                        string checkValueTrimmed = checkValue.Trim( new char[] { '/' } );
                        // There is no break after this, but no later property can take either
                        // branch for this pair, so the GenerateEvent result stands as the pair's
                        // outcome.
                        found = GenerateEvent( checkValueTrimmed, matchPathWithoutNS, tempValue, ctx );
                    }
                    else
                    if ( aProp.Name == checkName &&	// 요청 속성명과 같고
                            value.ToString() == checkValue ) // 전달값과 같으면
                    {
                        found = true; // 찾음. (속성속성명으로 셋패됨)
                        break;
                    }
                } // foreach

                if ( !found )
                    break;
            } // foreach

            if ( found )
            {
                method.Invoke( ctx.Instance, new object[] { ctx.EventParam } );
                return true;
            }

            return false;
        }

        /// <summary>
        /// Sets the event's site node for a handler's match path and reports whether that node
        /// could be found. tempValue is the event's trimmed path, matchPathWithoutNS is the
        /// handler's path without prefixes, and orgHandler is the handler's path as declared. The
        /// cast to DataDOMEvent throws when the event parameter is of another type.
        /// </summary>
        private bool GenerateEvent(string tempValue, string matchPathWithoutNS, string orgHandler, object objContext)
        {
            DataDOMParamContext ctx = (DataDOMParamContext)objContext;
            DataDOMEvent dataDOMEvt = (DataDOMEvent)ctx.EventParam;
            IXMLDOMNode pRelatedNode = (IXMLDOMNode)ctx.RelatedNode;

            IXMLDOMNode pSiteParam = pRelatedNode;
            // When the event path does not contain the handler path, the handler node is searched
            // below the related node instead of above it.
            if ( tempValue.IndexOf( matchPathWithoutNS ) == -1 )
            {
                // group이나 field명이 아니라 마스터 문서 명이 그대로 넘어왔으면
                // 그 자체가 이벤트 해당 문서
                string findString = @".//" + orgHandler.TrimStart( '/' );
                IXMLDOMNode pFoundNode = null;
                try
                {
                    pFoundNode = pRelatedNode.selectSingleNode( findString );
                }
                catch ( Exception ex )
                {
                    MessageBox.Show(ex.ToString());
                    LogHelper.WRITE_RELEASE_ITER_LOG("GenerateEvent", "pRelatedNode.selectSingleNode: " + findString);
                }
                if ( pFoundNode == null )
                    return false;
                pSiteParam = pFoundNode;

                // SetSiteParam is called only when the event object also implements
                // IDocEventUnk_Managed; otherwise a match still returns true without setting the
                // site.
                IDocEventUnk_Managed inViewer = dataDOMEvt as IDocEventUnk_Managed;
                if ( inViewer != null )
                    inViewer.SetSiteParam( pSiteParam );
                return true;
            }
            else
            {
                // Walks up one node for each path segment dropped. For example, with event
                // "root/group/field" and handler "root/group", one step leaves "root/group" and
                // the parent of the related node becomes the site.
                while ( true )
                {
                    if ( tempValue.EndsWith( matchPathWithoutNS ) )   // 루프종료 조건식
                    {
                        IDocEventUnk_Managed inViewer = dataDOMEvt as IDocEventUnk_Managed;
                        if ( inViewer != null )
                            inViewer.SetSiteParam( pSiteParam );
                        break;
                    }

                    // A path with no slash left reduces to empty, meaning the handler path was
                    // never reached as a suffix.
                    tempValue = StringEx.ReduceStringSplit( tempValue, '/' );
                    if ( tempValue == "" )
                        return false;

                    pSiteParam = pSiteParam.parentNode;
                    if ( pSiteParam == null ) // node not found
                        return false;
                }

                return true;
            }
        }

        [DispId( 4098 )]
        public void DisposeObject()
        {
            // Passing null for the params argument calls _Shutdown with no arguments.
            if ( _infoModule != null )
                ReflectionHelper.CallFunc( _infoModule, "_Shutdown", null );
        }

        [DispId( 4099 )]
        public void LoadTarget(
            [MarshalAs( UnmanagedType.IDispatch )]object pApp,
            [MarshalAs( UnmanagedType.IDispatch )]object pDoc,
            string infoXMLText
            )
        {
            LogHelper.WRITE_RELEASE_ITER_LOG("LoadTarget", "Entry");
            // Kept for the lifetime of the host; _Startup receives the same object.
            _pDoc = pDoc;

            LogHelper.WRITE_RELEASE_ITER_LOG("LoadTarget", "xmlDoc.LoadXml( infoXMLText ) - before");
            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, the descriptor cannot pull in external entities or DTDs while it
            // loads.
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml( infoXMLText );

            // Each of these nodes must exist, or SelectSingleNode returns null and reading
            // InnerText throws before anything is loaded.
            _domainName = xmlDoc.SelectSingleNode( @"/info/guid" ).InnerText;
            _tmpPath = xmlDoc.SelectSingleNode( @"/info/tempPath" ).InnerText;
            _asmFileName = xmlDoc.SelectSingleNode( @"/info/scripts/item/name" ).InnerText;
            LogHelper.WRITE_RELEASE_ITER_LOG("LoadTarget", "xmlDoc.LoadXml( infoXMLText ) - end");

            // Plain concatenation, so tempPath must already end with a path separator, e.g.
            // "C:\tmp\" + "a.dll".
            string fileName = _tmpPath + _asmFileName;

            LogHelper.WRITE_RELEASE_ITER_LOG("LoadTarget", "GetClassNameByAttr - before");
            // The full type name returned here is the name CreateInstanceFromAndUnwrap needs
            // below.
            _startupClass = ReflectionHelper.GetClassNameByAttr( fileName, _asmFileName,
                                                                 typeof( InfoPathNamespaceAttribute ) );
            // With no marked class, _infoModule stays null, and FireEvent then always returns
            // false.
            if ( _startupClass == string.Empty )
            {
                LogHelper.WRITE_RELEASE_ITER_LOG("LoadTarget", "_startupClass == string.Empty");
                return;
            }

            try
            {
                LogHelper.WRITE_RELEASE_ITER_LOG("LoadTarget", "CreateInstanceFromAndUnwrap - before");
                // Loads the assembly from the file path into the current AppDomain and creates the
                // startup class through its parameterless constructor.
                _infoModule = AppDomain.CurrentDomain.CreateInstanceFromAndUnwrap( fileName, _startupClass );
                LogHelper.WRITE_RELEASE_ITER_LOG("LoadTarget", "CreateInstanceFromAndUnwrap - after");
                ReflectionHelper.CallFunc( _infoModule, "_Startup", new object[] { pApp, pDoc } );
                LogHelper.WRITE_RELEASE_ITER_LOG("LoadTarget", "ReflectionHelper.CallFunc - after");
            }
            catch ( Exception ex )
            {
                // A failure in creation or in _Startup is only shown; if creation succeeded but
                // _Startup threw, _infoModule is still set and events are still routed to it.
                MessageBox.Show(ex.ToString(), "InfoScope");
            }

            InitMethodList();
        }

        [DispId( 4100 )]
        [return: MarshalAs( UnmanagedType.IDispatch )]
        public object GetExtensionObject()
        {
            return _infoModule;
        }

        void InitMethodList()
        {
        }
    }
}
