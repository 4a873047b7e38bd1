using System;
using System.Reflection;

using EnvDTE;
using EnvDTE80;
using Extensibility;

namespace BriveVo.VSPlugin
{
    // Connect: the add-in class that Visual Studio creates from TaldaRio.AddIn
    public class Connect : IDTExtensibility2
    {
        /// <summary>
        /// Passed to CreateToolWindow2 as the tool window's identity, so keep it the same from one
        /// build to the next.
        /// </summary>
        private const string TOOL_WINDOW_GUID = "{8a0c4bc7-e9f2-4e93-9711-b9347a872cec}";

        /// <summary>
        /// Creates and shows the tool window on every connection, whatever the value of
        /// connectMode.
        /// </summary>
        public void OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref Array custom)
        {
            DTE2 dte = (DTE2)application;
            Windows2 windows = (Windows2)dte.Windows;

            // host our tasks control in a tool window of its own
            object control = null;
            // The type name must be TasksControl's full name in this assembly. The new instance
            // comes back through control.
            Window window = windows.CreateToolWindow2((AddIn)addInInst, Assembly.GetExecutingAssembly().Location,
                "BriveVo.VSPlugin.TasksControl", "ExtremePlanner", TOOL_WINDOW_GUID, ref control);

            // the control needs the DTE for its output pane and user agent before it loads
            ((TasksControl)control).SetDTE(dte);
            window.Visible = true;
        }

        public void OnDisconnection(ext_DisconnectMode disconnectMode, ref Array custom)
        {
        }

        public void OnAddInsUpdate(ref Array custom)
        {
        }

        public void OnStartupComplete(ref Array custom)
        {
        }

        public void OnBeginShutdown(ref Array custom)
        {
        }
    }
}
