/*
 * Registers and deletes tasks in the root folder of the Windows Task Scheduler through its COM
 * interfaces. Each public method creates its own service object, connects to the local scheduler,
 * gets the root folder "\\", does its work, and releases the folder and service references in
 * finally blocks so they are freed even when a call throws. Both register methods build a
 * definition that runs one executable under the given or current user with an interactive token.
 * One adds a logon trigger and the highest run level; the other has only a registration trigger
 * and the least-privilege level. No state is shared between calls.
 */
using System;
using System.Runtime.InteropServices;
using TaskScheduler;


namespace ACheckerClient
{
    public class ATaskScheduler
    {
        Guid CLSID_TaskScheduler = new Guid("0F87369F-A4E5-4CFC-BD3E-73E6154572DD");
        /// <summary>
        /// Flags for RegisterTaskDefinition: TASK_CREATE (2) combined with TASK_UPDATE (4) gives 6,
        /// so registering a path that already exists replaces that task instead of failing.
        /// </summary>
        const int TASK_CREATEORUPDATE = 6;

        /// <summary>
        /// Deletes the task named path under the root folder; the final DeleteTask argument is
        /// reserved and passed as 0.
        /// </summary>
        public void RemoveTask(string path)
        {
            ITaskService service = null;
            ITaskFolder folder =    null;

            try{
                service = new TaskSchedulerClass();
                service.Connect();
                folder = service.GetFolder("\\");

                folder.DeleteTask(path,0);
                
            }finally{
                // The folder is released before the service that produced it, and each is
                // null-checked because Connect or GetFolder may throw before the variable is
                // assigned.
                if (folder != null) Marshal.ReleaseComObject(folder);
                if (service != null) Marshal.ReleaseComObject(service);
            }
        }

        public void RegisterExecTask(
            string path,　string appPath, string user )
        {

            ITaskService service = null;

            // A null user falls back to the account running this process, so the task runs for
            // whoever is signed in to the client.
            if(user == null)
            {
                user = Environment.UserName;
            }

            try{
                service = new TaskSchedulerClass();
                service.Connect();

                ITaskFolder folder = null;

                try{
                    folder = service.GetFolder("\\");
                    
                    ITaskDefinition taskDefinition = service.NewTask( 0 );

                    IRegistrationInfo regInfo = taskDefinition.RegistrationInfo;

                    IExecAction action = (IExecAction)taskDefinition.Actions.Create( _TASK_ACTION_TYPE.TASK_ACTION_EXEC );
                    ITriggerCollection triggerCollection = taskDefinition.Triggers;
                    
                    // A registration trigger fires when the task is registered or updated, so the
                    // app starts at once as well as at later logons; it needs no further settings.
                    IRegistrationTrigger regTrigger = (IRegistrationTrigger)triggerCollection.Create( _TASK_TRIGGER_TYPE2.TASK_TRIGGER_REGISTRATION );
                    ILogonTrigger logonTrigger = (ILogonTrigger)triggerCollection.Create( _TASK_TRIGGER_TYPE2.TASK_TRIGGER_LOGON );

                    ITaskSettings settings = taskDefinition.Settings;
                    
                    IIdleSettings settingIdle = settings.IdleSettings;

                    regInfo.Author = "ELRENEX";
                    regInfo.Description = "A-Checkerスタートアップ起動";

                    IPrincipal principal = taskDefinition.Principal;
                    principal.UserId = user;
                    // An interactive token means the task runs only while that user is logged on,
                    // inside their session, and no password is stored.
                    principal.LogonType = _TASK_LOGON_TYPE.TASK_LOGON_INTERACTIVE_TOKEN;
                    // The highest run level uses the user's elevated token if the account is an
                    // administrator.
                    principal.RunLevel = _TASK_RUNLEVEL.TASK_RUNLEVEL_HIGHEST;

                    logonTrigger.Enabled = true;
                    // ISO 8601 duration: the task starts one minute after logon.
                    logonTrigger.Delay = "PT1M";
                    action.Path = appPath;

                    settings.RunOnlyIfIdle = false;
                    settingIdle.StopOnIdleEnd = false;
                    settingIdle.RestartOnIdle = false;
                    settings.DisallowStartIfOnBatteries = false;
                    settings.StopIfGoingOnBatteries = false;
                    settings.WakeToRun = false;
                    settings.RunOnlyIfNetworkAvailable = false;
                    settings.AllowDemandStart = true;
                    settings.StartWhenAvailable = false;
                    // A zero duration means no execution time limit, so the scheduler never stops
                    // the long-running app.
                    settings.ExecutionTimeLimit = "PT0S";
                    settings.AllowHardTerminate=false;
                    // If an instance is already running, a later trigger does not start a second
                    // one.
                    settings.MultipleInstances = _TASK_INSTANCES_POLICY.TASK_INSTANCES_IGNORE_NEW;

                    try{
                        // With logon type NONE and a null user and password, the principal set on
                        // the definition above is kept.
                        folder.RegisterTaskDefinition(path,taskDefinition, 
                            TASK_CREATEORUPDATE, null, null,
                            _TASK_LOGON_TYPE.TASK_LOGON_NONE, null);
                    }catch( UnauthorizedAccessException e){
                        throw(e);
                    }catch(Exception e)
                    {
                        throw(e);
                    }
                }finally{
                    if(folder != null) Marshal.ReleaseComObject(folder);
                }
            }finally{
                if (service != null) Marshal.ReleaseComObject(service);
            }
        }

        /// <summary>
        /// Follows the same steps as RegisterExecTask but has no logon trigger, so the task runs
        /// only when it is registered or started on demand, which AllowDemandStart permits.
        /// </summary>
        public void ScanRegisterExecTask(string path, string appPath, string user )
        {

            ITaskService service = null;

            if(user == null)
            {
                user = Environment.UserName;
            }

            try{
                service = new TaskSchedulerClass();
                service.Connect();

                ITaskFolder folder = null;

                try{
                    folder = service.GetFolder("\\");
                    
                    ITaskDefinition taskDefinition = service.NewTask( 0 );

                    IRegistrationInfo regInfo = taskDefinition.RegistrationInfo;

                    IExecAction action = (IExecAction)taskDefinition.Actions.Create( _TASK_ACTION_TYPE.TASK_ACTION_EXEC );
                    ITriggerCollection triggerCollection = taskDefinition.Triggers;
                    
                    IRegistrationTrigger regTrigger = (IRegistrationTrigger)triggerCollection.Create( _TASK_TRIGGER_TYPE2.TASK_TRIGGER_REGISTRATION );

                    ITaskSettings settings = taskDefinition.Settings;
                    
                    IIdleSettings settingIdle = settings.IdleSettings;

                    regInfo.Author = "ELRENEX";
                    regInfo.Description = "A-Checker-Scan起動";

                    IPrincipal principal = taskDefinition.Principal;
                    principal.UserId = user;
                    principal.LogonType = _TASK_LOGON_TYPE.TASK_LOGON_INTERACTIVE_TOKEN;
                    // The LUA run level uses the user's limited token even for administrators,
                    // unlike the highest level used by the startup task.
                    principal.RunLevel = _TASK_RUNLEVEL.TASK_RUNLEVEL_LUA;

                    action.Path = appPath;

                    settings.RunOnlyIfIdle = false;
                    settingIdle.StopOnIdleEnd = false;
                    settingIdle.RestartOnIdle = false;
                    settings.DisallowStartIfOnBatteries = false;
                    settings.StopIfGoingOnBatteries = false;
                    settings.WakeToRun = false;
                    settings.RunOnlyIfNetworkAvailable = false;
                    settings.AllowDemandStart = true;
                    settings.StartWhenAvailable = false;
                    settings.ExecutionTimeLimit = "PT0S";
                    settings.AllowHardTerminate=false;
                    settings.MultipleInstances = _TASK_INSTANCES_POLICY.TASK_INSTANCES_IGNORE_NEW;

                    try{
                        folder.RegisterTaskDefinition(path,taskDefinition, 
                            TASK_CREATEORUPDATE, null, null,
                            _TASK_LOGON_TYPE.TASK_LOGON_NONE, null);
                    }catch( UnauthorizedAccessException e){
                        throw(e);
                    }catch(Exception e)
                    {
                        throw(e);
                    }
                }finally{
                    // Released in the inner finally so the folder is freed before the outer
                    // finally releases the service.
                    if(folder != null) Marshal.ReleaseComObject(folder);
                }
            }finally{
                if (service != null) Marshal.ReleaseComObject(service);
            }
        }
    }    
}
