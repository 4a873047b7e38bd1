// Stand-in for Visual Studio 2005: reads a .AddIn file, creates its add-in class and hosts its tool window and Output panes.
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Windows.Forms;
using System.Xml;

using EnvDTE;
using EnvDTE80;
using Extensibility;

namespace DevEnv
{
    public class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            XmlDocument addInFile = new XmlDocument();
            addInFile.LoadXml(File.ReadAllText(args[0]));
            string assembly = addInFile.GetElementsByTagName("Assembly")[0].InnerText;
            string className = addInFile.GetElementsByTagName("FullClassName")[0].InnerText;

            IDTExtensibility2 addIn = (IDTExtensibility2)Assembly.LoadFrom(assembly).CreateInstance(className);
            ToolWindows windows = new ToolWindows();
            Array custom = new object[0];
            addIn.OnConnection(StandIn.Of(typeof(DTE2), new Host(windows)), ext_ConnectMode.ext_cm_Startup, null, ref custom);

            // run until the add-in's tool window is closed
            if (windows.Form != null)
            {
                windows.Form.FormClosed += delegate { Application.ExitThread(); };
                Application.Run();
            }
        }
    }

    // StandIn: an automation interface whose calls go to the member of the same name of a plain object
    public class StandIn : RealProxy
    {
        private object _Target;

        private StandIn(Type type, object target) : base(type)
        {
            _Target = target;
        }

        public static object Of(Type type, object target)
        {
            return new StandIn(type, target).GetTransparentProxy();
        }

        public override IMessage Invoke(IMessage msg)
        {
            IMethodCallMessage call = (IMethodCallMessage)msg;
            object[] args = call.Args;
            try
            {
                MethodInfo method = _Target.GetType().GetMethod(call.MethodName);
                if (method == null)
                {
                    throw new NotImplementedException(call.MethodName);
                }
                object result = method.Invoke(_Target, args);
                return new ReturnMessage(result, args, args.Length, call.LogicalCallContext, call);
            }
            catch (TargetInvocationException e)
            {
                return new ReturnMessage(e.InnerException, call);
            }
            catch (Exception e)
            {
                return new ReturnMessage(e, call);
            }
        }
    }

    // Host: DTE2
    public class Host
    {
        private object _Windows;

        public Host(ToolWindows windows)
        {
            _Windows = StandIn.Of(typeof(Windows2), windows);
        }

        public string Version
        {
            get { return "8.0"; }
        }

        public object Windows
        {
            get { return _Windows; }
        }
    }

    // ToolWindows: Windows2, with the Output window and the add-in's tool window
    public class ToolWindows
    {
        public Form Form;
        private object _OutputWindow = StandIn.Of(typeof(Window), new HostWindow(null, StandIn.Of(typeof(OutputWindow), new Output())));

        public object CreateToolWindow2(object addIn, string assembly, string progId, string caption, string guid, ref object control)
        {
            control = Assembly.LoadFrom(assembly).CreateInstance(progId);
            ((Control)control).Dock = DockStyle.Fill;
            Form = new Form();
            Form.Text = caption;
            Form.ClientSize = ((Control)control).Size;
            Form.Controls.Add((Control)control);
            return StandIn.Of(typeof(Window), new HostWindow(Form, control));
        }

        // Item(vsWindowKindOutput) is the only window the add-in asks for
        public object Item(object index)
        {
            // Any index gives the Output window in this stub, unlike Visual Studio, whose
            // Windows.Item returns the window that matches the given kind or index.
            return _OutputWindow;
        }
    }

    // HostWindow: Window
    public class HostWindow
    {
        private Form _Form;
        private object _Object;

        public HostWindow(Form form, object obj)
        {
            _Form = form;
            _Object = obj;
        }

        public object Object
        {
            get { return _Object; }
        }

        public bool Visible
        {
            set { _Form.Visible = value; }
        }
    }

    // Output: OutputWindow and its OutputWindowPanes
    public class Output
    {
        private object _Panes;
        private ArrayList _PaneList = new ArrayList();

        public Output()
        {
            _Panes = StandIn.Of(typeof(OutputWindowPanes), this);
        }

        public object OutputWindowPanes
        {
            get { return _Panes; }
        }

        public object Add(string name)
        {
            object pane = StandIn.Of(typeof(OutputWindowPane), new Pane(name));
            _PaneList.Add(pane);
            return pane;
        }

        public IEnumerator GetEnumerator()
        {
            return _PaneList.GetEnumerator();
        }
    }

    // Pane: OutputWindowPane, printed on standard output
    public class Pane
    {
        private string _Name;

        public Pane(string name)
        {
            _Name = name;
        }

        public string Name
        {
            get { return _Name; }
        }

        /// <summary>
        /// Activate does nothing here, whereas in Visual Studio it brings the pane to the front of
        /// the Output window.
        /// </summary>
        public void Activate()
        {
        }

        public void OutputString(string text)
        {
            // Each call prints a whole line on standard output with the pane name in front, while
            // Visual Studio's OutputString adds the text to the pane as given, with no line break.
            Console.WriteLine(String.Format("{0}: {1}", _Name, text));
        }
    }
}
