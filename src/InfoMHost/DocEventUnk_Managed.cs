using System;
using System.Runtime.InteropServices;

namespace InfoMHost
{
    //형식 라이브러리: 메뉴 프로젝트 | 참조 추가... 메뉴를 이용합니다.
    //도구 | GUID 만들기를 통해 GUID 를 만들 수 있습니다.

    [Guid( "BEB0B366-9F3D-46b0-80EB-F2B234C729E9" ), InterfaceType( ComInterfaceType.InterfaceIsIUnknown )]
    public interface IDocEventUnk_Managed
    {
        /// <summary>
        /// Receives the node GenerateEvent resolves for a DataDOM handler. Object parameters cross
        /// COM as VARIANT.
        /// </summary>
        void SetSiteParam(object vtXmlNode);
        void SetSourceParam(object vtXmlNode);
        void SetParentParam(object vtXmlNode);
        /// <summary>
        /// These strings marshal as LPWStr pointers, not BSTR.
        /// </summary>
        void SetOperationParam([MarshalAs(UnmanagedType.LPWStr)] string bstrOperation);
        void SetOldValue([MarshalAs(UnmanagedType.LPWStr)] string oldValue);
        void SetNewValue([MarshalAs(UnmanagedType.LPWStr)] string newValue);
        void InitObject([MarshalAs( UnmanagedType.IDispatch )]object pDisp);
    }
}
