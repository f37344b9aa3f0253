/*
 * Starts a single sync run from the command line. It attaches the pthread library, marks the
 * process as the runner app, and passes the first argument, a pair key, to RunController.
 */
using System.Runtime.InteropServices;

namespace AASync.AASyncRunner
{
	class Program
	{

        #region pthread library dll functions
        [DllImport("pthreadgc2.dll")]
        static extern void pthread_win32_process_attach_np();

        [DllImport("pthreadgc2.dll")]
        static extern void pthread_win32_process_detach_np();
        #endregion

		static void Main(string[] args) {
            pthread_win32_process_attach_np();
            AASyncCore.AASyncGlobal.SetCurrentAAsyncApp(AASyncCore.AASyncAppName.AASyncRunner);
            RunController Controller = new RunController();
            Controller.RunSync(args[0]);
        }
	}
}
