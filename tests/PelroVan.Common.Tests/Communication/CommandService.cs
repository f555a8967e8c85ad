/*
 * Test-side command service behind ICommandService: each command definition
 * <Command File="..." Arguments="..."/> starts that program, Execute returns its exit code and
 * output, GetCommandProcesses lists the programs still running and KillCommandProcess ends one.
 * The Begin/End forms complete at once.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using System.Xml.Linq;
using Pelrovan.Common.Communication.Command;
using Pelrovan.Common.Diagnostics;

namespace PelroVan.Common.Tests.Communication
{
    /// <summary>
    /// One instance serves every client, and calls can run at once. While one Execute blocks on its
    /// program, another caller can list or kill it, which is why the running processes sit in a
    /// concurrent dictionary.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class CommandService : ICommandService
    {
        /// <summary>
        /// Holds each started process, keyed by its OS process id, from just after start until
        /// Execute has seen it exit.
        /// </summary>
        private readonly ConcurrentDictionary<int, Process> m_running = new ConcurrentDictionary<int, Process>();

        public string Execute(string commandDefinition)
        {
            XElement command = XElement.Parse(commandDefinition);
            // A missing Arguments attribute becomes an empty string. Output redirection requires
            // UseShellExecute to be false.
            var startInfo = new ProcessStartInfo((string)command.Attribute("File"), (string)command.Attribute("Arguments") ?? "")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            using (Process process = Process.Start(startInfo))
            {
                // The process is registered before its output is read, so it is listed and
                // killable for its whole run.
                m_running[process.Id] = process;
                // Output is read to its end before waiting, so the child cannot stall on a full
                // output pipe. Killing the process ends the stream, so this call also returns
                // after a KillCommandProcess.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                m_running.TryRemove(process.Id, out _);
                // Running echo with hello gives a Result element with ExitCode 0 and the text
                // hello. Trim drops the trailing newline.
                return new XElement("Result", new XAttribute("ExitCode", process.ExitCode), output.Trim()).ToString();
            }
        }

        public ProcessData[] GetCommandProcesses()
        {
            // Works on a snapshot of the entries present at the time of the call. Description
            // joins the file name and the arguments with one space.
            return m_running.Values.Select(p => new ProcessData
            {
                ProcessId = p.Id,
                Started = p.StartTime,
                Description = p.StartInfo.FileName + " " + p.StartInfo.Arguments
            }).ToArray();
        }

        /// <summary>
        /// Only ids started by this service's Execute are known; any other id returns false and
        /// nothing is killed.
        /// </summary>
        public bool KillCommandProcess(int processId)
        {
            Process process;
            if (!m_running.TryGetValue(processId, out process))
            {
                return false;
            }
            process.Kill();
            return true;
        }

        /// <summary>
        /// Execute runs to completion inside Begin, so the caller is held until the command ends.
        /// The IAsyncResult it gets back is already complete.
        /// </summary>
        public IAsyncResult BeginExecute(string commandDefinition, AsyncCallback callback, object asyncState)
        {
            return Completed(Execute(commandDefinition), callback, asyncState);
        }

        public string EndExecute(IAsyncResult result)
        {
            // Casts back to the Task that Completed made. Its result is already set, so this never
            // waits.
            return ((Task<string>)result).Result;
        }

        public IAsyncResult BeginGetCommandProcesses(AsyncCallback callback, object asyncState)
        {
            return Completed(GetCommandProcesses(), callback, asyncState);
        }

        public ProcessData[] EndGetCommandProcesses(IAsyncResult result)
        {
            return ((Task<ProcessData[]>)result).Result;
        }

        public IAsyncResult BeginKillCommandProcess(int processId, AsyncCallback callback, object asyncState)
        {
            return Completed(KillCommandProcess(processId), callback, asyncState);
        }

        public bool EndKillCommandProcess(IAsyncResult result)
        {
            return ((Task<bool>)result).Result;
        }

        /// <summary>
        /// Builds an already finished Task that carries asyncState, so AsyncState is the caller's
        /// state. Any callback runs on this thread before the task is returned.
        /// </summary>
        private static IAsyncResult Completed<T>(T value, AsyncCallback callback, object asyncState)
        {
            var completion = new TaskCompletionSource<T>(asyncState);
            completion.SetResult(value);
            if (callback != null)
            {
                callback(completion.Task);
            }
            return completion.Task;
        }
    }
}
