/*
 * Console host that starts the agent shim by hand with a fixed argument string. It then sleeps in
 * 15-second steps forever so the process stays alive for the agent.
 */
using System;

namespace com.melsabex.introscope.agent {
    class driverapp {
	private const string kRawMutatedSourcePath  = "F:\\solutions\\demosource\\RAIL.Target\\bin\\Debug";
	private const string kRawFodderSourcePath   = "F:\\solutions\\demosource\\RAIL.Source\\bin\\Debug";
	private const string kWorkingPath           = "E:\\junkyard\\railtargetgames";
	private const string kMutatedSourceAssemblyName =  "RAIL.Target.exe";
	private const string kMutatedDestAssemblyName   =  "RAIL.Target.isc.exe";
	private const string kFodderSourceAssemblyName  =  "RAIL.Source.dll";




	[STAThread]
	private static void Main(string[] args) {


	    System.Console.WriteLine("This is the first thing in the driverapp!");

	    try {
		driverapp da = new driverapp();
		da.startAgentManually();

		while(true) {
			System.Threading.Thread.Sleep(15 * 1000);
		}
	    } 
	    catch (Exception e) {
		// Reached only if starting the shim throws; the final message below prints only on this
		// path, since the loop never exits.
		System.Console.WriteLine("driverapp.Main caught unexpected exception: " + e.ToString());
	    }

	    System.Console.WriteLine("This is the very last thing in the driverapp!");
	}



	private driverapp() {
	}

	private void startAgentManually() {
		System.Console.WriteLine("here comes the agent shim!");
		AgentShim.ProbeBuilderEntryPoint_initializeAgentShim("someclassname HelloWorld");
		System.Console.WriteLine("done starting the agent shim!");
	}

    }
}
