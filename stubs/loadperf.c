/* Stand-in for Windows' loadperf.dll, built to libloadperf.so beside InstallTasks.exe where the
   OS is not Windows. There are no performance counters to load or unload here: both functions
   the program imports answer ERROR_SUCCESS (0). */

unsigned int LoadPerfCounterTextStringsW(const unsigned short *commandLine, int quietMode)
{
	return 0;
}

unsigned int UnloadPerfCounterTextStringsW(const unsigned short *commandLine, int quietMode)
{
	return 0;
}
