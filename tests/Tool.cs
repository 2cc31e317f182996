using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace com.cydalix.filter.config.Tests
{
    /// <summary>
    /// Starts the tool's entry point as a user would and works its windows in order: each step
    /// waits until a window with its caption is on top, then acts on it. A job test runs in a mono
    /// process of its own, started from this test assembly, so that the tool finds the files it
    /// installs beside the running program and keeps its remembered folder apart.
    /// </summary>
    internal sealed class Tool
    {
        public const string CONFIG_WINDOW = "PINsafe RDS Web Filter Configuration";
        public const string CLOSING = "The program will quit without saving changes. Do you want to continue?";
        private const string CHILD = "PINSAFE_TOOL_TEST";

        private readonly Queue<KeyValuePair<string, Action<Form>>> steps = new Queue<KeyValuePair<string, Action<Form>>>();
        private Exception stepError;

        /// <summary>
        /// The caption and text of each message box that was answered, in order.
        /// </summary>
        public readonly List<string> Messages = new List<string>();

        /// <summary>
        /// In the test runner, runs the calling test again in a process of its own, fails if it
        /// fails there, and returns false; in that process, returns true so that the test goes on.
        /// </summary>
        public static bool InOwnProcess(Type test, [CallerMemberName] string method = null)
        {
            if (Environment.GetEnvironmentVariable(CHILD) != null)
            {
                return true;
            }
            ProcessStartInfo start = new ProcessStartInfo("mono", String.Format("\"{0}\" {1} {2}", new Uri(typeof(Tool).Assembly.CodeBase).LocalPath, test.FullName, method))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            start.EnvironmentVariables[CHILD] = "1";
            using (Process child = Process.Start(start))
            {
                System.Threading.Tasks.Task<string> output = child.StandardOutput.ReadToEndAsync();
                if (!child.WaitForExit(60000))
                {
                    child.Kill();
                    Assert.True(false, "the test process did not finish: " + output.Result);
                }
                Assert.True(child.ExitCode == 0, output.Result);
            }
            return false;
        }

        [STAThread]
        public static int Main(string[] args)
        {
            try
            {
                Type test = typeof(Tool).Assembly.GetType(args[0]);
                test.GetMethod(args[1]).Invoke(Activator.CreateInstance(test), null);
                return 0;
            }
            catch (TargetInvocationException e)
            {
                Console.WriteLine(e.InnerException);
                return 1;
            }
        }

        public Tool On(string caption, Action<Form> act)
        {
            steps.Enqueue(new KeyValuePair<string, Action<Form>>(caption, act));
            return this;
        }

        public Tool Answer(string caption, string button)
        {
            return On(caption, form => Click(form, button));
        }

        /// <summary>
        /// Runs the tool with these arguments through all the steps and returns its exit code.
        /// </summary>
        public int Run(params string[] args)
        {
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += (sender, e) => NextStep();
            timer.Start();
            int exitCode;
            try
            {
                exitCode = (int)typeof(ConfigForm).Assembly.EntryPoint.Invoke(null, new object[] { args });
            }
            catch (TargetInvocationException e)
            {
                throw new InvalidOperationException("the tool failed", e.InnerException);
            }
            timer.Stop();
            if (stepError != null)
            {
                throw new InvalidOperationException("a step failed", stepError);
            }
            Assert.True(steps.Count == 0, "windows that did not come: " + String.Join(", ", steps.Select(step => step.Key)));
            return exitCode;
        }

        public static T Find<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true).Single();
        }

        public static void Click(Form form, string button)
        {
            AllControls(form).OfType<Button>().First(b => b.Text == button).PerformClick();
        }

        public static IEnumerable<Control> AllControls(Control parent)
        {
            foreach (Control control in parent.Controls)
            {
                yield return control;
                foreach (Control child in AllControls(control))
                {
                    yield return child;
                }
            }
        }

        private void NextStep()
        {
            Form top = Application.OpenForms.Cast<Form>().LastOrDefault(form => form.Visible);
            if ((steps.Count == 0) || (top == null) || (top.Text != steps.Peek().Key))
            {
                return;
            }
            Action<Form> act = steps.Dequeue().Value;
            Console.WriteLine("answering window: " + top.Text);
            // Mono keeps a message box's text in this field.
            FieldInfo text = top.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
            if (text != null)
            {
                Messages.Add(top.Text + ": " + text.GetValue(top));
            }
            // Acting from the message loop rather than inside the timer lets a window opened by
            // the step be answered by the next one.
            top.BeginInvoke((Action)(() =>
            {
                try
                {
                    act(top);
                }
                catch (Exception e)
                {
                    stepError = e;
                }
            }));
        }
    }
}
