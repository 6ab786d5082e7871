// The example: does the Ramco VirtualWorks runtime's part for one handler of screen acaddcompinfo_.
// It loads the handler by name, constructs the screen, performs a task, and reads back the session's messages.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Web;
using System.Web.SessionState;
using Plf.Ramco.WebCallout.Interface;
using Ramco.VW.RT.State;
using Ramco.VW.RT.Web.Core;

namespace Example
{
    public class Program
    {
        private readonly IILBO ilbo;
        private readonly IIlboCallOut callOut;
        /// <summary>
        /// The hooks take these by ref and may replace them, and each later hook receives the
        /// replacement, so they are not readonly; launcher and broker start null and only a hook
        /// can set them.
        /// </summary>
        private IContext context;
        private ISessionManager session;
        private IMessage message;
        private IScreenObjectLauncher launcher;
        private IDataBroker broker;
        /// <summary>
        /// One dictionary goes by ref to every hook of every phase, so a value one hook stores is
        /// seen by all the hooks after it.
        /// </summary>
        private Dictionary<string, object> items = new Dictionary<string, object>();

        /// <summary>
        /// The handler must implement IILBO, IIlboCallOut and IContext, or a cast here throws
        /// InvalidCastException. Main reads messages back from its own session, not from this
        /// field, so a hook replacing message by ref does not change what is printed.
        /// </summary>
        private Program(object handler, ISessionManager session)
        {
            ilbo = (IILBO)handler;
            callOut = (IIlboCallOut)handler;
            context = (IContext)handler;
            this.session = session;
            message = session.GetMessageObject();
        }

        /// <summary>
        /// Returns 1 for bad usage or an unknown type name, and 0 otherwise, even when the task
        /// stopped; the last message tells which.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("usage: Example.exe TYPE CONTROL EVENT");
                return 1;
            }
            var session = new SessionManager();
            // The tests show FillMessageObject writes to this session when it is open and does
            // nothing without an HttpContext, so the session must be opened before the call below.
            OpenSession(session);
            // GetType returns null for a missing name, which the check below relies on, but a
            // missing assembly throws from Assembly.Load.
            Type type = Assembly.Load("acaddcompinfo_").GetType(args[0]);
            if (type == null)
            {
                Console.Error.WriteLine("no handler " + args[0] + " in the assembly acaddcompinfo_");
                return 1;
            }
            object handler = Activator.CreateInstance(type);
            var runtime = new Program(handler, session);
            // Because of &&, each phase runs only when the one before ended true, so a false
            // constructor hook skips both task phases.
            bool performed = runtime.Construct() && runtime.PerformTask(args[1], args[2]) && runtime.PerformTaskAsync();
            string task = "task " + args[1] + "/" + args[2] + (performed ? " performed" : " stopped");
            // FillMessageObject is found by name because none of the interfaces declares it; the
            // arguments are the method, the number and the text.
            type.GetMethod("FillMessageObject").Invoke(handler, new object[] { "Example : PerformTask", "ILBO0009", task });
            // The cast holds because SessionManager hands out a Message. Each entry is number,
            // text, method, detail, severity, so a line reads "message ILBO0009 (severity 5) from
            // Example : PerformTask: task btnSave/click performed".
            foreach (string[] each in ((Message)session.GetMessageObject()).Messages)
            {
                Console.WriteLine("message " + each[0] + " (severity " + each[4] + ") from " + each[2] + ": " + each[1]);
            }
            return 0;
        }

        // Puts the session manager into the HTTP session of a new HttpContext.Current, as the runtime keeps it.
        public static void OpenSession(ISessionManager sessionManager)
        {
            var context = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(new StringWriter()));
            var sessionItems = new SessionStateItemCollection();
            sessionItems["SessionManager"] = sessionManager;
            // The session has id "acaddcompinfo_", a 20-minute timeout, cookie mode, in-process
            // mode, and is not read-only.
            SessionStateUtility.AddHttpSessionStateToContext(context, new HttpSessionStateContainer("acaddcompinfo_", sessionItems, new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
            HttpContext.Current = context;
        }

        /// <summary>
        /// Void hooks go through Ran, which always answers true, so only a bool hook answering
        /// false or an exception can stop construction partway.
        /// </summary>
        private bool Construct()
        {
            return Say("Constructor_Start", callOut.Constructor_Start(ref items))
                && Ran("AddViewInfo_Start", () => callOut.AddViewInfo_Start(ref items))
                && Ran("AddViewInfo_After_Context", () => callOut.AddViewInfo_After_Context(ref items, ref session, ref context))
                && Ran("AddViewInfo_End", () => callOut.AddViewInfo_End(ref items, ref session, ref context))
                && Say("Constructor_After_AddViewInfo", callOut.Constructor_After_AddViewInfo(ref items))
                && Ran("InitializeControls_Start", () => callOut.InitializeControls_Start(ref items))
                && Ran("InitializeControls_End", () => callOut.InitializeControls_End(ref items))
                && Say("Constructor_After_InitializeControls", callOut.Constructor_After_InitializeControls(ref items))
                && Say("Constructor_End", callOut.Constructor_End(ref items));
        }

        /// <summary>
        /// url is an out argument of every call, so each hook overwrites it and only
        /// ilbo.PerformTask's value is printed. service starts as the event name and goes by ref,
        /// so a change made in ExecuteService_Start reaches ExecuteService_End. The assignment
        /// inside Say keeps ExecuteService_End's answer for the two hooks after it.
        /// </summary>
        private bool PerformTask(string control, string eventName)
        {
            string url;
            string service = eventName;
            bool serviceResult = false;
            return Say("PerformTask", ilbo.PerformTask(control, eventName, "", out url), url)
                && Say("PerformTask_Start", callOut.PerformTask_Start(control, eventName, "", out url, ref items))
                && Say("PerformTask_After_Context", callOut.PerformTask_After_Context(control, eventName, "", out url, ref items, ref context, ref session, ref message, ref launcher, ref broker))
                && Say("PerformTask_Before_ExecuteService", callOut.PerformTask_Before_ExecuteService(control, eventName, "", out url, ref items, ref context, ref session, ref message, ref launcher, ref broker))
                && Say("ExecuteService_Start", callOut.ExecuteService_Start(ref service))
                && Say("ExecuteService_End", serviceResult = callOut.ExecuteService_End(ref service))
                && Say("PerformTask_After_ExecuteService", callOut.PerformTask_After_ExecuteService(control, eventName, "", out url, ref items, ref context, ref session, ref message, ref launcher, ref broker, ref serviceResult))
                && Say("PerformTask_End", callOut.PerformTask_End(control, eventName, "", out url, ref items, ref context, ref session, ref message, ref launcher, ref broker, ref serviceResult));
        }

        /// <summary>
        /// A completed Task serves as the IAsyncResult and no callback is given. serviceResult
        /// first holds BeginExecuteService_Start's answer, then EndExecuteService_End's; that hook
        /// takes result by ref, and the two hooks after it get whatever it leaves there.
        /// </summary>
        private bool PerformTaskAsync()
        {
            var state = new VWRequestState();
            IAsyncResult result = Task.FromResult(true);
            bool serviceResult = false;
            return Say("BeginPerformTask_Start", callOut.BeginPerformTask_Start(null, state, ref items))
                && Say("BeginPerformTask_After_Context", callOut.BeginPerformTask_After_Context(null, state, ref items, ref context, ref session, ref message, ref launcher, ref broker))
                && Say("BeginPerformTask_Before_ExecuteService", callOut.BeginPerformTask_Before_ExecuteService(null, state, ref items, ref context, ref session, ref message, ref launcher, ref broker))
                && Say("BeginExecuteService_Start", serviceResult = callOut.BeginExecuteService_Start(null, state))
                && Say("BeginPerformTask_After_ExecuteService", callOut.BeginPerformTask_After_ExecuteService(null, state, ref items, ref context, ref session, ref message, ref launcher, ref broker, ref serviceResult))
                && Say("BeginPerformTask_End", callOut.BeginPerformTask_End(null, state, ref items))
                && Say("EndPerformTask_Start", callOut.EndPerformTask_Start(result))
                && Say("EndPerformTask_After_Context", callOut.EndPerformTask_After_Context(result, ref items, ref context, ref session, ref message, ref launcher, ref broker))
                && Say("EndExecuteService_End", serviceResult = callOut.EndExecuteService_End(ref result))
                && Say("EndPerformTask_After_ExecuteService", callOut.EndPerformTask_After_ExecuteService(result, ref items, ref context, ref session, ref message, ref launcher, ref broker, ref serviceResult))
                && Say("EndPerformTask_End", callOut.EndPerformTask_End(result, ref items, ref context, ref session, ref message, ref launcher, ref broker, ref serviceResult));
        }

        /// <summary>
        /// Prints "hook: True" or "hook: False" and returns the answer unchanged, so it fits in the
        /// &amp;&amp; chains; an empty URL prints as target URL "", while null prints nothing.
        /// </summary>
        private static bool Say(string hook, bool answer, string targetURL = null)
        {
            Console.WriteLine(hook + ": " + answer + (targetURL == null ? "" : ", target URL \"" + targetURL + "\""));
            return answer;
        }

        /// <summary>
        /// Lets a void hook join an &amp;&amp; chain; if the hook throws, the exception propagates
        /// and nothing is printed.
        /// </summary>
        private static bool Ran(string hook, Action call)
        {
            call();
            Console.WriteLine(hook + ": ran");
            return true;
        }
    }
}
