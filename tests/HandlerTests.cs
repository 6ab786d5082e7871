/*
 * Each xUnit theory runs once per handler type in Handlers, loads it by name and drives it through
 * IILBO, IIlboCallOut and IContext, or by reflection for FillMessageObject. The asserts pin the
 * handlers' present answers, such as true from the bool hooks and "" for URLs. Parallel runs are
 * disabled because tests swap the process-wide Console.Out and Console.Error and set
 * HttpContext.Current, restoring them in finally blocks. The last tests run Example.Program.Main
 * end to end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Web;
using System.Xml;
using Plf.Ramco.WebCallout.Interface;
using Ramco.VW.RT.State;
using Ramco.VW.RT.Web.Core;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace acaddcompinfo_.Tests
{
    // Each test drives both handlers of screen acaddcompinfo_ through the runtime's interfaces, as the runtime does.
    public class HandlerTests
    {
        /// <summary>
        /// Each row is a one-element array bound to the theory's typeName parameter.
        /// </summary>
        public static IEnumerable<object[]> Handlers()
        {
            yield return new object[] { "acaddcompinfo_.ScreenIlboHandler" };
            yield return new object[] { "acaddcompinfo_.IlboScreenHandler" };
        }

        private static object Load(string typeName)
        {
            // With true, GetType throws instead of returning null, so a misspelt row fails here
            // rather than as a NullReferenceException later; the assembly is found through
            // ScreenIlboHandler.
            return Activator.CreateInstance(typeof(ScreenIlboHandler).Assembly.GetType(typeName, true));
        }

        /// <summary>
        /// Hooks are called in both argument forms, a Dictionary and a Hashtable, alternating, so
        /// both overloads are exercised; void hooks pass by not throwing.
        /// </summary>
        [Theory, MemberData(nameof(Handlers))]
        public void ConstructionHooksGoOnInBothContextForms(string typeName)
        {
            IIlboCallOut callOut = (IIlboCallOut)Load(typeName);
            var items = new Dictionary<string, object>();
            var table = new Hashtable();
            ISessionManager session = new SessionManager();
            IContext context = (IContext)callOut;

            Assert.True(callOut.Constructor_Start(ref items));
            Assert.True(callOut.Constructor_Start(ref table));
            callOut.AddViewInfo_Start(ref items);
            callOut.AddViewInfo_After_Context(ref table, ref session, ref context);
            callOut.AddViewInfo_End(ref items, ref session, ref context);
            Assert.True(callOut.Constructor_After_AddViewInfo(ref items));
            Assert.True(callOut.Constructor_After_AddViewInfo(ref table));
            callOut.InitializeControls_Start(ref items);
            callOut.InitializeControls_End(ref table);
            Assert.True(callOut.Constructor_After_InitializeControls(ref items));
            Assert.True(callOut.Constructor_After_InitializeControls(ref table));
            Assert.True(callOut.Constructor_End(ref items));
            Assert.True(callOut.Constructor_End(ref table));
            ((IILBO)callOut).ResetControls();
            callOut.ResetControls_Start(ref items);
            callOut.ResetControls_End(ref table);
        }

        /// <summary>
        /// Every bool answer must be true, and the URL must come back "" from ilbo.PerformTask,
        /// PerformTask_Start and PerformTask_End; it is not checked after the middle hooks.
        /// </summary>
        [Theory, MemberData(nameof(Handlers))]
        public void TaskHooksGoOnWithNoTargetUrl(string typeName)
        {
            object handler = Load(typeName);
            IILBO ilbo = (IILBO)handler;
            IIlboCallOut callOut = (IIlboCallOut)handler;
            var items = new Dictionary<string, object>();
            var table = new Hashtable();
            IContext context = (IContext)handler;
            ISessionManager session = new SessionManager();
            IMessage message = session.GetMessageObject();
            IScreenObjectLauncher launcher = null;
            IDataBroker broker = null;
            bool serviceResult = true;
            string service = "acaddcmpinfsr";
            string url;

            Assert.True(ilbo.PerformTask("btnSave", "click", "", out url));
            Assert.Equal("", url);
            Assert.True(callOut.PerformTask_Start("btnSave", "click", "", out url, ref table));
            Assert.Equal("", url);
            Assert.True(callOut.PerformTask_After_Context("btnSave", "click", "", out url, ref items, ref context, ref session, ref message, ref launcher, ref broker));
            Assert.True(callOut.PerformTask_Before_ExecuteService("btnSave", "click", "", out url, ref items, ref context, ref session, ref message, ref launcher, ref broker));
            Assert.True(callOut.ExecuteService_Start(ref service));
            Assert.True(callOut.ExecuteService_End(ref service));
            Assert.True(callOut.PerformTask_After_ExecuteService("btnSave", "click", "", out url, ref items, ref context, ref session, ref message, ref launcher, ref broker, ref serviceResult));
            Assert.True(callOut.PerformTask_End("btnSave", "click", "", out url, ref table, ref context, ref session, ref message, ref launcher, ref broker, ref serviceResult));
            Assert.Equal("", url);
            // Within one Assert.True, && stops at the first false, so later hooks are skipped but
            // the assert still fails.
            Assert.True(ilbo.PreProcess1() && ilbo.PreProcess2() && ilbo.PreProcess3());
            Assert.True(callOut.PreProcess1_Start(ref items) && callOut.PreProcess1_End(ref items));
            Assert.True(callOut.PreProcess2_Start(ref items) && callOut.PreProcess2_After_ExecuteService(ref items) && callOut.PreProcess2_End(ref table));
            Assert.True(callOut.PreProcess3_Start(ref items) && callOut.PreProcess3_After_ExecuteService(ref items) && callOut.PreProcess3_End(ref table));
        }

        /// <summary>
        /// A completed Task is the IAsyncResult; EndExecuteService_End takes done by ref, and
        /// whatever it leaves goes to the last two hooks.
        /// </summary>
        [Theory, MemberData(nameof(Handlers))]
        public void AsyncTaskHooksGoOn(string typeName)
        {
            IIlboCallOut callOut = (IIlboCallOut)Load(typeName);
            var items = new Dictionary<string, object>();
            var state = new VWRequestState();
            IAsyncResult done = Task.FromResult(true);
            IContext context = (IContext)callOut;
            ISessionManager session = new SessionManager();
            IMessage message = session.GetMessageObject();
            IScreenObjectLauncher launcher = null;
            IDataBroker broker = null;
            bool serviceResult = true;

            Assert.True(callOut.BeginPerformTask_Start(null, state, ref items));
            Assert.True(callOut.BeginPerformTask_After_Context(null, state, ref items, ref context, ref session, ref message, ref launcher, ref broker));
            Assert.True(callOut.BeginPerformTask_Before_ExecuteService(null, state, ref items, ref context, ref session, ref message, ref launcher, ref broker));
            Assert.True(callOut.BeginExecuteService_Start(null, state));
            Assert.True(callOut.BeginPerformTask_After_ExecuteService(null, state, ref items, ref context, ref session, ref message, ref launcher, ref broker, ref serviceResult));
            Assert.True(callOut.BeginPerformTask_End(null, state, ref items));
            Assert.True(callOut.EndPerformTask_Start(done));
            Assert.True(callOut.EndPerformTask_After_Context(done, ref items, ref context, ref session, ref message, ref launcher, ref broker));
            Assert.True(callOut.EndExecuteService_End(ref done));
            Assert.True(callOut.EndPerformTask_After_ExecuteService(done, ref items, ref context, ref session, ref message, ref launcher, ref broker, ref serviceResult));
            Assert.True(callOut.EndPerformTask_End(done, ref items, ref context, ref session, ref message, ref launcher, ref broker, ref serviceResult));
        }

        /// <summary>
        /// Pins the defaults: no control, an empty data item, one instance, and no variable in
        /// either form. SetDataItem comes last and is not read back, so writing "RAMCO" need only
        /// not throw.
        /// </summary>
        [Theory, MemberData(nameof(Handlers))]
        public void DataAnswersTheRuntimeDefaults(string typeName)
        {
            object handler = Load(typeName);
            IILBO ilbo = (IILBO)handler;
            IIlboCallOut callOut = (IIlboCallOut)handler;
            var items = new Dictionary<string, object>();
            string variable = "ouinstance";

            Assert.Null(ilbo.GetControl("txtCompanyCode"));
            Assert.Equal("", ilbo.GetDataItem("hdrlink", "companycode", 1));
            Assert.Equal(1, ilbo.GetDataItemInstances("hdrlink", "companycode"));
            Assert.Null(ilbo.GetVariable(variable));
            Assert.Null(callOut.GetVariable(ref variable, ref items));
            ilbo.SetDataItem("hdrlink", "companycode", 1, "RAMCO");
        }

        /// <summary>
        /// An empty screen element goes to all three data calls, which pass by not throwing; only
        /// GetDisplayURL's "" is checked.
        /// </summary>
        [Theory, MemberData(nameof(Handlers))]
        public void ScreenDataRunsWithNoDisplayUrl(string typeName)
        {
            IILBO ilbo = (IILBO)Load(typeName);
            XmlNode screen = new XmlDocument().CreateElement("screen");

            ilbo.GetScreenData("acaddcompinfo_", screen);
            ilbo.UpdateScreenData("acaddcompinfo_", screen);
            ilbo.GetTaskData("acaddcompinfo_", "acaddcmpinfsr", screen);
            Assert.Equal("", ilbo.GetDisplayURL("acaddcompinfo_"));
        }

        /// <summary>
        /// After "RAMCO" is written under "companycode", GetContextValue is expected to answer the
        /// boolean true rather than the value written, and both hooks null.
        /// </summary>
        [Theory, MemberData(nameof(Handlers))]
        public void ContextAnswersAsWritten(string typeName)
        {
            object handler = Load(typeName);
            IContext context = (IContext)handler;
            IIlboCallOut callOut = (IIlboCallOut)handler;
            var items = new Dictionary<string, object>();
            string name = "companycode";
            object value = "RAMCO";

            context.SetContextValue(name, value);
            callOut.SetContextValue_Start(ref name, ref value, ref items);
            Assert.Equal(true, context.GetContextValue(name));
            Assert.Null(callOut.GetContextValue_Start(ref name, ref items));
            Assert.Null(callOut.GetContextValue_End(ref name, ref items));
        }

        [Theory, MemberData(nameof(Handlers))]
        public void FillMessageObjectWritesToTheSessionsMessageObject(string typeName)
        {
            object handler = Load(typeName);
            var session = new SessionManager();
            // The finally clears Current even if Invoke throws, so no later test sees this
            // session.
            Example.Program.OpenSession(session);
            try
            {
                handler.GetType().GetMethod("FillMessageObject").Invoke(handler, new object[] { "m", "ILBO0009", "text" });
            }
            finally
            {
                HttpContext.Current = null;
            }

            var message = Assert.Single(((Message)session.GetMessageObject()).Messages);
            // Message stores number, text, method, detail, severity, so "m", "ILBO0009", "text"
            // come back reordered with an empty detail and severity "5".
            Assert.Equal(new[] { "ILBO0009", "text", "m", "", "5" }, message);
        }

        /// <summary>
        /// Passes when nothing throws; an exception inside the handler would arrive wrapped in a
        /// TargetInvocationException from Invoke.
        /// </summary>
        [Theory, MemberData(nameof(Handlers))]
        public void FillMessageObjectWithNoHttpContextIsIgnored(string typeName)
        {
            object handler = Load(typeName);
            HttpContext.Current = null;

            handler.GetType().GetMethod("FillMessageObject").Invoke(handler, new object[] { "m", "ILBO0009", "text" });
        }

        [Theory, MemberData(nameof(Handlers))]
        public void ExampleRunsTheHandlerAndReadsBackTheSessionsMessage(string typeName)
        {
            // Main's trace goes to Console.Out, captured here and restored in the finally, which
            // also clears the session Main opened.
            var output = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(output);
            try
            {
                Assert.Equal(0, Example.Program.Main(new[] { typeName, "btnSave", "click" }));
            }
            finally
            {
                Console.SetOut(console);
                HttpContext.Current = null;
            }

            // One line from each phase is checked; the message says "performed" only when every
            // chain ended true.
            Assert.Contains("Constructor_End: True", output.ToString());
            Assert.Contains("PerformTask: True, target URL \"\"", output.ToString());
            Assert.Contains("BeginPerformTask_After_ExecuteService: True", output.ToString());
            Assert.Contains("EndPerformTask_End: True", output.ToString());
            Assert.Contains("message ILBO0009 (severity 5) from Example : PerformTask: task btnSave/click performed", output.ToString());
        }

        /// <summary>
        /// Main opens its session before looking up the type, so Current must be cleared even
        /// though it returns 1.
        /// </summary>
        [Fact]
        public void ExampleRefusesANameThatIsNoHandler()
        {
            var error = new StringWriter();
            TextWriter console = Console.Error;
            Console.SetError(error);
            try
            {
                Assert.Equal(1, Example.Program.Main(new[] { "acaddcompinfo_.NoSuchHandler", "btnSave", "click" }));
            }
            finally
            {
                Console.SetError(console);
                HttpContext.Current = null;
            }

            // Trim drops the line end that WriteLine adds.
            Assert.Equal("no handler acaddcompinfo_.NoSuchHandler in the assembly acaddcompinfo_", error.ToString().Trim());
        }
    }
}
