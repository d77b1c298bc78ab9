/*
 * Marks a batch workflow's running task as finished and records which task it is now on. All
 * changes happen in one Oracle transaction. Main checks the arguments, builds the instance from
 * them and runs PerformRequest, then prints a message for the returned code. PerformRequest
 * completes any IN_PROGRESS task rows of the workflow and stores the parent process id and the new
 * task name on the workflow row. When a task name was given, it also starts that task's row. The
 * workflow and task names are static so Main can still print them after a failure.
 */
using System;
using System.Data;
using System.IO;
using System.Reflection;

using ElredorEPLibrary;

using Oracle.ManagedDataAccess.Client;
using System.Diagnostics;
using System.Management;

namespace QuavoVel
{
    class BatchSetCurrentTask
    {
        /// <summary>
        /// Returns an exit code, and any exception from the constructor or PerformRequest becomes
        /// CANNOT_COMPLETE. Only three arguments are required, because the fourth, the task name,
        /// may be left off.
        /// </summary>
        static int Main(string[] args)
        {
            int returnCode = (int)ReturnCode.CANNOT_COMPLETE;
            string suffix;

            if (args.Length < 3)
            {
                returnCode = (int)ReturnCode.ARGUMENT_MISSING;
            }
            else
            {
                try
                {
                    BatchSetCurrentTask program = new BatchSetCurrentTask(args);
                    returnCode = program.PerformRequest();
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                    returnCode = (int)ReturnCode.CANNOT_COMPLETE;
                }
            }

            // When fewer than three arguments were given, both static names are still empty and
            // the suffix reads "[/]".
            suffix = "[" + workflowName + "/" + taskName + "]";
            switch (returnCode)
            {
                case (int)ReturnCode.ARGUMENT_MISSING:
                    Console.WriteLine("Usage: [user] [data source] [workflow name] [task name]");
                    break;

                case (int)ReturnCode.CANNOT_COMPLETE:
                    Console.WriteLine("Cannot set current task " + suffix);
                    break;

                // PerformRequest returns only CANNOT_COMPLETE or REQUEST_COMPLETED, so only the
                // success code reaches this branch.
                default:
                    Console.WriteLine("Current task set " + suffix);
                    break;
            }
            return returnCode;
        }

        private readonly string configurationPath = string.Empty;
        private readonly string dataSource = string.Empty;
        private readonly string login = string.Empty;
        private static string taskName = string.Empty;
        private static string workflowName = string.Empty;

        /// <summary>
        /// Failure codes are negative and the success code is positive, and the value becomes the
        /// process exit code.
        /// </summary>
        enum ReturnCode
        {
            ARGUMENT_MISSING = -9002,
            CANNOT_COMPLETE = -9001,
            REQUEST_COMPLETED = 9000
        }

        /// <summary>
        /// When there is no fourth argument, taskName stays empty, which later skips the step that
        /// starts a task. The configuration file is looked for in the entry assembly's directory.
        /// </summary>
        private BatchSetCurrentTask(string[] args)
        {
            login = args[0].Trim();
            dataSource = args[1].Trim();
            workflowName = args[2].Trim();
            if (args.Length > 3)
            {
                taskName = args[3].Trim();
            }
            string directory = new FileInfo(Assembly.GetEntryAssembly().Location).Directory.ToString();
            configurationPath = directory + @"\EPBatchFacility.xml";

        }

        private int PerformRequest()
        {
            int returnCode = (int)ReturnCode.CANNOT_COMPLETE;
            ConfigurationManager configurationManager = ConfigurationManager.Instance;
            configurationManager.Initialize(configurationPath);
            // The login is passed as both arguments to the password lookup.
            string password = configurationManager.PasswordForKey(login, login);
            string connectionString = String.Format("Data Source={0};User ID={1};Password={2}", dataSource, login, password);
            OracleConnection connection = new OracleConnection(connectionString);
            // This stays null until a transaction is begun, so the catch only rolls back one that
            // really exists.
            OracleTransaction transaction = null;
            try
            {
                connection.Open();
                // All updates below share this transaction, so either all of them take effect or
                // none do.
                transaction = connection.BeginTransaction(IsolationLevel.ReadCommitted);
                OracleCommand command = connection.CreateCommand();
                command.Transaction = transaction;
                // With BindByName set, parameters match by name rather than by order.
                command.BindByName = true;

                // The local time is formatted as fourteen digits, matching the TO_DATE mask in the
                // statement.
                command.CommandText = String.Format(
                    "UPDATE batch_tasktrack " +
                    "SET    status = 'COMPLETED', " +
                    "       end_time = TO_DATE({0}, 'YYYYMMDDHH24MISS') " +
                    "WHERE  workflow_name = :workflow_name AND " +
                    "       status = 'IN_PROGRESS'",
                    DateTime.Now.ToString("yyyyMMddHHmmss"));
                command.Parameters.Add("workflow_name", workflowName);
                command.ExecuteNonQuery();

                Process thisProc = Process.GetCurrentProcess();
                // WMI is queried for this process's parent id, and only the first result is read.
                var searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT ParentProcessId FROM Win32_Process WHERE ProcessId = " + thisProc.Id.ToString());
                var results = searcher.Get().GetEnumerator();
                results.MoveNext();

                // The stored proc_id is the parent's id, not this process's own id.
                Process parentProc = Process.GetProcessById(Convert.ToInt32(results.Current["ParentProcessId"]));

                // Parameters are cleared before each new statement so earlier bindings don't carry
                // over.
                command.Parameters.Clear();
                command.CommandText = String.Format(
                    "UPDATE batch_proctrack " +
                    "SET    proc_id = {0}, " +
                    "       current_task_name = :current_task_name " +
                    "WHERE  workflow_name = :workflow_name",
                    parentProc.Id);
                command.Parameters.Add("current_task_name", taskName);
                command.Parameters.Add("workflow_name", workflowName);
                int rowsAffected = command.ExecuteNonQuery();
                // Zero rows means the workflow has no batch_proctrack row. The exception causes a
                // rollback, which also undoes the earlier completion update.
                if (rowsAffected == 0)
                {
                    throw new ArgumentException("Unknown Workflow Name");
                }

                // The task-start update runs only when a task name was supplied.
                if (taskName != String.Empty)
                {
                    command.Parameters.Clear();
                    command.CommandText = String.Format(
                        "UPDATE batch_tasktrack " +
                        "SET    status = 'IN_PROGRESS', " +
                        "       start_time = TO_DATE({0}, 'YYYYMMDDHH24MISS') " +
                        "WHERE  workflow_name = :workflow_name AND " +
                        "       task_name = :task_name",
                        DateTime.Now.ToString("yyyyMMddHHmmss"));
                    command.Parameters.Add("workflow_name", workflowName);
                    command.Parameters.Add("task_name", taskName);
                    rowsAffected = command.ExecuteNonQuery();
                    // Zero rows means the task doesn't exist for this workflow, and everything is
                    // rolled back.
                    if (rowsAffected == 0)
                    {
                        throw new ArgumentException("Unknown Task Name");
                    }
                }

                // The commit happens only after every update has succeeded.
                transaction.Commit();
                returnCode = (int)ReturnCode.REQUEST_COMPLETED;
            }
            catch (Exception e)
            {
                // A failure before BeginTransaction, such as in Open, leaves nothing to roll back.
                if (transaction != null)
                {
                    transaction.Rollback();
                }
                Console.WriteLine(e.Message);
                returnCode = (int)ReturnCode.CANNOT_COMPLETE;
            }
            finally
            {
                // The connection is closed on both the success and the failure paths.
                connection.Close();
            }
            return returnCode;
        }
    }
}
