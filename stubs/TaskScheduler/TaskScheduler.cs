// A stand-in for the Windows Task Scheduler's COM interop (namespace TaskScheduler), written for
// this project: the Task Scheduler service is a Windows service and is not rebuilt here. It holds
// only what ATaskScheduler uses. Registered tasks are kept in memory for this process, and a task
// whose triggers hold a registration trigger starts its program at once, as the service does.
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace TaskScheduler
{
    public enum _TASK_ACTION_TYPE { TASK_ACTION_EXEC = 0 }
    public enum _TASK_TRIGGER_TYPE2 { TASK_TRIGGER_REGISTRATION = 7, TASK_TRIGGER_LOGON = 9 }
    public enum _TASK_LOGON_TYPE { TASK_LOGON_NONE = 0, TASK_LOGON_INTERACTIVE_TOKEN = 3 }
    public enum _TASK_RUNLEVEL { TASK_RUNLEVEL_LUA = 0, TASK_RUNLEVEL_HIGHEST = 1 }
    public enum _TASK_INSTANCES_POLICY { TASK_INSTANCES_IGNORE_NEW = 2 }

    public interface ITaskService
    {
        void Connect();
        ITaskFolder GetFolder(string Path);
        ITaskDefinition NewTask(uint flags);
    }

    public interface ITaskFolder
    {
        void RegisterTaskDefinition(string Path, ITaskDefinition pDefinition, int flags, object UserId, object password, _TASK_LOGON_TYPE LogonType, object sddl);
        void DeleteTask(string Name, int flags);
    }

    public interface ITaskDefinition
    {
        IRegistrationInfo RegistrationInfo { get; }
        IActionCollection Actions { get; }
        ITriggerCollection Triggers { get; }
        ITaskSettings Settings { get; }
        IPrincipal Principal { get; }
    }

    public interface IRegistrationInfo
    {
        string Author { get; set; }
        string Description { get; set; }
    }

    public interface IAction { }

    public interface IExecAction : IAction
    {
        string Path { get; set; }
    }

    public interface IActionCollection
    {
        IAction Create(_TASK_ACTION_TYPE Type);
    }

    public interface ITrigger
    {
        bool Enabled { get; set; }
    }

    public interface IRegistrationTrigger : ITrigger { }

    public interface ILogonTrigger : ITrigger
    {
        string Delay { get; set; }
    }

    public interface ITriggerCollection
    {
        ITrigger Create(_TASK_TRIGGER_TYPE2 Type);
    }

    public interface IIdleSettings
    {
        bool StopOnIdleEnd { get; set; }
        bool RestartOnIdle { get; set; }
    }

    public interface ITaskSettings
    {
        IIdleSettings IdleSettings { get; }
        bool RunOnlyIfIdle { get; set; }
        bool DisallowStartIfOnBatteries { get; set; }
        bool StopIfGoingOnBatteries { get; set; }
        bool WakeToRun { get; set; }
        bool RunOnlyIfNetworkAvailable { get; set; }
        bool AllowDemandStart { get; set; }
        bool StartWhenAvailable { get; set; }
        string ExecutionTimeLimit { get; set; }
        bool AllowHardTerminate { get; set; }
        _TASK_INSTANCES_POLICY MultipleInstances { get; set; }
    }

    public interface IPrincipal
    {
        string UserId { get; set; }
        _TASK_LOGON_TYPE LogonType { get; set; }
        _TASK_RUNLEVEL RunLevel { get; set; }
    }

    /// <summary>
    /// The service and its root folder.
    /// </summary>
    public class TaskSchedulerClass : ITaskService, ITaskFolder
    {
        private static Dictionary<string, TaskDefinition> tasks = new Dictionary<string, TaskDefinition>();

        public void Connect() { }

        /// <summary>
        /// Every path gives this same root folder, unlike the service, where each path names its
        /// own folder.
        /// </summary>
        public ITaskFolder GetFolder(string Path)
        {
            return this;
        }

        public ITaskDefinition NewTask(uint flags)
        {
            return new TaskDefinition();
        }

        public void RegisterTaskDefinition(string Path, ITaskDefinition pDefinition, int flags, object UserId, object password, _TASK_LOGON_TYPE LogonType, object sddl)
        {
            TaskDefinition task = (TaskDefinition)pDefinition;
            lock (tasks)
            {
                tasks[Path] = task;
            }
            // The program starts whatever Enabled, the settings or the principal say, and a logon
            // trigger never fires, unlike the service, which honours them.
            if (task.TriggerTypes.Contains(_TASK_TRIGGER_TYPE2.TASK_TRIGGER_REGISTRATION))
            {
                // Mono names a process after its executable file, which is the runtime itself. The
                // program is started through a copy of the runtime that bears the program's name,
                // so that the client's process checks find it by that name, as on Windows.
                string launcher = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "task-scheduler", System.IO.Path.GetFileNameWithoutExtension(task.Path));
                if (!File.Exists(launcher))
                {
                    Directory.CreateDirectory(System.IO.Path.GetDirectoryName(launcher));
                    File.Copy("/proc/self/exe", launcher);
                }
                Process.Start(new ProcessStartInfo(launcher, "\"" + task.Path + "\"") { UseShellExecute = false });
            }
        }

        public void DeleteTask(string Name, int flags)
        {
            lock (tasks)
            {
                if (!tasks.Remove(Name))
                {
                    throw new FileNotFoundException("The task does not exist.", Name);
                }
            }
        }
    }

    /// <summary>
    /// One task with its single exec action; its parts are views of this one object.
    /// </summary>
    public class TaskDefinition : ITaskDefinition, IRegistrationInfo, IActionCollection, IExecAction, ITriggerCollection,
        IRegistrationTrigger, ILogonTrigger, ITaskSettings, IIdleSettings, IPrincipal
    {
        public List<_TASK_TRIGGER_TYPE2> TriggerTypes = new List<_TASK_TRIGGER_TYPE2>();

        public IRegistrationInfo RegistrationInfo { get { return this; } }
        public IActionCollection Actions { get { return this; } }
        public ITriggerCollection Triggers { get { return this; } }
        public ITaskSettings Settings { get { return this; } }
        public IPrincipal Principal { get { return this; } }
        public IIdleSettings IdleSettings { get { return this; } }

        public IAction Create(_TASK_ACTION_TYPE Type)
        {
            return this;
        }

        /// <summary>
        /// Each call returns this same object, so all actions and triggers share Path, Enabled and
        /// Delay. The service makes a new object each time.
        /// </summary>
        public ITrigger Create(_TASK_TRIGGER_TYPE2 Type)
        {
            TriggerTypes.Add(Type);
            return this;
        }

        public string Author { get; set; }
        public string Description { get; set; }
        public string Path { get; set; }
        public bool Enabled { get; set; }
        public string Delay { get; set; }
        public bool StopOnIdleEnd { get; set; }
        public bool RestartOnIdle { get; set; }
        public bool RunOnlyIfIdle { get; set; }
        public bool DisallowStartIfOnBatteries { get; set; }
        public bool StopIfGoingOnBatteries { get; set; }
        public bool WakeToRun { get; set; }
        public bool RunOnlyIfNetworkAvailable { get; set; }
        public bool AllowDemandStart { get; set; }
        public bool StartWhenAvailable { get; set; }
        public string ExecutionTimeLimit { get; set; }
        public bool AllowHardTerminate { get; set; }
        public _TASK_INSTANCES_POLICY MultipleInstances { get; set; }
        public string UserId { get; set; }
        public _TASK_LOGON_TYPE LogonType { get; set; }
        public _TASK_RUNLEVEL RunLevel { get; set; }
    }
}
