/*
 * ShowGlobalOverlay returns an IDisposable that ends the overlay. Caller file, line and member are
 * filled by caller-info attributes unless passed.
 */
using System;
using System.Runtime.CompilerServices;

namespace BrivaRix.Common.Screens.Overlay
{
    public interface ILoadingOverlayManager : IDisposable
    {
        IDisposable ShowGlobalOverlay(string contextName = null, [CallerFilePath] string filePath = null, [CallerLineNumber] int lineNumber = 0, [CallerMemberName] string memberName = "");

        LoadingOverlay CreateNew();

        bool IsShowing { get; }

        void Initialize();
    }
}
