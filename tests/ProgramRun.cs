/*
 * Runs ActivateLicense.exe inside the test's AppDomain on a dedicated STA thread, where a WinForms
 * timer inspects every open form every 100 ms. A form with a private msgbox_text field is treated
 * as a message box: its caption and text are recorded and the form is closed. Any other form is
 * handed once to the callback. Start blocks until the program returns, restores the console, keeps
 * the printed text in Output and rethrows the first failure; a run still open after 60 seconds is
 * closed and reported as a timeout.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace BrimeRo.License.Tests
{
    /// <summary>
    /// Starts ActivateLicense.exe as its users do, on a thread of its own, and hands each form it opens to the test.
    /// Message boxes are read ("caption: text") into MessageBoxes and closed.
    /// </summary>
    class ProgramRun
    {
        public static readonly string ProgramFolder = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// Appended on the program's thread; read it only after Start has returned.
        /// </summary>
        public readonly List<string> MessageBoxes = new List<string>();
        public string Output;

        public ProgramRun Start(string[] args, Action<Form> onForm = null)
        {
            Exception failure = null;
            Thread thread = new Thread(() =>
            {
                // Makes sure each form is handled once, although the timer sees it on every tick
                // until it closes.
                HashSet<Form> seen = new HashSet<Form>();
                Stopwatch started = Stopwatch.StartNew();
                System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
                timer.Tick += (sender, e) =>
                {
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                    {
                        // Once a failure exists, every remaining form is closed on each tick so
                        // the program's message loops end and Join can return.
                        if (failure != null || started.Elapsed.TotalSeconds > 60)
                        {
                            failure = failure ?? new TimeoutException("The program's forms were still open.");
                            form.Close();
                        }
                        else if (seen.Add(form))
                        {
                            // Queued with BeginInvoke so the handling runs after this tick
                            // returns, not inside the timer handler.
                            form.BeginInvoke(new Action(() =>
                            {
                                try
                                {
                                    FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                                    if (text == null)
                                    {
                                        // With the default null onForm, reaching this line throws,
                                        // and the exception is recorded as the run's failure.
                                        onForm(form);
                                        return;
                                    }
                                    MessageBoxes.Add(form.Text + ": " + text.GetValue(form));
                                    form.Close();
                                }
                                catch (Exception ex)
                                {
                                    failure = ex;
                                }
                            }));
                        }
                    }
                };
                timer.Start();
                // Console output is redirected for the whole run so the program's prints, such as
                // the guid command's line, end up in Output.
                TextWriter console = Console.Out;
                StringWriter output = new StringWriter();
                Console.SetOut(output);
                try
                {
                    // Runs the program's entry point synchronously on this thread; the timer ticks
                    // inside the message loops it starts.
                    AppDomain.CurrentDomain.ExecuteAssembly(Path.Combine(ProgramFolder, "ActivateLicense.exe"), args);
                }
                catch (Exception ex)
                {
                    failure = ex;
                }
                finally
                {
                    Console.SetOut(console);
                    timer.Dispose();
                    Output = output.ToString();
                }
            });
            // WinForms and the clipboard require a single-threaded apartment.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (failure != null)
            {
                throw new Exception("The run of ActivateLicense " + string.Join(" ", args) + " failed.", failure);
            }
            return this;
        }

        public static T Find<T>(Form form, string name) where T : Control
        {
            // Searches nested controls too; Single throws if the name is missing or matches more
            // than one control.
            return (T)form.Controls.Find(name, true).Single();
        }
    }
}
